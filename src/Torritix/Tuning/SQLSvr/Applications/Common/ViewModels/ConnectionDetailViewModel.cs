/*
 * Backs the connection detail view. It exposes the profile being edited, a backup profile slot,
 * the server names and authentication modes offered in the view's combo boxes, two commands and a
 * busy flag. The class is exported as non-shared, so each request to the container yields a new
 * instance with its own view. The constructor creates empty server and authentication collections.
 * The profile, the backup and both commands start null and are left for callers to assign.
 */
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;
using System.Waf.Applications;
using Torritix.Tuning.SQLSvr.Applications.Common.DataModels;
using Torritix.Tuning.SQLSvr.Applications.Common.Views;
using Torritix.Tuning.SQLSvr.ConnectionPoolWrapper;

namespace Torritix.Tuning.SQLSvr.Applications.Common.ViewModels
{
    /// <summary>
    /// A plain Export registers the class under its own type, so it is requested by that type.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal class ConnectionDetailViewModel : ViewModel<IConnectionDetailView>
    {
        #region Private Constant Member

        /// <summary>
        /// Each value must equal the property name it announces, which is why C_ServerBrowserCmd
        /// holds "ServerBrowserCommand".
        /// </summary>
        private const string C_ServerBrowserCmd = "ServerBrowserCommand";
        private const string C_CurrentConnProfile = "CurrentConnProfile";
        private const string C_ConnProfileAuthCollection = "ConnProfileAuthCollection";
        private const string C_ConnProfileServerCollection = "ConnProfileServerCollection";
        private const string C_GetDatabaseListCommand = "GetDatabaseListCommand";
        private const string C_IsWorking = "IsWorking";

        #endregion


        #region Private Variables

   
        private ICommand FServerBrowserCommand;
        private ICommand FGetDatabaseListCommand;
        private ConnectionProfileDataModel FCurrentConnProfile;
        private ConnectionProfileDataModel FConnProfileBackup;
        private ObservableCollection<string> FConnProfileServerCollection;
        private ObservableCollection<SQLSvrAuthMode> FConnProfileAuthCollection;
        private bool FIsWorking;

        #endregion

        #region Public Properties
        public bool IsWorking
        {
            get { return FIsWorking; }
            set
            {
                // A notification goes out only on a change, so setting true twice in a row
                // produces one.
                if (FIsWorking != value)
                {
                    FIsWorking = value;
                    RaisePropertyChanged(C_IsWorking);
                }
            }
        }

        public ICommand ServerBrowserCommand
        {
            get { return FServerBrowserCommand; }
            set
            {
                // ICommand is compared by reference, so replacing a command with another instance
                // raises a change even if both wrap the same action.
                if (FServerBrowserCommand != value)
                {
                    FServerBrowserCommand = value;
                    RaisePropertyChanged(C_ServerBrowserCmd);
                }
            }
        }

        public ICommand GetDatabaseListCommand
        {
            get { return FGetDatabaseListCommand; }
            set
            {
                if (FGetDatabaseListCommand != value)
                {
                    FGetDatabaseListCommand = value;
                    RaisePropertyChanged(C_GetDatabaseListCommand);
                }
            }
        }
        /// <summary>
        /// Back up Connection file 
        /// </summary>
       
        public ConnectionProfileDataModel ConnProfileBackup
        {
            // Plain storage with no change notification, so nothing bound to it refreshes when it
            // is replaced.
            get { return FConnProfileBackup; }
            set { FConnProfileBackup = value; }
        }




        /// <summary>
        /// gets  Combox's Auth Combo Box DataSrouce' 
        /// </summary>
        public ObservableCollection<SQLSvrAuthMode> ConnProfileAuthCollection
        {
            get { return FConnProfileAuthCollection; }
            set
            {
                if (FConnProfileAuthCollection != value)
                {
                    FConnProfileAuthCollection = value;
                    RaisePropertyChanged(C_ConnProfileAuthCollection);
                }
            }
        }

        /// <summary>
        /// Gets and sets CurrentConnProfile
        /// </summary>
        public ConnectionProfileDataModel CurrentConnProfile
        {
            get { return FCurrentConnProfile; }
            set
            {
                // ConnectionProfileDataModel overrides Equals but not the operator, so this is a
                // reference comparison. A different model with the same ProfileString still counts
                // as a change.
                if (FCurrentConnProfile != value)
                {
                    FCurrentConnProfile = value;
                    RaisePropertyChanged(C_CurrentConnProfile);
                }
            }
        }

        /// <summary>
        /// Gets and sets ConnProfileServerCollection as Combobo's DataSource
        /// </summary>
        public ObservableCollection<string> ConnProfileServerCollection
        {
            get { return FConnProfileServerCollection; }
            set
            {
                // This compares collections by reference. Items added to the current collection
                // are reported through its CollectionChanged event, not through this property.
                if (FConnProfileServerCollection != value)
                {
                    FConnProfileServerCollection = value;
                    RaisePropertyChanged(C_ConnProfileServerCollection);
                }
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="aView"></param>
        [ImportingConstructor]
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        public ConnectionDetailViewModel(IConnectionDetailView aView)
            : base(aView)
        {
            // Both collections exist from construction, so the combo boxes can bind to them before
            // any items are added.
            FConnProfileServerCollection = new ObservableCollection<string>();
            FConnProfileAuthCollection = new ObservableCollection<SQLSvrAuthMode>();
        }
        #endregion 
    }
}
