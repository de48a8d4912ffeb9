// The example host program: composes the library's parts with the console views and services in
// one MEF container, then offers one command for each of the library's entry points.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Waf.Applications;
using Torritix.Tuning.Common.Applications.Interfaces;
using Torritix.Tuning.Common.Applications.Services;
using Torritix.Tuning.Common.Applications.Tab;
using Torritix.Tuning.Common.Business.DebugLog;
using Torritix.Tuning.SQLSvr.Applications.Common.Controllers;
using Torritix.Tuning.SQLSvr.Applications.Common.DataModels;
using Torritix.Tuning.SQLSvr.Applications.Common.ViewModels;

namespace Torritix.Example
{
    public static class Program
    {
        private static CompositionContainer FContainer;
        private static readonly TabService FTabs = new TabService();

        public static void Main()
        {
            // One container holds the library's parts and the console views, so the library's view
            // imports resolve to these console types.
            FContainer = new CompositionContainer(new AggregateCatalog(
                new AssemblyCatalog(typeof(ConnectionManagerController).Assembly),
                new TypeCatalog(typeof(ManagerView), typeof(DetailView), typeof(BrowserView), typeof(FilterDialogView), typeof(FilterControlView), typeof(MessageView))));
            // The container exports itself for parts that import it.
            FContainer.ComposeExportedValue(FContainer);
            FContainer.ComposeExportedValue<IShowMessageService>(new ShowMessageService());
            FContainer.ComposeExportedValue<IDialogService>(new DialogService());
            FContainer.ComposeExportedValue<IShellService>(new ShellService());
            FContainer.ComposeExportedValue<ISynchronizationService>(new SynchronizationService());
            FContainer.ComposeExportedValue<ITabService>(FTabs);

            Console.WriteLine("Commands: manage | select | exception TEXT | tab show|hide | optimize | criteria | message SOURCE | quit");
            string lLine;
            // The loop ends at the end of input or at "quit".
            while ((lLine = Ui.Read("host")) != null && lLine.Trim() != "quit")
            {
                // The line splits into the command and the rest, so an argument may contain
                // spaces.
                string[] w = lLine.Trim().Split(new[] { ' ' }, 2);
                string lArg = w.Length > 1 ? w[1] : "";
                switch (w[0])
                {
                    case "manage":
                    case "select":
                        ConnectionManagerController lManager = FContainer.GetExportedValue<ConnectionManagerController>();
                        // Initialize runs before ShowDialog, and Shutdown runs after the dialog
                        // closes.
                        lManager.Initialize();
                        bool? lResult = lManager.ShowDialog(w[0] == "select");
                        Console.WriteLine("  closed with {0}", lResult);
                        try
                        {
                            // These captions throw NullReferenceException when no profile is
                            // displayed, which is reported as a plain message.
                            Console.WriteLine("  profile {0} ({1})", lManager.CurrentProfileCaption, lManager.SelectProfileString);
                        }
                        catch (NullReferenceException)
                        {
                            Console.WriteLine("  no profile is displayed");
                        }
                        lManager.Shutdown();
                        break;
                    case "exception": RaiseException(lArg); break;
                    // This sets Visible directly rather than through SetTabVisibility, so no tab
                    // message is printed.
                    case "tab": FTabs.SupportBundle.Visible = lArg == "show"; break;
                    case "optimize": SendToOptimize(); break;
                    case "criteria": FilterCriteria(); break;
                    case "message":
                        frmMessageViewModel lMessage = FContainer.GetExportedValue<frmMessageViewModel>();
                        lMessage.InvalidTraceSource = lArg;
                        // A source without a dot is reported as a trace table. For example,
                        // "Trace1" is one, while "db.Trace1" is not.
                        lMessage.IsTraceTableSource = !lArg.Contains(".");
                        FContainer.GetExportedValue<IDialogService>().ShowDialog(null, lMessage);
                        Console.WriteLine("  closed with {0}", lMessage.OpenCloseDataModel.WindowCloseResult);
                        break;
                    case "": break;
                    default: Console.WriteLine("  unknown: " + w[0]); break;
                }
            }
        }

        private static void RaiseException(string aText)
        {
            try
            {
                // The exception is thrown and caught so that it carries a stack trace when the log
                // service receives it.
                throw new InvalidOperationException(aText);
            }
            catch (Exception ex)
            {
                FContainer.GetExportedValue<IWpfLogMessageService>().HandleException(ex);
            }
            Console.WriteLine("  logging is {0}; log file {1}", TBaseLogMessage.WriteToLogFile ? "on" : "off", TBaseLogMessage.LogFilePath);
        }

        private static void SendToOptimize()
        {
            // Both commands only print, so the menus can be tried without a real target.
            DelegateCommand lRewrite = new DelegateCommand(() => Console.WriteLine("  the statement was sent to SQL rewrite"));
            DelegateCommand lPlanControl = new DelegateCommand(() => Console.WriteLine("  the statement was sent to plan control"));
            SendToOptimizeToolBarDataModel lToolBar = new SendToOptimizeToolBarDataModel(lRewrite, lPlanControl);
            SendToOptimzePopupMenuDataModel lPopup = new SendToOptimzePopupMenuDataModel(lRewrite, lPlanControl);
            bool lClosed = false;
            Ui.Dialog("optimize", "button | toolbar N | popup N | close", () =>
            {
                Console.WriteLine("  toolbar button: {0} ({1})", lToolBar.DisplayName, lToolBar.Hints);
                for (int i = 0; i < lToolBar.SubItemLinks.Count; i++) Console.WriteLine("    toolbar item {0}: {1}", i, lToolBar.SubItemLinks[i].DisplayName);
                Console.WriteLine("  popup menu: {0}", lPopup.DisplayName);
                for (int i = 0; i < lPopup.SubItemLinks.Count; i++) Console.WriteLine("    popup item {0}: {1}", i, lPopup.SubItemLinks[i].DisplayName);
            }, w =>
            {
                switch (w[0])
                {
                    case "button": Ui.Run(lToolBar, "CommandAction"); return true;
                    // A missing or non-numeric index throws, and Dialog reports it as "failed".
                    case "toolbar": Ui.Run(lToolBar.SubItemLinks[int.Parse(w[1])], "CommandAction"); return true;
                    case "popup": Ui.Run(lPopup.SubItemLinks[int.Parse(w[1])], "CommandAction"); return true;
                    case "close": lClosed = true; return true;
                    default: return false;
                }
            }, () => lClosed);
        }

        /// <summary>
        /// The refine bar: an action row whose add button adds a criterion row, each with its own
        /// remove button.
        /// </summary>
        private static void FilterCriteria()
        {
            FilterControlViewModel lFilter = FContainer.GetExportedValue<FilterControlViewModel>();
            ObservableCollection<FilterCriteriaDataModel> lRows = new ObservableCollection<FilterCriteriaDataModel>();
            // Holds the arguments of the latest "add". They are set just before the add command
            // runs, which reads them.
            string[] lNext = null;
            DelegateCommand lAdd = new DelegateCommand(() =>
            {
                // lRow is declared before it is assigned, so the remove command captures the
                // variable and removes its own row.
                FilterCriteriaDataModel lRow = null;
                // Fewer than three arguments make this throw, and Dialog reports it as "failed".
                lRow = new FilterCriteriaDataModel(lNext[0], lNext[1], lNext[2], new DelegateCommand(() => lRows.Remove(lRow)));
                lRows.Add(lRow);
            });
            // Row 0 is the action row. "add" always runs its add command.
            lRows.Add(new FilterCriteriaDataModel("Statement", lAdd));
            lFilter.ActualFilterCriteriaCollection = lRows;
            bool lClosed = false;
            Ui.Dialog("criteria", "add NAME TYPE VALUE | value N TEXT | remove N | close", () =>
            {
                for (int i = 0; i < lRows.Count; i++)
                {
                    FilterCriteriaDataModel r = lRows[i];
                    // The action row is told apart from the criterion rows by having an add
                    // command.
                    Console.WriteLine("  {0} {1}", i, r.AddFilterCriteiaCommand != null ? "action " + r.ActionName + " [add]" : r.OperatorName + " " + r.OperatorType + " " + r.OperatorValue + " [remove]");
                }
            }, w =>
            {
                // At most three parts, so a VALUE may contain spaces. For example, "add Name = a
                // b" gives Name, "=" and "a b".
                string[] lArgs = w.Length > 1 ? w[1].Split(new[] { ' ' }, 3) : new string[0];
                switch (w[0])
                {
                    case "add": lNext = lArgs; Ui.Run(lRows[0], "AddFilterCriteiaCommand"); return true;
                    case "value": lRows[int.Parse(lArgs[0])].OperatorValue = lArgs[1]; return true;
                    case "remove": Ui.Run(lRows[int.Parse(lArgs[0])], "RemoveFilterCriteriaCommand"); return true;
                    case "close": lClosed = true; return true;
                    default: return false;
                }
            }, () => lClosed);
        }
    }
}
