/*
 * View model for a connection manager dialog; because of its NonShared export, MEF creates a fresh
 * instance for each import. It holds a collection of connection profile models, the indexes of the
 * selected rows, one displayed profile, a detail view object, a busy flag, a button visibility,
 * and two commands that callers assign from outside. Every setter raises a change notice only when
 * the new value differs; for reference types that means a different instance. Changing the
 * displayed profile makes the OK command re-query whether it can run, and CanSelectConnection is
 * the check that depends on that profile.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Waf.Applications;
using System.Windows;
using System.Windows.Input;

using Quest.Tuning.Common.Applications.ViewModels;
using Quest.Tuning.Common.Business.TraceUtils;
using Quest.Tuning.Common.Business.Utils;
using Quest.Tuning.SQLSvr.Applications.Common.DataModels;
using Quest.Tuning.SQLSvr.Applications.Common.Views;
using Quest.Tuning.Common.Applications.Interfaces;
using Quest.Tuning.SQLSvr.Business.Common;
using Quest.Tuning.SQLSvr.Business.Common.ConnecProfile;

using Quest.Tuning.SQLSvr.Domain.Common;

namespace Quest.Tuning.SQLSvr.Applications.Common.ViewModels
{
    [PartCreationPolicy(CreationPolicy.NonShared), Export]
    internal class ConnectionManagerViewModel : DialogViewModelBase<IConnectionManagerView>
    {
        /// <summary>
        /// Each constant must equal the name of the property its setter notifies for, or bound
        /// views never hear about the change.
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

        /// <summary>
        /// Notices fire only when ConnProfileCollection is replaced as a whole; adding or removing
        /// rows raises the collection's own events instead.
        /// </summary>
        private ObservableCollection<ConnectionProfileDataModel> FConnProfileCollection;

        private object FConnDetailView;

        private ICommand FConnectCommand;
        private ICommand FRemoveSelectedConnProfileCommand;

        /// <summary>
        /// Starts as an empty model rather than null, so bindings have an object to read;
        /// CanSelectConnection still returns false until this holds a profile with non-empty text.
        /// </summary>
        private ConnectionProfileDataModel FDisplayedConnProfile = new ConnectionProfileDataModel();
        /// <summary>
        /// Holds indexes into the profile collection; changing this list in place raises no notice,
        /// and only assigning a different list does.
        /// </summary>
        private List<int> FSelectedConnProfileIndexes;

        private bool FIsWorking;
        private Visibility FSelectButtonVisibility;
        /// <summary>
        /// Command instances come from outside this class and stay null until assigned; the setter
        /// notifies only when it gets a different instance.
        /// </summary>
        public ICommand RemoveSelectedConnProfileCommand
        {
            get
            {
                return FRemoveSelectedConnProfileCommand;
            }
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
            get
            {
                return FIsWorking;
            }
            set
            {
                if (FIsWorking != value)
                {
                    FIsWorking = value;
                    RaisePropertyChanged(C_IsWorking);
                }
            }
        }
        public ICommand ConnectCommand
        {
            get
            {
                return FConnectCommand;
            }
            set
            {
                if (FConnectCommand != value)
                {
                    FConnectCommand = value;
                    RaisePropertyChanged(C_ConnectCmd);
                }
            }
        }
        /// <summary>
        /// Held as object; the != test compares references, so assigning the same instance again
        /// raises nothing.
        /// </summary>
        public object ConnDetailView
        {
            get
            {
                return FConnDetailView;
            }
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
            get
            {
                return FConnProfileCollection;
            }
            set
            {
                if (FConnProfileCollection != value)
                {
                    FConnProfileCollection = value;
                    RaisePropertyChanged(C_ConnProfileCollection);
                }
            }
        }
        public List<int> SelectedConnProfileIndexes
        {
            get
            {
                return FSelectedConnProfileIndexes;
            }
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
            get
            {
                return FDisplayedConnProfile;
            }
            set
            {
                if (FDisplayedConnProfile != value)
                {
                    FDisplayedConnProfile = value;
                    RaisePropertyChanged(C_Prop_DisplayedConnProfile);
                    {
                        // Refreshes the OK command's state right after the new profile is stored;
                        // the cast yields null if OKCommand is not a DelegateCommand, and then no
                        // refresh happens.
                        var aCmd = OpenCloseDataModel.OKCommand as DelegateCommand;
                        if (aCmd != null)
                        {
                            aCmd.RaiseCanExecuteChanged();
                        }
                    }
                }
            }
        }
        public Visibility SelectButtonVisibility
        {
            get
            {
                return FSelectButtonVisibility;
            }
            set
            {
                if (FSelectButtonVisibility != value)
                {
                    FSelectButtonVisibility = value;
                    RaisePropertyChanged(C_Prop_SelectButtonVisibility);
                }
            }
        }

        /// <summary>
        /// MEF supplies the view through this constructor; ConnProfileCollection and
        /// SelectedConnProfileIndexes stay null until a caller assigns them.
        /// </summary>
        [ImportingConstructor]
        public ConnectionManagerViewModel(IConnectionManagerView aView)
            : base(aView)
        {
        }
        /// <summary>
        /// Builds the dialog data model with two checks: one that always allows, and
        /// CanSelectConnection, which the DisplayedConnProfile setter makes the OK command
        /// re-evaluate.
        /// </summary>
        protected override void InitializeOpenCloseDataModel()
        {
            OpenCloseDataModel = new Quest.Tuning.Common.Applications.DataModels.DialogBaseDataModel(() => true, CanSelectConnection);
        }
        private bool CanSelectConnection()
        {
            // The conditions are checked left to right, so no null is dereferenced; for example, a
            // profile whose ProfileString is null or empty yields false, while any non-empty text
            // yields true.
            return (DisplayedConnProfile != null) && (DisplayedConnProfile.ConnProfile != null) && (!string.IsNullOrEmpty(DisplayedConnProfile.ConnProfile.ProfileString));
        }    }
}
