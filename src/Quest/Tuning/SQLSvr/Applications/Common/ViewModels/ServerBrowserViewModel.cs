/*
 * View model for a server browser dialog; MEF creates a fresh instance for each import. It keeps
 * two collections: the full list of server rows, and a separate visible list that holds only rows
 * whose IsVisible flag is true. The visible list is not derived automatically: after the full list
 * is replaced or any row's IsVisible changes, a caller must call UpdateVisibleRowsCount to bring
 * it back in line. The other properties carry filter text, IP range ends, status and progress bar
 * state, button caption and state, and four commands assigned from outside, each raising a change
 * notice only on a real change.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Waf.Applications;
using System.Windows.Input;
using Quest.Tuning.Common.Business.Utils;
using Quest.Tuning.SQLSvr.Applications.Common.Controllers;
using Quest.Tuning.SQLSvr.Applications.Common.DataModels;
using Quest.Tuning.SQLSvr.Applications.Common.Views;
using System.Windows;
using System.Windows.Threading;
using Quest.Tuning.SQLSvr.Business.Common;
using Quest.Tuning.SQLSvr.Business.Common.ConnecProfile;

namespace Quest.Tuning.SQLSvr.Applications.Common.ViewModels
{
    [PartCreationPolicy(CreationPolicy.NonShared), Export]
    internal class ServerBrowserViewModel : ViewModel<IConnectionServerBrowserView>
    {
        /// <summary>
        /// These strings must match the property names exactly as spelled, including
        /// DoublcClickServerCommand, Reflesh and Serives, because RaisePropertyChanged hands them
        /// to bound views.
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

        /// <summary>
        /// Filter and address values are plain text; nothing in this class parses or checks them.
        /// </summary>
        private string FNameFilter;
        private string FIPAddressRange;
        private string FIPAddressRangeOne;
        private string FIPAddressRangeTwo;

        private string FActiveSerives;
        private bool FActiveSerivesVisible = false;
        private bool FSelectBtnActive = false;
        private string FRefleshBtnCaption;

        private string FStatusBarValue;
        private bool FStatusBarVisible;
        private bool FProgressBarVisible;
        private ICommand FRefleshServerBrowserCommand;
        private ICommand FCriteriaClickCommand;
        private ICommand FUpdateConnectionProfilerCommand;
        private ICommand FDoublcClickServerCommand;

        /// <summary>
        /// The full row list; VisibleRowCount and the visible list are both derived from it.
        /// </summary>
        private ObservableCollection<ServerBrowserDataModel> FServerBrowserDataModels;


        /// <summary>
        /// The visible subset is created once in InitViewModel and never replaced, so bindings keep
        /// one instance and see changes through its collection events.
        /// </summary>
        private ObservableCollection<ServerBrowserDataModel> FVisibleServerBrowserDataModels;

        private int FProgressBarValue = 0;
        private ServerBrowserDataModel FSelectedServer;
        /// <summary>
        /// Commands are assigned from outside and stay null until then.
        /// </summary>
        public ICommand UpdateConnectionProfilerCommand
        {
            get
            {
                return FUpdateConnectionProfilerCommand;
            }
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
            get
            {
                return FDoublcClickServerCommand;
            }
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
            get
            {
                return FCriteriaClickCommand;
            }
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
        /// Recounts on every read by scanning the full list; for example, five rows with two hidden
        /// gives 3. This class raises no change notice for it, so views see a new count only when
        /// they read it again.
        /// </summary>
        public int VisibleRowCount
        {
            get
            {
                var vStat = from num in FServerBrowserDataModels
                            where num.IsVisible == true
                            select num;
                      
                return vStat.Count();
            }
        }

        public ICommand RefleshServerBrowserCommand
        {
            get
            {
                return FRefleshServerBrowserCommand;
            }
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
                if (FSelectedServer != value)
                {
                    FSelectedServer = value;
                    RaisePropertyChanged(C_SelectedServer);
                }
            }
        }
        /// <summary>
        /// Holds whatever integer a caller sets; no range is enforced here.
        /// </summary>
        public int ProgressBarValue
        {
            get
            {
                return FProgressBarValue;
            }
            set
            {
                if (FProgressBarValue != value)
                {
                    FProgressBarValue = value;
                    RaisePropertyChanged(C_ProgressBarValue);
                }
            }
        }
        /// <summary>
        /// Status bar and progress bar visibility are independent flags; setting one does not
        /// change the other.
        /// </summary>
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
            get
            {
                return FStatusBarValue;
            }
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
            get
            {
                return FDomainName;
            }
            set
            {
                if (FDomainName != value)
                {
                    FDomainName = value;
                    RaisePropertyChanged(C_DomainName);
                }
            }
        }
        /// <summary>
        /// Starts false, and only callers outside this class set it true.
        /// </summary>
        public bool ActiveSerivesVisible
        {
            get
            {
                return FActiveSerivesVisible;
            }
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
            get
            {
                return FRefleshBtnCaption;
            }
            set
            {
                if (FRefleshBtnCaption != value)
                {
                    FRefleshBtnCaption = value;
                    RaisePropertyChanged(C_RefleshBtnCaption);
                }
            }
        }

        /// <summary>
        /// Starts false; this class never turns it on itself, so a caller must set it.
        /// </summary>
        public bool SelectBtnActive
        {
            get
            {
                return FSelectBtnActive;
            }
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
            get
            {
                return FIPAddressRange;
            }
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
        /// Stored as typed; this class does no filtering with it.
        /// </summary>
        public string NameFilter
        {
            get
            {
                return FNameFilter;
            }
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
        /// Raises its own notice and one for IPAddressRange, so views bound to IPAddressRange read
        /// it again whenever either end of the range changes.
        /// </summary>
        public string IPAddressRangeOne
        {
            get
            {
                return FIPAddressRangeOne;
            }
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
            get
            {
                return FIPAddressRangeTwo;
            }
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
            get
            {
                return FActiveSerives;
            }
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
        /// Replacing the list notifies both the full and visible properties, but the visible list
        /// itself is not rebuilt here, so call UpdateVisibleRowsCount after assigning. A null value
        /// makes that method and VisibleRowCount throw.
        /// </summary>
        public ObservableCollection<ServerBrowserDataModel> ServerBrowserDataModels
        {
            get
            {
                return FServerBrowserDataModels;
            }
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
        /// Updates the visible list in place, so each step raises collection events on the same
        /// instance rather than swapping in a new list.
        /// </summary>
        public void UpdateVisibleRowsCount()
        {
            // Rows dropped from the full list are removed first; then the rows of the full list
            // are checked.
            for (int i = FVisibleServerBrowserDataModels.Count - 1; i >= 0; i--)
            {
                // Walks backwards so RemoveAt does not shift the indexes still to visit; identity,
                // not Equals, decides whether a row still belongs to the full list. Each check
                // scans the whole full list, so this pass costs visible count times full count.
                if (!FServerBrowserDataModels.Any(s => ReferenceEquals(s, FVisibleServerBrowserDataModels[i])))
                    FVisibleServerBrowserDataModels.RemoveAt(i);
            }
            // Newly visible rows are appended at the end, so the order can differ from the full
            // list: with full [A, B, C], visible [C] and A now visible, the result is [C, A].
            foreach (ServerBrowserDataModel serverinfo in FServerBrowserDataModels)
            {
                if (serverinfo.IsVisible == true)
                {
                    // The Contains check keeps a row that is already visible from being added
                    // twice.
                    if (FVisibleServerBrowserDataModels.Contains(serverinfo) == false)
                        FVisibleServerBrowserDataModels.Add(serverinfo);
                }
                else
                {
                    // Hidden rows are dropped; a hidden row that was never in the visible list is
                    // left alone.
                    if (FVisibleServerBrowserDataModels.Contains(serverinfo) == true)
                        FVisibleServerBrowserDataModels.Remove(serverinfo);
                }
            }

            // Raised even when nothing changed, once all collection edits are done.
            RaisePropertyChanged(C_VisibleServerBrowserDataModels);
        }

        /// <summary>
        /// Get-only: callers read and bind this instance but cannot swap it.
        /// </summary>
        public ObservableCollection<ServerBrowserDataModel> VisibleServerBrowserDataModels
        {
            get
            {
                return FVisibleServerBrowserDataModels;
            }

        }


        /// <summary>
        /// Writes backing fields directly, so none of these assignments raises a change notice;
        /// both lists start empty rather than null.
        /// </summary>
        private void InitViewModel()
        {
            FVisibleServerBrowserDataModels = new ObservableCollection<ServerBrowserDataModel>();

            FServerBrowserDataModels = new ObservableCollection<ServerBrowserDataModel>();

            FRefleshBtnCaption = rcCommon.ServerBroswerRefreshButtonText;
            FSelectBtnActive = false;
            FActiveSerivesVisible = false;
            FProgressBarValue = 0;
        }

        /// <summary>
        /// MEF supplies the view; InitViewModel runs after the base constructor, so both lists
        /// exist before any caller can touch them.
        /// </summary>
        [ImportingConstructor]
        public ServerBrowserViewModel(IConnectionServerBrowserView aView)
            : base(aView)
        {
            InitViewModel();
        }

    }
}
