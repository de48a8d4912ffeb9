/*
 * Holds the privilege information shown for one connection as bindable properties: a collection of
 * privileges with a selected item, a display text, an RTF file path and a flag about showing the
 * privilege grid. Each setter stores its value and raises a change notification only when the
 * value differs from the current one. ToString returns the display text, so the model renders as
 * that text wherever it is shown as a string.
 */
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Waf.Applications;
using Torritix.Tuning.SQLSvr.Domain.Common;
namespace Torritix.Tuning.SQLSvr.Applications.Common.DataModels
{
    /// <summary>
    /// Provide Data Model that will conntain connection cllaned by user
    /// </summary>
   public class ConnectionPrililegeDataModel : DataModel
   {
        #region Private Constant Member

        /// <summary>
        /// Each constant is the exact name of the property it announces. If a property is renamed
        /// without its constant, bindings to the new name get no updates.
        /// </summary>
        private const string C_SelectedPrivilege = "SelectedPrivilege";
        private const string C_ShowPrivGridAndSpliterEvenIsSysAdmin = "ShowPrivGridAndSpliterEvenIsSysAdmin";
        private const string C_RtfPath = "RtfPath";
        private const string C_DisplaylPrivileges = "DisplaylPrivileges";
        private const string C_Privileges = "Privileges";

        #endregion



        #region Private Variables

        /// <summary>
        /// The constructor creates this collection, so Privileges is not null unless a caller
        /// assigns null.
        /// </summary>
        private ObservableCollection<Prilivege> FPrivileges;
        private Prilivege FSelectedPrivilege;
        private bool FShowPrivGridAndSpliterEvenIsSysAdmin;
        private string FDisplaylPrivileges;
        private string FRtfPath;
        
        #endregion


        #region Properties

        /// <summary>
        /// Gets and sets the file path of the privileges RTF file
        /// </summary>
        public string RtfPath
        {
            get { return FRtfPath; }
            set
            {
                // Strings compare by value here, so assigning the same path again raises nothing.
                if (FRtfPath != value)
                {
                    FRtfPath = value;
                    RaisePropertyChanged(C_RtfPath);
                }
            }
        }

            
        /// <summary>
        /// Gets and sets Selected Privilege
        /// </summary>
        public Prilivege SelectedPrivilege
        {
            get { return FSelectedPrivilege; }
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
        /// Gets and sets Connection FServerColl is SysAdmin Is True
        /// </summary>
        public bool ShowPrivGridAndSpliterEvenIsSysAdmin
        {
            get { return FShowPrivGridAndSpliterEvenIsSysAdmin; }
            set
            {
                if (FShowPrivGridAndSpliterEvenIsSysAdmin != value)
                {
                    // The flag is a plain bool, so a notification goes out only when it actually
                    // flips between true and false.
                    FShowPrivGridAndSpliterEvenIsSysAdmin = value;
                    RaisePropertyChanged(C_ShowPrivGridAndSpliterEvenIsSysAdmin);
                }
            }
        }
        /// <summary>
        /// Gets and sets Connection All Privileges
        /// </summary>
        public string DisplaylPrivileges
        {
            get { return FDisplaylPrivileges; }
            set
            {
                if (FDisplaylPrivileges != value)
                {
                    FDisplaylPrivileges = value;
                    RaisePropertyChanged(C_DisplaylPrivileges);
                }
            }
        }
        public ObservableCollection<Prilivege> Privileges
        {
            get { return FPrivileges; }
            set
            {
                // This compares collections by reference, so only replacing the collection raises
                // Privileges. Adding or removing items in the current collection is reported by
                // its own CollectionChanged event instead.
                if (FPrivileges != value)
                {
                    FPrivileges = value;
                    RaisePropertyChanged(C_Privileges);
                }
            }
        }

        #endregion 



        #region Public Methods

        /// <summary>
        /// Returns All Privileges string as display text
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Returns null until DisplaylPrivileges is set, because the field has no initial
            // value.
            return FDisplaylPrivileges;
        }

        /// <summary>
        /// Constructor 
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        public ConnectionPrililegeDataModel()
            : base()
        {
            FPrivileges = new ObservableCollection<Prilivege>();
        }
        #endregion 
        

    }
}
