/*
 * Builds bar-button models that send SQL to one of two optimize targets, SQL rewrite or plan
 * control, and keeps their labels in step with the shared TParaComm.Instance.OptimizeWithDefault
 * setting, whose recognized values are "PM_SQLab" (rewrite) and "LabBaseline" (plan control). The
 * base class adds both targets as sub-items and tags the default one. The toolbar subclass also
 * makes its own button run the default target and adds a sub-item that swaps the setting, while
 * the popup subclass only renames itself. Each instance subscribes to the static
 * OnOptimizeDefaultChanged event to relabel itself later.
 */
using System;
using Torritix.Tuning.Common.Applications;
using Torritix.Tuning.Common.Applications.DataModels;
using Torritix.Tuning.SQLSvr.Business.Common;
using System.Waf.Applications;
using System.Windows.Input;
namespace Torritix.Tuning.SQLSvr.Applications.Common.DataModels
{
    /// <summary>
    /// current class defines the send to optimize sql actions.
    /// </summary>
    public class SendToOptimizeBaseDataModel : BarSubButtonDataModel
    {
        /// <summary>
        /// stands for the send to rewrite action
        /// </summary>
        BarButtonDataModel FSendToRewrite;

        /// <summary>
        /// stands for the send to plan control action
        /// </summary>
        BarButtonDataModel FSendToPlanControl;

        /// <summary>
        /// stands for the current default action
        /// </summary>
        string C_default = " (Default)";

        /// <summary>
        /// the constructor for the send to optimize sql data model.
        /// </summary>
        /// <param name="aSendToRewrite">the command action for the send to optimize sql</param>
        public SendToOptimizeBaseDataModel(ICommand aSendToRewrite, ICommand aSendToPlanControl)
        {

            // Both commands are checked before anything is subscribed or built, so a null argument
            // leaves no handler attached to the static event.
            if (aSendToRewrite == null)
                throw new ArgumentNullException("aSendToRewrite is null");

            if (aSendToPlanControl == null)
                throw new ArgumentNullException("aSendToPlanControl is null");


            // Later default changes relabel the two sub-buttons through this handler, and the
            // static event keeps a reference to this instance through it.
            TParaComm.OnOptimizeDefaultChanged += new Action<string>(TParaComm_OnOptimizeDefaultChanged);


            this.FSendToRewrite = new BarButtonDataModel()
            {
                DisplayName = rcCommon.SendToOptimizeSQLBySQLRewrite,
                CommandAction = aSendToRewrite,
                Name = "btnSendToRewrite",
            };


            this.FSendToPlanControl = new BarButtonDataModel()
            {
                DisplayName = rcCommon.SendToOptimizeSQLByPlanControl,
                CommandAction = aSendToPlanControl,                
                Name = "btnSendToPlanControl",

            };

            // Only the two recognized values mark a button, so for any other value, null included,
            // neither label gets the " (Default)" suffix. For example, "PM_SQLab" makes the
            // rewrite label rcCommon.SendToOptimizeSQLBySQLRewrite + " (Default)".
            if (TParaComm.Instance.OptimizeWithDefault == "PM_SQLab")
            {
                this.FSendToRewrite.DisplayName += C_default;
            }
            else if (TParaComm.Instance.OptimizeWithDefault == "LabBaseline")
            {
                this.FSendToPlanControl.DisplayName += C_default;
            }

            // Rewrite is added first, then plan control.
            this.SubItemLinks.Add(this.FSendToRewrite);
            this.SubItemLinks.Add(this.FSendToPlanControl);

        }

        /// <summary>
        /// Rebuilds both labels from the resource strings instead of appending, so repeated events
        /// never stack the suffix. Values other than the two recognized ones leave the labels as
        /// they were.
        /// </summary>
        void TParaComm_OnOptimizeDefaultChanged(string aDefaultValue)
        {
            if (aDefaultValue == "PM_SQLab")
            {
                this.FSendToPlanControl.DisplayName = rcCommon.SendToOptimizeSQLByPlanControl;
                this.FSendToRewrite.DisplayName = rcCommon.SendToOptimizeSQLBySQLRewrite + C_default;
            }
            else if (aDefaultValue == "LabBaseline")
            {
                this.FSendToRewrite.DisplayName = rcCommon.SendToOptimizeSQLBySQLRewrite;
                this.FSendToPlanControl.DisplayName = rcCommon.SendToOptimizeSQLByPlanControl + C_default;
            }
        }

    }




    /// <summary>
    /// define the send to optimize datamodel for the tool bar
    /// </summary>
    public class SendToOptimizeToolBarDataModel : SendToOptimizeBaseDataModel
    {
        /// <summary>
        /// Prefix for the swap sub-item's label, completed with the name of the target that is not
        /// currently the default.
        /// </summary>
        private const string C_SetDefault = "Set default to ";

        private const string C_Hint_Rewrite = "Send the SQL to Optimize SQL for SQL Rewrite";

        private const string C_Hint_PlanControl = "Send the SQL to Optimize SQL for Plan Contorl";
        /// <summary>
        /// this action is defined to set default is sql rewrite or plan control.
        /// </summary>
        private DelegateCommand FChangeOptimizeDefault;


        BarButtonDataModel FSetDefault;

        private ICommand FSendRewriteCommand;

        private ICommand FSendPlanControlCommand;

        /// <summary>
        /// the constructor for the send to optimize sql data model.
        /// </summary>
        /// <param name="aRewriteCommand">the command action for the send to optimize sql</param>
        public SendToOptimizeToolBarDataModel(ICommand aRewriteCommand, ICommand aPlanControlCommand)
            : base(aRewriteCommand, aPlanControlCommand)
        {

            if (aRewriteCommand == null)
                throw new ArgumentNullException("aRewriteCommand is null");

            if (aPlanControlCommand == null)
                throw new ArgumentNullException("aPlanControlCommand is null");

            // Kept so the change handler can switch this button's CommandAction later.
            this.FSendRewriteCommand = aRewriteCommand;

            this.FSendPlanControlCommand = aPlanControlCommand;

            this.FChangeOptimizeDefault = new DelegateCommand(ChangeOptimizeDefault);

            // The base constructor runs first, so this handler is subscribed after the base
            // class's handler, and both run on the same event.
            TParaComm.OnOptimizeDefaultChanged += new Action<string>(TParaComm_OnOptimizeDefaultChanged);


            this.FSetDefault = new BarButtonDataModel()
            {
                DisplayName = C_SetDefault,
                CommandAction = this.FChangeOptimizeDefault,
                Name = "btnSetDefault",
            };


            // With "PM_SQLab" the button shows and runs the rewrite target while the sub-item
            // offers plan control, and "LabBaseline" is the mirror image. With any other value,
            // DisplayName, Hints and CommandAction stay unset and the sub-item reads just "Set
            // default to ".
            if (TParaComm.Instance.OptimizeWithDefault == "PM_SQLab")
            {
                this.DisplayName = rcCommon.SendToOptimizeSQLBySQLRewrite;

                this.Hints = C_Hint_Rewrite;

                this.CommandAction = aRewriteCommand;


                this.FSetDefault.DisplayName += rcCommon.SendToOptimizeSQLByPlanControl;
            }
            else if (TParaComm.Instance.OptimizeWithDefault == "LabBaseline")
            {
                this.DisplayName = rcCommon.SendToOptimizeSQLByPlanControl;

                this.Hints = C_Hint_PlanControl;

                this.CommandAction = aPlanControlCommand;


                this.FSetDefault.DisplayName += rcCommon.SendToOptimizeSQLBySQLRewrite;
            }

            // Added after the base constructor's two entries, so the swap item comes third.
            this.SubItemLinks.Add(this.FSetDefault);

            this.Glyph = ToolBarGlyphType.Gray;
            this.LargeGlyph = ToolBarGlyphType.Gray;

            this.Name = "btnOptimizeDefaultToolBar";
        }

        /// <summary>
        /// Mirrors the constructor's choice but assigns the full sub-item label rather than
        /// appending, so it can run any number of times.
        /// </summary>
        void TParaComm_OnOptimizeDefaultChanged(string aDefaultValue)
        {
            if (aDefaultValue == "PM_SQLab")
            {
                this.DisplayName = rcCommon.SendToOptimizeSQLBySQLRewrite;

                this.Hints = C_Hint_Rewrite;

                this.CommandAction = this.FSendRewriteCommand;

                this.FSetDefault.DisplayName = C_SetDefault + rcCommon.SendToOptimizeSQLByPlanControl;

            }
            else if (aDefaultValue == "LabBaseline")
            {


                this.DisplayName = rcCommon.SendToOptimizeSQLByPlanControl;

                this.Hints = C_Hint_PlanControl;


                this.CommandAction = this.FSendPlanControlCommand;


                this.FSetDefault.DisplayName = C_SetDefault + rcCommon.SendToOptimizeSQLBySQLRewrite;
            }



        }

        /// <summary>
        /// Flips the shared setting between the two recognized values. Any other value is left
        /// unchanged, so the command then does nothing. Labels here change only when
        /// OnOptimizeDefaultChanged reaches the handlers.
        /// </summary>
        private void ChangeOptimizeDefault()
        {
            if (TParaComm.Instance.OptimizeWithDefault == "PM_SQLab")
            {
                TParaComm.Instance.OptimizeWithDefault = "LabBaseline";
            }
            else if (TParaComm.Instance.OptimizeWithDefault == "LabBaseline")
            {
                TParaComm.Instance.OptimizeWithDefault = "PM_SQLab";
            }

        }
    }

    /// <summary>
    /// define the send to optimize datamodel for the menu.
    /// </summary>
    public class SendToOptimzePopupMenuDataModel : SendToOptimizeBaseDataModel
    {
        /// <summary>
        /// the constructor for the send to optimize sql data model.
        /// </summary>
        /// <param name="aRewriteCommand">the command action for the send to optimize sql</param>
        public SendToOptimzePopupMenuDataModel(ICommand aRewriteCommand, ICommand aPlanControlCommand)
            : base(aRewriteCommand, aPlanControlCommand)
        {
            if (aRewriteCommand == null)
                throw new ArgumentNullException("aRewriteCommand is null");

            if (aPlanControlCommand == null)
                throw new ArgumentNullException("aPlanControlCommand is null");


            // The two target sub-items and their default marking come from the base constructor;
            // this subclass only sets its own label, glyphs and name.
            this.DisplayName = "Optimize";
            this.Glyph = ToolBarGlyphType.Gray;
            this.LargeGlyph = ToolBarGlyphType.Gray;

            this.Name = "btnOptimizeDefaultPopupMenu";


        }
    }
}
