/*
 * Drives a connection-detail form: it takes a lazily created view model from the composition
 * container, wires up its server-browser and database-list commands, and keeps the view model's
 * current profile and a backup copy in step. The host calls Initialize with its view and a
 * command-refresh callback, then calls UpdateConnectionDetail to load a profile or start a blank
 * one. Edits to the profile come back through a weak PropertyChanged listener, which swaps
 * credentials when the authentication mode changes and runs the callback. Database names are read
 * with SqlClient and cached in a static dictionary shared by every instance. Shutdown releases the
 * view model, so members that use it must not be called afterwards.
 */
using Torritix.Tuning.Common.Applications.Interfaces;
using Torritix.Tuning.SQLSvr.Applications.Common.DataModels;
using Torritix.Tuning.SQLSvr.Applications.Common.ViewModels;
using Torritix.Tuning.SQLSvr.ConnectionPoolWrapper;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition;
using System.Data.SqlClient;
using System.Linq;
using System.Security.Principal;
using System.Text;
using System.Waf.Applications;

namespace Torritix.Tuning.SQLSvr.Applications.Common.Controllers
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    class ConnectionDetailController : Controller
    {
        /// <summary>
        /// Kept so the view-model export can be released in Shutdown and passed on to each
        /// ServerBrowserController.
        /// </summary>
        private readonly CompositionContainer FContainer;
        /// <summary>
        /// GetExport returns a Lazy, so the view model is created on the first access to Value, not
        /// in the constructor.
        /// </summary>
        private Lazy<ConnectionDetailViewModel> FConnectionDetailViewModel;
        private readonly Lazy<IShowMessageService> FShowMessageService;
        /// <summary>
        /// Owner view used as the parent of the server-browser dialog and of error messages; it is
        /// null until Initialize runs.
        /// </summary>
        private object FConnectionManagerView;

        /// <summary>
        /// Set by Initialize and called from the PropertyChanged handler, so Initialize must run
        /// before any profile property changes.
        /// </summary>
        private Action FUpdateCommand;

        [ImportingConstructor]
        public ConnectionDetailController(CompositionContainer aContainer)
        {
            FContainer = aContainer;
            FConnectionDetailViewModel = aContainer.GetExport<ConnectionDetailViewModel>();
            FShowMessageService = aContainer.GetExport<IShowMessageService>();
        }

        public Object GetDetailView()
        {
            return FConnectionDetailViewModel.Value.View;
        }

        public void Initialize(Object aView, Action UpdateCommand)
        {
            FUpdateCommand = UpdateCommand;
            this.FConnectionManagerView = aView;

            // The commands are assigned here rather than in the constructor, so the view's buttons
            // do nothing until Initialize is called.
            this.FConnectionDetailViewModel.Value.ServerBrowserCommand = new DelegateCommand(PerformServerBrowser);
            this.FConnectionDetailViewModel.Value.GetDatabaseListCommand = new DelegateCommand(PerformGetDatabaseList);

            FConnectionDetailViewModel.Value.ConnProfileAuthCollection.Add(SQLSvrAuthMode.Windows);
            FConnectionDetailViewModel.Value.ConnProfileAuthCollection.Add(SQLSvrAuthMode.SQLSvr);

        }

        public void Shutdown()
        {
            // After this the field is null, and any later call that reads
            // FConnectionDetailViewModel.Value throws NullReferenceException.
            FContainer.ReleaseExport<ConnectionDetailViewModel>(FConnectionDetailViewModel);
            FConnectionDetailViewModel = null;
        }

        /// <summary>
        /// Static, so the cache is shared by every controller instance, even though each export of
        /// this class is a separate instance.
        /// </summary>
        private static Dictionary<string, List<string>> DBLists = new Dictionary<string, List<string>>(0);

        private void InitializeDatabaseList()
        {
            this.FConnectionDetailViewModel.Value.CurrentConnProfile.ContainDatabaseList.Clear();

            string lTmpKey = this.FConnectionDetailViewModel.Value.CurrentConnProfile.Server +
                             FConnectionDetailViewModel.Value.CurrentConnProfile.Authentication +
                             FConnectionDetailViewModel.Value.CurrentConnProfile.Login +
                             FConnectionDetailViewModel.Value.CurrentConnProfile.Password;

            // On a cache hit the names are copied from the stored list, and the server is not
            // contacted.
            if (DBLists.ContainsKey(lTmpKey))
            {
                foreach (string lTmpDB in DBLists[lTmpKey])
                {
                    FConnectionDetailViewModel.Value.CurrentConnProfile.ContainDatabaseList.Add(lTmpDB);
                }
                return;
            }

            string lTmpErrorMsg = "";
            // The error message starts as "" and is changed only by GetDatabaseList, so ""
            // afterwards means no exception was caught.
            List<string> lDBList = this.GetDatabaseList(ref lTmpErrorMsg);
            // An empty or failed result is not cached, so the lookup is tried again on the next
            // request. Only a non-empty list read without error is stored.
            if (lDBList.Count > 0)
            {
                foreach (string lTmpDB in lDBList)
                {
                    this.FConnectionDetailViewModel.Value.CurrentConnProfile.ContainDatabaseList.Add(lTmpDB);
                }
                if (lTmpErrorMsg == "")
                    DBLists.Add(lTmpKey, lDBList);
            }
            

            // An error message is set only by the catch block in GetDatabaseList; the names read
            // before the failure are still shown.
            if (lTmpErrorMsg != "")
            {
                FShowMessageService.Value.ShowError(this.FConnectionManagerView, "Error", lTmpErrorMsg); 
            }
        }

        /// <summary>
        /// Returns the names read so far even when connecting or querying fails; the exception text
        /// is passed back through aErrorMsg instead of being thrown.
        /// </summary>
        private List<string> GetDatabaseList(ref string aErrorMsg)
        {

            String lTmpRetrieveDbListSQL = "select db.name from master..sysdatabases AS db order by name";
            String lTmpRetrieveDbListSQL2005 = "select name from sys.databases order by name";
            List<string> lTmpDbNameList = new List<string>();
            SqlConnectionStringBuilder ConnectionString = new SqlConnectionStringBuilder();
            ConnectionString.ApplicationName = "Quest SQL Optimizer for SQL Server";
            // The form's server text is used as the data source as it is, with no database named,
            // so the login's default database is used.
            ConnectionString.DataSource = FConnectionDetailViewModel.Value.CurrentConnProfile.Server;

            // Windows mode uses integrated security with the process's own identity, so the Login
            // field is not sent in that mode.
            if (FConnectionDetailViewModel.Value.CurrentConnProfile.Authentication == SQLSvrAuthMode.Windows)
                ConnectionString.IntegratedSecurity = true;
            else
            {
                ConnectionString.UserID = FConnectionDetailViewModel.Value.CurrentConnProfile.Login;
                ConnectionString.Password = FConnectionDetailViewModel.Value.CurrentConnProfile.Password;
            }
            // For a server name containing this host suffix, the connection must be encrypted and
            // the server certificate checked.
            if (FConnectionDetailViewModel.Value.CurrentConnProfile.Server.ToLower().IndexOf("database.windows.net") >= 0)
            {
                ConnectionString.Encrypt = true;
                ConnectionString.TrustServerCertificate = false;
            }
            try
            {
                using (SqlConnection conn = new SqlConnection(ConnectionString.ToString()))
                {
                    conn.Open();
                    try
                    {
                        // The major version is the text before the first dot. For example,
                        // "10.50.1600" gives 10 and "8.00.2039" gives 8. A string with no dot
                        // gives IndexOf -1, so Substring throws, and the outer catch turns that
                        // into an error message.
                        int serverMajorVersion = Int32.Parse(conn.ServerVersion.Substring(0, conn.ServerVersion.IndexOf('.')));
                        using (SqlCommand cmdGetDbList = new SqlCommand())
                        {
                            cmdGetDbList.Connection = conn;
                            // Versions above 8 are queried through sys.databases; version 8 and
                            // below use master..sysdatabases.
                            if (serverMajorVersion > 8)
                                cmdGetDbList.CommandText = lTmpRetrieveDbListSQL2005;
                            else
                                cmdGetDbList.CommandText = lTmpRetrieveDbListSQL;
                            // CommandTimeout is in seconds.
                            cmdGetDbList.CommandTimeout = 60;
                            using (SqlDataReader Reader = cmdGetDbList.ExecuteReader())
                            {
                                while (Reader.Read())
                                {
                                    lTmpDbNameList.Add(Reader.GetString(0));
                                }
                            }
                        }
                    }
                    finally
                    {
                        // The using block also disposes the connection; the inner finally closes
                        // it as soon as the query ends or fails.
                        conn.Close();
                    }
                }
            }
            catch (Exception e)
            {
                // Only the message is kept, and any names added before the failure stay in the
                // returned list.
                aErrorMsg = e.Message;
            }
            return lTmpDbNameList;
        }

        private void PerformGetDatabaseList()
        {
            try
            {
                // The finally block resets IsWorking even if InitializeDatabaseList throws, so the
                // form's busy state is cleared either way.
                FConnectionDetailViewModel.Value.IsWorking = true;
                this.InitializeDatabaseList();
            }
            finally
            {
                FConnectionDetailViewModel.Value.IsWorking = false;
            }
        }

        public ConnectionProfileDataModel GetDetailCurrentConnProfileDataModel()
        {
            // The caller gets the result of Clone rather than the instance the form edits.
            return this.FConnectionDetailViewModel.Value.CurrentConnProfile.Clone() as ConnectionProfileDataModel;
        }

        public void UpdateConnectionDetailSavePin(Boolean aIsSave)
        {
            this.FConnectionDetailViewModel.Value.CurrentConnProfile.SavePwd = aIsSave;
        }

        public void UpdateConnectionDetail(ConnectionProfileDataModel aConnectionDataModel)
        {
            if (aConnectionDataModel == null)
            {
                // With null input, a blank profile is created and its clone becomes the backup, so
                // switching modes has a starting point.
                this.FConnectionDetailViewModel.Value.CurrentConnProfile = new ConnectionProfileDataModel(new ConnectionProfile());
                this.FConnectionDetailViewModel.Value.ConnProfileBackup = this.FConnectionDetailViewModel.Value.CurrentConnProfile.Clone() as ConnectionProfileDataModel;
            }
            else
            {
                // The incoming model is cloned, so edits in the form are made on a separate
                // object; the backup is a second clone.
                ConnectionProfileDataModel lConnectionProfileDataModel = aConnectionDataModel.Clone() as ConnectionProfileDataModel;
                ConnectionProfileDataModel lConnectionProfileDataModel_Backup = lConnectionProfileDataModel.Clone() as ConnectionProfileDataModel;

                // Pin is set after cloning, so both the current profile and the backup get the
                // same value from TConnectionManager.GetPassword.
                lConnectionProfileDataModel.ConnProfile.Pin = TConnectionManager.GetPassword(lConnectionProfileDataModel.ConnProfile.ProfileString);
                lConnectionProfileDataModel_Backup.ConnProfile.Pin = lConnectionProfileDataModel.ConnProfile.Pin;
                this.FConnectionDetailViewModel.Value.CurrentConnProfile = lConnectionProfileDataModel;
                this.FConnectionDetailViewModel.Value.ConnProfileBackup = lConnectionProfileDataModel_Backup;
            }

            // The listener is attached to whichever profile is current after this call, which is
            // how later edits reach FConnDetailDataModel_PropertyChanged.
            base.AddWeakEventListener(this.FConnectionDetailViewModel.Value.CurrentConnProfile, new PropertyChangedEventHandler(FConnDetailDataModel_PropertyChanged));
        }

        private void PerformServerBrowser()
        {
            // A new browser controller is made on each click; it calls back
            // UpdateConnectionDetailPage with the server the user picks.
            ServerBrowserController lServerBrowserController = new ServerBrowserController(this.FContainer);
            lServerBrowserController.ShowDialog(FConnectionManagerView, UpdateConnectionDetailPage);
        }

        public void AddProfileToViewDetail(ObservableCollection<ConnectionProfileDataModel> aConnProfileList)
        {
            // Only server names not already in the collection are added, so each name appears once
            // even when several profiles share a server.
            foreach (ConnectionProfileDataModel profile in aConnProfileList)
            {
                if (!this.FConnectionDetailViewModel.Value.ConnProfileServerCollection.Contains(profile.Server))
                {
                    this.FConnectionDetailViewModel.Value.ConnProfileServerCollection.Add(profile.Server);
                }
            }
        }

        /// <summary>
        /// Both known modes require a non-empty Server and Login; a null profile or any other mode
        /// value gives false.
        /// </summary>
        public Boolean CanExecuteConnect()
        {
            if (this.FConnectionDetailViewModel.Value.CurrentConnProfile == null)
                return false;

            if (FConnectionDetailViewModel.Value.CurrentConnProfile.Authentication == SQLSvrAuthMode.Windows)
            {
                return (!string.IsNullOrEmpty(this.FConnectionDetailViewModel.Value.CurrentConnProfile.Server)
                    && !string.IsNullOrEmpty(this.FConnectionDetailViewModel.Value.CurrentConnProfile.Login));
            }
            else if (FConnectionDetailViewModel.Value.CurrentConnProfile.Authentication == SQLSvrAuthMode.SQLSvr)
            {
                return (!string.IsNullOrEmpty(this.FConnectionDetailViewModel.Value.CurrentConnProfile.Server)
                    && !string.IsNullOrEmpty(this.FConnectionDetailViewModel.Value.CurrentConnProfile.Login));
            }

            return false;
        }

        public void UpdateConnectionDetailPage(string aServerName, string aDomainName)
        {
            // Duplicates are skipped, so picking the same server twice leaves the list unchanged.
            if (!this.FConnectionDetailViewModel.Value.ConnProfileServerCollection.Contains(aServerName))
            {
                this.FConnectionDetailViewModel.Value.ConnProfileServerCollection.Add(aServerName);
            }
        }

        private void ChangeAuthMode(SQLSvrAuthMode aMode)
        {
            // Before switching to Windows, the SQL login, password and SavePwd flag are saved in
            // the backup, so switching back to SQL Server mode restores them.
            if (aMode == SQLSvrAuthMode.Windows)
            {
                this.FConnectionDetailViewModel.Value.ConnProfileBackup.Login = this.FConnectionDetailViewModel.Value.CurrentConnProfile.Login;
                this.FConnectionDetailViewModel.Value.ConnProfileBackup.Password = this.FConnectionDetailViewModel.Value.CurrentConnProfile.Password;
                this.FConnectionDetailViewModel.Value.ConnProfileBackup.SavePwd = this.FConnectionDetailViewModel.Value.CurrentConnProfile.SavePwd;
            }

            try
            {
                // The listener is removed while Login, Password and SavePwd are set, so these
                // writes do not re-enter the handler. The finally block attaches it again even if
                // a write throws.
                base.RemoveWeakEventListener(
                    this.FConnectionDetailViewModel.Value.CurrentConnProfile, FConnDetailDataModel_PropertyChanged);

                switch (aMode)
                {
                    case SQLSvrAuthMode.SQLSvr:
                        this.FConnectionDetailViewModel.Value.CurrentConnProfile.Login = this.FConnectionDetailViewModel.Value.ConnProfileBackup.Login;
                        this.FConnectionDetailViewModel.Value.CurrentConnProfile.Password = this.FConnectionDetailViewModel.Value.ConnProfileBackup.Password;
                        this.FConnectionDetailViewModel.Value.CurrentConnProfile.SavePwd = this.FConnectionDetailViewModel.Value.ConnProfileBackup.SavePwd;
                        break;
                    case SQLSvrAuthMode.Windows:
                        // In Windows mode the login shown is the current Windows account name, and
                        // the password is cleared and not saved.
                        this.FConnectionDetailViewModel.Value.CurrentConnProfile.Login = WindowsIdentity.GetCurrent().Name;
                        this.FConnectionDetailViewModel.Value.CurrentConnProfile.Password = String.Empty;
                        this.FConnectionDetailViewModel.Value.CurrentConnProfile.SavePwd = false;
                        break;
                }

            }
            finally
            {
                base.AddWeakEventListener(
                    this.FConnectionDetailViewModel.Value.CurrentConnProfile, FConnDetailDataModel_PropertyChanged);
            }

        }

        private void FConnDetailDataModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // ChangeAuthMode runs before the refresh, so CanExecuteConnect sees the login that
            // belongs to the new mode.
            if (e.PropertyName == "Authentication")
            {
                this.ChangeAuthMode(this.FConnectionDetailViewModel.Value.CurrentConnProfile.Authentication);
                this.FUpdateCommand();
            }

            // Changes to these three fields only refresh command state; other property changes are
            // ignored.
            if (e.PropertyName == "Password" ||
                e.PropertyName == "Login" ||
                e.PropertyName == "Server")
            {
                this.FUpdateCommand();
            }
        }
    }
}
