/*
 * Holds the bindable filter choices of a server filter dialog: a domain name with a list of domain
 * names, a domain check flag, an IP start and end pair with its own check flag, and a command that
 * other code assigns. Each setter stores the value and raises PropertyChanged only when it
 * differs, so equal values cause no binding traffic. No validation or filtering happens here; IP
 * values are kept as plain strings.
 */
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Input;
using System.Waf.Applications;
using Torritix.Tuning.SQLSvr.Applications.Common.Views;
using Torritix.Tuning.SQLSvr.Applications.Common.ViewModels;

namespace Torritix.Tuning.SQLSvr.Applications.Common.ViewModels
{
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export]
    internal class ServerFilterViewModel: ViewModel<IServiceFilterView>
    {
        #region Fields
        /// <summary>
        /// Property names passed to RaisePropertyChanged; each must match its property's name
        /// exactly, including the IPAdressCheck spelling.
        /// </summary>
        private const string C_UpdateServerBrowserCmd = "UpdateServerBrowserCommand";
        private const string C_DomainName = "DomainName";
        private const string C_DomainCheck = "DomainCheck";
        private const string C_DomainNameList = "DomainNameList";
        private const string C_IPAdressCheck = "IPAdressCheck";
        private const string C_IPStart = "IPStart";
        private const string C_IPEnd = "IPEnd";

        private bool FDomainCheck;
        private string FIPEnd;
        private ObservableCollection<string> FDomainNameList;
        private string FDomainName;
        private bool FIPAdressCheck;
        private string FIPStart;
        private ICommand FUpdateServerBrowserCommand;

        #endregion

        #region Properties

        public ICommand UpdateServerBrowserCommand
        {
            get { return FUpdateServerBrowserCommand; }
            set
            {
                if (FUpdateServerBrowserCommand != value)
                {
                    FUpdateServerBrowserCommand = value;
                    RaisePropertyChanged(C_UpdateServerBrowserCmd);
                }
            }
        }
        public string DomainName
        {
            get { return FDomainName; }
            set
            {
                // String != compares contents, so setting an equal string held in another instance
                // raises nothing.
                if (FDomainName != value)
                {
                    FDomainName = value;
                    RaisePropertyChanged(C_DomainName);
                }
            }
        }

        public bool DomainCheck
        {
            get { return FDomainCheck; }
            set
            {
                if (FDomainCheck != value)
                {
                    FDomainCheck = value;
                    RaisePropertyChanged(C_DomainCheck);
                }
            }
        }

        /// <summary>
        /// Replacing the list raises a change; items added to or removed from the same list are
        /// announced by the collection itself, not by this setter.
        /// </summary>
        public ObservableCollection<string> DomainNameList
        {
            get { return FDomainNameList; }
            set
            {
                if (FDomainNameList != value)
                {
                    FDomainNameList = value;
                    RaisePropertyChanged(C_DomainNameList);
                }
            }
        }

        public bool IPAdressCheck
        {
            get { return FIPAdressCheck; }
            set
            {
                if (FIPAdressCheck != value)
                {
                    FIPAdressCheck = value;
                    RaisePropertyChanged(C_IPAdressCheck);
                }
            }
        }

        /// <summary>
        /// Stored as entered; nothing here checks that it parses as an address or that it comes
        /// before IPEnd.
        /// </summary>
        public string IPStart
        {
            get { return FIPStart; }
            set
            {
                if (FIPStart != value)
                {
                    FIPStart = value;
                    RaisePropertyChanged(C_IPStart);
                }
            }
        }

        public string IPEnd
        {
            get { return FIPEnd; }
            set
            {
                if (FIPEnd != value)
                {
                    FIPEnd = value;
                    RaisePropertyChanged(C_IPEnd);
                }
            }
        }

        #endregion

        #region Constructors
        [ImportingConstructor]
        public ServerFilterViewModel(IServiceFilterView aView)
            :base(aView) 
        {
            // The domain list starts empty rather than null, so a bound list shows no items until
            // entries are added; other fields keep their defaults, false and null.
            FDomainNameList = new ObservableCollection<string>();
        }
        #endregion Constructors
    }
}
