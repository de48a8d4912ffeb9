/*
 * Checks how the log message service handles exceptions, depending on the Support Bundle tab and
 * the user's answer. When the tab is hidden, the service asks a question; a yes logs the error,
 * shows and selects the tab and turns debug logging on, while a no turns logging off again. When
 * the tab is already visible, the error is shown and logged without asking, and
 * IgornExceptionHandle suppresses logging and display altogether. TestHost stands in for the
 * message box, the tabs and the log text.
 */
using System;
using Torritix.Tuning.Common.Applications.Services;
using Torritix.Tuning.Common.Business.DebugLog;
using Torritix.Tuning.SQLSvr.Applications.Common;
using Torritix.Tuning.SQLSvr.Business.Common;
using Torritix.Tuning.SQLSvr.ConnectionPoolWrapper;
using Xunit;

namespace Torritix.Tests
{
    public class LogMessageServiceTests
    {
        /// <summary>
        /// Throws and catches so the exception carries a real stack trace naming this method, as
        /// checked in the log below.
        /// </summary>
        private static Exception Thrown()
        {
            try
            {
                throw new InvalidOperationException("grid failed");
            }
            catch (Exception ex)
            {
                return ex;
            }
        }

        [Fact]
        public void AnExceptionWithTheSupportBundleHiddenAsksThenLogsAndShowsTheTab()
        {
            using (TestHost lHost = new TestHost())
            {
                int lUsage = 0;
                // Counts calls to the usage-statistic hook, which is expected to run once.
                TBaseLogMessage.OnOpenSupport_Usage_Statistic = () => lUsage++;
                // The host answers yes to the question.
                lHost.Messages.Answer = true;
                IWpfLogMessageService lService = lHost.Container.GetExportedValue<IWpfLogMessageService>();

                lService.HandleException(Thrown());

                string lQuestion = Assert.Single(lHost.Messages.Questions);
                Assert.Contains("grid failed", lQuestion);
                // The question shows the error text together with the Support Bundle prompt.
                Assert.Contains(rcCommon.SupportBundle_OPENLine1, lQuestion);
                Assert.True(lHost.Tabs.SupportBundle.Visible);
                Assert.Equal(LabModules.SupportBundle, Assert.Single(lHost.Tabs.Selected));
                Assert.Equal(1, lUsage);
                Assert.Contains("[Exception] Exception: grid failed", lHost.LogText);
                Assert.Contains("Thrown", lHost.LogText);
                // A yes turns on writing to the log file and debug mode.
                Assert.True(TBaseLogMessage.WriteToLogFile);
                Assert.True(lHost.Container.GetExportedValue<TWpfQSOI>().DebugOn);
            }
        }

        [Fact]
        public void DecliningTheSupportBundleTurnsLoggingOffAgain()
        {
            using (TestHost lHost = new TestHost())
            {
                // The host answers no to the question.
                lHost.Messages.Answer = false;
                lHost.Container.GetExportedValue<IWpfLogMessageService>().HandleException(Thrown());

                Assert.Single(lHost.Messages.Questions);
                Assert.False(lHost.Tabs.SupportBundle.Visible);
                Assert.Empty(lHost.Tabs.Selected);
                Assert.False(TBaseLogMessage.WriteToLogFile);
                Assert.False(lHost.Container.GetExportedValue<TWpfQSOI>().DebugOn);
                // The exception is still logged, but logging is off afterwards, so the later
                // "after" entry is not written.
                Assert.Contains("grid failed", lHost.LogText);
                TBaseLogMessage.SendLog(LogCategory.Info, "after");
                Assert.DoesNotContain("after", lHost.LogText);
            }
        }

        [Fact]
        public void WithTheSupportBundleOpenTheErrorIsShownWithoutAsking()
        {
            using (TestHost lHost = new TestHost())
            {
                lHost.Tabs.SupportBundle.Visible = true;
                // With the tab already visible, the error goes straight to an error message, and
                // the given stack text goes to the log.
                lHost.Container.GetExportedValue<IWpfLogMessageService>().HandleException("lost connection", "at Grid.Load()");

                Assert.Empty(lHost.Messages.Questions);
                Assert.Contains("lost connection", Assert.Single(lHost.Messages.Errors));
                Assert.Equal(LabModules.SupportBundle, Assert.Single(lHost.Tabs.Selected));
                Assert.Contains("at Grid.Load()", lHost.LogText);
                Assert.True(TBaseLogMessage.WriteToLogFile);
            }
        }

        [Fact]
        public void IgnoredExceptionsAreNeitherLoggedNorShown()
        {
            using (TestHost lHost = new TestHost())
            {
                // Set before the calls, this suppresses both the exception and the
                // message-with-stack overloads.
                TBaseLogMessage.IgornExceptionHandle = true;
                IWpfLogMessageService lService = lHost.Container.GetExportedValue<IWpfLogMessageService>();
                lService.HandleException(Thrown());
                lService.HandleException("lost connection", "stack");

                Assert.Empty(lHost.Messages.Questions);
                Assert.Empty(lHost.Messages.Errors);
                Assert.Equal("", lHost.LogText);
            }
        }
    }
}
