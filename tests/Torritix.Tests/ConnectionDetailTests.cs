/*
 * Checks the connection detail pane by opening the Connection Manager dialog of a TestHost and
 * running assertions inside it. InDetailPane resolves and initializes the controller from the
 * host's container, installs an OnDialog callback and then shows the dialog. The callback casts
 * the shown object to the manager view model and reaches the detail view model through the detail
 * view's DataContext. Each test's script therefore runs while the dialog is up. The tests cover
 * how the login fields react to the authentication mode, when Connect is enabled, and the Select
 * button with no saved profile.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using Torritix.Tuning.SQLSvr.Applications.Common.Controllers;
using Torritix.Tuning.SQLSvr.Applications.Common.ViewModels;
using Torritix.Tuning.SQLSvr.ConnectionPoolWrapper;
using Xunit;

namespace Torritix.Tests
{
    public class ConnectionDetailTests
    {
        /// <summary>
        /// Opens the Connection Manager on an empty store and runs the script in its detail pane.
        /// </summary>
        internal static void InDetailPane(TestHost aHost, System.Action<ConnectionManagerViewModel, ConnectionDetailViewModel> aScript)
        {
            ConnectionManagerController lController = aHost.Container.GetExportedValue<ConnectionManagerController>();
            lController.Initialize();
            // Set before ShowDialog, so the script sees the dialog that this call opens.
            aHost.OnDialog = o =>
            {
                ConnectionManagerViewModel lManager = (ConnectionManagerViewModel)o;
                // The detail view model is reached through the view; if ConnDetailView were some
                // other view type, the cast would throw.
                aScript(lManager, (ConnectionDetailViewModel)((DetailView)lManager.ConnDetailView).DataContext);
            };
            lController.ShowDialog(true);
        }

        [Fact]
        public void SwitchingAuthenticationKeepsTheSqlLoginAndConnectNeedsServerAndLogin()
        {
            using (TestHost lHost = new TestHost())
            {
                InDetailPane(lHost, (manager, detail) =>
                {
                    int lRequeries = 0;
                    // Counts how often Connect's enabled state is re-queried while the fields are
                    // edited.
                    manager.ConnectCommand.CanExecuteChanged += (s, e) => lRequeries++;
                    Assert.Equal(new[] { SQLSvrAuthMode.Windows, SQLSvrAuthMode.SQLSvr }, detail.ConnProfileAuthCollection.ToArray());
                    // A blank profile on an empty store cannot connect.
                    Assert.False(manager.ConnectCommand.CanExecute(null));

                    List<string> lChanged = new List<string>();
                    detail.CurrentConnProfile.PropertyChanged += (s, e) => lChanged.Add(e.PropertyName);
                    // Choosing SQL Server authentication must also raise IsSQLSvrLogin, so that
                    // anything bound to it sees the change.
                    detail.CurrentConnProfile.Authentication = SQLSvrAuthMode.SQLSvr;
                    Assert.True(detail.CurrentConnProfile.IsSQLSvrLogin);
                    Assert.Contains("IsSQLSvrLogin", lChanged);
                    detail.CurrentConnProfile.Server = "srv";
                    // A server alone is not enough; a login is also needed.
                    Assert.False(manager.ConnectCommand.CanExecute(null));
                    detail.CurrentConnProfile.Login = "sa";
                    detail.CurrentConnProfile.Password = "secret";
                    detail.CurrentConnProfile.SavePwd = true;
                    Assert.True(manager.ConnectCommand.CanExecute(null));

                    // Switching to Windows replaces the login with the current Windows account,
                    // clears the password and turns SavePwd off.
                    detail.CurrentConnProfile.Authentication = SQLSvrAuthMode.Windows;
                    Assert.Equal(WindowsIdentity.GetCurrent().Name, detail.CurrentConnProfile.Login);
                    Assert.Equal("", detail.CurrentConnProfile.Password);
                    Assert.False(detail.CurrentConnProfile.SavePwd);
                    Assert.Equal("Windows", detail.CurrentConnProfile.DisplayAuthentication);

                    // Switching back restores the SQL login, password and SavePwd from before, so
                    // they survive the round trip.
                    detail.CurrentConnProfile.Authentication = SQLSvrAuthMode.SQLSvr;
                    Assert.Equal("sa", detail.CurrentConnProfile.Login);
                    Assert.Equal("secret", detail.CurrentConnProfile.Password);
                    Assert.True(detail.CurrentConnProfile.SavePwd);
                    Assert.Equal("SQL Server", detail.CurrentConnProfile.DisplayAuthentication);

                    detail.CurrentConnProfile.Server = "";
                    Assert.False(manager.ConnectCommand.CanExecute(null));
                    // Only a lower bound is checked, one re-query per relevant edit, because the
                    // exact count is not pinned.
                    Assert.True(lRequeries >= 6);
                });
            }
        }

        [Fact]
        public void TheSelectButtonNeedsASavedProfile()
        {
            using (TestHost lHost = new TestHost())
            {
                InDetailPane(lHost, (manager, detail) =>
                {
                    // With no profile displayed, OK (the Select button) stays disabled.
                    Assert.Null(manager.DisplayedConnProfile);
                    Assert.False(manager.OpenCloseDataModel.OKCommand.CanExecute(null));
                    manager.OpenCloseDataModel.CancelCommand.Execute(null);
                    Assert.Equal(System.Windows.Visibility.Visible, manager.SelectButtonVisibility);
                });
            }
        }
    }
}
