/*
 * Keeps a list of saved SQL Server connection profiles and a report of missing privileges for the
 * profile on display. TConnectionManager fills FDTProfile, and each row becomes a
 * ConnectionProfileDataModel in the view model's collection. A detail controller edits and
 * connects the chosen profile. Connecting, removing and changing the save-password flag all go
 * back through TConnectionManager, and a successful connect rebuilds the collection from the
 * refreshed table. When DisplayedConnProfile changes, the detail view is updated, rows for missing
 * privileges are rebuilt in FDTPrivilege and copied into the profile's privilege list, and the
 * view decides between the privilege grid and a fixed page. Initialize must run before ShowDialog,
 * and Shutdown releases the exports.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Data;
using System.Linq;
using System.Windows;
using System.Waf.Applications;
using Torritix.Tuning.Common.Applications.Interfaces;
using Torritix.Tuning.SQLSvr.Domain.Common;
using Torritix.Tuning.SQLSvr.Applications.Common.DataModels;
using Torritix.Tuning.SQLSvr.ConnectionPoolWrapper;
using Torritix.Tuning.SQLSvr.Applications.Common.ViewModels;
using Torritix.Tuning.SQLSvr.Applications.Common.Views;

namespace  Torritix.Tuning.SQLSvr.Applications.Common.Controllers
{
    /// <summary>
    /// MEF NonShared creation policy gives every import its own controller, with its own tables and
    /// flag.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class ConnectionManagerController : Controller
    {
        /// <summary>
        /// These are the return codes of TConnectionManager. Remove and NewConnection succeed only
        /// on DONE, while ModifyConnection is treated as failed only on FAILED, so any other code
        /// counts as success there.
        /// </summary>
        public const int FAILED = -1;
        public const int DONE = 0;

        /// <summary>
        /// The container is kept so that Shutdown can release the lazy exports and ShowDialog can
        /// resolve the shell and dialog services at call time.
        /// </summary>
        private readonly CompositionContainer FContainer;
        /// <summary>
        /// Value creates the export on first use. Every member below goes through it, so the view
        /// model comes into being on the first real call rather than in the constructor.
        /// </summary>
        private Lazy<ConnectionManagerViewModel> FConnectionManagerViewModel;
        /// <summary>
        /// Shutdown sets this field to null, so no member that reaches the detail controller may
        /// run after Shutdown.
        /// </summary>
        private Lazy<ConnectionDetailController> FConnectionDetailController;
        private readonly Lazy<IShowMessageService> FShowMessageService;
        /// <summary>
        /// The command is built once and its CanExecute asks the detail controller. UpdateCommands
        /// is the only place that makes the UI query it again.
        /// </summary>
        private DelegateCommand FConnectCommand;

        /// <summary>
        /// The table is passed by ref to every TConnectionManager call, which fills it and may
        /// replace the instance. The converter reads the columns User, Server, ConnectToDatabase,
        /// Authentication, SavePassword, LookupDisplay, ProfileString, Message, Privilege and
        /// LastConnectionTime.
        /// </summary>
        private DataTable FDTProfile = new DataTable();
        /// <summary>
        /// This is a scratch table shared by the Show*Priv methods. ShowPrivileges clears it, they
        /// append one row per missing privilege, and ConstructPrivilegeListSource copies the rows
        /// out.
        /// </summary>
        private DataTable FDTPrivilege = new DataTable();

        /// <summary>
        /// The four column names are used both when the rows are written and when
        /// ConstructPrivilegeListSource reads them back, so a rename must change both sides.
        /// </summary>
        private const String DTCN_MODULE = "Module";
        private const String DTCN_FUNCTION = "Function";
        private const String DTCN_PRIVILEGES = "Privileges";
        private const String DTCN_HTML_FILE = "HTML_FILE";

        /// <summary>
        /// ShowPrivileges sets this flag and UpdateLookupEditorLayout reads it for power users. It
        /// is true for a Standard Edition sysadmin or for SQL Azure, and ShowPrivileges must run
        /// first or the layout uses a stale value.
        /// </summary>
        private bool FShowPrivGridAndSpliterEvenIsSysAdmin = false;

        /// <summary>
        /// DisplayedConnProfile must be non-null here, or the property access throws.
        /// </summary>
        public string CurrentProfileCaption
        {
            get
            {
                return FConnectionManagerViewModel.Value.DisplayedConnProfile.ConnProfile.LookupDisplay;
            }
        }

        public string SelectProfileString
        {
            get { return FConnectionManagerViewModel.Value.DisplayedConnProfile.ConnProfile.ProfileString; }
        }

        /// <summary>
        /// Callers get the instance current at call time. The field is handed out by ref, so a
        /// reference held by a caller is not sure to follow later refreshes.
        /// </summary>
        public System.Data.DataTable CurrentDataTable
        {
            get
            {
                return FDTProfile;
            }
        }

        /// <summary>
        /// GetExport only wraps the parts in Lazy, so none of them is built here. InitColumns gives
        /// FDTPrivilege its schema before any privilege rows can be added.
        /// </summary>
        [ImportingConstructor]
        public ConnectionManagerController(CompositionContainer aContainer)
        {
            FContainer = aContainer;
            FConnectionDetailController = aContainer.GetExport<ConnectionDetailController>();
            FShowMessageService = aContainer.GetExport<IShowMessageService>();
            FConnectionManagerViewModel = aContainer.GetExport<ConnectionManagerViewModel>();
            
            // The first delegate runs the connect and the second gates it through the detail
            // controller.
            FConnectCommand = new DelegateCommand(PerformConnect, CanCreateConnection);

            InitColumns();
        }

        /// <summary>
        /// These page names are used by UpdateLookupEditorLayout, which strips ".htm" before
        /// storing one as RtfPath.
        /// </summary>
        private const string C_PowerUser="Privilege_PowerUser.htm";
        private const string C_NotConnected="Privilege_NotConnected.htm";
        private const string C_LimitedUser= "Privilege_LimitedUser.htm";


        /// <summary>
        /// Clearing first makes a second call harmless. Columns added by name alone are of type
        /// string, which matches the "as string" reads in ConstructPrivilegeListSource.
        /// </summary>
        private void InitColumns()
        {
            FDTPrivilege.Columns.Clear();
            FDTPrivilege.Columns.Add(DTCN_MODULE);
            FDTPrivilege.Columns.Add(DTCN_FUNCTION);
            FDTPrivilege.Columns.Add(DTCN_PRIVILEGES);
            FDTPrivilege.Columns.Add(DTCN_HTML_FILE);
        }

        /// <summary>
        /// Profiles are loaded before the first profile is assigned, so the assignment finds a
        /// filled collection. FirstOrDefault gives null when no profile is saved, and every handler
        /// below returns early on a null displayed profile.
        /// </summary>
        public void Initialize()
        {
            AddConnProfile();
            AddWeakEventListener(FConnectionManagerViewModel.Value, FConnManagerViewModel_PropertyChanged);
            // If the view model raises PropertyChanged for this assignment,
            // FConnManagerViewModel_PropertyChanged runs at once and pushes the profile to the
            // detail controller and builds the privilege list.
            FConnectionManagerViewModel.Value.DisplayedConnProfile = FConnectionManagerViewModel.Value.ConnProfileCollection.FirstOrDefault();

            //Initialize the ConnectionDetailView
            FConnectionManagerViewModel.Value.ConnDetailView = FConnectionDetailController.Value.GetDetailView();
            // The detail controller gets this collection instance. Later connects assign a new
            // collection to the view model and do not hand it over here.
            FConnectionDetailController.Value.AddProfileToViewDetail(FConnectionManagerViewModel.Value.ConnProfileCollection);
            //Initialize commands
            FConnectionManagerViewModel.Value.ConnectCommand = FConnectCommand;
            FConnectionManagerViewModel.Value.RemoveSelectedConnProfileCommand = new DelegateCommand(PerformRemoveSelectedConnProfile);
            // The detail controller gets UpdateCommands as a callback, so edits in the detail view
            // can re-enable or disable Connect.
            FConnectionDetailController.Value.Initialize(FConnectionManagerViewModel.Value.View, UpdateCommands);

        }

        /// <summary>
        /// The view model export is released first. The detail controller is shut down before its
        /// export is released, then the field is cleared.
        /// </summary>
        public void Shutdown()
        {
            FContainer.ReleaseExport<ConnectionManagerViewModel>(FConnectionManagerViewModel);
            FConnectionDetailController.Value.Shutdown();
            FContainer.ReleaseExport<ConnectionDetailController>(FConnectionDetailController);
            FConnectionDetailController = null;
        }

        private bool CanCreateConnection()
        {
            return FConnectionDetailController.Value.CanExecuteConnect();
        }

        /// <summary>
        /// Does nothing when there is no selection. Each selected profile is removed from storage
        /// first and from the list only when storage reports DONE, so a failed removal leaves the
        /// row in place without a message.
        /// </summary>
        private void PerformRemoveSelectedConnProfile()
        {
            if (FConnectionManagerViewModel.Value.SelectedConnProfileIndexes != null
                && FConnectionManagerViewModel.Value.SelectedConnProfileIndexes.Count > 0)
            {
                try
                {
                    // Indexes are taken in descending order so that a removal never shifts one
                    // still to be handled. For selection {1,3}, 3 goes first and then 1; ascending
                    // would remove 1 and then hit the old item 4 at index 3. ToList snapshots the
                    // indexes before the collection changes.
                    foreach (int index in FConnectionManagerViewModel.Value.SelectedConnProfileIndexes.Cast<int>().OrderByDescending(i => i).ToList())
                    {
                        ConnectionProfileDataModel connProfileDataM = FConnectionManagerViewModel.Value.ConnProfileCollection[index];
                        int retVal = TConnectionManager.RemoveConnection(connProfileDataM.ConnProfile);
                        if (retVal == DONE)
                        {
                            FConnectionManagerViewModel.Value.ConnProfileCollection.RemoveAt(index);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An exception stops the loop, and profiles removed before it stay removed.
                    FShowMessageService.Value.ShowError(FConnectionManagerViewModel.Value.View, "Error", ex.Message);
                }
            }
        }

        /// <summary>
        /// IsWorking is raised for the whole call and cleared on both the no-profile return and the
        /// normal end.
        /// </summary>
        private void PerformConnect()
        {
            FConnectionManagerViewModel.Value.IsWorking = true;

            ConnectionProfileDataModel profileDataModel = FConnectionDetailController.Value.GetDetailCurrentConnProfileDataModel();
            // The profile is pulled out into a local because NewConnection takes it by ref and may
            // hand back an updated object.
            ConnectionProfile profile = profileDataModel != null ? profileDataModel.ConnProfile : null;
            bool IsRefresh = false;
            if (profileDataModel != null)
            {
                // On DONE, FDTProfile holds the refreshed profile list, which is then rebuilt into
                // the collection below.
                int retVal = TConnectionManager.NewConnection(ref profile, ref FDTProfile);
                if (retVal == DONE)
                {
                    IsRefresh = true;
                }
                else
                {
                    // On failure the message comes from the profile NewConnection returned, and
                    // the collection and display are left as they were.
                    FShowMessageService.Value.ShowError(FConnectionManagerViewModel.Value.View, "Error", profile.ErrorMessage);
                }
            }
            else
            {
                FConnectionManagerViewModel.Value.IsWorking = false;
                return;
            }

            if (IsRefresh)
            {
                // The whole collection is replaced with new data models, so earlier data model
                // instances, including the one displayed, are no longer in it.
                FConnectionManagerViewModel.Value.ConnProfileCollection = ConvertDataTableToConnProfileDataModel(FDTProfile);
                // A fresh wrapper around a clone of the connected profile is built only as a
                // search key. IndexOf can match it only if the data model's Equals compares
                // content, since the instance is new.
                ConnectionProfileDataModel newProfileDataM = new ConnectionProfileDataModel(profile.Clone() as ConnectionProfile);
                int idx = FConnectionManagerViewModel.Value.ConnProfileCollection.IndexOf(newProfileDataM);
                if (idx >= 0)
                {
                    // Assigning the found model may itself raise the DisplayedConnProfile handler,
                    // which also refreshes the detail view and privileges.
                    FConnectionManagerViewModel.Value.DisplayedConnProfile = FConnectionManagerViewModel.Value.ConnProfileCollection[idx];
                }
                // These run again whether or not the displayed profile changed above. When no
                // match is found, they work on the previously displayed model.
                ShowPrivileges();
                UpdateLookupEditorLayout();
            }
            FConnectionManagerViewModel.Value.IsWorking = false;
        }

        /// <summary>
        /// Loads the stored profiles into FDTProfile through ref and converts them into the view
        /// model's collection.
        /// </summary>
        private void AddConnProfile()
        {
            //retrieve connection profile list
            TConnectionManager.RetrieveConnectionProfile(ref FDTProfile);
            FConnectionManagerViewModel.Value.ConnProfileCollection = ConvertDataTableToConnProfileDataModel(FDTProfile);
        }

        /// <summary>
        /// Builds one data model per table row, in row order, and attaches handlers to each row
        /// model and its privilege model. A missing column makes the DataRow indexer throw.
        /// </summary>
        private ObservableCollection<ConnectionProfileDataModel> ConvertDataTableToConnProfileDataModel(System.Data.DataTable dtTable)
        {
            ObservableCollection<ConnectionProfileDataModel> connProfileColl = new ObservableCollection<ConnectionProfileDataModel>();

            // The view model handler is detached for the loop and attached again before returning,
            // so it is attached on a normal return. If a row throws, the method exits with the
            // handler still detached.
            RemoveWeakEventListener(FConnectionManagerViewModel.Value, FConnManagerViewModel_PropertyChanged);

            foreach (DataRow dr in dtTable.Rows)
            {
                ConnectionProfile profile = new ConnectionProfile();
                profile.LoginName = dr["User"].ToString();
                profile.ServerName = dr["Server"].ToString();
                profile.ConnectToDatabase = dr["ConnectToDatabase"].ToString();
                profile.AuthMode = TConnectionManager.StringToSQLSvrAuthMode(dr["Authentication"].ToString());
                // Convert.ToBoolean throws on DBNull and on text other than "True" or "False", so
                // a bad SavePassword cell aborts the whole conversion.
                profile.SavePin = Convert.ToBoolean(dr["SavePassword"]);
                profile.LookupDisplay = dr["LookupDisplay"].ToString();
                profile.ProfileString = dr["ProfileString"].ToString();
                profile.ErrorMessage = dr["Message"].ToString();
                profile.PrivilegeUser = dr["Privilege"].ToString();
                // A time that cannot be parsed leaves LastConnectionTime at DateTime.MinValue
                // rather than failing the row.
                DateTime.TryParse(dr["LastConnectionTime"].ToString(), out profile.LastConnectionTime);
                ConnectionProfileDataModel connDataM = new ConnectionProfileDataModel(profile);
                // The privilege text is copied into both the profile and the privilege model.
                // UpdateLookupEditorLayout reads it from the privilege model to choose the page or
                // the grid.
                connDataM.PrivilegesDateMode.DisplaylPrivileges = dr["Privilege"].ToString();

                // Row models report SavePwd changes, and privilege models report SelectedPrivilege
                // changes that set the help page.
                AddWeakEventListener(connDataM, ConnProfileDataModel_PropertyChanged);
                AddWeakEventListener(connDataM.PrivilegesDateMode, ConnPrivilegesDataMode_PropertyChanged);

                connProfileColl.Add(connDataM);
            }
            AddWeakEventListener(FConnectionManagerViewModel.Value, FConnManagerViewModel_PropertyChanged);
            return connProfileColl;
        }


        /// <summary>
        /// Rebuilds the missing-privilege rows for the displayed profile from a privilege query
        /// keyed by its ProfileString. With no displayed profile, the table, list and flag are left
        /// as they were.
        /// </summary>
        private void ShowPrivileges()
        {
            if (FConnectionManagerViewModel.Value.DisplayedConnProfile == null)
            {
                return;
            }
            FDTPrivilege.Rows.Clear(); //Remove all rows in output table

            string sError = "";
            ConnectionPrivilege? aConnPriv = null;
            // GetPrivilege reports failure through sError. A non-empty sError shows the error and
            // leaves the table empty, the profile's list unchanged and the flag unchanged.
            TConnectionManager.GetPrivilege(FConnectionManagerViewModel.Value.DisplayedConnProfile.ConnProfile.ProfileString, ref sError, ref aConnPriv);

            if (sError == "")
            {
                if (aConnPriv != null)
                {
                    // The call order fixes the row order in the grid. The same missing privilege,
                    // such as SHOWPLAN, can add a row under several modules.
                    ShowScanModulePriv(aConnPriv.Value);
                    ShowOptimizeSQLPriv(aConnPriv.Value);
                    ShowOptimizeIndexPriv(aConnPriv.Value);
                    ShowFindSQLPriv(aConnPriv.Value);
                    ShowManagePlanGuidePriv(aConnPriv.Value);

                    ConstructPrivilegeListSource(aConnPriv);

                    // The grid is shown even for a sysadmin only on the Standard Edition sysadmin
                    // category with a sysadmin run result, or on any SQL Azure version. Every
                    // other case clears the flag.
                    if (aConnPriv.Value.PrivAllModule.Version.MatchVersionCategory(DBVersionCategories.StandardEditionSysAdmin) 
                        && aConnPriv.Value.PrivRunResult.IsSysAdmin)
                    {
                        FShowPrivGridAndSpliterEvenIsSysAdmin = true;
                    }
                    else if(aConnPriv.Value.PrivAllModule.Version.MatchVersionCategory(DBVersionCategories.SQLAzure))
                    {
                        FShowPrivGridAndSpliterEvenIsSysAdmin = true;
                    }
                    else
                    {
                        FShowPrivGridAndSpliterEvenIsSysAdmin = false;

                    }
                }
                else
                {
                    // With no privilege data, the model's flag and the field
                    // FShowPrivGridAndSpliterEvenIsSysAdmin are both cleared.
                    FConnectionManagerViewModel.Value.DisplayedConnProfile.PrivilegesDateMode.ShowPrivGridAndSpliterEvenIsSysAdmin = false;
                    FShowPrivGridAndSpliterEvenIsSysAdmin = false;
                }
            }
            else
            {
                FShowMessageService.Value.ShowError(FConnectionManagerViewModel.Value.View, "Error", sError);
            }
        }

        /// <summary>
        /// Replaces the displayed profile's privilege list with one Prilivege per FDTPrivilege row.
        /// A DBNull cell reads as null through "as string".
        /// </summary>
        private void ConstructPrivilegeListSource(ConnectionPrivilege? reqPrivilege)
        {
            if (reqPrivilege == null)
            {
                return;
            }

            FConnectionManagerViewModel.Value.DisplayedConnProfile.PrivilegesDateMode.Privileges.Clear();

            Prilivege privilege;
            foreach (DataRow dRow in FDTPrivilege.Rows)
            {
                privilege = new Prilivege();
                
                privilege.ModuleName = dRow[DTCN_MODULE] as string;
                privilege.FunctionName = dRow[DTCN_FUNCTION] as string;
                privilege.PrivilegeStr = dRow[DTCN_PRIVILEGES] as string;
                privilege.HtmlFile = dRow[DTCN_HTML_FILE] as string;

                FConnectionManagerViewModel.Value.DisplayedConnProfile.PrivilegesDateMode.Privileges.Add(privilege);
            }

            // A selection that is already set is kept. Only when nothing is selected does the last
            // row become the selection, so with 5 rows Privileges[4] is chosen.
            if (FConnectionManagerViewModel.Value.DisplayedConnProfile.PrivilegesDateMode.Privileges.Count > 0
                && FConnectionManagerViewModel.Value.DisplayedConnProfile.PrivilegesDateMode.SelectedPrivilege == null)
            {
                FConnectionManagerViewModel.Value.DisplayedConnProfile.PrivilegesDateMode.SelectedPrivilege = FConnectionManagerViewModel.Value.DisplayedConnProfile.PrivilegesDateMode.Privileges[FConnectionManagerViewModel.Value.DisplayedConnProfile.PrivilegesDateMode.Privileges.Count - 1];
            }
        }

        #region Generate privilege list source
        /// <summary>
        /// Adds Scan SQL rows for a missing SHOWPLAN and for missing SELECT or CREATE TABLE rights
        /// on tempdb. Each check is independent, so zero to three rows are added.
        /// </summary>
        private void ShowScanModulePriv(ConnectionPrivilege aConnPriv)
        {
            DataRow dRow;

            if (!aConnPriv.DatabasePriv.HasPriv_ShowPlan)
            {
                dRow = FDTPrivilege.NewRow();
                dRow[DTCN_MODULE] = "Scan SQL";
                dRow[DTCN_FUNCTION] = "Show Plan";
                dRow[DTCN_PRIVILEGES] = "SHOWPLAN privilege is needed";
                dRow[DTCN_HTML_FILE] = "Privilege_SHOWPLAN.htm";
                FDTPrivilege.Rows.Add(dRow);
            }

            if (!aConnPriv.TempTablePriv.HasPriv_SelectOnTempDB)
            {
                dRow = FDTPrivilege.NewRow();
                dRow[DTCN_MODULE] = "Scan SQL";
                dRow[DTCN_FUNCTION] = "Query Temp Table";
                dRow[DTCN_PRIVILEGES] = "SELECT privilege on tempdb is needed";
                dRow[DTCN_HTML_FILE] = "Privilege_QueryTempTable.htm";
                FDTPrivilege.Rows.Add(dRow);
            }

            if (!aConnPriv.TempTablePriv.HasPriv_CreataTableOnTempDB)
            {
                dRow = FDTPrivilege.NewRow();
                dRow[DTCN_MODULE] = "Scan SQL";
                dRow[DTCN_FUNCTION] = "Create Temp Table";
                dRow[DTCN_PRIVILEGES] = "CREATE TABLE privilege on tempdb is needed";
                dRow[DTCN_HTML_FILE] = "Privilege_CreateTempTable.htm";
                FDTPrivilege.Rows.Add(dRow);
            }
        }

        /// <summary>
        /// Adds Optimize SQL rows. Most checks are independent, but the virtual-index and
        /// plan-guide blocks choose between a "not supported" row and a privilege row.
        /// </summary>
        private void ShowOptimizeSQLPriv(ConnectionPrivilege aConnPriv)
        {
            DataRow dRow;

            if (!aConnPriv.DatabasePriv.HasPriv_ShowPlan)
            {
                dRow = FDTPrivilege.NewRow();
                dRow[DTCN_MODULE] = "Optimize SQL";
                dRow[DTCN_FUNCTION] = "Get Plan";
                dRow[DTCN_PRIVILEGES] = "SHOWPLAN privilege is needed";
                dRow[DTCN_HTML_FILE] = "Privilege_SHOWPLAN.htm";
                FDTPrivilege.Rows.Add(dRow);
            }

            if (!aConnPriv.DatabasePriv.HasPriv_SP_EXECUTESQL)
            {
                dRow = FDTPrivilege.NewRow();
                dRow[DTCN_MODULE] = "Optimize SQL";
                dRow[DTCN_FUNCTION] = "Execute SQL";
                dRow[DTCN_PRIVILEGES] = "EXECUTE privilege on sp_executesql procedure is needed";
                dRow[DTCN_HTML_FILE] = "Privilege_sp_executesql.htm";
                FDTPrivilege.Rows.Add(dRow);
            }

            if (!aConnPriv.DatabasePriv.HasPriv_Execute)
            {
                dRow = FDTPrivilege.NewRow();
                dRow[DTCN_MODULE] = "Optimize SQL";
                dRow[DTCN_FUNCTION] = "Run Result";
                dRow[DTCN_PRIVILEGES] = "EXECUTE privilege on database is needed";
                dRow[DTCN_HTML_FILE] = "Privilege_EXECUTE.htm";
                FDTPrivilege.Rows.Add(dRow);
            }

            if (!aConnPriv.DatabasePriv.HasPriv_References)
            {
                dRow = FDTPrivilege.NewRow();
                dRow[DTCN_MODULE] = "Optimize SQL";
                dRow[DTCN_FUNCTION] = "Object References";
                dRow[DTCN_PRIVILEGES] = "REFERENCES privilege on database is needed";
                dRow[DTCN_HTML_FILE] = "Privilege_REFERENCES.htm";
                FDTPrivilege.Rows.Add(dRow);
            }

            if (!aConnPriv.TempTablePriv.HasPriv_SelectOnTempDB)
            {
                dRow = FDTPrivilege.NewRow();
                dRow[DTCN_MODULE] = "Optimize SQL";
                dRow[DTCN_FUNCTION] = "Query Temp Table";
                dRow[DTCN_PRIVILEGES] = "SELECT privilege on tempdb is needed";
                dRow[DTCN_HTML_FILE] = "Privilege_QueryTempTable.htm";
                FDTPrivilege.Rows.Add(dRow);
            }

            if (!aConnPriv.TempTablePriv.HasPriv_CreataTableOnTempDB)
            {
                dRow = FDTPrivilege.NewRow();
                dRow[DTCN_MODULE] = "Optimize SQL";
                dRow[DTCN_FUNCTION] = "Create Temp Table";
                dRow[DTCN_PRIVILEGES] = "CREATE TABLE privilege on tempdb is needed";
                dRow[DTCN_HTML_FILE] = "Privilege_CreateTempTable.htm";
                FDTPrivilege.Rows.Add(dRow);
            }

            // This role row is added unless the login is sysadmin, db_owner or db_ddladmin. Any
            // one of these roles is enough.
            if (!aConnPriv.ServerRolePriv.IsSysAdmin
                && !aConnPriv.DatabaseRolePriv.IsDBOwner
                && !aConnPriv.DatabaseRolePriv.IsDBDDLAdmin
                )
            {
                dRow = FDTPrivilege.NewRow();
                dRow[DTCN_MODULE] = "Optimize SQL";
                dRow[DTCN_FUNCTION] = "Schema Information";
                dRow[DTCN_PRIVILEGES] = @"User must be a server role of sysadmin or a database role of db_owner or db_ddladmin";
                dRow[DTCN_HTML_FILE] = "Privilege_Role_schemainfo.htm";
                FDTPrivilege.Rows.Add(dRow);
            }

            // When the version does not support virtual indexes, only the unsupported row is added
            // and the role check for Advise Index is skipped.
            if (aConnPriv.PrivAllModule.Version.MatchVersionCategory(DBVersionCategories.NoVirtualIndexSupport))
            {
                dRow = FDTPrivilege.NewRow();
                dRow[DTCN_MODULE] = "Optimize SQL (SQL Rewrite Mode)";
                dRow[DTCN_FUNCTION] = "Virtual Index";
                dRow[DTCN_PRIVILEGES] = "This database does not support virtual index";
                dRow[DTCN_HTML_FILE] = "Privilege_NotSupportVirtualIndex.htm";
                FDTPrivilege.Rows.Add(dRow);
            }
            else if (!aConnPriv.ServerRolePriv.IsSysAdmin
                && !aConnPriv.DatabaseRolePriv.IsDBOwner
                && !aConnPriv.DatabaseRolePriv.IsDBDDLAdmin)
            {
                dRow = FDTPrivilege.NewRow();
                dRow[DTCN_MODULE] = "Optimize SQL (SQL Rewrite Mode)";
                dRow[DTCN_FUNCTION] = "Advise Index";
                dRow[DTCN_PRIVILEGES] = "User must be a server role of sysadmin or a database role of db_owner or db_ddladmin";
                dRow[DTCN_HTML_FILE] = "Privilege_Role_index.htm";
                FDTPrivilege.Rows.Add(dRow);
            }

            // When the version does not support plan guides, the ALTER privilege is not checked at
            // all.
            if (aConnPriv.PrivAllModule.Version.MatchVersionCategory(DBVersionCategories.NoPlanGuideSupport))
            {
                dRow = FDTPrivilege.NewRow();
                dRow[DTCN_MODULE] = "Optimize SQL (Plan Control Mode)";
                dRow[DTCN_FUNCTION] = "Create Plan Guide";
                dRow[DTCN_PRIVILEGES] = "This database does not support plan guide";
                dRow[DTCN_HTML_FILE] = "Privilege_Version_restriction.htm";
                FDTPrivilege.Rows.Add(dRow);
            }
            else
            {
                if (!aConnPriv.PlanGuidePriv.HasPriv_AlterDatabase)
                {
                    dRow = FDTPrivilege.NewRow();
                    dRow[DTCN_MODULE] = "Optimize SQL (Plan Control Mode)";
                    dRow[DTCN_FUNCTION] = "Create Plan Guide";
                    dRow[DTCN_PRIVILEGES] = "ALTER privilege on database is needed";
                    dRow[DTCN_HTML_FILE] = "Privilege_ALTER.htm";
                    FDTPrivilege.Rows.Add(dRow);
                }
            }
        }

        /// <summary>
        /// Adds Optimize Indexes rows. The VIEW SERVER STATE check comes before the version check,
        /// so its row survives the early return.
        /// </summary>
        private void ShowOptimizeIndexPriv(ConnectionPrivilege aConnPriv)
        {
            DataRow dRow;

            if (!aConnPriv.ServerRolePriv.HasPriv_ViewServerState)
            {
                dRow = FDTPrivilege.NewRow();
                dRow[DTCN_MODULE] = "Optimize Indexes";
                dRow[DTCN_FUNCTION] = "View Plan Cache";
                dRow[DTCN_PRIVILEGES] = "VIEW SERVER STATE privilege is needed";
                dRow[DTCN_HTML_FILE] = "Privilege_VIEWSERVERSTATE_PlanCache.htm";
                FDTPrivilege.Rows.Add(dRow);
            }

            if (aConnPriv.PrivAllModule.Version.MatchVersionCategory(DBVersionCategories.NoVirtualIndexSupport))
            {
                dRow = FDTPrivilege.NewRow();
                dRow[DTCN_MODULE] = "Optimize Indexes";
                dRow[DTCN_FUNCTION] = "Virtual Index";
                dRow[DTCN_PRIVILEGES] = "This database does not support virtual index";
                dRow[DTCN_HTML_FILE] = "Privilege_NotSupportVirtualIndex_UIA.htm";
                FDTPrivilege.Rows.Add(dRow);
                // On versions without virtual indexes, the SHOWPLAN, tempdb and role checks below
                // are skipped.
                return;
            }

            if (!aConnPriv.DatabasePriv.HasPriv_ShowPlan)
            {
                dRow = FDTPrivilege.NewRow();
                dRow[DTCN_MODULE] = "Optimize Indexes";
                dRow[DTCN_FUNCTION] = "Get Plan";
                dRow[DTCN_PRIVILEGES] = "SHOWPLAN privilege is needed";
                dRow[DTCN_HTML_FILE] = "Privilege_SHOWPLAN.htm";
                FDTPrivilege.Rows.Add(dRow);
            }

            if (!aConnPriv.TempTablePriv.HasPriv_CreataTableOnTempDB)
            {
                dRow = FDTPrivilege.NewRow();
                dRow[DTCN_MODULE] = "Optimize Indexes";
                dRow[DTCN_FUNCTION] = "Create Temp Table";
                dRow[DTCN_PRIVILEGES] = "CREATE TABLE privilege on tempdb is needed";
                dRow[DTCN_HTML_FILE] = "Privilege_CreateTempTable.htm";
                FDTPrivilege.Rows.Add(dRow);
            }

            if (!aConnPriv.TempTablePriv.HasPriv_SelectOnTempDB)
            {
                dRow = FDTPrivilege.NewRow();
                dRow[DTCN_MODULE] = "Optimize Indexes";
                dRow[DTCN_FUNCTION] = "Query Temp Table";
                dRow[DTCN_PRIVILEGES] = "SELECT privilege on tempdb is needed";
                dRow[DTCN_HTML_FILE] = "Privilege_QueryTempTable.htm";
                FDTPrivilege.Rows.Add(dRow);
            }

            if (!aConnPriv.ServerRolePriv.IsSysAdmin
                && !aConnPriv.DatabaseRolePriv.IsDBOwner
                && !aConnPriv.DatabaseRolePriv.IsDBDDLAdmin)
            {
                dRow = FDTPrivilege.NewRow();
                dRow[DTCN_MODULE] = "Optimize Indexes";
                dRow[DTCN_FUNCTION] = "Advise Index";
                dRow[DTCN_PRIVILEGES] = "User must be a server role of sysadmin or a database role of db_owner or db_ddladmin";
                dRow[DTCN_HTML_FILE] = "Privilege_Role_index.htm";
                FDTPrivilege.Rows.Add(dRow);
            }
        }

        /// <summary>
        /// On SQL Azure only the "plan cache not supported" row is added. Elsewhere a row is added
        /// only when VIEW SERVER STATE is missing.
        /// </summary>
        private void ShowFindSQLPriv(ConnectionPrivilege aConnPriv)
        {
            DataRow dRow;

            if (aConnPriv.PrivAllModule.Version.MatchVersionCategory(DBVersionCategories.SQLAzure))
            {
                dRow = FDTPrivilege.NewRow();
                dRow[DTCN_MODULE] = "Find SQL";
                dRow[DTCN_FUNCTION] = "Plan Cache";
                dRow[DTCN_PRIVILEGES] = "This database does not support plan cache";
                dRow[DTCN_HTML_FILE] = "Privilege_NotSupportFindSQL.htm";
                FDTPrivilege.Rows.Add(dRow);
                return;
            }

            if (!aConnPriv.ServerRolePriv.HasPriv_ViewServerState)
            {
                dRow = FDTPrivilege.NewRow();
                dRow[DTCN_MODULE] = "Find SQL";
                dRow[DTCN_FUNCTION] = "View Plan Cache";
                dRow[DTCN_PRIVILEGES] = "VIEW SERVER STATE privilege is needed";
                dRow[DTCN_HTML_FILE] = "Privilege_VIEWSERVERSTATE_PlanCache.htm";
                FDTPrivilege.Rows.Add(dRow);
            }
        }

        /// <summary>
        /// Without plan guide support only one row is added. Otherwise each missing privilege adds
        /// a row, and a missing ALTER on the database adds two: one for Plan Guide and one for
        /// Change Plan Guide.
        /// </summary>
        private void ShowManagePlanGuidePriv(ConnectionPrivilege aConnPriv)
        {
            DataRow dRow;

            if (aConnPriv.PrivAllModule.Version.MatchVersionCategory(DBVersionCategories.NoPlanGuideSupport))
            {
                dRow = FDTPrivilege.NewRow();
                dRow[DTCN_MODULE] = "Manage Plan Guide";
                dRow[DTCN_FUNCTION] = "Plan Guide";
                dRow[DTCN_PRIVILEGES] = "This database does not support plan guide";
                dRow[DTCN_HTML_FILE] = "Privilege_Version_restriction.htm";
                FDTPrivilege.Rows.Add(dRow);
                return;
            }

            if (!aConnPriv.PlanGuidePriv.HasPriv_AlterDatabase)
            {
                dRow = FDTPrivilege.NewRow();
                dRow[DTCN_MODULE] = "Manage Plan Guide";
                dRow[DTCN_FUNCTION] = "Plan Guide";
                dRow[DTCN_PRIVILEGES] = "ALTER privilege on database is needed";
                dRow[DTCN_HTML_FILE] = "Privilege_ALTER.htm";
                FDTPrivilege.Rows.Add(dRow);
            }

            if (!aConnPriv.DatabasePriv.HasPriv_ShowPlan)
            {
                dRow = FDTPrivilege.NewRow();
                dRow[DTCN_MODULE] = "Manage Plan Guide";
                dRow[DTCN_FUNCTION] = "Get Plan";
                dRow[DTCN_PRIVILEGES] = "SHOWPLAN privilege is needed";
                dRow[DTCN_HTML_FILE] = "Privilege_SHOWPLAN.htm";
                FDTPrivilege.Rows.Add(dRow);
            }

            if (!aConnPriv.DatabasePriv.HasPriv_Execute)
            {
                dRow = FDTPrivilege.NewRow();
                dRow[DTCN_MODULE] = "Manage Plan Guide";
                dRow[DTCN_FUNCTION] = "Execute SQL";
                dRow[DTCN_PRIVILEGES] = "EXECUTE privilege on database is needed";
                dRow[DTCN_HTML_FILE] = "Privilege_EXECUTE.htm";
                FDTPrivilege.Rows.Add(dRow);
            }

            if (!aConnPriv.DatabasePriv.HasPriv_References)
            {
                dRow = FDTPrivilege.NewRow();
                dRow[DTCN_MODULE] = "Manage Plan Guide";
                dRow[DTCN_FUNCTION] = "Object References";
                dRow[DTCN_PRIVILEGES] = "REFERENCES privilege on database is needed";
                dRow[DTCN_HTML_FILE] = "Privilege_REFERENCES.htm";
                FDTPrivilege.Rows.Add(dRow);
            }

            if (!aConnPriv.PlanGuidePriv.HasPriv_AlterServerState)
            {
                dRow = FDTPrivilege.NewRow();
                dRow[DTCN_MODULE] = "Manage Plan Guide";
                dRow[DTCN_FUNCTION] = "Validate Plan Guide";
                dRow[DTCN_PRIVILEGES] = "ALTER SERVER STATE privilege is needed";
                dRow[DTCN_HTML_FILE] = "Privilege_ALTERSERVERSTATE_PlanGuide.htm";
                FDTPrivilege.Rows.Add(dRow);
            }

            if (!aConnPriv.PlanGuidePriv.HasPriv_AlterDatabase)
            {
                dRow = FDTPrivilege.NewRow();
                dRow[DTCN_MODULE] = "Manage Plan Guide";
                dRow[DTCN_FUNCTION] = "Change Plan Guide";
                dRow[DTCN_PRIVILEGES] = "ALTER privilege on database is needed";
                dRow[DTCN_HTML_FILE] = "Privilege_ALTER.htm";
                FDTPrivilege.Rows.Add(dRow);
            }
        }


        #region
        /// <summary>
        /// The handler is attached to every row's privilege model but always reads the displayed
        /// profile's selection, not the sender's. Replace removes every ".htm", so
        /// "Privilege_ALTER.htm" becomes "Privilege_ALTER".
        /// </summary>
        private void ConnPrivilegesDataMode_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedPrivilege")
            {
                if (FConnectionManagerViewModel.Value.DisplayedConnProfile.PrivilegesDateMode.SelectedPrivilege != null)
                {
                    string displayFileName = FConnectionManagerViewModel.Value.DisplayedConnProfile.PrivilegesDateMode.SelectedPrivilege.HtmlFile.Replace(".htm", "");
                    FConnectionManagerViewModel.Value.DisplayedConnProfile.PrivilegesDateMode.RtfPath = displayFileName;
                }
                else
                {
                    // With no selection the help page is cleared.
                    FConnectionManagerViewModel.Value.DisplayedConnProfile.PrivilegesDateMode.RtfPath = string.Empty;
                }
            }
        }
        #endregion

        private void ConnProfileDataModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The copy is taken from the sender, the row whose property changed. ModifyConnection
            // can change it through ref, and can also replace FDTProfile.
            ConnectionProfile changedConnProfile = new ConnectionProfile(((ConnectionProfileDataModel)sender).ConnProfile);
            // The string must match the name the data model raises for its save-password property.
            // Other property changes still build the copy above but do nothing else.
            if (e.PropertyName == "SavePwd")
            {
                //modify connection profile
                if (TConnectionManager.ModifyConnection(ref changedConnProfile, ref FDTProfile) == FAILED)
                {
                    FShowMessageService.Value.ShowError(FConnectionManagerViewModel.Value.View, "Error", changedConnProfile.ErrorMessage);
                }
                else
                {
                    // On success the stored profile is swapped in, found through the data model's
                    // equality with a fresh wrapper. If no entry matches, the collection keeps its
                    // old profile.
                    int idx = FConnectionManagerViewModel.Value.ConnProfileCollection.IndexOf(new ConnectionProfileDataModel(changedConnProfile));
                    if (idx >= 0)
                    {
                        FConnectionManagerViewModel.Value.ConnProfileCollection[idx].ConnProfile = changedConnProfile;
                    }
                    // The detail view gets the displayed profile's SavePwd, which differs from the
                    // sender's when a row other than the displayed one changed.
                    FConnectionDetailController.Value.UpdateConnectionDetailSavePin(FConnectionManagerViewModel.Value.DisplayedConnProfile.SavePwd);
                }
            }
        }

        /// <summary>
        /// Makes the connect button query CanCreateConnection again.
        /// </summary>
        private void UpdateCommands()
        {
            FConnectCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Chooses between the privilege grid and a fixed help page from the displayed profile's
        /// privilege text. Privilege text matching none of the branches leaves the page and the
        /// grid setting unchanged.
        /// </summary>
        private void UpdateLookupEditorLayout()
        {
            if (FConnectionManagerViewModel.Value.DisplayedConnProfile == null)
            {
                return;
            }

            string rtfPath = "";
            ConnectionPrililegeDataModel privilegesDataModel = FConnectionManagerViewModel.Value.DisplayedConnProfile.PrivilegesDateMode;
            if (privilegesDataModel != null)
            {

                // An empty value or "Not Connected" hides the grid and shows the not-connected
                // page.
                if (string.IsNullOrEmpty(privilegesDataModel.DisplaylPrivileges)
                    || privilegesDataModel.DisplaylPrivileges == "Not Connected")
                {
                    privilegesDataModel.ShowPrivGridAndSpliterEvenIsSysAdmin = false;
                    rtfPath = C_NotConnected;
                    rtfPath = rtfPath.Replace(".htm", "");
                    FConnectionManagerViewModel.Value.DisplayedConnProfile.PrivilegesDateMode.RtfPath = rtfPath;
                }
                else if (privilegesDataModel.DisplaylPrivileges == rcCommon.PowerUser)
                {
                    // With the flag set by ShowPrivileges, a power user sees the grid and RtfPath
                    // is left as the selected privilege set it. Otherwise the power-user page
                    // replaces it.
                    if (FShowPrivGridAndSpliterEvenIsSysAdmin)
                    {
                        privilegesDataModel.ShowPrivGridAndSpliterEvenIsSysAdmin = true;
                    }
                    else
                    {
                        rtfPath = C_PowerUser;
                        rtfPath = rtfPath.Replace(".htm", "");
                        FConnectionManagerViewModel.Value.DisplayedConnProfile.PrivilegesDateMode.RtfPath = rtfPath;
                        privilegesDataModel.ShowPrivGridAndSpliterEvenIsSysAdmin = false;
                    }
                }
                else if (privilegesDataModel.DisplaylPrivileges == rcCommon.LimitedUser 
                    || privilegesDataModel.DisplaylPrivileges == rcCommon.SQLAzureUser)
                {
                    privilegesDataModel.ShowPrivGridAndSpliterEvenIsSysAdmin = true;
                }
            }
        }

        /// <summary>
        /// The order matters: the detail view first, then ShowPrivileges sets the flag,
        /// UpdateLookupEditorLayout reads it, and the commands are re-evaluated last.
        /// </summary>
        private void FConnManagerViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "DisplayedConnProfile")
            {
                FConnectionDetailController.Value.UpdateConnectionDetail(FConnectionManagerViewModel.Value.DisplayedConnProfile);
                ShowPrivileges();
                UpdateLookupEditorLayout();
                UpdateCommands();
            }
        }

        #endregion

        /// <summary>
        /// Returns null without showing anything when the view is not an IConnectionManagerView.
        /// Otherwise it shows the view model as a dialog owned by the shell view and returns
        /// WindowCloseResult once the dialog call returns.
        /// </summary>
        public bool? ShowDialog(bool aIsShowSelectButton)
        {
            bool? retVal = null;
            IConnectionManagerView dView = FConnectionManagerViewModel.Value.View as IConnectionManagerView;
            if (dView != null)
            {
                // The services are resolved on every call instead of being held in fields.
                IShellService shellService = FContainer.GetExportedValue<IShellService>();
                Lazy<IDialogService> dialogService = FContainer.GetExport<IDialogService>();

                // The select button is shown or hidden before the dialog opens, from the caller's
                // flag.
                if (aIsShowSelectButton)
                {
                    FConnectionManagerViewModel.Value.SelectButtonVisibility = Visibility.Visible;
                }
                else
                {
                    FConnectionManagerViewModel.Value.SelectButtonVisibility = Visibility.Collapsed;
                }
                dialogService.Value.ShowDialog(shellService.ShellView as IView, FConnectionManagerViewModel.Value);
                retVal = FConnectionManagerViewModel.Value.OpenCloseDataModel.WindowCloseResult;
            }
            return retVal;
        }
    }
}
