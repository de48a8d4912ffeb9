/*
 * Holds the bindable state of a server browser dialog: a full collection of server rows, a second
 * collection of the rows whose IsVisible flag is set, the selected row, name, domain and IP range
 * filter text, and status bar, progress bar and button state. Callers fill or replace
 * ServerBrowserDataModels, set IsVisible on its items, then call UpdateVisibleRowsCount to mirror
 * those flags into VisibleServerBrowserDataModels. Commands are plain settable properties assigned
 * by other code. Each setter raises PropertyChanged only when the value changes; a few also raise
 * names of properties that depend on them.
 */
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Windows.Input;
using System.Waf.Applications;
using System;
using System.Linq;
using Torritix.Tuning.SQLSvr.Applications.Common.DataModels;
using Torritix.Tuning.SQLSvr.Applications.Common.Views;

namespace Torritix.Tuning.SQLSvr.Applications.Common.ViewModels
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal class ServerBrowserViewModel : ViewModel<IConnectionServerBrowserView>
    {
        #region Fields

        /// <summary>
        /// Names passed to RaisePropertyChanged; each string must match its property's name
        /// exactly, spelling included, for bindings to see the change, as with C_DoubleClickServer
        /// whose text is DoublcClickServerCommand.
        /// </summary>
        private const string C_UpdateConnectionProfilerCmd = "UpdateConnectionProfilerCommand";
        private const string C_DoubleClickServer = "DoublcClickServerCommand";
        private const string C_CriteriaClickCmd = "CriteriaClickCommand";
        private const string C_RefleshServerBrowserCmd = "RefleshServerBrowserCommand";
        private const string C_SelectedServer = "SelectedServer";
        private const string C_ProgressBarValue = "ProgressBarValue";
        private const string C_StatusBarVisible = "StatusBarVisible";
        private const string C_ProgressBarVisible = "ProgressBarVisible";
        private const string C_StatusBarValue = "StatusBarValue";
        private const string C_DomainName = "DomainName";
        private const string C_ActiveSerivesVisible = "ActiveSerivesVisible";
        private const string C_RefleshBtnCaption = "RefleshBtnCaption";
        private const string C_SelectBtnActive = "SelectBtnActive";
        private const string C_NameFilter = "NameFilter";
        private const string C_IPAddressRangeOne = "IPAddressRangeOne";
        private const string C_IPAddressRange = "IPAddressRange";
        private const string C_IPAddressRangeTwo = "IPAddressRangeTwo";
        private const string C_ActiveSerives = "ActiveSerives";
        private const string C_ServerBrowserDataModels = "ServerBrowserDataModels";
        private const string C_VisibleServerBrowserDataModels = "VisibleServerBrowserDataModels";

        private string FDomainName;
        private string FNameFilter;
        private string FIPAddressRange;
        private string FIPAddressRangeOne;
        private string FIPAddressRangeTwo;
        private string FActiveSerives;
        private bool FActiveSerivesVisible;
        private bool FSelectBtnActive;
        private string FRefleshBtnCaption;
        private string FStatusBarValue;
        private bool FStatusBarVisible;
        private bool FProgressBarVisible;
        private ICommand FRefleshServerBrowserCommand;
        private ICommand FCriteriaClickCommand;
        private ICommand FUpdateConnectionProfilerCommand;
        private ICommand FDoublcClickServerCommand;
        /// <summary>
        /// The full set of rows; created once in InitViewModel but replaceable through
        /// ServerBrowserDataModels.
        /// </summary>
        private ObservableCollection<ServerBrowserDataModel> FServerBrowserDataModels;
        /// <summary>
        /// Subset of the full list with IsVisible set; this field is assigned only in
        /// InitViewModel, and within this class its contents change only in UpdateVisibleRowsCount.
        /// </summary>
        private ObservableCollection<ServerBrowserDataModel> FVisibleServerBrowserDataModels;
        private int FProgressBarValue;
        private ServerBrowserDataModel FSelectedServer;

        #endregion

        #region Properties
        /// <summary>
        /// Like every command property here, this holds whatever command other code assigns; this
        /// class never creates or runs one.
        /// </summary>
        public ICommand UpdateConnectionProfilerCommand
        {
            get { return FUpdateConnectionProfilerCommand; }
            set
            {
                if (FUpdateConnectionProfilerCommand != value)
                {
                    FUpdateConnectionProfilerCommand = value;
                    RaisePropertyChanged(C_UpdateConnectionProfilerCmd);
                }
            }
        }
        
        public ICommand DoublcClickServerCommand
        {
            get { return FDoublcClickServerCommand; }
            set
            {
                if (FDoublcClickServerCommand != value)
                {
                    FDoublcClickServerCommand = value;
                    RaisePropertyChanged(C_DoubleClickServer);
                }
            }
        }

        public ICommand CriteriaClickCommand
        {
            get { return FCriteriaClickCommand; }
            set
            {
                if (FCriteriaClickCommand != value)
                {
                    FCriteriaClickCommand = value;
                    RaisePropertyChanged(C_CriteriaClickCmd);
                }
            }
        }
        
        /// <summary>
        /// Recomputed on each read by scanning the full list, not the visible collection, so it
        /// reflects IsVisible flags even before UpdateVisibleRowsCount syncs them. Example: three
        /// rows with two visible gives 2. Assigning null to ServerBrowserDataModels makes this read
        /// throw.
        /// </summary>
        public int VisibleRowCount
        {
            get 
            { 
                var visibleRows = from num in FServerBrowserDataModels
                     where num.IsVisible
                     select num;
                return visibleRows.Count();
            }
        }

        public ICommand RefleshServerBrowserCommand
        {
            get { return FRefleshServerBrowserCommand; }
            set
            {
                if (FRefleshServerBrowserCommand != value)
                {
                    FRefleshServerBrowserCommand = value;
                    RaisePropertyChanged(C_RefleshServerBrowserCmd);
                }
            }
        }

        public ServerBrowserDataModel SelectedServer
        {
            get
            {
                return FSelectedServer;
            }
            set
            {
                // Setting the same row again raises nothing; setting null clears the selection and
                // raises a change.
                if (FSelectedServer != value)
                {
                    FSelectedServer = value;
                    RaisePropertyChanged(C_SelectedServer);
                }
            }
        }

        /// <summary>
        /// No range is enforced; whatever integer is set is passed on to bindings, starting at 0.
        /// </summary>
        public int ProgressBarValue
        {
            get { return FProgressBarValue; }
            set
            {
                if (FProgressBarValue != value)
                {
                    FProgressBarValue = value;
                    RaisePropertyChanged(C_ProgressBarValue);
                }
            }
        }

        public bool StatusBarVisible
        {
            get
            {
                return FStatusBarVisible;
            }
            set
            {
                if (FStatusBarVisible != value)
                {
                    FStatusBarVisible = value;
                    RaisePropertyChanged(C_StatusBarVisible);
                }
            }
        }

        public bool ProgressBarVisible
        {
            get
            {
                return FProgressBarVisible;
            }
            set
            {
                if (FProgressBarVisible != value)
                {
                    FProgressBarVisible = value;
                    RaisePropertyChanged(C_ProgressBarVisible);
                }
            }
        }

        public string StatusBarValue
        {
            get { return FStatusBarValue; }
            set
            {
                if (FStatusBarValue != value)
                {
                    FStatusBarValue = value;
                    RaisePropertyChanged(C_StatusBarValue);
                }
            }
        }

        public string DomainName
        {
            get { return FDomainName; }
            set
            {
                if (FDomainName != value)
                {
                    FDomainName = value;
                    RaisePropertyChanged(C_DomainName);
                }
            }
        }

        public bool ActiveSerivesVisible
        {
            get { return FActiveSerivesVisible; }
            set
            {
                if (FActiveSerivesVisible != value)
                {
                    FActiveSerivesVisible = value;
                    RaisePropertyChanged(C_ActiveSerivesVisible);
                }
            }
        }

        public string RefleshBtnCaption
        {
            get { return FRefleshBtnCaption; }
            set
            {
                if (FRefleshBtnCaption != value)
                {
                    FRefleshBtnCaption = value;
                    RaisePropertyChanged(C_RefleshBtnCaption);
                }
            }
        }

        public bool SelectBtnActive
        {
            get { return FSelectBtnActive; }
            set
            {
                if (FSelectBtnActive != value)
                {
                    FSelectBtnActive = value;
                    RaisePropertyChanged(C_SelectBtnActive);
                }
            }
        }

        public string IPAddressRange
        {
            get { return FIPAddressRange; }
            set
            {
                if (FIPAddressRange != value)
                {
                    FIPAddressRange = value;
                    RaisePropertyChanged(C_IPAddressRange);
                }
            }
        }

        /// <summary>
        /// Only stores and announces the filter text; no filtering happens in this class, rows are
        /// shown or hidden through their IsVisible flags.
        /// </summary>
        public string NameFilter
        {
            get { return FNameFilter; }
            set
            {
                if (FNameFilter != value)
                {
                    FNameFilter = value;
                    RaisePropertyChanged(C_NameFilter);
                }
            }
        }

        /// <summary>
        /// Changing either end of the range also raises IPAddressRange, so anything bound to that
        /// name re-reads it; the IPAddressRange getter still returns its own field, which these
        /// setters do not touch.
        /// </summary>
        public string IPAddressRangeOne
        {
            get { return FIPAddressRangeOne; }
            set
            {
                if (FIPAddressRangeOne != value)
                {
                    FIPAddressRangeOne = value;
                    RaisePropertyChanged(C_IPAddressRangeOne);
                    RaisePropertyChanged(C_IPAddressRange);
                }
            }
        }

        public string IPAddressRangeTwo
        {
            get { return FIPAddressRangeTwo; }
            set
            {
                if (FIPAddressRangeTwo != value)
                {
                    FIPAddressRangeTwo = value;
                    RaisePropertyChanged(C_IPAddressRangeTwo);
                    RaisePropertyChanged(C_IPAddressRange);
                }
            }
        }

        public string ActiveSerives
        {
            get { return FActiveSerives; }
            set
            {
                if (FActiveSerives != value)
                {
                    FActiveSerives = value;
                    RaisePropertyChanged(C_ActiveSerives);
                }
            }
        }

        /// <summary>
        /// Replacing the collection also announces VisibleServerBrowserDataModels, but its contents
        /// are not rebuilt here; call UpdateVisibleRowsCount afterwards to drop rows of the old
        /// list and add visible rows of the new one.
        /// </summary>
        public ObservableCollection<ServerBrowserDataModel> ServerBrowserDataModels
        {
            get { return FServerBrowserDataModels; }
            set
            {
                if (FServerBrowserDataModels != value)
                {
                    FServerBrowserDataModels = value;
                    RaisePropertyChanged(C_ServerBrowserDataModels);
                    RaisePropertyChanged(C_VisibleServerBrowserDataModels);
                }
            }
        }

        /// <summary>
        /// Syncs the visible list with the IsVisible flag of each item in the full list. Items
        /// already present are not added again, and hidden ones are removed. Items are appended in
        /// the order they turn visible, so the visible list can differ in order from the full list.
        /// Items that are no longer in the full list are removed first.
        /// </summary>
        public void UpdateVisibleRowsCount()
        {
            // Walks backwards so RemoveAt does not shift the positions still to be checked.
            // Membership is tested by reference, so a row equal to, but not the same object as,
            // one in the full list is still removed.
            for (int i = FVisibleServerBrowserDataModels.Count - 1; i >= 0; i--)
            {
                if (!FServerBrowserDataModels.Any(s => ReferenceEquals(s, FVisibleServerBrowserDataModels[i])))
                    FVisibleServerBrowserDataModels.RemoveAt(i);
            }
            // Contains and Remove use the collection's default equality for the row type, unlike
            // the reference test above. Each check scans the visible list, so a pass costs about
            // full count times visible count. Example: full [A, B, C] with A and C visible and
            // visible list [C] becomes [C, A].
            foreach (ServerBrowserDataModel sbInfo in FServerBrowserDataModels)
            {
                if (sbInfo.IsVisible)
                {
                    if (!FVisibleServerBrowserDataModels.Contains(sbInfo))
                        FVisibleServerBrowserDataModels.Add(sbInfo);
                }
                else
                {
                    if (FVisibleServerBrowserDataModels.Contains(sbInfo))
                        FVisibleServerBrowserDataModels.Remove(sbInfo);
                }
            }
            // The collection already raises its own change events for each add and remove; this
            // extra notice also reaches bindings on the property name, even when nothing changed.
            RaisePropertyChanged(C_VisibleServerBrowserDataModels);
        }

        /// <summary>
        /// Read-only, so bindings see one instance for the object's life and never need
        /// re-attaching.
        /// </summary>
        public ObservableCollection<ServerBrowserDataModel> VisibleServerBrowserDataModels
        {
            get { return FVisibleServerBrowserDataModels; }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Runs from the constructor before any binding, so fields are set directly and no
        /// PropertyChanged is raised. Both collections must exist before VisibleRowCount or
        /// UpdateVisibleRowsCount is used.
        /// </summary>
        private void InitViewModel()
        {
            FVisibleServerBrowserDataModels = new ObservableCollection<ServerBrowserDataModel>();
            FServerBrowserDataModels = new ObservableCollection<ServerBrowserDataModel>();
            // The Reflesh button caption comes from the rcCommon resources rather than a literal.
            FRefleshBtnCaption = Torritix.Tuning.SQLSvr.Applications.Common.rcCommon.ServerBroswerRefreshButtonText;
            FSelectBtnActive = false;
            FActiveSerivesVisible = false;
            FProgressBarValue = 0; 
        }
        /// <summary>
        /// MEF creates a new instance per import (NonShared) and passes the view in; the base
        /// ViewModel receives it before InitViewModel sets up the collections.
        /// </summary>
        [ImportingConstructor]
        public ServerBrowserViewModel(IConnectionServerBrowserView aView)
            :base(aView) 
        {
            InitViewModel();
            
        }
        #endregion Constructors

    }
}
