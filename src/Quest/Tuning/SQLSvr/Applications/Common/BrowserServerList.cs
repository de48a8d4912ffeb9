/*
 * Process-wide singleton, reached through Instance, that holds an observable list of server
 * browser entries and a domain name, both of which any caller can read or replace.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Quest.Tuning.SQLSvr.Applications.Common.DataModels;

namespace Quest.Tuning.SQLSvr.Applications.Common
{
    class BrowserServerList
    {
        ObservableCollection<ServerBrowserDataModel> FList;
        string FDomainName;

        public static readonly BrowserServerList Instance = new BrowserServerList();

        private BrowserServerList()
        {
            FList = GetInstance();
        }

        /// <summary>
        /// When called from the constructor FList is still null, so this always creates an empty
        /// list there; a later call would return the existing list.
        /// </summary>
        private ObservableCollection<ServerBrowserDataModel> GetInstance()
        {
            if (FList == null)  
            {
                FList = new ObservableCollection<ServerBrowserDataModel>();
            }
            return FList;
        }
        public string DomainName
        {
            get { return FDomainName; }
            set { FDomainName = value; }
        }

        public ObservableCollection<ServerBrowserDataModel> List
        {
            get { return FList; }
            set { FList = value; }
        }
    }
}
