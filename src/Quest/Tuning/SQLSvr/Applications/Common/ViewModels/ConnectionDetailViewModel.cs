/*
 * Backs the connection detail dialog. It holds the profile being edited, a backup slot for a
 * profile, the server names and authentication modes offered to the view, two commands and a busy
 * flag. MEF builds a new instance for each request and passes the view in through the importing
 * constructor. The commands are not built here; they are assigned from outside through their
 * setters. Every setter except ConnProfileBackup's raises a change notification, named by a string
 * constant, only when the value actually changes.
 */
using System.Waf.Applications;
using Quest.Tuning.SQLSvr.Applications.Common.Views;
using System.Windows.Input;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Waf.Foundation;
using Quest.Tuning.SQLSvr.Applications.Common.DataModels;
using Quest.Tuning.SQLSvr.ConnectionPoolWrapper;
using System.Collections.ObjectModel;
using System.Windows;
using Quest.Tuning.Common.Applications.Services;
using Quest.Tuning.SQLSvr.Applications.Common.Services;


namespace Quest.Tuning.SQLSvr.Applications.Common.ViewModels
{
	/// <summary>
	/// View model for the <see cref="IConnectionDetailView"/>. 
	/// </summary>

	[Export]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	internal class ConnectionDetailViewModel : ViewModel<IConnectionDetailView>
	{
		/// <summary>
		/// Each string must match its property name exactly; C_ServerBrowserCmd is the one used for
		/// ServerBrowserCommand.
		/// </summary>
		private const string C_ServerBrowserCmd = "ServerBrowserCommand";
		private const string C_CurrentConnProfile = "CurrentConnProfile";
		private const string C_ConnProfileAuthCollection = "ConnProfileAuthCollection";
		private const string C_ConnProfileServerCollection = "ConnProfileServerCollection";
		private const string C_GetDatabaseListCommand = "GetDatabaseListCommand";
		private const string C_IsWorking = "IsWorking";


		private ICommand FServerBrowserCommand;
		private ICommand FGetDatabaseListCommand;

		/// <summary>
		/// Starts null and is not created here, so a caller must assign CurrentConnProfile before
		/// the view has a profile to show.
		/// </summary>
		private ConnectionProfileDataModel FCurrentConnProfile;
		private ConnectionProfileDataModel FConnProfileBackup;
		private ObservableCollection<string> FConnProfileServerCollection;
		private ObservableCollection<SQLSvrAuthMode> FConnProfileAuthCollection;

		private bool FIsWorking;

		public bool IsWorking
		{
			get
			{

				return FIsWorking;

			}
			set
			{
				if (this.FIsWorking != value)
				{
					this.FIsWorking = value;
					this.RaisePropertyChanged(C_IsWorking);
				}
			}

		}
		/// <summary>
		/// Define a serverBroswer Command for View(xaml)
		/// </summary>
		public ICommand ServerBrowserCommand
		{
			get { return this.FServerBrowserCommand; }
			set
			{
				if (FServerBrowserCommand != value)
				{
					this.FServerBrowserCommand = value;
					this.RaisePropertyChanged(C_ServerBrowserCmd);
				}
			}
		}

		/// <summary>
		/// Get database list by typing host name & login to check which database user can connect
		/// </summary>
		public ICommand GetDatabaseListCommand
		{
			// Returns null until a command has been assigned from outside.
			get { return this.FGetDatabaseListCommand; }
			set
			{
				if (this.FGetDatabaseListCommand != value)
				{
					this.FGetDatabaseListCommand = value;
					this.RaisePropertyChanged(C_GetDatabaseListCommand);
				}
			}
		}

		/// <summary>
		/// Backup for the connection profile
		/// </summary>
		public ConnectionProfileDataModel ConnProfileBackup
		{
			get
			{
				return this.FConnProfileBackup;
			}
			set
			{
				// Stores the value with no change check and no notification, so a binding on
				// ConnProfileBackup will not see later replacements.
				FConnProfileBackup = value;
			}
		}

		/// <summary>
		/// SQLServer Authentication collection (S)
		/// </summary>
		public ObservableCollection<SQLSvrAuthMode> ConnProfileAuthCollection
		{
			get
			{
				return this.FConnProfileAuthCollection;
			}
			set
			{
				if (this.FConnProfileAuthCollection != value)
				{
					this.FConnProfileAuthCollection = value;
					this.RaisePropertyChanged(C_ConnProfileAuthCollection);
				}
			}
		}

		/// <summary>
		/// Get/set the current profile to be displayed on the grid.
		/// </summary>
		public ConnectionProfileDataModel CurrentConnProfile
		{
			get
			{
				return this.FCurrentConnProfile;
			}
			set
			{
				if (this.FCurrentConnProfile != value)
				{
					this.FCurrentConnProfile = value;
					this.RaisePropertyChanged(C_CurrentConnProfile);
				}
			}
		}

		/// <summary>
		/// SQLServer connection collection (S/SA)
		/// </summary>
		public ObservableCollection<string> ConnProfileServerCollection
		{
			get
			{
				return this.FConnProfileServerCollection;
			}
			set
			{
				if (this.FConnProfileServerCollection != value)
				{
					this.FConnProfileServerCollection = value;
					this.RaisePropertyChanged(C_ConnProfileServerCollection);
				}
			}
		}

		#region Constructors and Destructor

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="aView">The specified view.</param>
		[ImportingConstructor]
		public ConnectionDetailViewModel(IConnectionDetailView aView)
			: base(aView)
		{
			// Both lists start empty so bindings have a collection from the start; filling them is
			// left to callers.
			this.FConnProfileServerCollection = new ObservableCollection<string>();
			this.FConnProfileAuthCollection = new ObservableCollection<SQLSvrAuthMode>();
		}

		

		#endregion

	}
}
