/*
 * Drives the Connection Manager against real SQL Server instances: localhost,
 * SqlServerFixture.OldServer and SqlServerFixture.AzureServer. Connect fills the detail pane's
 * profile and executes ConnectCommand. Rows flattens the displayed profile's missing privileges
 * into "Module/Function" strings so a whole list can be compared. Restart empties
 * TConnectionManager's private static FPool through reflection, so the next dialog shows the saved
 * profiles with none connected. The tests check saving and selecting profiles, connection errors,
 * privilege lists for each server kind, removal, the saved password and the database list.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using Torritix.Tuning.SQLSvr.Applications.Common.Controllers;
using Torritix.Tuning.SQLSvr.Applications.Common.DataModels;
using Torritix.Tuning.SQLSvr.Applications.Common.ViewModels;
using Torritix.Tuning.SQLSvr.ConnectionPoolWrapper;
using Xunit;

namespace Torritix.Tests
{
    /// <summary>
    /// xUnit runs the tests in this collection one after another, never in parallel with each
    /// other.
    /// </summary>
    [Collection("SQL Server")]
    public class ConnectionManagerTests
    {
        /// <summary>
        /// The profile string expected for the tuner login on localhost; it holds no password.
        /// </summary>
        private const string Tuner = "Server=localhost;Authentication=SQL Server;User=tuner";

        private static void Connect(ConnectionManagerViewModel aManager, ConnectionDetailViewModel aDetail, string aServer, string aLogin, string aPassword, string aDatabase = "")
        {
            // Authentication is set first because switching mode rewrites Login and Password; if
            // it were set last, it would overwrite the values set below.
            aDetail.CurrentConnProfile.Authentication = SQLSvrAuthMode.SQLSvr;
            aDetail.CurrentConnProfile.Server = aServer;
            aDetail.CurrentConnProfile.Login = aLogin;
            aDetail.CurrentConnProfile.Password = aPassword;
            // The empty default leaves the database unset.
            aDetail.CurrentConnProfile.ConnectToDatabase = aDatabase;
            aManager.ConnectCommand.Execute(null);
        }

        private static string[] Rows(ConnectionManagerViewModel aManager)
        {
            // Throws NullReferenceException when no profile is displayed.
            return aManager.DisplayedConnProfile.PrivilegesDateMode.Privileges.Select(p => p.ModuleName + "/" + p.FunctionName).ToArray();
        }

        /// <summary>
        /// What a new process sees: the saved profiles, none of them connected.
        /// </summary>
        private static void Restart()
        {
            ((IDictionary)typeof(TConnectionManager).GetField("FPool", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
        }

        [Fact]
        public void OpeningTheManagerListsTheSavedProfilesAndSelectGivesTheChosenOne()
        {
            using (TestHost lHost = new TestHost())
            {
                ConnectionDetailTests.InDetailPane(lHost, (manager, detail) =>
                {
                    // Saves two profiles, which stay in the store after Restart.
                    Connect(manager, detail, "localhost", "tuner", "Tun3r!Pass", "Sales");
                    Connect(manager, detail, "localhost", "sa", "Adm1n!Pass");
                });
                Restart();

                ConnectionManagerController lController = lHost.Container.GetExportedValue<ConnectionManagerController>();
                // A fresh controller from the container reads the saved profiles again.
                lController.Initialize();
                lHost.OnDialog = o =>
                {
                    ConnectionManagerViewModel lManager = (ConnectionManagerViewModel)o;
                    ConnectionDetailViewModel lDetail = (ConnectionDetailViewModel)((DetailView)lManager.ConnDetailView).DataContext;
                    // ShowDialog(true) opens the dialog with the Select button visible.
                    Assert.Equal(Visibility.Visible, lManager.SelectButtonVisibility);
                    // The sa profile, connected last, comes first in the list.
                    Assert.Equal(new[] { "localhost (sa)", "localhost (tuner)" }, lManager.ConnProfileCollection.Select(p => p.ConnProfile.LookupDisplay));
                    // The first entry is displayed by default.
                    Assert.Same(lManager.ConnProfileCollection[0], lManager.DisplayedConnProfile);
                    Assert.Equal("Not Connected", lManager.DisplayedConnProfile.PrivilegesDateMode.DisplaylPrivileges);
                    Assert.Equal("Privilege_NotConnected", lManager.DisplayedConnProfile.PrivilegesDateMode.RtfPath);
                    // Both profiles share localhost, so the server list holds it only once.
                    Assert.Equal(new[] { "localhost" }, lDetail.ConnProfileServerCollection);

                    // Displaying another profile copies its login, database and mode into the
                    // detail pane.
                    lManager.DisplayedConnProfile = lManager.ConnProfileCollection[1];
                    Assert.Equal("tuner", lDetail.CurrentConnProfile.Login);
                    Assert.Equal("Sales", lDetail.CurrentConnProfile.ConnectToDatabase);
                    Assert.Equal(SQLSvrAuthMode.SQLSvr, lDetail.CurrentConnProfile.Authentication);
                    // OK is the Select action; it closes the dialog with true, which ShowDialog
                    // returns.
                    lManager.OpenCloseDataModel.OKCommand.Execute(null);
                };
                Assert.True(lController.ShowDialog(true));
                Assert.Equal("localhost (tuner)", lController.CurrentProfileCaption);
                // The selected profile string matches Tuner, with no database in it.
                Assert.Equal(Tuner, lController.SelectProfileString);

                // Opened with false, the dialog hides the Select button.
                lHost.OnDialog = o => Assert.Equal(Visibility.Collapsed, ((ConnectionManagerViewModel)o).SelectButtonVisibility);
                lController.ShowDialog(false);
                // Three dialogs in total: the first pane, the Select dialog and this one.
                Assert.Equal(3, lHost.ShownDialogs.Count(d => d == "ConnectionManagerViewModel"));
            }
        }

        [Fact]
        public void ConnectingSavesTheProfileAndAWrongPasswordShowsTheServersError()
        {
            using (TestHost lHost = new TestHost())
            {
                ConnectionDetailTests.InDetailPane(lHost, (manager, detail) =>
                {
                    // A wrong password shows the server's own error once and saves no profile.
                    Connect(manager, detail, "localhost", "tuner", "wrong");
                    Assert.Contains("Login failed for user 'tuner'.", Assert.Single(lHost.Messages.Errors));
                    Assert.Empty(manager.ConnProfileCollection);
                    // The busy flag is cleared again after a failed connect.
                    Assert.False(manager.IsWorking);

                    Connect(manager, detail, "localhost", "tuner", "Tun3r!Pass");
                    Assert.Single(lHost.Messages.Errors);
                    // A good connect saves the profile and displays it.
                    ConnectionProfileDataModel lProfile = Assert.Single(manager.ConnProfileCollection);
                    Assert.Same(lProfile, manager.DisplayedConnProfile);
                    Assert.Equal(Tuner, lProfile.ConnProfile.ProfileString);
                    Assert.Equal("LimitedUser", lProfile.PrivilegesDateMode.DisplaylPrivileges);
                    Assert.True((System.DateTime.Now - lProfile.LastConnectTime).TotalMinutes < 1);
                    // SavePwd is off, so the store keeps no password for the profile.
                    Assert.Equal("", TConnectionManager.GetPassword(Tuner));

                    // Reconnecting with the same server and login updates the saved profile
                    // instead of adding a second one.
                    Connect(manager, detail, "localhost", "tuner", "Tun3r!Pass", "Sales");
                    Assert.Equal("Sales", Assert.Single(manager.ConnProfileCollection).ConnectToDatabase);
                });
            }
        }

        [Fact]
        public void TheLimitedLoginsMissingPrivilegesAreListedByModule()
        {
            using (TestHost lHost = new TestHost())
            {
                ConnectionDetailTests.InDetailPane(lHost, (manager, detail) =>
                {
                    Connect(manager, detail, "localhost", "tuner", "Tun3r!Pass", "Sales");
                    // For tuner on localhost, the missing privileges are listed grouped by module.
                    ConnectionPrililegeDataModel lPrivileges = manager.DisplayedConnProfile.PrivilegesDateMode;
                    Assert.Equal(new[]
                    {
                        "Scan SQL/Create Temp Table",
                        "Optimize SQL/Execute SQL", "Optimize SQL/Run Result", "Optimize SQL/Create Temp Table", "Optimize SQL/Schema Information",
                        "Optimize SQL (SQL Rewrite Mode)/Advise Index", "Optimize SQL (Plan Control Mode)/Create Plan Guide",
                        "Optimize Indexes/Create Temp Table", "Optimize Indexes/Advise Index",
                        "Manage Plan Guide/Plan Guide", "Manage Plan Guide/Execute SQL", "Manage Plan Guide/Validate Plan Guide", "Manage Plan Guide/Change Plan Guide"
                    }, Rows(manager));
                    Assert.True(lPrivileges.ShowPrivGridAndSpliterEvenIsSysAdmin);
                    // The last row listed starts as the selected privilege, and RtfPath follows
                    // it.
                    Assert.Equal("Change Plan Guide", lPrivileges.SelectedPrivilege.FunctionName);
                    Assert.Equal("Privilege_ALTER", lPrivileges.RtfPath);

                    // Index 1 is the "Optimize SQL/Execute SQL" row.
                    lPrivileges.SelectedPrivilege = lPrivileges.Privileges[1];
                    Assert.Equal("EXECUTE privilege on sp_executesql procedure is needed", lPrivileges.SelectedPrivilege.PrivilegeStr);
                    Assert.Equal("Privilege_sp_executesql", lPrivileges.RtfPath);
                    // With no selection, RtfPath falls back to the empty string.
                    lPrivileges.SelectedPrivilege = null;
                    Assert.Equal("", lPrivileges.RtfPath);
                });
            }
        }

        [Fact]
        public void EachVersionCategoryGivesItsOwnRowsAndLayout()
        {
            using (TestHost lHost = new TestHost())
            {
                ConnectionDetailTests.InDetailPane(lHost, (manager, detail) =>
                {
                    // On localhost sa reports PowerUser with nothing missing, so the grid is
                    // hidden.
                    Connect(manager, detail, "localhost", "sa", "Adm1n!Pass");
                    Assert.Equal("PowerUser", manager.DisplayedConnProfile.PrivilegesDateMode.DisplaylPrivileges);
                    Assert.Empty(Rows(manager));
                    Assert.False(manager.DisplayedConnProfile.PrivilegesDateMode.ShowPrivGridAndSpliterEvenIsSysAdmin);
                    Assert.Equal("Privilege_PowerUser", manager.DisplayedConnProfile.PrivilegesDateMode.RtfPath);

                    // The same PowerUser on OldServer still lists rows, the ones its server
                    // version restricts.
                    Connect(manager, detail, SqlServerFixture.OldServer, "sa", "Adm1n!Pass");
                    Assert.Equal("PowerUser", manager.DisplayedConnProfile.PrivilegesDateMode.DisplaylPrivileges);
                    Assert.Equal(new[]
                    {
                        "Optimize SQL (SQL Rewrite Mode)/Virtual Index", "Optimize SQL (Plan Control Mode)/Create Plan Guide",
                        "Optimize Indexes/Virtual Index", "Manage Plan Guide/Plan Guide"
                    }, Rows(manager));
                    Assert.True(manager.DisplayedConnProfile.PrivilegesDateMode.ShowPrivGridAndSpliterEvenIsSysAdmin);
                    Assert.Equal("Privilege_Version_restriction", manager.DisplayedConnProfile.PrivilegesDateMode.RtfPath);

                    // The Azure server gives its own category and its own set of rows.
                    Connect(manager, detail, SqlServerFixture.AzureServer, "admin", "Azur3!Pass");
                    Assert.Equal("SQLAzureUser", manager.DisplayedConnProfile.PrivilegesDateMode.DisplaylPrivileges);
                    Assert.Equal(new[]
                    {
                        "Scan SQL/Query Temp Table", "Scan SQL/Create Temp Table",
                        "Optimize SQL/Query Temp Table", "Optimize SQL/Create Temp Table", "Optimize SQL (SQL Rewrite Mode)/Virtual Index",
                        "Optimize Indexes/View Plan Cache", "Optimize Indexes/Virtual Index",
                        "Find SQL/Plan Cache", "Manage Plan Guide/Validate Plan Guide"
                    }, Rows(manager));
                    Assert.True(manager.DisplayedConnProfile.PrivilegesDateMode.ShowPrivGridAndSpliterEvenIsSysAdmin);
                    // Each server and login pair is saved as its own profile.
                    Assert.Equal(3, manager.ConnProfileCollection.Count);
                });
            }
        }

        [Fact]
        public void SelectedProfilesAreRemovedAndOneTheStoreRefusesStays()
        {
            using (TestHost lHost = new TestHost())
            {
                ConnectionDetailTests.InDetailPane(lHost, (manager, detail) =>
                {
                    Connect(manager, detail, "localhost", "tuner", "Tun3r!Pass");
                    Connect(manager, detail, "localhost", "sa", "Adm1n!Pass");
                    Connect(manager, detail, SqlServerFixture.OldServer, "sa", "Adm1n!Pass");
                    // Takes the profile at index 2 out of the store directly, behind the manager's
                    // back; the call is expected to return DONE.
                    Assert.Equal(DONE, TConnectionManager.RemoveConnection(new ConnectionProfile(manager.ConnProfileCollection[2].ConnProfile)));

                    // Index 0 is removed, but the store refuses index 2, which it no longer holds,
                    // so that entry stays in the list.
                    manager.SelectedConnProfileIndexes = new List<int> { 0, 2 };
                    manager.RemoveSelectedConnProfileCommand.Execute(null);
                    Assert.Equal(new[] { "localhost (sa)", "localhost (tuner)" }, manager.ConnProfileCollection.Select(p => p.ConnProfile.LookupDisplay));

                    // The second pass again removes what the store holds and keeps tuner, which
                    // the store already dropped.
                    manager.SelectedConnProfileIndexes = new List<int> { 0, 1 };
                    manager.RemoveSelectedConnProfileCommand.Execute(null);
                    Assert.Equal("localhost (tuner)", Assert.Single(manager.ConnProfileCollection).ConnProfile.LookupDisplay);
                });
                // A new dialog reads the store, which is now empty.
                ConnectionDetailTests.InDetailPane(lHost, (manager, detail) => Assert.Empty(manager.ConnProfileCollection));
            }
        }

        /// <summary>
        /// The result code expected from RemoveConnection when it succeeds.
        /// </summary>
        private const int DONE = 0;

        [Fact]
        public void SavePasswordKeepsOrDropsThePasswordOfTheProfileItIsSetOn()
        {
            using (TestHost lHost = new TestHost())
            {
                ConnectionDetailTests.InDetailPane(lHost, (manager, detail) =>
                {
                    Connect(manager, detail, "localhost", "tuner", "Tun3r!Pass");
                    // Setting SavePwd on the displayed profile writes its password to the store
                    // and is mirrored in the detail pane.
                    manager.DisplayedConnProfile.SavePwd = true;
                    Assert.Equal("Tun3r!Pass", TConnectionManager.GetPassword(Tuner));
                    Assert.True(detail.CurrentConnProfile.SavePwd);
                });
                Restart();
                // After Restart the saved password is loaded back into the detail pane.
                ConnectionDetailTests.InDetailPane(lHost, (manager, detail) =>
                {
                    Assert.True(manager.DisplayedConnProfile.SavePwd);
                    Assert.Equal("Tun3r!Pass", detail.CurrentConnProfile.Password);
                    // Clearing SavePwd removes the stored password without raising an error.
                    manager.DisplayedConnProfile.SavePwd = false;
                    Assert.Equal("", TConnectionManager.GetPassword(Tuner));
                    Assert.False(detail.CurrentConnProfile.SavePwd);
                    Assert.Empty(lHost.Messages.Errors);
                });
                ConnectionDetailTests.InDetailPane(lHost, (manager, detail) =>
                {
                    Connect(manager, detail, "localhost", "tuner", "Tun3r!Pass");
                    Connect(manager, detail, "localhost", "analyst", "Analy5t!Pass");
                    ConnectionProfileDataModel lTuner = manager.ConnProfileCollection.Single(p => p.Login == "tuner");
                    // analyst, connected last, is displayed, and tuner is not.
                    Assert.NotSame(lTuner, manager.DisplayedConnProfile);
                    // SavePwd acts on the profile it is set on, not on the displayed one.
                    lTuner.SavePwd = true;
                    Assert.Equal("Tun3r!Pass", TConnectionManager.GetPassword(Tuner));
                    Assert.False(manager.DisplayedConnProfile.SavePwd);
                });
            }
        }

        [Fact]
        public void TheDatabaseListComesFromTheServerAndAnUnreachableServerShowsItsError()
        {
            using (TestHost lHost = new TestHost())
            {
                ConnectionDetailTests.InDetailPane(lHost, (manager, detail) =>
                {
                    detail.CurrentConnProfile.Authentication = SQLSvrAuthMode.SQLSvr;
                    detail.CurrentConnProfile.Server = "localhost";
                    detail.CurrentConnProfile.Login = "tuner";
                    detail.CurrentConnProfile.Password = "Tun3r!Pass";
                    // The database list is read from the server using the credentials in the pane.
                    detail.GetDatabaseListCommand.Execute(null);
                    Assert.Equal(new[] { "Inventory", "master", "model", "msdb", "Sales", "tempdb" }, detail.CurrentConnProfile.ContainDatabaseList);
                    Assert.False(detail.IsWorking);

                    detail.CurrentConnProfile.Password = "wrong";
                    // A failed lookup empties the list and shows the login error once.
                    detail.GetDatabaseListCommand.Execute(null);
                    Assert.Empty(detail.CurrentConnProfile.ContainDatabaseList);
                    Assert.Contains("Login failed for user 'tuner'.", Assert.Single(lHost.Messages.Errors));

                    detail.CurrentConnProfile.Server = "no-such-server.invalid";
                    // An unreachable server adds a second error and leaves the list empty.
                    detail.GetDatabaseListCommand.Execute(null);
                    Assert.Equal(2, lHost.Messages.Errors.Count);
                    Assert.Empty(detail.CurrentConnProfile.ContainDatabaseList);
                });
            }
        }
    }
}
