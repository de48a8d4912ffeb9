using System;
using System.Waf.Applications;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;

namespace Quest.Tuning.SQLSvr.Applications.Common.DataModels
{
	/// <summary>
	/// Data model for a browsed server.
	/// </summary>
	public class ServerBrowserDataModel : DataModel, ICloneable
	{
		#region Constants Members
		private const string C_DomainName				= "DomainName";
		private const string C_IsVisible				= "IsVisible";
		private const string C_ServerName				= "ServerName";
		private const string C_Version					= "Version";
		private const string C_IPAddress				= "IPAddress";
		private const string C_Description				= "Description";

		#endregion

		#region Private Members

		private string FServerName;
		private string FDescription;
		private string FVersion;
		private string FDomainName;
		private string FIPAddress;
		private bool FIsVisible;
		#endregion

		#region Public Properties
		/// <summary>
		/// Get or set the domain name.
		/// </summary>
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
		/// Get or set the visibility.
		/// </summary>
		public bool IsVisible
		{
			get
			{
				return FIsVisible;
			}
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
		/// Get or set the server name.
		/// </summary>
		public string ServerName
		{
			get
			{
				return FServerName;
			}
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
		/// Get or set the version.
		/// </summary>
		public string Version
		{
			get
			{
				return FVersion;
			}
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
		/// Get or set the server ip address.
		/// </summary>
		public string IPAddress
		{
			get
			{
				return FIPAddress;
			}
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
		/// Get or set the server description.
		/// </summary>
		public string Description
		{
			get
			{
				return FDescription;
			}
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

		#region Constructors and Destructors

		/// <summary>
		/// Constructor.
		/// </summary>
		public ServerBrowserDataModel()
			: base()
		{
		}

		/// <summary>
		/// Identity is the IP address alone, so two entries with the same address but different
		/// names compare equal; two null addresses also compare equal.
		/// </summary>
		public override bool	Equals(object obj)
		{
			ServerBrowserDataModel vServerInfo = obj as ServerBrowserDataModel;
			if (vServerInfo != null && vServerInfo.IPAddress == this.IPAddress)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Hashes the IP address, as Equals compares it.
		/// </summary>
		public override int GetHashCode()
		{
			return this.IPAddress == null ? 0 : this.IPAddress.GetHashCode();
		}

		/// <summary>
		/// DomainName and IsVisible are not copied, so a clone starts with a null domain and is not
		/// visible.
		/// </summary>
		public object Clone()
		{
			return new ServerBrowserDataModel() 
			{   ServerName = this.ServerName, 
				Version= this.Version, 
                IPAddress = this.IPAddress, 
				Description = this.Description
			};
		}

		#endregion
	}

}
