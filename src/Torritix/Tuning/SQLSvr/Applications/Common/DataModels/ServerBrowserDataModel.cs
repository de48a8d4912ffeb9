using System;
using System.Diagnostics.CodeAnalysis;
using Torritix.Tuning.SQLSvr.ConnectionPoolWrapper;
using System.Waf.Applications;
namespace Torritix.Tuning.SQLSvr.Applications.Common.DataModels
{
    /// <summary>
    /// One server found by the network browser, shown as a row in the browser list.
    /// </summary>
    public class ServerBrowserDataModel : DataModel, ICloneable
    {
        #region Private Constant Member


        private const string C_DomainName = "DomainName";
        private const string C_IsVisible = "IsVisible";

        private const string C_ServerName = "ServerName";
        private const string C_Version = "Version";
        private const string C_IPAddress = "IPAddress";
        private const string C_Description = "Description";
        #endregion


        #region Private Variables

        private string FServerName;
        private string FDescription;
        private string FVersion;
        private string FDomainName;
        private string FIPAddress;
        private bool FIsVisible;

        #endregion


        #region Public Properties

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

        /// <summary>
        /// IsVisible and DomainName are not copied by Clone.
        /// </summary>
        public bool IsVisible
        {
            get { return FIsVisible; }
            set
            {
                if (FIsVisible != value)
                {
                    FIsVisible = value;
                    RaisePropertyChanged(C_IsVisible);
                }
            }
        }



        /// <summary>
        /// Gets and sets ServerName
        /// </summary>
        public string ServerName
        {
            get { return FServerName; }
            set
            {
                if (FServerName != value)
                {
                    FServerName = value;
                    RaisePropertyChanged(C_ServerName);
                }
            }
        }
        /// <summary>
        /// Gets and sets SQL Server Version
        /// </summary>
        public string Version
        {
            get { return FVersion; }
            set
            {
                if (FVersion != value)
                {
                    FVersion = value;
                    RaisePropertyChanged(C_Version);
                }
            }
        }
        /// <summary>
        /// Gets and sets Connection's FIPAddress
        /// </summary>
        public string IPAddress
        {
            get { return FIPAddress; }
            set
            {
                if (FIPAddress != value)
                {
                    FIPAddress = value;
                    RaisePropertyChanged(C_IPAddress);
                }
            }
        }
        /// <summary>
        /// Gets and sets Description
        /// </summary>
        public string Description
        {
            get { return FDescription; }
            set
            {
                if (FDescription != value)
                {
                    FDescription = value;
                    RaisePropertyChanged(C_Description);
                }
            }
        }


        #endregion 



        #region Public Methods




        /// <summary>
        /// Two server browser data models are equal when their IP addresses match
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            // Only the IP address decides equality, so two entries with different names but the
            // same IP are equal, and two null IPs are equal too.
            ServerBrowserDataModel lBrowserDataMode = obj as ServerBrowserDataModel;
            if (null!= lBrowserDataMode && lBrowserDataMode.IPAddress ==this.IPAddress)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Hashes the IP address, as Equals compares it.
        /// </summary>
        public override int GetHashCode()
        {
            return IPAddress == null ? 0 : IPAddress.GetHashCode();
        }

        /// <summary>
        /// Returns a copy of this server browser datamodel
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            // A clone starts with IsVisible false and DomainName null.
            ServerBrowserDataModel lModel = new ServerBrowserDataModel();
            lModel.ServerName = this.ServerName;
            lModel.Version = this.Version;
            lModel.IPAddress = this.IPAddress;
            lModel.Description = this.Description;
            return lModel;
        }

        #endregion 
    }
}
