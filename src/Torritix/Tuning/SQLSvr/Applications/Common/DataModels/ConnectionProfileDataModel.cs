/*
 * Wraps a ConnectionProfile as a bindable model. Most properties read and write the wrapped
 * profile directly and raise change notifications for the names the UI binds to. The model also
 * carries a privilege model and a list of database names that live outside the profile. The
 * constructors that take or build a profile copy its authentication mode into a local flag. The
 * parameterless constructor leaves the profile null, so ConnProfile must be set before any
 * profile-backed property is read.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Waf.Applications;
using Torritix.Tuning.SQLSvr.Applications.Common;
using Torritix.Tuning.SQLSvr.ConnectionPoolWrapper;
using Torritix.Tuning.SQLSvr.Domain.Common;


namespace Torritix.Tuning.SQLSvr.Applications.Common.DataModels
    
{
    /// <summary>
    /// Provides dataModel that will conain on connection's information
    /// </summary>
    public class ConnectionProfileDataModel : DataModel, ICloneable
    {
        #region Private Constant Member

        /// <summary>
        /// Most constants match the property names passed to RaisePropertyChanged. The last two are
        /// instead the display texts that DisplayAuthentication returns.
        /// </summary>
        private const string C_IsSQLSvrLogin = "IsSQLSvrLogin";
        private const string C_ConnProfile = "ConnProfile";
        private const string C_Server = "Server";
        private const string C_Login = "Login";
        private const string C_Password = "Password";
        private const string C_Authentication = "Authentication";
        private const string C_DisplayAuthentication = "DisplayAuthentication";
        private const string C_SavePwd = "SavePwd";
        private const string C_PrivilegesDateMode = "PrivilegesDateMode";
        private const string C_LastConnectTime = "LastConnectTime";

        private const string C_ContainDatabaseList = "ContainDatabaseList";
        private const string C_ConnectToDatabase = "ConnectToDatabase";
        private const string C_IsConnectDatabaseEnalbe = "IsConnectDatabaseEnalbe";
        private const string C_Authentication_SQLSvr = "SQL Server";
        private const string C_Authentication_Windows = "Windows";
        #endregion


        #region Private Variables

        private ConnectionProfile FConnProfile;
        private ConnectionPrililegeDataModel FPrivilegesDateMode;
        /// <summary>
        /// The constructors that take or build a profile overwrite this field, so its initial true
        /// matters only on the parameterless path.
        /// </summary>
        private bool FIsSQLSvrLogin = true;
        private ObservableCollection<string> FContainDatabaseList;
        
        #endregion

        #region Public Properties


        /// <summary>
        /// Derived from Server alone. For example, a Server of null or "" gives false, and "HOST1"
        /// gives true. The property has no setter, so the Server, Login and Password setters raise
        /// its name by hand.
        /// </summary>
        public bool IsConnectDatabaseEnalbe
        {
            get { return !string.IsNullOrEmpty(this.Server); }
        }

        public string ConnectToDatabase
        {
            get { return FConnProfile.ConnectToDatabase; }
            set
            {
                if (FConnProfile.ConnectToDatabase != value)
                {
                    FConnProfile.ConnectToDatabase = value;
                    RaisePropertyChanged(C_ConnectToDatabase);
                }
            }
        }

        public ObservableCollection<string> ContainDatabaseList
        {
            get { return FContainDatabaseList; }
            set
            {
                // This compares collections by reference, so only assigning a different collection
                // raises a change. Edits inside the list are reported by the collection itself.
                if (FContainDatabaseList != value)
                {
                    FContainDatabaseList = value;
                    RaisePropertyChanged(C_ContainDatabaseList);
                }
            }
        }

        public bool IsSQLSvrLogin
        {
            // The getter reads the profile's auth mode, not the backing field; the field starts
            // from the profile's mode and serves only to raise the change.
            get
            {
                if (FConnProfile.AuthMode != SQLSvrAuthMode.SQLSvr) return false;
                else
                return true;
            }
            set
            {
                // This setter changes only the field and the notification and leaves the profile's
                // auth mode as it is. Switching the actual mode goes through Authentication.
                if (FIsSQLSvrLogin != value)
                {
                    FIsSQLSvrLogin = value;
                    RaisePropertyChanged(C_IsSQLSvrLogin);
                }
            }
        }



        /// <summary>
        /// Gets and sets ConnectionProfile
        /// </summary>
        public ConnectionProfile ConnProfile
        {
            get { return FConnProfile; }
            set
            {
                // There is no equality check, and only ConnProfile is raised. Bindings to Server,
                // Login and the other profile-backed properties are not told that their values may
                // have changed.
                FConnProfile = value;
                RaisePropertyChanged(C_ConnProfile);
            }
        }

        /// <summary>
        /// Gets and sets server name of Connection
        /// </summary>
        public string Server
        {
            get { return FConnProfile.ServerName; }
            set
            {
                if (FConnProfile.ServerName != value)
                {
                    FConnProfile.ServerName = value;
                    RaisePropertyChanged(C_Server);
                    RaisePropertyChanged(C_IsConnectDatabaseEnalbe);
                }
            }
        }
        /// <summary>
        /// Gets and sets login of Connection
        /// </summary>
        public string Login
        {
            get { return FConnProfile.LoginName; }
            set
            {
                if (FConnProfile.LoginName != value)
                {
                    FConnProfile.LoginName = value;
                    RaisePropertyChanged(C_Login);
                    RaisePropertyChanged(C_IsConnectDatabaseEnalbe);
                }
            }
        }
        /// <summary>
        /// Gets and sets password of Connection
        /// </summary>
        public string Password
        {
            get { return FConnProfile.Pin; }
            set
            {
                if (FConnProfile.Pin != value)
                {
                    // The password lives in the profile's Pin member.
                    FConnProfile.Pin = value;
                    RaisePropertyChanged(C_Password);
                    RaisePropertyChanged(C_IsConnectDatabaseEnalbe);
                }
            }
        }
        /// <summary>
        /// Gets and sets UI user's Authentication Mode
        /// </summary>
        public SQLSvrAuthMode Authentication
        {
            get { return FConnProfile.AuthMode; }
            set
            {
                if (FConnProfile.AuthMode != value)
                {
                    // The profile is updated first because the IsSQLSvrLogin getter reads it. The
                    // assignment then raises IsSQLSvrLogin only if the flag moves; e.g. going from
                    // Windows to SQLSvr flips it from false to true. DisplayAuthentication is
                    // raised because its text comes from the same mode.
                    FConnProfile.AuthMode = value;
                    IsSQLSvrLogin = (FConnProfile.AuthMode == SQLSvrAuthMode.SQLSvr);
                    RaisePropertyChanged(C_Authentication);
                    RaisePropertyChanged(C_DisplayAuthentication);
                }
            }
        }
        /// <summary>
        /// Gets the authentication string to display in UI
        /// </summary>
        public string DisplayAuthentication
        {
            get
            {
                // Any mode other than SQLSvr or Windows displays as an empty string.
                switch (FConnProfile.AuthMode)
                {
                    case SQLSvrAuthMode.SQLSvr:
                        return C_Authentication_SQLSvr;
                    case SQLSvrAuthMode.Windows:
                        return C_Authentication_Windows;
                    default:
                        return string.Empty;
                }
            }
        }

        /// <summary>
        /// Gets and sets whether to save password of connection
        /// </summary>
        public bool SavePwd
        {
            get { return FConnProfile.SavePin; }
            set
            {
                if (FConnProfile.SavePin != value)
                {
                    FConnProfile.SavePin = value;
                    RaisePropertyChanged(C_SavePwd);
                }
            }
        }
        /// <summary>
        /// Gets and sets Connection's PrivilegesDateMode Privilege
        /// </summary>
        public ConnectionPrililegeDataModel PrivilegesDateMode
        {
            get { return FPrivilegesDateMode; }
            set
            {
                if (FPrivilegesDateMode != value)
                {
                    FPrivilegesDateMode = value;
                    RaisePropertyChanged(C_PrivilegesDateMode);
                }
            }
        }
        /// <summary>
        /// Gets and sets Connection's LastConnectTime
        /// </summary>
        public DateTime LastConnectTime
        {
            get { return FConnProfile.LastConnectionTime; }
            set
            {
                // DateTime compares by value, so re-assigning the same time raises nothing.
                if (FConnProfile.LastConnectionTime != value)
                {
                    FConnProfile.LastConnectionTime = value;
                    RaisePropertyChanged(C_LastConnectTime);
                }
            }
        }

        #endregion 

        #region Public Methods
        public ConnectionProfileDataModel() : base()
        {
            // The other two constructors chain to this one, so every path gets its own privilege
            // model and database list. FConnProfile stays null here.
            FPrivilegesDateMode = new ConnectionPrililegeDataModel();
            FContainDatabaseList = new ObservableCollection<string>();
        }

        /// <summary>
        /// Constructor,Init FConnProfile with aProfile
        /// </summary>
        /// <param name="aProfile"></param>
        public ConnectionProfileDataModel(ConnectionProfile aProfile): this()
        {
            // If aProfile is null, the next line throws, because the IsSQLSvrLogin getter reads
            // the profile's auth mode.
            FConnProfile = aProfile;
            // Seeds the flag from the profile so that the setter's comparison starts from the
            // current mode.
            FIsSQLSvrLogin = IsSQLSvrLogin;
        }
        /// <summary>
        /// COnstructor
        /// </summary>
        /// <param name="aServer"></param>
        /// <param name="aLogin"></param>
        public ConnectionProfileDataModel(string aServer, string aLogin) : this()
        {
            // Only the server and login are set. The authentication mode and other settings are
            // whatever a new ConnectionProfile holds.
            FConnProfile = new ConnectionProfile();
            FConnProfile.ServerName = aServer;
            FConnProfile.LoginName = aLogin;
            FIsSQLSvrLogin = IsSQLSvrLogin;
        }

        /// <summary>
        /// Returns a copy of this connection profile datamodel
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            // The clone's profile is built from this one through the ConnectionProfile
            // constructor. The privilege model and database list are not carried over, so the
            // clone starts with fresh empty ones.
            ConnectionProfile lProfile = new ConnectionProfile(ConnProfile);
            ConnectionProfileDataModel lModel = new ConnectionProfileDataModel(lProfile);
            // Goes through the setter, which raises IsSQLSvrLogin only if the value differs from
            // the one the clone's constructor took from its new profile.
            lModel.IsSQLSvrLogin = IsSQLSvrLogin;
            return lModel;
        }

        public override bool Equals(object obj)
        {
            // Two models are equal when their profiles' ProfileString values match, whatever else
            // differs. Any other object falls back to base equality. A null ConnProfile on either
            // model throws.
            ConnectionProfileDataModel lModel = obj as ConnectionProfileDataModel;
            if (lModel!=null)
                return lModel.ConnProfile.ProfileString.Equals(ConnProfile.ProfileString);

            return base.Equals(obj);
        }
       #endregion 

    }
}
