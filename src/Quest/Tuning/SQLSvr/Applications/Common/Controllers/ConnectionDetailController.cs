/*
 * Drives the connection-detail panel of a connection manager. It wires the view model's commands
 * and authentication choices, and it loads a profile into the view model as an edited copy plus a
 * backup. It reacts to profile edits by swapping credentials when the authentication mode changes
 * and by calling the owner's update action. The database-list command opens a SqlConnection with
 * the profile's credentials and queries the catalog that matches the server's major version.
 * Successful results are cached in a static dictionary shared by every controller instance.
 * Initialize must run before the profile is edited, and Shutdown releases the view model, so it
 * must come last.
 */
using System;
using System.Waf.Applications;
using System.ComponentModel.Composition;
using Quest.Tuning.SQLSvr.Applications.Common.ViewModels;
using Quest.Tuning.SQLSvr.Applications.Common.DataModels;
using Quest.Tuning.SQLSvr.ConnectionPoolWrapper;
using System.Data.SqlClient;
using System.Security.Principal;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Quest.Tuning.Common.Applications.Interfaces;
using System.ComponentModel;
using Quest.Tuning.SQLSvr.Applications.Common.Views;
using Quest.Tuning.SQLSvr.Applications.Common.Interfaces;

namespace Quest.Tuning.SQLSvr.Applications.Common.Controllers
{   

    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    class ConnectionDetailController : Controller
    {
        /// <summary>
        /// Cache of database names, keyed by server, authentication mode, login and password joined
        /// together. It is static, so it outlives each controller and is shared by all of them, and
        /// no entries are removed here.
        /// </summary>
        private static Dictionary<string, List<string>> DBLists = new Dictionary<string, List<string>>(0);
        private Lazy<ConnectionDetailViewModel> FConnectionDetailViewModel;
        private readonly Lazy<IShowMessageService> FShowMessageSerive;
        private readonly System.ComponentModel.Composition.Hosting.CompositionContainer FContainer;
        private object FConnectionManagerView;
        private Action FUpdateCommand;
        [ImportingConstructor]
        public ConnectionDetailController(System.ComponentModel.Composition.Hosting.CompositionContainer aContainer)
        {
            FContainer = aContainer;
            // GetExport returns a Lazy, so the view model is only created on the first Value
            // access; Shutdown hands this same export back to the container.
            FConnectionDetailViewModel = aContainer.GetExport<ConnectionDetailViewModel>();
            FShowMessageSerive = aContainer.GetExport<IShowMessageService>();
        }

        /// <summary>
        /// Gets the ConntionDetailView
        /// </summary>
        /// <returns></returns>
        public object GetDetailView()
        {
            return this.FConnectionDetailViewModel.Value.View;
        }

        /// <summary>
        /// Initializes the controller.
        /// </summary>
        /// <param name="aView">The view.</param>
        /// <param name="UpdateCommand">Action invoked when the connection detail changes.</param>
        public void Initialize(object aView,Action UpdateCommand)
        {
            // The update action is called from the profile property-change handler without a null
            // check, so this must run before UpdateConnecitonDetail attaches that handler.
            FUpdateCommand = UpdateCommand;
            FConnectionManagerView = aView;

            //Initializes the Connection Manager DetailView
            this.FConnectionDetailViewModel.Value.ServerBrowserCommand = new DelegateCommand(this.PerformServerBrowser);
            this.FConnectionDetailViewModel.Value.GetDatabaseListCommand = new DelegateCommand(this.PerformGetDatabaseList);

            //Initialize drop combobox for connction authentication
            FConnectionDetailViewModel.Value.ConnProfileAuthCollection.Add(SQLSvrAuthMode.WindowsAuthentication);
            FConnectionDetailViewModel.Value.ConnProfileAuthCollection.Add(SQLSvrAuthMode.SQLAuthentication);
        }

        public void Shutdown()
        {
            // After this the field is null, so any later call that reads
            // FConnectionDetailViewModel.Value throws a NullReferenceException.
            FContainer.ReleaseExport<ConnectionDetailViewModel>(this.FConnectionDetailViewModel);
            FConnectionDetailViewModel = null;
	    }
	
        private void InitializeDatabaseList()
        {
            // The list is cleared first so the view only shows names for the current server and
            // credentials, even when the fetch below fails and returns nothing.
            FConnectionDetailViewModel.Value.CurrentConnProfile.ContainDatabaseList.Clear();

            //Unique DBServerKey within the dictionary
            string lCurDBServerKey = FConnectionDetailViewModel.Value.CurrentConnProfile.Server
                + FConnectionDetailViewModel.Value.CurrentConnProfile.Authentication.ToString()
                + FConnectionDetailViewModel.Value.CurrentConnProfile.Login
                + FConnectionDetailViewModel.Value.CurrentConnProfile.Password;

            if (DBLists.ContainsKey(lCurDBServerKey))
            {
                foreach (string lDBName in DBLists[lCurDBServerKey])
                {
                    FConnectionDetailViewModel.Value.CurrentConnProfile.ContainDatabaseList.Add(lDBName);
                }
            }
            else
            {
                // GetDatabaseList reports failure through this string rather than by throwing; an
                // empty string means success.
                string lErrorMsg = "";
                List<string> lDBNames = GetDatabaseList(ref lErrorMsg);
                // Only non-empty results read without error are cached, so a failed or empty fetch
                // is retried on the next request.
                if (lDBNames.Count > 0)
                {
                    ///Add the database lists to the current window
                    ///and insert them in the Dictionary Lists
                    foreach (string lDBName in lDBNames)
                    {
                        FConnectionDetailViewModel.Value.CurrentConnProfile.ContainDatabaseList.Add(lDBName);
                    }
                    if (lErrorMsg == "")
                        DBLists.Add(lCurDBServerKey, lDBNames);
                }

                //Process Error Message
                if (lErrorMsg != "")
                {
                    // Names read before a failure stay in the list, but the error is still shown,
                    // passing the manager view given to Initialize.
                    FShowMessageSerive.Value.ShowError(FConnectionManagerView, "Error", lErrorMsg);
                }
            }

        }

        private List<string> GetDatabaseList(ref string aErrorMsg)
        {
            // Servers before SQL Server 2005 only have the master..sysdatabases table; later
            // versions use the sys.databases catalog view.
            string SelectSql = "select db.name from master..sysdatabases AS db order by name";
            string SQL2005Sql = "select name from sys.databases order by name";

            List<string> lDBNames = new List<string>();
            SqlConnectionStringBuilder lConnectionString = new SqlConnectionStringBuilder();
            lConnectionString.ApplicationName = "Quest SQL Optimizer for SQL Server";
            lConnectionString.DataSource = FConnectionDetailViewModel.Value.CurrentConnProfile.Server;
            
            if(FConnectionDetailViewModel.Value.CurrentConnProfile.Authentication == SQLSvrAuthMode.WindowsAuthentication)
            {
                lConnectionString.IntegratedSecurity = true;
            }
            else
            {
                lConnectionString.UserID = FConnectionDetailViewModel.Value.CurrentConnProfile.Login;
                lConnectionString.Password = FConnectionDetailViewModel.Value.CurrentConnProfile.Password;
            }

            // Server names containing database.windows.net, compared in lower case, are Azure SQL
            // Database hosts; for them the connection is encrypted and the server certificate is
            // validated.
            if(FConnectionDetailViewModel.Value.CurrentConnProfile.Server.ToLower().IndexOf("database.windows.net") >= 0)
            {
                lConnectionString.Encrypt = true;
                lConnectionString.TrustServerCertificate = false;
            }

            try
            {
                using (SqlConnection lConn = new SqlConnection(lConnectionString.ToString()))
                {
                    lConn.Open();

                    // The major version is the text before the first dot of ServerVersion:
                    // "10.50.1600" gives 10 and selects sys.databases, while "08.00.2039" gives 8
                    // and selects sysdatabases.
                    int lVersion = int.Parse(lConn.ServerVersion.Substring(0, lConn.ServerVersion.IndexOf('.')));
                    using (SqlCommand lCmd = new SqlCommand())
                    {
                        lCmd.Connection = lConn;
                        
                        if (lVersion > 8)
                        {
                            lCmd.CommandText = SQL2005Sql;
                        }
                        else
                        {
                            lCmd.CommandText = SelectSql;
                        }

                        // CommandTimeout is in seconds, so the query may run for up to 60 seconds.
                        lCmd.CommandTimeout = 1 * 60;
                        using (SqlDataReader lReader = lCmd.ExecuteReader())
                        {
                            while (lReader.Read())
                            {
                                lDBNames.Add(lReader.GetString(0));
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure while connecting, parsing the version or reading ends up here; the
                // message goes back to the caller, and any names already read are still returned.
                aErrorMsg = e.Message;
            }
            return lDBNames;
        }

        private void PerformGetDatabaseList()
        {
            try
            {
                // IsWorking is reset in finally, so the view does not stay busy if
                // InitializeDatabaseList throws.
                FConnectionDetailViewModel.Value.IsWorking = true;

                /// Initializes the containing database list
                InitializeDatabaseList();
            }
            finally
            {
                FConnectionDetailViewModel.Value.IsWorking = false;
            }
        }

        public ConnectionProfileDataModel GetDetailCurrentConnProfileDataModel()
        {
            // Returns a Clone of the edited profile rather than the instance the view is bound to.
            return FConnectionDetailViewModel.Value.CurrentConnProfile.Clone() as ConnectionProfileDataModel;
        }

        public void UpdateConnectionDetailSavePin(bool aIsSave)
        {
            FConnectionDetailViewModel.Value.CurrentConnProfile.SavePwd = aIsSave;
        }

        public void UpdateConnecitonDetail(ConnectionProfileDataModel aConnecitonDataModel)
        {
            if (aConnecitonDataModel == null)
            {
                // With no profile given, an empty one is edited, and its clone becomes the backup
                // that ChangeAuthMode restores SQL credentials from.
                FConnectionDetailViewModel.Value.CurrentConnProfile = new ConnectionProfileDataModel(new ConnectionProfile());
                FConnectionDetailViewModel.Value.ConnProfileBackup = FConnectionDetailViewModel.Value.CurrentConnProfile.Clone() as ConnectionProfileDataModel;
            }
            else
            {
                // Two clones are taken: one is edited in the view and the other becomes the
                // backup; the passed model itself is never assigned to the view model.
                ConnectionProfileDataModel loadedConnProfileDataModel = aConnecitonDataModel.Clone() as ConnectionProfileDataModel;
                ConnectionProfileDataModel clonedConnProfileDataModel = loadedConnProfileDataModel.Clone() as ConnectionProfileDataModel;
                // The stored password is looked up by the profile string, and the backup gets the
                // same Pin so both copies start alike.
                loadedConnProfileDataModel.ConnProfile.Pin = TConnectionManager.GetPassword(loadedConnProfileDataModel.ConnProfile.ProfileString);
                clonedConnProfileDataModel.ConnProfile.Pin = loadedConnProfileDataModel.ConnProfile.Pin;

                FConnectionDetailViewModel.Value.CurrentConnProfile = loadedConnProfileDataModel;
                FConnectionDetailViewModel.Value.ConnProfileBackup = clonedConnProfileDataModel;
            }
            // Listening to the new current profile is what routes its Authentication, Login,
            // Password and Server edits to FConnDetailDataModel_PropertyChanged.
            AddWeakEventListener(FConnectionDetailViewModel.Value.CurrentConnProfile, FConnDetailDataModel_PropertyChanged);
        }

        private void PerformServerBrowser()
        {
            // Show the server browse dialg box
            ServerBrowserController lController = new ServerBrowserController(FContainer);
            // UpdateConnectionDetailPage is called back with the server the user picks in the
            // browse dialog.
            lController.ShowDialog(this.FConnectionManagerView, this.UpdateConnectionDetailPage);
        }

        public void AddProfileToViewDetail(ObservableCollection<ConnectionProfileDataModel> aConnProfileList)
        {
            foreach (ConnectionProfileDataModel lConnProfileDataModel in aConnProfileList)
            {
                // Each server name is added only once, so profiles that share a server give a
                // single drop-down entry.
                if (!FConnectionDetailViewModel.Value.ConnProfileServerCollection.Contains(lConnProfileDataModel.Server))
                {
                    FConnectionDetailViewModel.Value.ConnProfileServerCollection.Add(lConnProfileDataModel.Server);
                }
            }
        }

        /// <summary>
        /// Both modes need a non-empty Server and Login, and ChangeAuthMode fills Login with the
        /// current Windows account name in Windows mode. Neither mode checks the password. Any
        /// other mode, or no profile at all, returns false.
        /// </summary>
        public bool CanExecuteConnect()
        {
            if (FConnectionDetailViewModel.Value.CurrentConnProfile == null)
            {
                return false;
            }
            if (FConnectionDetailViewModel.Value.CurrentConnProfile.Authentication == SQLSvrAuthMode.SQLAuthentication)
            {
                return (!string.IsNullOrEmpty(FConnectionDetailViewModel.Value.CurrentConnProfile.Server))
                     && (!string.IsNullOrEmpty(FConnectionDetailViewModel.Value.CurrentConnProfile.Login));
            }
            else if (FConnectionDetailViewModel.Value.CurrentConnProfile.Authentication == SQLSvrAuthMode.WindowsAuthentication)
            {
                return (!string.IsNullOrEmpty(FConnectionDetailViewModel.Value.CurrentConnProfile.Server))
                    && (!string.IsNullOrEmpty(FConnectionDetailViewModel.Value.CurrentConnProfile.Login));
            }
            else
            {
                return false;
            }
        }

        public void UpdateConnectionDetailPage(string aServerName, string aDomainName)
        {
            // Adds the browsed server name to the server drop-down unless it is already there; the
            // current profile's Server is not changed here.
            if (!FConnectionDetailViewModel.Value.ConnProfileServerCollection.Contains(aServerName))
            {
                FConnectionDetailViewModel.Value.ConnProfileServerCollection.Add(aServerName);
            }
        }

        private void ChangeAuthMode(SQLSvrAuthMode aMode)
        {
            // Before switching to Windows mode, the SQL login, password and save flag are copied
            // into the backup so that a later switch back can restore them.
            if (aMode == SQLSvrAuthMode.WindowsAuthentication)
            {
                FConnectionDetailViewModel.Value.ConnProfileBackup.Login = FConnectionDetailViewModel.Value.CurrentConnProfile.Login;
                FConnectionDetailViewModel.Value.ConnProfileBackup.Password = FConnectionDetailViewModel.Value.CurrentConnProfile.Password;
                FConnectionDetailViewModel.Value.ConnProfileBackup.SavePwd = FConnectionDetailViewModel.Value.CurrentConnProfile.SavePwd;
            }
            try
            {
                // The handler is detached while Login, Password and SavePwd are rewritten, so
                // those assignments do not each call FUpdateCommand; the caller calls it once
                // afterwards, and finally reattaches the handler even if an assignment throws.
                RemoveWeakEventListener(FConnectionDetailViewModel.Value.CurrentConnProfile, FConnDetailDataModel_PropertyChanged);
                switch (aMode)
                {
                    case SQLSvrAuthMode.SQLAuthentication:
                        {
                            FConnectionDetailViewModel.Value.CurrentConnProfile.Login = FConnectionDetailViewModel.Value.ConnProfileBackup.Login;
                            FConnectionDetailViewModel.Value.CurrentConnProfile.Password = FConnectionDetailViewModel.Value.ConnProfileBackup.Password;
                            FConnectionDetailViewModel.Value.CurrentConnProfile.SavePwd = FConnectionDetailViewModel.Value.ConnProfileBackup.SavePwd;
                        }
                        break;
                    case SQLSvrAuthMode.WindowsAuthentication:
                        {
                            FConnectionDetailViewModel.Value.CurrentConnProfile.Login = WindowsIdentity.GetCurrent().Name;
                            FConnectionDetailViewModel.Value.CurrentConnProfile.Password = string.Empty;
                            FConnectionDetailViewModel.Value.CurrentConnProfile.SavePwd = false;
                        }
                        break;
                }
            }
            finally
            {
                AddWeakEventListener(FConnectionDetailViewModel.Value.CurrentConnProfile, FConnDetailDataModel_PropertyChanged);
            }
        }

        private void FConnDetailDataModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // An Authentication change first swaps the credentials and then refreshes; credential
            // and server edits only refresh.
            if (e.PropertyName == "Authentication")
            {
                this.ChangeAuthMode(this.FConnectionDetailViewModel.Value.CurrentConnProfile.Authentication);
                FUpdateCommand();
            }
            if (e.PropertyName == "Password" || e.PropertyName == "Login" || e.PropertyName == "Server")
            {
                FUpdateCommand();
            }           
        }

    }
}
