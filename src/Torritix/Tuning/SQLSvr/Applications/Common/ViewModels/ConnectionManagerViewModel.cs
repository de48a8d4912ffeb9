/*
 * Holds the bindable state of a connection manager dialog: a collection of connection profiles,
 * the indexes selected in it, the profile currently displayed, a detail view object, a working
 * flag and the visibility of a select button. Every property setter stores the value and raises
 * PropertyChanged only when the value differs. Commands are plain settable properties, so other
 * code must assign them before the view can run them. The base dialog model is built with
 * CanSelectConnection, and changing DisplayedConnProfile prompts OKCommand to re-query its enabled
 * state.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Waf.Applications;
using System.Windows;
using System.Windows.Input;

using Torritix.Tuning.Common.Applications.DataModels;
using Torritix.Tuning.Common.Applications.ViewModels;
using Torritix.Tuning.SQLSvr.Applications.Common.DataModels;
using Torritix.Tuning.SQLSvr.Applications.Common.Views;

namespace Torritix.Tuning.SQLSvr.Applications.Common.ViewModels
{
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export]
    internal class ConnectionManagerViewModel : DialogViewModelBase<IConnectionManagerView>
    {
        #region Fields
        /// <summary>
        /// Property names passed to RaisePropertyChanged; each must match its property's name
        /// exactly, or bindings listening for that name see no change.
        /// </summary>
        private const string C_RemoveSelectedConnProfileCmd = "RemoveSelectedConnProfileCommand";
        private const string C_ConnectCmd = "ConnectCommand";
        private const string C_IsWorking = "IsWorking";
        private const string C_SelectConnProfileCommand = "SelectConnProfileCommand";
        private const string C_ConnDetailView = "ConnDetailView";
        private const string C_ConnProfileCollection = "ConnProfileCollection";
        private const string C_Prop_DisplayedConnProfile = "DisplayedConnProfile";
        private const string C_Prop_SelectedConnProfileIndexes = "SelectedConnProfileIndexes";
        private const string C_Prop_SelectButtonVisibility = "SelectButtonVisibility";
        private ObservableCollection<ConnectionProfileDataModel> FConnProfileCollection;
        private object FConnDetailView;
        private ICommand FConnectCommand;
        private ICommand FRemoveSelectedConnProfileCommand;
        private List<int> FSelectedConnProfileIndexes;
        private bool FIsWorking;
        private Visibility FSelectButtonVisibility;
        /// <summary>
        /// Starts as an empty model rather than null, so CanSelectConnection has an object to
        /// inspect before any profile is shown; it still returns false until that model has a
        /// ConnProfile with a non-empty ProfileString.
        /// </summary>
        private ConnectionProfileDataModel FDisplayedConnProfile = new ConnectionProfileDataModel();
        #endregion

        #region Properties
        public ICommand RemoveSelectedConnProfileCommand
        {
            get { return FRemoveSelectedConnProfileCommand; }
            set
            {
                if (FRemoveSelectedConnProfileCommand != value)
                {
                    FRemoveSelectedConnProfileCommand = value;
                    RaisePropertyChanged(C_RemoveSelectedConnProfileCmd);
                }
            }
        }

        public bool IsWorking
        {
            get { return this.FIsWorking; }
            set
            {
                if (this.FIsWorking != value)
                {
                    this.FIsWorking = value;
                    RaisePropertyChanged(C_IsWorking);
                }
            }
        }

        public ICommand ConnectCommand
        {
            get { return FConnectCommand; }
            set
            {
                if (FConnectCommand != value)
                {
                    FConnectCommand = value;
                    RaisePropertyChanged(C_ConnectCmd);
                }
            }
        }

        public object ConnDetailView
        {
            get { return FConnDetailView; }
            set
            {
                if (FConnDetailView != value)
                {
                    FConnDetailView = value;
                    RaisePropertyChanged(C_ConnDetailView);
                }
            }
        }

        public ObservableCollection<ConnectionProfileDataModel> ConnProfileCollection
        {
            get { return FConnProfileCollection; }
            set
            {
                if (FConnProfileCollection != value)
                {
                    FConnProfileCollection = value;
                    RaisePropertyChanged(C_ConnProfileCollection);
                }
            }
        }

        /// <summary>
        /// Replacing the list raises a change; adding to or removing from the same List instance
        /// raises nothing, since List has no change events and the setter compares references.
        /// </summary>
        public List<int> SelectedConnProfileIndexes
        {
            get { return FSelectedConnProfileIndexes; }
            set
            {
                if (FSelectedConnProfileIndexes != value)
                {
                    FSelectedConnProfileIndexes = value;
                    RaisePropertyChanged(C_Prop_SelectedConnProfileIndexes);
                }
            }
        }

        public ConnectionProfileDataModel DisplayedConnProfile
        {
            get { return FDisplayedConnProfile; }
            set
            {
                // Assigning the same instance again raises nothing and skips the OK re-check
                // below.
                if (FDisplayedConnProfile != value)
                {
                    FDisplayedConnProfile = value;
                    RaisePropertyChanged(C_Prop_DisplayedConnProfile);

                    // Only a DelegateCommand is told to re-query; any other ICommand type held in
                    // OKCommand is left alone, so its enabled state does not follow the new
                    // profile from here.
                    var guard = this.OpenCloseDataModel.OKCommand as DelegateCommand;
                    if (guard != null)
                        guard.RaiseCanExecuteChanged();
                }
            }
        }

        public Visibility SelectButtonVisibility
        {
            get { return FSelectButtonVisibility; }
            set
            {
                if (FSelectButtonVisibility != value)
                {
                    FSelectButtonVisibility = value;
                    RaisePropertyChanged(C_Prop_SelectButtonVisibility);
                }
            }
        }

        #endregion

        #region Constructors
        [ImportingConstructor]
        public ConnectionManagerViewModel(IConnectionManagerView aView)
            :base(aView)
        { }
        #endregion Constructors

        /// <summary>
        /// Gives the base class a dialog model built from an always-true predicate and
        /// CanSelectConnection.
        /// </summary>
        protected override void InitializeOpenCloseDataModel()
        {
            base.OpenCloseDataModel =
                new DialogBaseDataModel(() => true, CanSelectConnection);
        }

        /// <summary>
        /// Each link is null-checked in order, so a null profile or null ConnProfile yields false
        /// instead of throwing. Example: a ProfileString of "" gives false; any non-empty string
        /// gives true.
        /// </summary>
        private bool CanSelectConnection()
        {
            return DisplayedConnProfile != null && 
                    DisplayedConnProfile.ConnProfile != null && 
                    !string.IsNullOrEmpty(DisplayedConnProfile.ConnProfile.ProfileString);
        }

    }
}
