namespace Torritix.Tuning.SQLSvr.Applications.Common
{
    using System.Collections.ObjectModel;
    using System.DirectoryServices;
    using Common.DataModels;
    using Torritix.Tuning.SQLSvr.Domain.Common;

    /// <summary>
    /// server list define
    /// </summary>
    internal class BrowserServerList
    {
        /// <summary>
        /// store the singleton instance
        /// </summary>
        public static readonly BrowserServerList Instance = new BrowserServerList();

        private ObservableCollection<ServerBrowserDataModel> FList;

        private string FDomainName;
        private BrowserServerList()
        {
            // FList is still null while the constructor runs, so this always creates a new empty
            // collection for the one shared instance.
            this.FList = GetInstance();
        }

        private ObservableCollection<ServerBrowserDataModel> GetInstance()
        {
            if (this.FList == null)
            {
                this.FList = new ObservableCollection<ServerBrowserDataModel>();
            }
            return this.FList;
        }

        /// <summary>
        /// Gets or sets the domain name
        /// </summary>
        public string DomainName
        {
            get { return FDomainName; }
            set
            {
                FDomainName = value;
            }
        }

        /// <summary>
        /// Gets or sets the server list
        /// </summary>
        public ObservableCollection<Common.DataModels.ServerBrowserDataModel> List
        {
            get { return FList; }
            // The setter replaces the shared list with no change notification, so views bound to
            // the old collection keep showing it.
            set { FList = value; }
        }

    }

}
