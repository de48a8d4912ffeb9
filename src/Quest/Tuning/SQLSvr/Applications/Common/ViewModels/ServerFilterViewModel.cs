/*
 * View model for a server filter dialog; MEF creates a fresh instance for each import. It holds
 * two criteria, each with its own on/off flag: a domain name chosen from a list of names, and an
 * IP range given as start and end text. It also holds an update command that callers assign from
 * outside. Setters only store values and raise change notices; nothing here checks addresses or
 * links a flag to its fields.
 */
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Waf.Applications;
using System.Windows.Input;
using Quest.Tuning.SQLSvr.Applications.Common.ViewModels;
using Quest.Tuning.SQLSvr.Applications.Common.Views;

namespace Quest.Tuning.SQLSvr.Applications.Common.ViewModels
{
    [PartCreationPolicy(CreationPolicy.NonShared), Export]
    internal class ServerFilterViewModel : ViewModel<IServiceFilterView>
    {
        /// <summary>
        /// Names must match the properties as spelled, IPAdressCheck included, or bound views miss
        /// the change.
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
        /// <summary>
        /// Created empty in the constructor, so it is not null until a caller assigns something
        /// else; adding names raises collection events, not this property's notice.
        /// </summary>
        private ObservableCollection<string> FDomainNameList;
        private string FDomainName;
        private bool FIPAdressCheck;
        private string FIPStart;
        private ICommand FUpdateServerBrowserCommand;

        /// <summary>
        /// Null until a caller assigns it; this class never creates or runs the command.
        /// </summary>
        public ICommand UpdateServerBrowserCommand
        {
            get
            {
                return FUpdateServerBrowserCommand;
            }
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
        /// Clearing the flag leaves DomainName untouched, so the last value stays stored.
        /// </summary>
        public bool DomainCheck
        {
            get
            {
                return FDomainCheck;
            }
            set
            {
                if (FDomainCheck != value)
                {
                    FDomainCheck = value;
                    RaisePropertyChanged(C_DomainCheck);
                }
            }
        }
        public ObservableCollection<string> DomainNameList
        {
            get
            {
                return FDomainNameList;
            }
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
            get
            {
                return FIPAdressCheck;
            }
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
        /// Stored as typed text; a start after the end, or a malformed address, is accepted as is.
        /// </summary>
        public string IPStart
        {
            get
            {
                return FIPStart;
            }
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
            get
            {
                return FIPEnd;
            }
            set
            {
                if (FIPEnd != value)
                {
                    FIPEnd = value;
                    RaisePropertyChanged(C_IPEnd);
                }
            }
        }

        /// <summary>
        /// MEF supplies the view; every field except the domain list keeps its default, so both
        /// flags start false.
        /// </summary>
        [ImportingConstructor]
        public ServerFilterViewModel(IServiceFilterView aView)
            : base(aView)
        {
            FDomainNameList = new ObservableCollection<string>();
        }
    }
}
