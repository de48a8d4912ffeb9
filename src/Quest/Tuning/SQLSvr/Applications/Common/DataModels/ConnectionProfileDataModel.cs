using System;
using System.Waf.Applications;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using Quest.Tuning.SQLSvr.ConnectionPoolWrapper;

namespace Quest.Tuning.SQLSvr.Applications.Common.DataModels
{
	/// <summary>
	/// Data model for the connection profile.
	/// </summary>
	public class ConnectionProfileDataModel : DataModel, ICloneable
	{
		/// <summary>
		/// Constant for the property IsSQLSvrLogin.
		/// </summary>
		private const string C_IsSQLSvrLogin = "IsSQLSvrLogin";
		/// <summary>
		/// Set from the profile's AuthMode by the constructors and written by the IsSQLSvrLogin
		/// setter; the getter reads the profile's AuthMode instead.
		/// </summary>
		private bool FIsSQLSvrLogin = true;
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


		/// <summary>
		/// Most properties read and write through this profile, so it must be set before any of
		/// them is used; the parameterless constructor leaves it null.
		/// </summary>
		private ConnectionProfile FConnProfile;
		private ConnectionPrililegeDataModel FPrivilegesDateMode;
		private System.Collections.ObjectModel.ObservableCollection<string> FContainDatabaseList;

		/// <summary>
		/// Get the IsConnectDatabaseEnalbe Value.
		/// </summary>
		/// <value>The IsConnectDatabaseEnalbe.</value>
		public bool IsConnectDatabaseEnalbe
		{
			get
			{
				// Only the server name decides this, yet the Login and Password setters also raise
				// its change notification.
				return !string.IsNullOrEmpty(Server);
			}
		}

		/// <summary>
		/// Get or set the connect to database.
		/// <remarks>Refer to Quest.Tuning.SQLSvr.ConnectionPoolWrapper.ConnectionProfile.ConnectToDatabase</remarks>
		/// </summary>
		public string ConnectToDatabase
		{
			get { return this.FConnProfile.ConnectToDatabase; }
			set
			{
				if (this.FConnProfile.ConnectToDatabase != value)
				{
					this.FConnProfile.ConnectToDatabase = value;
					this.RaisePropertyChanged(C_ConnectToDatabase);
				}
			}
		}

		/// <summary>
		/// The the database which connect to the <seealso cref="Server"/>.
		/// </summary>
		public System.Collections.ObjectModel.ObservableCollection<string> ContainDatabaseList
		{
			get
			{
				return FContainDatabaseList;
			}
			set
			{
				if (this.FContainDatabaseList != value)
				{
					this.FContainDatabaseList = value;
					this.RaisePropertyChanged(C_ContainDatabaseList);
				}

			}
		}


		/// <summary>
		/// IF True then enable Login for SQL Server Authentication, other wise enable Windows Authentication
		/// </summary>
		public bool IsSQLSvrLogin
		{
			// Derived from AuthMode: NTAuth and any other mode give false.
			get
			{
				if (this.FConnProfile.AuthMode != SQLSvrAuthMode.SQLSvrAuth)
				{
					// when AuthMode is NT or Other
					return false;
				}
				else
				{
					return true;
				}
			}
			// Setting this only raises the change notice; it does not change AuthMode, so the
			// getter may still return the previous value.
			set
			{
				if (this.FIsSQLSvrLogin != value)
				{
					this.FIsSQLSvrLogin = value;
					this.RaisePropertyChanged(C_IsSQLSvrLogin);
				}

			}
		}

		/// <summary>
		/// Get or set the profile.
		/// </summary>
		public ConnectionProfile ConnProfile
		{
			get { return FConnProfile; }
			set
			{
				FConnProfile = value;
				this.RaisePropertyChanged(C_ConnProfile);
			}

		}


		/// <summary>
		/// Get or set the server.
		/// </summary>
		public string Server
		{

			get { return this.FConnProfile.ServerName; }
			set
			{
				if (this.FConnProfile.ServerName != value)
				{
					this.FConnProfile.ServerName = value;
					this.RaisePropertyChanged(C_Server);
					this.RaisePropertyChanged(C_IsConnectDatabaseEnalbe);
				}
			}
		}
		/// <summary>
		/// Get or set the login.
		/// </summary>
		public string Login
		{
			get { return this.FConnProfile.LoginName; }
			set
			{
				if (this.FConnProfile.LoginName != value)
				{
					this.FConnProfile.LoginName = value;
					this.RaisePropertyChanged(C_Login);
					this.RaisePropertyChanged(C_IsConnectDatabaseEnalbe);
				}
			}
		}


		/// <summary>
		/// Get or set the password.
		/// </summary>
		public string Password
		{
			get { return this.FConnProfile.Pin; }
			set
			{
				if (this.FConnProfile.Pin != value)
				{
					this.FConnProfile.Pin = value;
					this.RaisePropertyChanged(C_Password);
					this.RaisePropertyChanged(C_IsConnectDatabaseEnalbe);
				}
			}
		}


		/// <summary>
		/// Get or set the authentication mode.
		/// </summary>
		public SQLSvrAuthMode Authentication
		{
			get { return this.FConnProfile.AuthMode; }
			set
			{
				if (this.FConnProfile.AuthMode != value)
				{
					this.FConnProfile.AuthMode = value;
					// Keeps the cached login flag and its notification in step when the mode
					// changes.
					IsSQLSvrLogin = this.FConnProfile.AuthMode == SQLSvrAuthMode.SQLSvrAuth ? true : false;
					this.RaisePropertyChanged(C_Authentication);
					// DisplayAuthentication is computed from AuthMode, so it is re-announced
					// whenever the mode changes.
					this.RaisePropertyChanged(C_DisplayAuthentication);
				}
			}
		}

		/// <summary>
		/// Get the authentication text; Explicitly for view
		/// </summary>
		public string DisplayAuthentication
		{
			get
			{
				switch (this.FConnProfile.AuthMode)
				{
					case SQLSvrAuthMode.SQLSvrAuth:
						return C_Authentication_SQLSvr;
					case SQLSvrAuthMode.NTAuth:
						return C_Authentication_Windows;
					default:
						// Modes other than SQL Server or Windows show no text.
						return string.Empty;
				}

			}
		}

		/// <summary>
		/// Get or set the save password state.
		/// </summary>
		public bool SavePwd
		{
			get { return this.FConnProfile.SavePin; }
			set
			{
				if (this.FConnProfile.SavePin != value)
				{
					this.FConnProfile.SavePin = value;
					this.RaisePropertyChanged(C_SavePwd);
				}
			}
		}

		/// <summary>
		/// Get or set the Privileges data model.
		/// </summary>
		public ConnectionPrililegeDataModel PrivilegesDateMode
		{
			get
			{
				return FPrivilegesDateMode;
			}
			set
			{
				if (FPrivilegesDateMode != value)
				{
					FPrivilegesDateMode = value;
					RaisePropertyChanged(C_PrivilegesDateMode);
				}
			}
		}

		public DateTime LastConnectTime
		{
			get { return this.FConnProfile.LastConnectionTime; }
			set
			{
				if (this.FConnProfile.LastConnectionTime != value)
				{
					this.FConnProfile.LastConnectionTime = value;
					this.RaisePropertyChanged(C_LastConnectTime);
				}
			}
		}



		/// <summary>
		/// Constructor.
		/// </summary>
		public ConnectionProfileDataModel()
			: base()
		{
			// The privileges model and database list are always created, so both are non-null even
			// when no profile is supplied.
			this.FPrivilegesDateMode = new ConnectionPrililegeDataModel();
			this.FContainDatabaseList = new System.Collections.ObjectModel.ObservableCollection<string>();
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="aProfile">The specified connection profile.</param>
		public ConnectionProfileDataModel(Quest.Tuning.SQLSvr.ConnectionPoolWrapper.ConnectionProfile aProfile)
			: this()
		{
			this.FConnProfile = aProfile;
			this.FIsSQLSvrLogin = this.IsSQLSvrLogin;
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="aServer">The server.</param>
		/// <param name="aLogin">The login.</param>
		public ConnectionProfileDataModel(string aServer, string aLogin)
			: this()
		{
			// Builds a fresh profile with only the server and login; the other profile fields keep
			// their defaults.
			this.FConnProfile = new ConnectionProfile();
			this.FConnProfile.ServerName = aServer;
			this.FConnProfile.LoginName = aLogin;
			this.FIsSQLSvrLogin = this.IsSQLSvrLogin;
		}


		/// <summary>
		/// Clone to another ConnectionProfileDataModle for DialogResult=cancel in ConnectionDetailView
		/// </summary>
		/// <returns></returns>
		public object Clone()
		{
			// Copies the profile through its copy constructor so edits on the clone leave the
			// original untouched if the dialog is cancelled.
			ConnectionProfile vCP = new ConnectionProfile(this.ConnProfile);
			// The clone gets its own new privileges model and empty database list rather than this
			// instance's.
			ConnectionProfileDataModel vClone = new ConnectionProfileDataModel(vCP);
			vClone.IsSQLSvrLogin = this.IsSQLSvrLogin;
			return vClone;
		}

		/// <summary>
		/// Compare to another ConnectionProfileDataModle for for check changed
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public override bool Equals(object obj)
		{
			// Two models are equal when their profiles' ProfileString values are equal, which is
			// how edits are detected.
			ConnectionProfileDataModel vModel = obj as ConnectionProfileDataModel;
			if (vModel != null)
			{
				return vModel.ConnProfile.ProfileString.Equals(this.ConnProfile.ProfileString);
			}
			else
			{
				// Any other type falls back to reference equality.
				return base.Equals(obj);
			}
		}
	}
}
