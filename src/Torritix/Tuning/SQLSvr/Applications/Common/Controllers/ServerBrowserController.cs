/*
 * Drives a modal dialog that finds SQL Server instances on the network, shows them in a filterable
 * grid and hands the chosen server back through a callback. ShowDialog starts one thread that
 * lists the WinNT domains. Unless servers cached from an earlier search exist, it also starts a
 * search thread. That thread lists servers in the chosen or current domain, then in each other
 * domain, and then asks each listed server for its version over UDP. Rows, versions and progress
 * changes caused by worker threads and the timer go through the synchronization service's Invoke.
 * A stop flag, a manual-reset event and the shared domain list coordinate the threads, and the
 * name, domain and IP filters are reapplied to every row whenever a row is added or a filter
 * changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Waf.Applications;
using System.ComponentModel;
using System.Threading;

using System.Windows;
using System.Collections.ObjectModel;
using Torritix.Tuning.SQLSvr.Applications.Common.ViewModels;
using Torritix.Tuning.SQLSvr.Applications.Common.Views;
using Torritix.Tuning.SQLSvr.Applications.Common.DataModels;
using Torritix.Tuning.Common.Business.DebugLog;
using Torritix.Tuning.Common.Applications.Services;
using System.Timers;
using Torritix.Tuning.SQLSvr.ConnectionPoolWrapper;
using System.DirectoryServices;
using System.Security.Principal;

namespace Torritix.Tuning.SQLSvr.Applications.Common.Controllers
{
    /// <summary>
    /// Built from the composition container, which supplies the view model and the synchronization
    /// service, and is later passed on to the filter dialog.
    /// </summary>
    class ServerBrowserController : Controller
    {

        /// <summary>
        /// Kept only to build the ServerFilterController in PerformCriteriaClick.
        /// </summary>
        private CompositionContainer FContainer;

        /// <summary>
        /// The dialog's view model; every filter value, row collection, caption and status field
        /// this controller reads or writes lives on it.
        /// </summary>
        private Lazy<ServerBrowserViewModel> FConnectionServerBrowserViewMode;

        /// <summary>
        /// Used through Invoke to apply view model updates that start on the search thread or the
        /// timer thread.
        /// </summary>
        private readonly Lazy<ISynchronizationService> FSynchronizationDispatcher;
        /// <summary>
        /// Set once GetDomainList has finished, whether or not listing failed; browseServerFunction
        /// waits on it before searching other domains. As a manual-reset event that is never reset
        /// here, it stays set, so later searches by the same controller do not wait again.
        /// </summary>
        private ManualResetEvent waitHandle = new ManualResetEvent(false);
        /// <summary>
        /// Reading Value creates the view model at once. The controller then subscribes weakly to
        /// its property changes and binds its four commands to methods here.
        /// </summary>
        public ServerBrowserController(CompositionContainer aContainer)
        {
            FContainer = aContainer;
            FSynchronizationDispatcher = aContainer.GetExport<ISynchronizationService>();
            FConnectionServerBrowserViewMode = aContainer.GetExport<ServerBrowserViewModel>();
            AddWeakEventListener(FConnectionServerBrowserViewMode.Value, new PropertyChangedEventHandler(ServerBrowserViewMode_PropertyChanged));

            FConnectionServerBrowserViewMode.Value.RefleshServerBrowserCommand = new DelegateCommand(PerformRefreshBrowser);
            FConnectionServerBrowserViewMode.Value.CriteriaClickCommand = new DelegateCommand(PerformCriteriaClick);
            FConnectionServerBrowserViewMode.Value.UpdateConnectionProfilerCommand = new DelegateCommand(UpdateConnectionProfiler);
            FConnectionServerBrowserViewMode.Value.DoublcClickServerCommand = new DelegateCommand(ViewDoubleClickServer);
        }


        /// <summary>
        /// A double-click accepts the selection the same way UpdateConnectionProfilerCommand does.
        /// </summary>
        private void ViewDoubleClickServer()
        {
            UpdateConnectionProfiler();
        }

        #region Common
        private void SetBrowserServerDomainName(string aName)
        {
            FConnectionServerBrowserViewMode.Value.DomainName = aName;
        }

        private string GetBrowserServerDomainName()
        {
            return FConnectionServerBrowserViewMode.Value.DomainName;
        }

        #endregion
        #region Events

        /// <summary>
        /// Domain and name filter changes re-filter all rows, and a selection change enables the
        /// select button only when a server is selected. IP range changes are not handled here, so
        /// code that sets them must call DoFilterChanged itself.
        /// </summary>
        private void ServerBrowserViewMode_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "DomainName")
                DoFilterChanged();
            else if (e.PropertyName == "NameFilter")
                DoFilterChanged();
            else if (e.PropertyName == "SelectedServer")
                FConnectionServerBrowserViewMode.Value.SelectBtnActive = FConnectionServerBrowserViewMode.Value.SelectedServer != null;
        }

        /// <summary>
        /// Callback from the filter dialog. DoFilterChanged is called explicitly because the
        /// property handler ignores the IP range properties.
        /// </summary>
        private void UpdateServerBrowserFromServerFilter(string aDomainName, string aStartIP, string aEndIP)
        {
            SetBrowserServerDomainName(aDomainName);
            FConnectionServerBrowserViewMode.Value.IPAddressRangeOne = aStartIP;
            FConnectionServerBrowserViewMode.Value.IPAddressRangeTwo = aEndIP;
            DoFilterChanged();
        }

        #endregion

        /// <summary>
        /// Opens the filter dialog seeded with the current domain and IP range. Its domain choices
        /// are the no-filter text followed by the domains GetDomainList has found. If that thread
        /// has not finished, only the no-filter entry is offered. The chosen values come back
        /// through UpdateServerBrowserFromServerFilter.
        /// </summary>
        private void PerformCriteriaClick()
        {
            ServerFilterController filterController = new ServerFilterController(FContainer);
            filterController.ServerFilterViewModel.DomainName = GetBrowserServerDomainName();
            filterController.ServerFilterViewModel.DomainNameList.Clear();
            filterController.ServerFilterViewModel.DomainNameList.Add(rcCommon.ServerBrowserNoFilterText);
            // FDomainList is null until the domain list thread has filled it.
            if (FDomainList != null)
            {
                foreach (string item in FDomainList)
                {
                    filterController.ServerFilterViewModel.DomainNameList.Add(item);
                }
            }
            filterController.ServerFilterViewModel.IPStart = FConnectionServerBrowserViewMode.Value.IPAddressRangeOne;
            filterController.ServerFilterViewModel.IPEnd = FConnectionServerBrowserViewMode.Value.IPAddressRangeTwo;
            filterController.ShowDialog(FConnectionServerBrowserViewMode.Value.View, UpdateServerBrowserFromServerFilter);
        }

        /// <summary>
        /// Empties the grid rows and the visible rows under locks on those collections, then the
        /// singleton cache under its own lock. Selection and the select button are reset only when
        /// the singleton exists.
        /// </summary>
        private void clearDataSource()
        {
            if (FConnectionServerBrowserViewMode.Value.ServerBrowserDataModels != null)
                lock (FConnectionServerBrowserViewMode.Value.ServerBrowserDataModels)
                {
                    FConnectionServerBrowserViewMode.Value.ServerBrowserDataModels.Clear();
                    lock (FConnectionServerBrowserViewMode.Value.VisibleServerBrowserDataModels)
                    {
                        FConnectionServerBrowserViewMode.Value.VisibleServerBrowserDataModels.Clear();                     
                    }
                }
            // The cache is cleared as well, so ShowDialogBefore will not put these servers back
            // into a later dialog.
            BrowserServerList list = BrowserServerList.Instance;
            if (list != null)
            {
                lock (list)
                {
                    list.List.Clear();
                }
                this.FConnectionServerBrowserViewMode.Value.SelectedServer = null;
                this.FConnectionServerBrowserViewMode.Value.SelectBtnActive = false;       
            }
        }
       
        /// <summary>
        /// The button caption doubles as the search state: the refresh caption starts a new search,
        /// and the abort caption stops the running one. Any other caption does nothing.
        /// </summary>
        private void PerformRefreshBrowser()
        {
            if (FConnectionServerBrowserViewMode.Value.RefleshBtnCaption == rcCommon.ServerBroswerRefreshButtonText)
            {
                // An earlier search is flagged and aborted before clearing. The flag is then
                // reset, because the new thread returns at its first check if it is still set.
                if (BrowseServerThd != null)
                {
                    FStopGetServerThread = true;
                    BrowseServerThd.Abort();
                }
                clearDataSource();
                FStopGetServerThread = false;
                this.BrowseServerThd = new System.Threading.Thread(new ThreadStart(browseServerFunction));
                BrowseServerThd.Start();
            }
            else if (FConnectionServerBrowserViewMode.Value.RefleshBtnCaption == rcCommon.ServerBroswerAbortButtonText)
            {
                // Resets progress, caption and status at once, the same way EndProcess does.
                if (BrowseServerThd != null)
                {
                    FStopGetServerThread = true;
                    BrowseServerThd.Abort();
                    ticker.Stop();
                    FConnectionServerBrowserViewMode.Value.RefleshBtnCaption = rcCommon.ServerBroswerRefreshButtonText;
                    FConnectionServerBrowserViewMode.Value.StatusBarValue = rcCommon.ServerBrowserCompleteStatus;
                    FConnectionServerBrowserViewMode.Value.StatusBarVisible = true;
                    FConnectionServerBrowserViewMode.Value.ProgressBarValue = 0;
                    FConnectionServerBrowserViewMode.Value.ProgressBarVisible = false;
                }
            }
        }

        /// <summary>
        /// Domain searched first when no domain filter is set; ShowDialog fills it from
        /// GetCurrentDomain.
        /// </summary>
        string currentDomain = "";

        public void Initialize()
        {
        }
        private string GetCurrentDomain()
        {
            string strCurrentDomain = "";
            try
            {
                string tempUserDomain = System.Environment.GetEnvironmentVariable("USERDOMAIN");
                string[] strArray = tempUserDomain.Split(new char[] { '.' });
                strCurrentDomain = strArray[0];
            }
            catch (Exception ex)
            {
                string strDomain = System.Security.Principal.WindowsIdentity.GetCurrent().Name;
                int iPosition = 0;
                try
                {
                    iPosition = Math.Max(strDomain.LastIndexOf('\\'), 0);
                }
                catch
                {
                    iPosition = 0;
                }
                strCurrentDomain = strDomain.Substring(0, iPosition);
            }
            return strCurrentDomain;
        }
        /// <summary>
        /// Domains found by GetDomainList. It is null until that thread finishes, is then replaced
        /// by a fully filled list, and is never added to afterwards.
        /// </summary>
        ObservableCollection<string> FDomainList;
        /// <summary>
        /// Set to stop the search thread; GetSQLServerList and browseServerFunction check it
        /// between servers, between domains and between version queries.
        /// </summary>
        private bool FStopGetServerThread;
        /// <summary>
        /// Runs on its own thread started by ShowDialog, alongside the server search.
        /// </summary>
        private void GetDomainList()
        {
            ObservableCollection<string> lDomainList = new ObservableCollection<string>();
            try
            {
                // Lists the domains and workgroups known to the WinNT provider. Any failure ends
                // the list there, and the wait handle is still set so the search thread does not
                // block.
                using (System.DirectoryServices.DirectoryEntry root = new DirectoryEntry("WinNT:"))
                {
                    foreach (DirectoryEntry e in root.Children)
                    {
                        lDomainList.Add(e.Name);
                        TBaseLogMessage.SendLog(LogCategory.BrowserServer, "Demain Name = " + e.Name.ToString ());
                        e.Dispose();
                    }
                }

            }
            catch
            {

            }
            // The list is handed over only when it is filled, so the criteria dialog never reads
            // it while this thread still adds to it.
            FDomainList = lDomainList;
            // Releases browseServerFunction, which waits for the domain list before searching the
            // other domains.
            waitHandle.Set();
        }
        /// <summary>
        /// Drives the progress bar while a search runs; BeginProcess creates it on first use, and
        /// later searches reuse it.
        /// </summary>
        private System.Timers.Timer ticker;


        private int CompareIPAddress(string TheFirstIP, string TheSecondIP)
        {
            string[] TheFirstIPArray = TheFirstIP.Split(new char[] { '.' });
            string[] TheSecondIPArray = TheSecondIP.Split(new char[] { '.' });
            for (int i = 0; i < TheFirstIPArray.Length; i++)
            {
                if (int.Parse(TheFirstIPArray[i]) > int.Parse(TheSecondIPArray[i]))
                    return 1;
                else if (int.Parse(TheFirstIPArray[i]) < int.Parse(TheSecondIPArray[i]))
                    return -1;
            }
            return 0;
        }
        /// <summary>
        /// Re-evaluates every row against the current filters, sets IsVisible, then refreshes the
        /// row count label. With no rows, only the filter text and the label are updated.
        /// </summary>
        private void DoFilterChanged()
        {
            SetFilterText();
            for (int i = 0; i < FConnectionServerBrowserViewMode.Value.ServerBrowserDataModels.Count; i++)
            {
                string strServerName = FConnectionServerBrowserViewMode.Value.ServerBrowserDataModels[i].ServerName;
                string strIPaddress = FConnectionServerBrowserViewMode.Value.ServerBrowserDataModels[i].IPAddress;
                string strDomainName = FConnectionServerBrowserViewMode.Value.ServerBrowserDataModels[i].DomainName;
                if (IsMatchAllFilterRules(strServerName, strIPaddress, strDomainName))
                    FConnectionServerBrowserViewMode.Value.ServerBrowserDataModels[i].IsVisible = true;
                else
                    FConnectionServerBrowserViewMode.Value.ServerBrowserDataModels[i].IsVisible = false;
                FConnectionServerBrowserViewMode.Value.UpdateVisibleRowsCount();
            }
            FConnectionServerBrowserViewMode.Value.ActiveSerives = string.Format(rcCommon.ServerBrowserRowCountLableText, FConnectionServerBrowserViewMode.Value.VisibleRowCount);
        }
        private void SetFilterText()
        {
            //Begin Domain Name
            string strDomain = StringIsNullOrAll(GetBrowserServerDomainName()) ? rcCommon.ServerBrowserNoFilterText : GetBrowserServerDomainName();
            SetBrowserServerDomainName(strDomain);
            //End Domain Name
            //Begin IP address 
            if (string.IsNullOrEmpty(FConnectionServerBrowserViewMode.Value.IPAddressRangeOne) && string.IsNullOrEmpty(FConnectionServerBrowserViewMode.Value.IPAddressRangeTwo))
                FConnectionServerBrowserViewMode.Value.IPAddressRange = rcCommon.ServerBrowserNoFilterText;
            else
            {
                FConnectionServerBrowserViewMode.Value.IPAddressRangeOne = string.IsNullOrEmpty(FConnectionServerBrowserViewMode.Value.IPAddressRangeOne) ? "0.0.0.0" : FConnectionServerBrowserViewMode.Value.IPAddressRangeOne;
                FConnectionServerBrowserViewMode.Value.IPAddressRangeTwo = string.IsNullOrEmpty(FConnectionServerBrowserViewMode.Value.IPAddressRangeTwo) ? "255.255.255.255" : FConnectionServerBrowserViewMode.Value.IPAddressRangeTwo;
                int iValue = CompareIPAddress(FConnectionServerBrowserViewMode.Value.IPAddressRangeOne, FConnectionServerBrowserViewMode.Value.IPAddressRangeTwo);
                if (iValue == 0)
                    FConnectionServerBrowserViewMode.Value.IPAddressRange = FConnectionServerBrowserViewMode.Value.IPAddressRangeOne;
                else
                {
                    if (iValue > 0)
                    {
                        string TempValue = FConnectionServerBrowserViewMode.Value.IPAddressRangeOne;
                        FConnectionServerBrowserViewMode.Value.IPAddressRangeOne = FConnectionServerBrowserViewMode.Value.IPAddressRangeTwo;
                        FConnectionServerBrowserViewMode.Value.IPAddressRangeTwo = TempValue;
                    }
                    FConnectionServerBrowserViewMode.Value.IPAddressRange = FConnectionServerBrowserViewMode.Value.IPAddressRangeOne + rcCommon.ServerBrowserFromIpToIp + FConnectionServerBrowserViewMode.Value.IPAddressRangeTwo;
                }
            }
            //End IP address 
        }
        /// <summary>
        /// Returns the host's first IPv4 address as text, or an empty string when DNS fails or
        /// finds none. validateIP rejects an empty address, so such servers are never shown in the
        /// grid.
        /// </summary>
        private string GetIPAddressFromHostName(string HostName)
        {
            string strIPAddress = "";
            try
            {

                IPAddress[] IPAddr = Dns.GetHostAddresses(HostName);
                foreach (IPAddress ipAdd in IPAddr)
                {
                    // The first IPv4 address in DNS order is used, because validateIP expects a
                    // dotted four-part address. A host with IPv6 addresses only gets none.
                    if (ipAdd.AddressFamily == AddressFamily.InterNetwork)
                    {
                        strIPAddress = ipAdd.ToString();
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                strIPAddress = "";
            }
            return strIPAddress;
        }

        #region Match Filter

        /// <summary>
        /// Matches a row's domain to the filter without regard to case; with no domain filter set,
        /// every row passes. When a filter is set, the row domain must not be null, since ToUpper
        /// is called on it.
        /// </summary>
        private bool validateDomainName(string domainname)
        {
            if (!StringIsNullOrAll(GetBrowserServerDomainName()))
            {
                if (domainname.ToUpper() == GetBrowserServerDomainName().ToUpper())
                    return true;
                else
                    return false;
            }
            else
                return true;
        }
        /// <summary>
        /// Case-insensitive substring match: a filter of "prod" matches "SQLPROD01". An empty or
        /// null filter passes every name.
        /// </summary>
        private bool validateServerName(string serverName)
        {
            bool isMatchName = false;
            if ((FConnectionServerBrowserViewMode.Value.NameFilter != "")
                 && (FConnectionServerBrowserViewMode.Value.NameFilter != null))
            {
                isMatchName = serverName.ToUpper().Contains(FConnectionServerBrowserViewMode.Value.NameFilter.ToUpper());
            }
            else
                isMatchName = true;
            return isMatchName;
        }
        private bool validateIP(string startIP, string endIP, string serverIP)
        {
            bool isMatchIP = false;
            if (serverIP == "")
                return false;
            if (startIP == "" || endIP == "")
                return true;
            string[] startIPArray = startIP.Split(new char[] { '.' });
            string[] endIPArray = endIP.Split(new char[] { '.' });
            string[] serverIPArray = serverIP.Split(new char[] { '.' });
            long[] intStartIPArray = new long[4];
            long[] intEndIPArray = new long[4];
            long[] intServerIPArray = new long[4];
            for (int i = 0; i < 4; i++)
            {
                intStartIPArray[i] = long.Parse(startIPArray[i].Trim());
                intEndIPArray[i] = long.Parse(endIPArray[i].Trim());
                intServerIPArray[i] = long.Parse(serverIPArray[i].Trim());
            }
            long intIPStart = intStartIPArray[0] * 256 * 256 * 256 + intStartIPArray[1] * 256 * 256 + intStartIPArray[2] * 256 + intStartIPArray[3];
            long intIPEnd = intEndIPArray[0] * 256 * 256 * 256 + intEndIPArray[1] * 256 * 256 + intEndIPArray[2] * 256 + intEndIPArray[3];
            long intServerIPAddress = intServerIPArray[0] * 256 * 256 * 256 + intServerIPArray[1] * 256 * 256 + intServerIPArray[2] * 256 + intServerIPArray[3];
            if (intIPStart > intIPEnd)
            {
                long intTemp = intIPStart;
                intIPStart = intIPEnd;
                intIPEnd = intTemp;
            }
            if (intServerIPAddress >= intIPStart && intServerIPAddress <= intIPEnd)
                isMatchIP = true;
            return isMatchIP;
        }
        #endregion
        /// <summary>
        /// Both a null or empty domain and the no-filter text mean "all domains". The no-filter
        /// text is matched without regard to case.
        /// </summary>
        private bool StringIsNullOrAll(string aStr)
        {
            if (!string.IsNullOrEmpty(aStr) && !string.Equals(aStr, rcCommon.ServerBrowserNoFilterText, StringComparison.OrdinalIgnoreCase))
                return false;
            else
                return true;
        }

        /// <summary>
        /// Filter for new rows and for re-filtering; all three rules must pass. Empty range ends
        /// are replaced by the full range here, so only an empty server address can make validateIP
        /// fail.
        /// </summary>
        private bool IsMatchAllFilterRules(string aServerName, string aIPAddress, string aDomainName)
        {
            string StartIP = string.IsNullOrEmpty(FConnectionServerBrowserViewMode.Value.IPAddressRangeOne) ? "0.0.0.0" : FConnectionServerBrowserViewMode.Value.IPAddressRangeOne;
            string EndIP = string.IsNullOrEmpty(FConnectionServerBrowserViewMode.Value.IPAddressRangeTwo) ? "255.255.255.255" : FConnectionServerBrowserViewMode.Value.IPAddressRangeTwo;
            if (validateServerName(aServerName) && validateIP(StartIP, EndIP, aIPAddress) && validateDomainName(aDomainName))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Runs on the UI thread through the synchronization service. Each found server goes into
        /// the singleton cache and into the grid. It gets a weak listener, so an IsDoubleClick
        /// change on its row accepts the selection. Adding a row re-filters all rows, so the fifth
        /// server added triggers a pass over five rows.
        /// </summary>
        private void AddServerInfoIntoGrid(ServerInfo2 aServerInfo)
        {
            BrowserServerList list = BrowserServerList.Instance;

            ServerBrowserDataModel dataMode = new ServerBrowserDataModel();
            dataMode.ServerName = aServerInfo.ServerName;
            dataMode.Version = aServerInfo.Version;
            dataMode.IPAddress = aServerInfo.IPAddress;
            dataMode.Description = aServerInfo.Comment;
            dataMode.DomainName = aServerInfo.DomainName;
            list.List.Add(dataMode);
            AddWeakEventListener(dataMode, new PropertyChangedEventHandler(BrowserDataMode_PropertyChanged));
            SetDataSource(dataMode);
        }

        private void SetDataSource(ServerBrowserDataModel aModel)
        {
            FConnectionServerBrowserViewMode.Value.ServerBrowserDataModels.Add(aModel);
            DoFilterChanged();
        }
        /// <summary>
        /// Uses the current selection, not the row that raised the event.
        /// </summary>
        private void BrowserDataMode_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsDoubleClick")
            {
                UpdateConnectionProfiler();
            }
        }
        /// <summary>
        /// Runs on the search thread. Lists the servers in one domain through NetApi32, using the
        /// overload without a domain when the name is empty. For each server it resolves the IPv4
        /// address and hands a ServerInfo2 to the UI thread, one server at a time, and a null
        /// result adds nothing.
        /// </summary>
        private void GetSQLServerList(string domain)
        {
            TBaseLogMessage.EnterMethod(LogCategory.BrowserServer, "GetSQLServerList");
            TBaseLogMessage.SendLog(LogCategory.BrowserServer, "domain = " + domain.ToString());
            ServerInfo[] serverList = null;
            if (string.IsNullOrEmpty(domain))
            {
                serverList = NetApi32.GetSQLServerInfo();
            }
            else
            {
                serverList = NetApi32.GetSQLServerInfo(domain);
            }
            TBaseLogMessage.SendLog(LogCategory.BrowserServer, "arrServerList == Null ? " + (serverList == null ? "True" : "False"));
            TBaseLogMessage.SendLog(LogCategory.BrowserServer, "arrServerList.Count ? " + (serverList == null ? "0" : serverList.Length.ToString()));
            TBaseLogMessage.SendLog(LogCategory.BrowserServer, "FStopGetServerThread == True ? " + (FStopGetServerThread ? "True" : "False"));
            if (serverList != null)
            {
                for (int i = 0; i < serverList.Length; ++i)
                {
                    if (FStopGetServerThread)
                        return;
                    ServerInfo2 dataMode = new ServerInfo2();
                    dataMode.Platform = serverList[i].Platform;
                    dataMode.ServerName = serverList[i].ServerName;
                    dataMode.MajorVersion = serverList[i].MajorVersion;
                    dataMode.MinorVersion = serverList[i].MinorVersion;
                    dataMode.Type = serverList[i].Type;
                    dataMode.Comment = serverList[i].Comment;
                    // The row keeps the domain name used for this search, which validateDomainName
                    // later compares with the filter.
                    dataMode.DomainName = domain;
                    TBaseLogMessage.SendLog(LogCategory.BrowserServer, "Server Name = " + serverList[i].ServerName.ToString());
                   
                    if (!string.IsNullOrEmpty(dataMode.ServerName))
                        dataMode.IPAddress = GetIPAddressFromHostName(serverList[i].ServerName);
                    else
                        dataMode.IPAddress = "";
                    if (IsMatchAllFilterRules(dataMode.ServerName, dataMode.IPAddress, dataMode.DomainName))
                        dataMode.RowVisiable = true;
                    else
                        dataMode.RowVisiable = false;
                    // Version starts empty and is filled in later by the version pass in
                    // browseServerFunction.
                    dataMode.Version = "";
                    // Checked again after the DNS lookup, so a stop requested during it is not
                    // followed by a new row.
                    if (!FStopGetServerThread)
                        FSynchronizationDispatcher.Value.Invoke(new Action<ServerInfo2>(this.AddServerInfoIntoGrid), dataMode);
                    // Sleeping one millisecond yields the thread between servers.
                    Thread.Sleep(1);
                }
            }
            TBaseLogMessage.ExitMethod(LogCategory.BrowserServer, "GetSQLServerList");
        }
        /// <summary>
        /// Asks one host on its first resolved address for instance details. Returns the value of
        /// the last "version" field read, or an empty string when nothing could be read.
        /// </summary>
        private string GetSQLServerVersion(string hostName)
        {
            string ServerVersion = "";
            Socket sock = null;
            try
            {
                // A name that does not resolve throws here and leaves this server without a
                // version. Only the first resolved address is used. UDP port 1434 is the SQL
                // Server Browser service port.
                IPHostEntry HostInfo = Dns.GetHostEntry(hostName);
                IPEndPoint target = new IPEndPoint(HostInfo.AddressList[0], 1434);
                sock = new Socket(target.Address.AddressFamily, SocketType.Dgram, ProtocolType.Udp);
                sock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
                sock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, 1000);

                byte[] request = { 0x02 };
                sock.SendTo(request, target);
                int length = 0;
                byte[] received = new byte[1024];
                do
                {
                    // Receive returns 0 only for an empty datagram; otherwise the loop reads again
                    // until the one-second timeout throws. The catch then logs it, and the version
                    // already found is kept, so most queries last about a second.
                    length = sock.Receive(received);
                    string instances = Encoding.ASCII.GetString(received, 3, BitConverter.ToInt16(received, 1));
                    string[] fields = instances.Split(';');
                    // The text starts at byte 3, with its length taken from the 16-bit value at
                    // bytes 1 and 2. Names sit at even positions with their values right after,
                    // and names are lowered so "Version" also matches.
                    for (int j = 0; j < fields.Length; j += 2)
                    {
                        string strFieldName = fields[j].ToLower();
                        switch (strFieldName)
                        {
                            case "version":
                                ServerVersion = fields[j + 1];
                                break;
                        }
                    }
                } while (length != 0);

            }
            catch (Exception e)
            {
                TBaseLogMessage.SendException(LogCategory.Info, e);
            }
            finally
            {
                if (sock != null)
                    sock.Close();
            }
            return ServerVersion;
        }

        #region Thread function

        /// <summary>
        /// Runs on the UI thread every 50 ms. The bar climbs by 5 and drops from 100 back to 0, so
        /// a full cycle takes 21 ticks, just over a second. The row count label is refreshed on
        /// each tick too.
        /// </summary>
        private void ticker_elapsed()
        {
            if (FConnectionServerBrowserViewMode.Value.ProgressBarValue == 100)
                FConnectionServerBrowserViewMode.Value.ProgressBarValue = 0;
            else
                FConnectionServerBrowserViewMode.Value.ProgressBarValue += 5;
            FConnectionServerBrowserViewMode.Value.ActiveSerives = string.Format(rcCommon.ServerBrowserRowCountLableText, FConnectionServerBrowserViewMode.Value.VisibleRowCount);
        }

        /// <summary>
        /// Timer events arrive on a thread-pool thread, so the update is handed to the
        /// synchronization service.
        /// </summary>
        void ticker_Elapsed(object sender, ElapsedEventArgs e)
        {
            FSynchronizationDispatcher.Value.Invoke(new Action(ticker_elapsed));
        }

        /// <summary>
        /// Runs on the UI thread when a search starts. Switching the caption to the abort text is
        /// what PerformRefreshBrowser reads as a search in progress.
        /// </summary>
        private void BeginProcess()
        {
            if (ticker == null)
            {
                ticker = new System.Timers.Timer();
                //  hookup the eventhandler
                ticker.Elapsed += delegate(object sender, ElapsedEventArgs e) { ticker_Elapsed(sender, e); };
                ticker.Interval = 50;
            }
            FConnectionServerBrowserViewMode.Value.ProgressBarValue = 0;
            FConnectionServerBrowserViewMode.Value.ProgressBarVisible = true;
            ticker.Start();
            FConnectionServerBrowserViewMode.Value.RefleshBtnCaption = rcCommon.ServerBroswerAbortButtonText;
            FConnectionServerBrowserViewMode.Value.StatusBarValue = rcCommon.ServerBrowserSearchingStatus;
            FConnectionServerBrowserViewMode.Value.StatusBarVisible = true;
        }        

        /// <summary>
        /// Body of the search thread: it lists the first domain, waits for GetDomainList, lists
        /// each other domain, then queries each row's version. The finally block resets the UI
        /// through EndProcess on every exit, including the early returns after a stop.
        /// </summary>
        private void browseServerFunction()
        {
            FSynchronizationDispatcher.Value.Invoke(new Action(BeginProcess));
            try
            {
                try
                {
                    string Domain = string.Empty;

                    #region Get Sqlserver in Current Domain

                    if (StringIsNullOrAll(GetBrowserServerDomainName()))
                    {
                        Domain = this.currentDomain;
                        GetSQLServerList(this.currentDomain);
                    }
                    else
                    {
                        Domain = GetBrowserServerDomainName();
                        GetSQLServerList(GetBrowserServerDomainName());
                    }
                    #endregion

                    #region Get All sqlserver

                    // Without this wait FDomainList could still be null, and the other domains
                    // would be skipped.
                    this.waitHandle.WaitOne();
                    if (FDomainList != null)
                    {
                        foreach (string item in FDomainList)
                        {
                            if (FStopGetServerThread)
                                return;
                            // The first domain is skipped so it is not searched twice; the
                            // comparison is exact and case-sensitive.
                            if (item != Domain)
                                GetSQLServerList(item);
                        }
                    }

                    #endregion

                    // Version queries start only after every domain has been listed. Rows are
                    // addressed by index, and UpdateServerVersion writes to that same index on the
                    // UI thread.
                    for (int j = 0; j < FConnectionServerBrowserViewMode.Value.ServerBrowserDataModels.Count; j++)
                    {
                        if (FStopGetServerThread)
                            return;
                        string ServerVersion = GetSQLServerVersion(FConnectionServerBrowserViewMode.Value.ServerBrowserDataModels[j].ServerName);
                        if (!string.IsNullOrEmpty(ServerVersion) && !FStopGetServerThread)
                            FSynchronizationDispatcher.Value.Invoke(new Action<int, string>(this.UpdateServerVersion), j, ServerVersion);
                        Thread.Sleep(1);
                    }
                }
                catch (Exception ex)
                {
                    TBaseLogMessage.SendException(LogCategory.Info, ex);
                }
            }
            catch (Exception ex)
            {
                TBaseLogMessage.SendException(LogCategory.Info, ex);
            }
            finally
            {
                FSynchronizationDispatcher.Value.Invoke(new Action(EndProcess));
            }
        }

        private void UpdateServerVersion(int aRowIndex, string aVersion)
        {
            FConnectionServerBrowserViewMode.Value.ServerBrowserDataModels[aRowIndex].Version = aVersion;
        }

        /// <summary>
        /// Runs on the UI thread after each search; restoring the refresh caption makes the next
        /// button press start a new search.
        /// </summary>
        private void EndProcess()
        {
            if (ticker != null)
                ticker.Stop();
            FConnectionServerBrowserViewMode.Value.ProgressBarValue = 0;
            FConnectionServerBrowserViewMode.Value.ProgressBarVisible = false;
            FConnectionServerBrowserViewMode.Value.RefleshBtnCaption = rcCommon.ServerBroswerRefreshButtonText;
            FConnectionServerBrowserViewMode.Value.StatusBarValue = rcCommon.ServerBrowserCompleteStatus;
        }

        #endregion

        /// <summary>
        /// If the singleton holds servers from an earlier search, they go back into the grid
        /// without searching; otherwise a new search thread starts. Either way the row count label
        /// is set afterwards.
        /// </summary>
        public void ShowDialogBefore()
        {
            SetFilterText();
            BrowserServerList list = BrowserServerList.Instance;
            if (list.List != null && list.List.Count > 0)
            {
                this.FConnectionServerBrowserViewMode.Value.StatusBarValue = rcCommon.ServerBrowserCompleteStatus;
                this.FConnectionServerBrowserViewMode.Value.RefleshBtnCaption = rcCommon.ServerBroswerRefreshButtonText;
                this.FConnectionServerBrowserViewMode.Value.StatusBarVisible = true;
                this.FConnectionServerBrowserViewMode.Value.ActiveSerivesVisible = true;
                // The first cached server that the filter shows starts out selected, and the
                // select button is enabled only when there is one.
                this.FConnectionServerBrowserViewMode.Value.SelectedServer = list.List.FirstOrDefault(m => IsMatchAllFilterRules(m.ServerName, m.IPAddress, m.DomainName));
                this.FConnectionServerBrowserViewMode.Value.SelectBtnActive = this.FConnectionServerBrowserViewMode.Value.SelectedServer != null;
                FConnectionServerBrowserViewMode.Value.ProgressBarVisible = false;
                foreach (ServerBrowserDataModel model in list.List)
                {
                    SetDataSource(model);
                }
            }
            else
            {
                // ShowDialog sets the stop flag when a dialog closes during a search, so the flag
                // is cleared before the new thread starts.
                FStopGetServerThread = false;
                this.BrowseServerThd = new System.Threading.Thread(new ThreadStart(browseServerFunction));
                BrowseServerThd.Start();
                this.FConnectionServerBrowserViewMode.Value.SelectBtnActive = false;
                this.FConnectionServerBrowserViewMode.Value.RefleshBtnCaption = rcCommon.ServerBroswerAbortButtonText;
                this.FConnectionServerBrowserViewMode.Value.ActiveSerivesVisible = true;
            }
            FConnectionServerBrowserViewMode.Value.UpdateVisibleRowsCount();
            FConnectionServerBrowserViewMode.Value.ActiveSerives = string.Format(rcCommon.ServerBrowserRowCountLableText, FConnectionServerBrowserViewMode.Value.VisibleRowCount);
        }
        
        #region PublicMethod
        /// <summary>
        /// Set by ShowDialog and closed by UpdateConnectionProfiler once a server is accepted.
        /// </summary>
        private IConnectionServerBrowserView FServerBrowserView;

        System.Threading.Thread domainListThd;

        /// <summary>
        /// Search thread, replaced on each refresh and aborted on abort or when the dialog closes.
        /// </summary>
        System.Threading.Thread BrowseServerThd;
        /// <summary>
        /// Hands the selected server's name and the domain filter to the ShowDialog callback,
        /// passing null for the domain when no filter is set, then closes the dialog. A server must
        /// be selected, since its name is read without a null check. Before ShowDialog has stored a
        /// callback, nothing happens.
        /// </summary>
        public void UpdateConnectionProfiler()
        {
            if (FUpdateDetailCallback != null)
            {
                string strdomainName = StringIsNullOrAll(GetBrowserServerDomainName()) ? null : GetBrowserServerDomainName();
                FUpdateDetailCallback.Invoke(FConnectionServerBrowserViewMode.Value.SelectedServer.ServerName, strdomainName);
                FServerBrowserView.CloseDialog();
            }

        }

        /// <summary>
        /// Callback from ShowDialog; receives the server name and the domain, or null for all
        /// domains.
        /// </summary>
        Action<string, string> FUpdateDetailCallback;
        /// <summary>
        /// Blocks while the modal dialog is open. The domain list thread starts before
        /// ShowDialogBefore, so the list can fill while the first domain is searched. After the
        /// dialog closes, the timer stops, and any thread still running is aborted; the search
        /// thread is also flagged to stop first.
        /// </summary>
        public void ShowDialog(object aOwner, Action<string,string> aDelegate)
        {
            this.currentDomain = GetCurrentDomain();
            FUpdateDetailCallback = aDelegate;
            TBaseLogMessage.SendLog(LogCategory.BrowserServer,"Current Domain = " +currentDomain);
            domainListThd = new System.Threading.Thread(new ThreadStart(GetDomainList));
            domainListThd.Start();
           
            ShowDialogBefore();
            FServerBrowserView = FConnectionServerBrowserViewMode.Value.View as IConnectionServerBrowserView;
            FServerBrowserView.ShowDialog(aOwner);
            if (ticker != null)
                ticker.Stop();
            if (BrowseServerThd != null && BrowseServerThd.IsAlive)
            {
                FStopGetServerThread = true;
                BrowseServerThd.Abort();
            }
            if ((domainListThd != null) && domainListThd.IsAlive)
            {
                domainListThd.Abort();
            }


        }

        #endregion
    }
}
