/*
 * Checks the "send to optimize" toolbar and popup models, which offer a rewrite command and a plan
 * control command. Both models take their default from the shared
 * TParaComm.Instance.OptimizeWithDefault. The toolbar's main action runs the default command, and
 * its third link switches that shared default. The popup marks the default entry with "
 * (Default)". FSent records which command ran, in order; xUnit creates a new instance per test, so
 * it starts empty each time.
 */
using System.Collections.Generic;
using System.Waf.Applications;
using Torritix.Tuning.SQLSvr.Applications.Common;
using Torritix.Tuning.SQLSvr.Applications.Common.DataModels;
using Torritix.Tuning.SQLSvr.Business.Common;
using Xunit;

namespace Torritix.Tests
{
    public class SendToOptimizeTests
    {
        private readonly List<string> FSent = new List<string>();
        private readonly DelegateCommand FRewrite;
        private readonly DelegateCommand FPlanControl;

        public SendToOptimizeTests()
        {
            FRewrite = new DelegateCommand(() => FSent.Add("rewrite"));
            FPlanControl = new DelegateCommand(() => FSent.Add("plan control"));
        }

        [Fact]
        public void TheDefaultActionIsMarkedAndSetDefaultSwitchesIt()
        {
            // The host is kept alive around the test but is not referenced.
            using (new TestHost())
            {
                SendToOptimizeToolBarDataModel lToolBar = new SendToOptimizeToolBarDataModel(FRewrite, FPlanControl);
                SendToOptimzePopupMenuDataModel lPopup = new SendToOptimzePopupMenuDataModel(FRewrite, FPlanControl);

                // With the setting as this test finds it, rewrite is the default.
                Assert.Equal(rcCommon.SendToOptimizeSQLBySQLRewrite, lToolBar.DisplayName);
                Assert.Equal(rcCommon.SendToOptimizeSQLBySQLRewrite + " (Default)", lPopup.SubItemLinks[0].DisplayName);
                Assert.Equal(rcCommon.SendToOptimizeSQLByPlanControl, lPopup.SubItemLinks[1].DisplayName);
                Assert.Equal("Optimize", lPopup.DisplayName);
                // Two action links plus the set-default link.
                Assert.Equal(3, lToolBar.SubItemLinks.Count);
                Assert.Equal("Set default to " + rcCommon.SendToOptimizeSQLByPlanControl, lToolBar.SubItemLinks[2].DisplayName);
                // Runs the default action, which is rewrite.
                lToolBar.CommandAction.Execute(null);

                // Switches the shared default to plan control, and both models update their names.
                lToolBar.SubItemLinks[2].CommandAction.Execute(null);

                Assert.Equal("LabBaseline", TParaComm.Instance.OptimizeWithDefault);
                Assert.Equal(rcCommon.SendToOptimizeSQLByPlanControl, lToolBar.DisplayName);
                Assert.Equal("Set default to " + rcCommon.SendToOptimizeSQLBySQLRewrite, lToolBar.SubItemLinks[2].DisplayName);
                Assert.Equal(rcCommon.SendToOptimizeSQLBySQLRewrite, lPopup.SubItemLinks[0].DisplayName);
                Assert.Equal(rcCommon.SendToOptimizeSQLByPlanControl + " (Default)", lPopup.SubItemLinks[1].DisplayName);
                lToolBar.CommandAction.Execute(null);
                // The toolbar now runs plan control, while the popup's first entry still runs
                // rewrite.
                lPopup.SubItemLinks[0].CommandAction.Execute(null);

                // Switching again sets the default back.
                lToolBar.SubItemLinks[2].CommandAction.Execute(null);
                Assert.Equal("PM_SQLab", TParaComm.Instance.OptimizeWithDefault);
                Assert.Equal(rcCommon.SendToOptimizeSQLBySQLRewrite + " (Default)", lPopup.SubItemLinks[0].DisplayName);
                // The commands run in the order the actions were executed.
                Assert.Equal(new[] { "rewrite", "plan control", "rewrite" }, FSent);
            }
        }

        [Fact]
        public void AnUnknownDefaultMarksNothingAndSetDefaultLeavesIt()
        {
            using (new TestHost())
            {
                // A value that is neither known default.
                TParaComm.Instance.OptimizeWithDefault = "Other";
                SendToOptimizeToolBarDataModel lToolBar = new SendToOptimizeToolBarDataModel(FRewrite, FPlanControl);

                // With no default known, the toolbar has no main action and no link is marked.
                Assert.Null(lToolBar.CommandAction);
                Assert.Equal(rcCommon.SendToOptimizeSQLBySQLRewrite, lToolBar.SubItemLinks[0].DisplayName);
                Assert.Equal("Set default to ", lToolBar.SubItemLinks[2].DisplayName);
                // The set-default link names no target, and running it leaves the setting
                // unchanged.
                lToolBar.SubItemLinks[2].CommandAction.Execute(null);
                Assert.Equal("Other", TParaComm.Instance.OptimizeWithDefault);
            }
        }
    }
}
