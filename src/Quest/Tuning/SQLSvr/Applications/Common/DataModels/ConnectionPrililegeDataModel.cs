/*
 * Holds the privilege state shown for one connection: the privilege list, the selected entry, a
 * formatted text form of the privileges, an RTF path and a flag that decides whether the privilege
 * grid and splitter are shown. Each setter stores the value and raises a change notification only
 * when the new value differs from the stored one, so bound views refresh without repeat events.
 * ToString hands back the formatted text, so anything that shows the model as plain text shows
 * that text.
 */
using System.Waf.Applications;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using Quest.Tuning.SQLSvr.Business.Common;
using Quest.Tuning.SQLSvr.Domain.Common;
using System.Resources;
using System.Collections.ObjectModel;

namespace Quest.Tuning.SQLSvr.Applications.Common.DataModels
{
	/// <summary>
	/// Data model for the connection privileges.
	/// </summary>
	public class ConnectionPrililegeDataModel : DataModel
	{

		#region Constants Members
		/// <summary>
		/// Each constant must spell its property's name exactly, because the strings go to
		/// RaisePropertyChanged and a mismatch would leave bindings on that property stale.
		/// </summary>
		private const string C_SelectedPrivilege = "SelectedPrivilege";
		private const string C_ShowPrivGridAndSpliterEvenIsSysAdmin = "ShowPrivGridAndSpliterEvenIsSysAdmin";
		private const string C_RtfPath = "RtfPath";
		private const string C_DisplaylPrivileges = "DisplaylPrivileges";
		private const string C_Privileges = "Privileges";

		#endregion
		#region Private Members

		/// <summary>
		/// Created empty in the constructor, so Privileges is not null until a setter replaces it.
		/// </summary>
		private ObservableCollection<Prilivege> FPrivileges;
		private Prilivege FSelectedPrivilege;

		// If True, then show Privilege grid & spliter, other wise hide it.
		private bool FShowPrivGridAndSpliterEvenIsSysAdmin;
		private string FDisplaylPrivileges;
		private string FRtfPath;

		#endregion

		#region Public Properties

		public string RtfPath
		{
			get
			{
				return FRtfPath;
			}
			set
			{
				if (FRtfPath != value)
				{
					FRtfPath = value;
					RaisePropertyChanged(C_RtfPath);
				}
			}
		}

		/// <summary>
		/// Get or set the selected privilege.
		/// </summary>
		public Prilivege SelectedPrivilege
		{
			get
			{
				return FSelectedPrivilege;
			}
			set
			{
				if (FSelectedPrivilege != value)
				{
					FSelectedPrivilege = value;
					RaisePropertyChanged(C_SelectedPrivilege);
				}
			}
		}

		/// <summary>
		/// If True, then show Privilege grid & spliter, other wise hide it.
		/// </summary>
		public bool ShowPrivGridAndSpliterEvenIsSysAdmin
		{
			get
			{
				return FShowPrivGridAndSpliterEvenIsSysAdmin;
			}
			set
			{
				if (FShowPrivGridAndSpliterEvenIsSysAdmin != value)
				{
					FShowPrivGridAndSpliterEvenIsSysAdmin = value;
					RaisePropertyChanged(C_ShowPrivGridAndSpliterEvenIsSysAdmin);
				}
			}
		}

		/// <summary>
		/// Get of set the privileges formated text.
		/// </summary>
		public string DisplaylPrivileges
		{
			get
			{
				return FDisplaylPrivileges;
			}
			set
			{
				if (FDisplaylPrivileges != value)
				{
					FDisplaylPrivileges = value;
					RaisePropertyChanged(C_DisplaylPrivileges);
				}
			}
		}

		/// <summary>
		/// Privileges for connected server
		/// </summary>
		public ObservableCollection<Prilivege> Privileges
		{
			get
			{
				return this.FPrivileges;
			}
			set
			{
				// This compares references, so assigning a new collection raises the change even
				// when it holds the same items, while adding to or removing from the current
				// collection raises nothing here.
				if (this.FPrivileges != value)
				{
					FPrivileges = value;
					RaisePropertyChanged(C_Privileges);
				}
			}
		}

		#endregion

		#region Constructors and Destructors
		public ConnectionPrililegeDataModel()
			: base()
		{
			this.FPrivileges = new ObservableCollection<Prilivege>();

		}

		#endregion
		#region Public Methods

		/// <summary>
		/// Returns null until DisplaylPrivileges has been set, since the field starts unset.
		/// </summary>
		public override string ToString()
		{
			return this.FDisplaylPrivileges;
		}
		#endregion
	}

}
