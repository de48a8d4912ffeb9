/*
 * Tests the server browser through the TestHost, starting it from the connection detail pane.
 * InBrowser registers a script for the browser view and then runs the pane's browser command, so
 * each script runs while the modal browser is shown and can pick a server back into the pane.
 * Searches end off the test thread, so the helpers poll the browser's state or wait on
 * PropertyChanged. Every read of the view models and every command runs under
 * SynchronizationService.UI, the lock that plays the UI thread. The tests cover listing and
 * picking a server, the filter dialog, the name filter, aborting a search and a missing primary
 * domain.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using Torritix.Tuning.SQLSvr.Applications.Common;
using Torritix.Tuning.SQLSvr.Applications.Common.DataModels;
using Torritix.Tuning.SQLSvr.Applications.Common.ViewModels;
using Xunit;

namespace Torritix.Tests
{
    /// <summary>
    /// The server browser as the detail pane starts it, over the browse list shipped in stubs/.
    /// </summary>
    [Collection("SQL Server")]
    public class ServerBrowserTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so these variables are set again before each
        /// one; this matters because the last test clears USERDOMAIN. TORRITIX_BROWSE_LIST points
        /// at the browse-list.txt copied next to the test assembly.
        /// </summary>
        public ServerBrowserTests()
        {
            Environment.SetEnvironmentVariable("USERDOMAIN", "WORKGROUP");
            Environment.SetEnvironmentVariable("TORRITIX_BROWSE_LIST", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "browse-list.txt"));
        }

        /// <summary>
        /// Opens the browser from the detail pane and runs the script while it is shown.
        /// </summary>
        private static void InBrowser(TestHost aHost, Action<ServerBrowserViewModel, BrowserView, ConnectionDetailViewModel> aScript)
        {
            ConnectionDetailTests.InDetailPane(aHost, (manager, detail) =>
            {
                // This has to be set before the command runs, because BrowserView.ShowDialog calls
                // OnBrowser synchronously: the script runs inside Execute while the dialog counts
                // as shown.
                aHost.OnBrowser = view => aScript((ServerBrowserViewModel)view.DataContext, view, detail);
                detail.ServerBrowserCommand.Execute(null);
            });
        }

        /// <summary>
        /// Waits, outside the UI lock, until the search has ended.
        /// </summary>
        private static void WaitForSearch(ServerBrowserViewModel aBrowser)
        {
            // This allows 400 checks 50 ms apart, about 20 seconds, the same limit Refresh uses.
            // The lock is released before each sleep so that search results delivered through
            // SynchronizationService.Invoke, which needs the same lock, can land. The search
            // counts as ended only when the button caption is back to the refresh text and the
            // progress bar is hidden.
            for (int i = 0; i < 400; i++)
            {
                lock (SynchronizationService.UI)
                {
                    if (aBrowser.RefleshBtnCaption == rcCommon.ServerBroswerRefreshButtonText && !aBrowser.ProgressBarVisible)
                    {
                        return;
                    }
                }
                Thread.Sleep(50);
            }
            throw new TimeoutException("the server search did not end");
        }

        /// <summary>
        /// Presses Refresh and waits until the new search has ended.
        /// </summary>
        private static void Refresh(ServerBrowserViewModel aBrowser)
        {
            // Any running search must end first: while the caption shows the abort text, this same
            // command stops the search (see AbortStopsTheSearch) instead of starting a new one.
            WaitForSearch(aBrowser);
            using (ManualResetEvent lEnded = new ManualResetEvent(false))
            {
                // The handler is subscribed before the command runs so the completion status
                // cannot be missed. It checks the value as well as the name because StatusBarValue
                // can change more than once during a search.
                PropertyChangedEventHandler lHandler = (s, e) =>
                {
                    if (e.PropertyName == "StatusBarValue" && aBrowser.StatusBarValue == rcCommon.ServerBrowserCompleteStatus)
                    {
                        lEnded.Set();
                    }
                };
                aBrowser.PropertyChanged += lHandler;
                lock (SynchronizationService.UI)
                {
                    aBrowser.RefleshServerBrowserCommand.Execute(null);
                }
                // This waits outside the lock, so the search can still take the lock to report its
                // progress.
                Assert.True(lEnded.WaitOne(20000), "the server search did not end");
                aBrowser.PropertyChanged -= lHandler;
            }
        }

        private static string[] Visible(ServerBrowserViewModel aBrowser)
        {
            // C# lock is re-entrant on one thread, so callers already holding the UI lock (as the
            // tests do) can use this helper.
            lock (SynchronizationService.UI)
            {
                return aBrowser.VisibleServerBrowserDataModels.Select(s => s.ServerName).ToArray();
            }
        }

        [Fact]
        public void TheBrowserListsTheDomainsSqlServersAndHandsAPickedOneToTheDetailPane()
        {
            using (TestHost lHost = new TestHost())
            {
                InBrowser(lHost, (browser, view, detail) =>
                {
                    // The browse list has two servers, but ARCHIVE-SQL has no IP address, so only
                    // localhost is visible and ActiveSerives counts that one row.
                    Refresh(browser);
                    lock (SynchronizationService.UI)
                    {
                        Assert.Equal("None", browser.DomainName);
                        Assert.Equal("None", browser.IPAddressRange);
                        Assert.Equal(new[] { "ARCHIVE-SQL", "localhost" }, browser.ServerBrowserDataModels.Select(s => s.ServerName));
                        Assert.Equal(new[] { "localhost" }, Visible(browser));
                        Assert.Equal("1 rows", browser.ActiveSerives);
                        Assert.Equal("127.0.0.1", browser.VisibleServerBrowserDataModels[0].IPAddress);
                        Assert.Equal("15.0.2000.5", browser.VisibleServerBrowserDataModels[0].Version);
                        Assert.Equal("SQL Server stand-in on this machine", browser.VisibleServerBrowserDataModels[0].Description);
                        Assert.Equal("WORKGROUP", browser.VisibleServerBrowserDataModels[0].DomainName);
                        Assert.Equal(rcCommon.ServerBrowserCompleteStatus, browser.StatusBarValue);
                        // Select stays inactive until a server is selected; running the update
                        // command then closes the view and adds the name to the detail pane's
                        // server list.
                        Assert.False(browser.SelectBtnActive);

                        browser.SelectedServer = browser.VisibleServerBrowserDataModels[0];
                        Assert.True(browser.SelectBtnActive);
                        browser.UpdateConnectionProfilerCommand.Execute(null);
                    }
                    // Closed is only set by BrowserView.CloseDialog, so this proves the command
                    // closed the dialog.
                    Assert.True(view.Closed);
                    Assert.Contains("localhost", detail.ConnProfileServerCollection);
                });
                // Reopened on the cached results, the first server the list shows starts selected.
                InBrowser(lHost, (browser, view, detail) =>
                {
                    lock (SynchronizationService.UI)
                    {
                        Assert.Equal("localhost", browser.SelectedServer.ServerName);
                        Assert.True(browser.SelectBtnActive);
                        browser.UpdateConnectionProfilerCommand.Execute(null);
                    }
                    Assert.Contains("localhost", detail.ConnProfileServerCollection);
                    Assert.DoesNotContain("ARCHIVE-SQL", detail.ConnProfileServerCollection);
                });
                // ShownDialogs gets one "browser" entry per ShowDialog call.
                Assert.Contains("browser", lHost.ShownDialogs);
            }
        }

        private static void Filter(TestHost aHost, ServerBrowserViewModel aBrowser, string aDomain, string aStartIP, string aEndIP)
        {
            // Set before CriteriaClickCommand runs, because FilterDialogView.ShowDialog calls
            // OnFilter synchronously and the script runs inside that call. A null argument clears
            // the matching check box. The filter must offer only "None" as a domain and start on
            // the browser's current domain.
            aHost.OnFilter = view =>
            {
                ServerFilterViewModel lFilter = (ServerFilterViewModel)view.DataContext;
                Assert.Equal(new[] { "None" }, lFilter.DomainNameList);
                Assert.Equal(aBrowser.DomainName, lFilter.DomainName);
                lFilter.DomainCheck = aDomain != null;
                lFilter.DomainName = aDomain;
                lFilter.IPAdressCheck = aStartIP != null;
                lFilter.IPStart = aStartIP;
                lFilter.IPEnd = aEndIP;
                lFilter.UpdateServerBrowserCommand.Execute(null);
            };
            lock (SynchronizationService.UI)
            {
                aBrowser.CriteriaClickCommand.Execute(null);
            }
        }

        [Fact]
        public void TheFilterDialogAppliesItsDomainAndAddressRange()
        {
            using (TestHost lHost = new TestHost())
            {
                InBrowser(lHost, (browser, view, detail) =>
                {
                    Refresh(browser);
                    Filter(lHost, browser, "workgroup", "127.0.0.10", "127.0.0.1");
                    Assert.Equal("workgroup", browser.DomainName);
                    Assert.Equal("127.0.0.1to127.0.0.10", browser.IPAddressRange);
                    Assert.Equal(new[] { "localhost" }, Visible(browser));

                    Filter(lHost, browser, "workgroup", "10.0.0.1", "10.0.0.9");
                    Assert.Empty(Visible(browser));
                    Assert.Equal("0 rows", browser.ActiveSerives);

                    // With no address range the browser shows "None". The rows from the WORKGROUP
                    // search stay hidden under LAB until a new search runs, and that search finds
                    // one LAB server named by its address, with an empty Version.
                    Filter(lHost, browser, "LAB", null, null);
                    Assert.Equal("None", browser.IPAddressRange);
                    Assert.Empty(Visible(browser));
                    Refresh(browser);
                    Assert.Equal(new[] { "127.0.0.2" }, Visible(browser));
                    Assert.Equal("LAB", browser.VisibleServerBrowserDataModels[0].DomainName);
                    Assert.Equal("", browser.VisibleServerBrowserDataModels[0].Version);

                    Filter(lHost, browser, null, null, null);
                    Assert.Equal("None", browser.DomainName);
                });
                // Four Filter calls, so four "filter" entries.
                Assert.Equal(4, lHost.ShownDialogs.Count(d => d == "filter"));
            }
        }

        [Fact]
        public void TheNameFilterMatchesPartsOfNamesAndAServerWithoutAddressStaysHidden()
        {
            using (TestHost lHost = new TestHost())
            {
                InBrowser(lHost, (browser, view, detail) =>
                {
                    Refresh(browser);
                    lock (SynchronizationService.UI)
                    {
                        // This server's address is empty; the checks below show it stays hidden
                        // even when the name filter matches it.
                        Assert.Equal("", browser.ServerBrowserDataModels.Single(s => s.ServerName == "ARCHIVE-SQL").IPAddress);
                        // "HOST" matches inside "localhost" although the case differs.
                        browser.NameFilter = "HOST";
                        Assert.Equal(new[] { "localhost" }, Visible(browser));
                        browser.NameFilter = "archive";
                        Assert.Empty(Visible(browser));
                        browser.NameFilter = "";
                        Assert.Equal("1 rows", browser.ActiveSerives);

                        // Replacing the whole collection and calling UpdateVisibleRowsCount shows
                        // a row whose IsVisible is already true, even though it has no address.
                        ServerBrowserDataModel lNew = new ServerBrowserDataModel { ServerName = "NEW-SQL", IsVisible = true };
                        browser.ServerBrowserDataModels = new ObservableCollection<ServerBrowserDataModel> { lNew };
                        browser.UpdateVisibleRowsCount();
                        Assert.Equal(new[] { "NEW-SQL" }, Visible(browser));
                    }
                });
            }
        }

        [Fact]
        public void AbortStopsTheSearch()
        {
            using (TestHost lHost = new TestHost())
            {
                InBrowser(lHost, (browser, view, detail) =>
                {
                    WaitForSearch(browser);
                    lock (SynchronizationService.UI)
                    {
                        browser.RefleshServerBrowserCommand.Execute(null);
                    }
                    // This polls every millisecond until the search shows the abort caption, so
                    // the second Execute below lands while the search is running.
                    while (true)
                    {
                        lock (SynchronizationService.UI)
                        {
                            if (browser.RefleshBtnCaption == rcCommon.ServerBroswerAbortButtonText)
                            {
                                browser.RefleshServerBrowserCommand.Execute(null);
                                // These hold right after the abort, under the same lock, without
                                // waiting for the search to unwind.
                                Assert.Equal(rcCommon.ServerBroswerRefreshButtonText, browser.RefleshBtnCaption);
                                Assert.Equal(rcCommon.ServerBrowserCompleteStatus, browser.StatusBarValue);
                                Assert.False(browser.ProgressBarVisible);
                                break;
                            }
                        }
                        Thread.Sleep(1);
                    }
                    // The pause gives late search results time to arrive; the check that follows
                    // requires that no version was filled in after the abort.
                    Thread.Sleep(1500);
                    lock (SynchronizationService.UI)
                    {
                        Assert.True(browser.ServerBrowserDataModels.All(s => s.Version == ""));
                    }
                });
            }
        }

        [Fact]
        public void WithoutAPrimaryDomainTheBrowserOpensAndFindsNothing()
        {
            using (TestHost lHost = new TestHost())
            {
                // This clears the variable the constructor set; the next test's constructor sets
                // it again.
                Environment.SetEnvironmentVariable("USERDOMAIN", null);
                InBrowser(lHost, (browser, view, detail) =>
                {
                    Refresh(browser);
                    Assert.Empty(Visible(browser));
                });
                Assert.Contains("browser", lHost.ShownDialogs);
            }
        }
    }
}
