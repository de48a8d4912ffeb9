/*
 * Loads the saved connection profiles into a dialog's list, connects or removes profiles on user
 * commands, and shows which module functions the displayed profile's login lacks privileges for.
 * TConnectionManager does the storage and server work. FDTProfile is passed to it by ref and then
 * rebuilt into the view model's ConnProfileCollection; FDTPrivilege collects one row per missing
 * privilege and is then copied into the displayed profile's Privileges list. Call the constructor
 * first, then Initialize, then ShowDialog, and Shutdown last. A change of DisplayedConnProfile on
 * the view model drives the refresh: detail view, privilege rows, help-page layout, then
 * connect-command state.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Composition.Hosting;
using System.Data;
using System.Linq;
using System.Waf.Applications;
using System.Windows;
using Quest.Tuning.Common.Applications.Interfaces;
using Quest.Tuning.SQLSvr.ConnectionPoolWrapper;
using Quest.Tuning.SQLSvr.Applications.Common.DataModels;
using Quest.Tuning.SQLSvr.Applications.Common.ViewModels;
using Quest.Tuning.SQLSvr.Domain.Common;
using System.Collections.ObjectModel;
using Quest.Tuning.SQLSvr.Business.Common;
using Quest.Tuning.SQLSvr.Applications.Common.Views;
using Quest.Tuning.SQLSvr.Applications.Common.Services;
using Quest.Tuning.Common.Business;

namespace Quest.Tuning.SQLSvr.Applications.Common.Controllers
{
    /// <summary>
    /// Exported to the MEF container as a NonShared part, so each import or GetExport gets its own
    /// controller with its own profile and privilege tables.
    /// </summary>
    [System.ComponentModel.Composition.Export]
    [System.ComponentModel.Composition.PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.NonShared)]
    public class ConnectionManagerController : Controller
    {
        #region global variables
        /// <summary>
        /// Result codes compared with the return values of TConnectionManager.NewConnection and
        /// ModifyConnection.
        /// </summary>
        public const int FAILED = -1;
        public const int DONE = 0;
        /// <summary>
        /// Column names of FDTPrivilege, shared by the Show*Priv methods that write rows and
        /// ContructPrivilegeListSource that reads them back.
        /// </summary>
        const string DTCN_MODULE = "Module";
        const string DTCN_FUNCTION = "Function";
        const string DTCN_PRIVILEGES = "Privileges";
        const string DTCN_HTML_FILE = "HTML_FILE";
        /// <summary>
        /// Help page names that UpdateLookupEditorLayout turns into RtfPath values by stripping
        /// ".htm", so "Privilege_PowerUser.htm" becomes "Privilege_PowerUser".
        /// </summary>
        const string C_PowerUser = "Privilege_PowerUser.htm";
        const string C_NotConnected = "Privilege_NotConnected.htm";
        const string C_LimitedUser = "Privilege_LimitedUser.htm";

        /// <summary>
        /// Kept to release exports in Shutdown and to resolve the shell and dialog services in
        /// ShowDialog.
        /// </summary>
        readonly CompositionContainer FContainer;
        /// <summary>
        /// Lazy exports: the view model and detail controller are created on first access to Value,
        /// which happens first in InitColumns' caller chain only when Initialize or a command runs.
        /// </summary>
        Lazy<ConnectionManagerViewModel> FConnectionManagerViewModel;
        Lazy<ConnectionDetailController> FConnnecitonDetailController;
        /// <summary>
        /// Service used for every error dialog, each shown over the view model's View.
        /// </summary>
        readonly Lazy<IShowMessageService> FShowMessageSerive;
        /// <summary>
        /// Connect command; its enabled state comes from the detail controller and is re-queried
        /// only when UpdateCommands runs.
        /// </summary>
        DelegateCommand FConnectCommand;        
        /// <summary>
        /// Set by ShowPrivileges from the server version and sysadmin result and read by
        /// UpdateLookupEditorLayout only for a power-user profile, so ShowPrivileges must run
        /// before the layout update.
        /// </summary>
        private bool FShowPrivGridAndSpliterEvenIsSysAdmin = false;
        /// <summary>
        /// Profile table filled by TConnectionManager; rows need the columns read in
        /// ConvertDataTableToConnProfileDataModel. The ref calls may replace this instance.
        /// </summary>
        DataTable FDTProfile = new DataTable();
        
        #endregion

        #region properties
        /// <summary>
        /// Both profile properties read through DisplayedConnProfile, so they need a displayed
        /// profile; with an empty profile list Initialize leaves it null and the read throws.
        /// </summary>
        public string CurrentProfileCaption
        {
            get { return FConnectionManagerViewModel.Value.DisplayedConnProfile.ConnProfile.LookupDisplay; }
        }
        public string SelectProfileString
        {
            get { return FConnectionManagerViewModel.Value.DisplayedConnProfile.ConnProfile.ProfileString; }
        }
        /// <summary>
        /// Returns the current FDTProfile reference. RetrieveConnectionProfile, NewConnection and
        /// ModifyConnection take the field by ref and may swap the instance, so callers should read
        /// this again instead of keeping an older table.
        /// </summary>
        public DataTable CurrentDataTable
        {
            get { return FDTProfile; }
        }
        #endregion

        #region constructor and Initialize
        /// <summary>
        /// MEF calls this constructor with the container; the three GetExport calls only create
        /// Lazy wrappers, so no dependent part is built yet.
        /// </summary>
        [System.ComponentModel.Composition.ImportingConstructor]
        public ConnectionManagerController(CompositionContainer aContainer)
        {
            FContainer = aContainer;
            FConnnecitonDetailController = aContainer.GetExport<ConnectionDetailController>();
            FShowMessageSerive = aContainer.GetExport<IShowMessageService>();
            FConnectionManagerViewModel = aContainer.GetExport<ConnectionManagerViewModel>();
            

            
            // CanCreateConnection asks the detail controller, so the command's enabled state
            // follows the detail form once UpdateCommands raises CanExecuteChanged.
            FConnectCommand = new DelegateCommand(PerformConnect, CanCreateConnection);
            
            // FDTPrivilege is declared further down but its field initializer has already run
            // before this constructor body, so the table exists here.
            InitColumns();
        }
        /// <summary>
        /// Init the columns of data table of the privilege.
        /// This function should be called before the Initialize function.
        /// </summary>
        void InitColumns()
        {
            // Clearing first makes the call repeatable. Columns.Add with only a name gives string
            // columns, which is why ContructPrivilegeListSource reads them with "as string".
            FDTPrivilege.Columns.Clear();
            FDTPrivilege.Columns.Add(DTCN_MODULE);
            FDTPrivilege.Columns.Add(DTCN_FUNCTION);
            FDTPrivilege.Columns.Add(DTCN_PRIVILEGES);
            FDTPrivilege.Columns.Add(DTCN_HTML_FILE);            

        }
        /// <summary>
        /// Must run once after construction and before ShowDialog; the order below matters because
        /// later steps read the collection and the displayed profile set by earlier ones.
        /// </summary>
        public void Initialize()
        {
            // Fills ConnProfileCollection before the listener is attached, so loading the list
            // does not run the DisplayedConnProfile handler.
            AddConnProfile();
            AddWeakEventListener(FConnectionManagerViewModel.Value, FConnManagerViewModel_PropertyChanged);

            // Picks the first profile, or null when the table has no rows. With the listener now
            // attached, a change notification for this property runs
            // FConnManagerViewModel_PropertyChanged, which refreshes detail, privileges and
            // layout.
            FConnectionManagerViewModel.Value.DisplayedConnProfile = FConnectionManagerViewModel.Value.ConnProfileCollection.FirstOrDefault();
            
            // The detail controller supplies the view embedded in this dialog and receives the
            // full profile list.
            FConnectionManagerViewModel.Value.ConnDetailView = FConnnecitonDetailController.Value.GetDetailView();

            FConnnecitonDetailController.Value.AddProfileToViewDetail(FConnectionManagerViewModel.Value.ConnProfileCollection);

            FConnectionManagerViewModel.Value.ConnectCommand = FConnectCommand;
            FConnectionManagerViewModel.Value.RemoveSelectedConnProfileCommand = new DelegateCommand(PerformRemoveSelectedConnProfile);

            // UpdateCommands is handed over as a callback so edits in the detail form can
            // re-enable or disable the connect command.
            FConnnecitonDetailController.Value.Initialize(FConnectionManagerViewModel.Value.View, new Action(UpdateCommands));                        
            
        }        
        /// <summary>
        /// Releases the view model, shuts down and releases the detail controller, then nulls it;
        /// any later handler or command that reaches FConnnecitonDetailController.Value fails, so
        /// nothing may run after this.
        /// </summary>
        public void Shutdown()
        {
            
            FContainer.ReleaseExport<ConnectionManagerViewModel>(FConnectionManagerViewModel);          

            FConnnecitonDetailController.Value.Shutdown();
            FContainer.ReleaseExport<ConnectionDetailController>(FConnnecitonDetailController);
            FConnnecitonDetailController = null;
        }
        #endregion

        #region View Event
        /// <summary>
        /// Delegates the decision to the detail controller; this controller adds no extra
        /// condition.
        /// </summary>
        bool CanCreateConnection()
        {
            return FConnnecitonDetailController.Value.CanExecuteConnect();
        }
        /// <summary>
        /// Removes every selected profile from storage and from the list. A profile stays in the
        /// list when RemoveConnection returns nonzero, and no message is shown for that case.
        /// </summary>
        void PerformRemoveSelectedConnProfile()
        {
            if (FConnectionManagerViewModel.Value.SelectedConnProfileIndexes !=null
                &&FConnectionManagerViewModel.Value.SelectedConnProfileIndexes.Count>0)
            {                             
                try
                {
                    // ToList snapshots the selection before any RemoveAt. Indexes run from highest
                    // to lowest so each removal leaves the lower indexes valid: with {1, 3}
                    // selected, index 3 goes first, then 1; in ascending order index 3 would
                    // afterwards point at what was the fifth item.
                    foreach (int rwIndex in FConnectionManagerViewModel.Value.SelectedConnProfileIndexes.Cast<int>().OrderByDescending(i => i).ToList())
                    {
                        ConnectionProfileDataModel rwConnectionProfile = FConnectionManagerViewModel.Value.ConnProfileCollection[rwIndex];
                        // Storage is updated first; the list entry is removed only after a zero
                        // result, so list and store stay matched for each index.
                        if (TConnectionManager.RemoveConnection(rwConnectionProfile.ConnProfile) == 0)
                        {
                            FConnectionManagerViewModel.Value.ConnProfileCollection.RemoveAt(rwIndex);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An exception stops the loop; profiles already removed stay removed and the
                    // rest stay in the list.
                    FShowMessageSerive.Value.ShowError(FConnectionManagerViewModel.Value.View, "Error", ex.Message);
                }
            }
        }
        /// <summary>
        /// Saves or connects the profile currently filled in the detail form, then refreshes the
        /// list, the displayed profile, the privilege rows and the layout.
        /// </summary>
        void PerformConnect()
        {                     
            // IsWorking stays true for the duration of the call so the view can show that work is
            // running.
            FConnectionManagerViewModel.Value.IsWorking = true;
            // A null model means the detail form has no profile; the method then clears IsWorking
            // and does nothing else.
            ConnectionProfileDataModel newConnProfile = FConnnecitonDetailController.Value.GetDetailCurrentConnProfileDataModel();
            ConnectionProfile rwConnProfile = newConnProfile != null ? newConnProfile.ConnProfile : null;
            bool newOrModifyResult = false;
            if (newConnProfile != null)
            {

                // NewConnection gets both the profile and the profile table by ref; on success the
                // table holds the updated rows, on failure the profile carries the ErrorMessage
                // shown below.
                if (TConnectionManager.NewConnection(ref rwConnProfile, ref FDTProfile) == DONE)
                {
                    newOrModifyResult = true;
                }
                else
                {
                    FShowMessageSerive.Value.ShowError(FConnectionManagerViewModel.Value.View, "Error", rwConnProfile.ErrorMessage);
                }
            }
            else
            {
                FConnectionManagerViewModel.Value.IsWorking = false;
                return;
            }
            if (newOrModifyResult)
            {
                // The whole collection is rebuilt from the table, so every row gets a new data
                // model object and fresh listeners, and earlier list items are no longer in the
                // view model.
                FConnectionManagerViewModel.Value.ConnProfileCollection = ConvertDataTableToConnProfileDataModel(FDTProfile);

                // A new data model around a clone of the connected profile serves only as a search
                // key; IndexOf finds it only if ConnectionProfileDataModel equality matches a
                // rebuilt row, otherwise DisplayedConnProfile keeps its previous value.
                ConnectionProfileDataModel curInfo = new ConnectionProfileDataModel((ConnectionProfile)rwConnProfile.Clone());
                int index = FConnectionManagerViewModel.Value.ConnProfileCollection.IndexOf(curInfo);

                if (index >= 0)
                {
                    FConnectionManagerViewModel.Value.DisplayedConnProfile
                        = FConnectionManagerViewModel.Value.ConnProfileCollection[index];
                }

                
                // Privileges are evaluated before the layout because UpdateLookupEditorLayout
                // reads the flag ShowPrivileges sets. These calls also cover the case where no
                // matching index was found and the displayed profile did not change.
                ShowPrivileges();               
                                            
                UpdateLookupEditorLayout();                
            }
            // IsWorking is cleared on both the success and the error path; the null branch clears
            // it before it returns. Any exception thrown above leaves it set.
            FConnectionManagerViewModel.Value.IsWorking = false;
        }



        #endregion
        #region utility
        /// <summary>
        /// Reads all stored profiles into FDTProfile and replaces ConnProfileCollection with data
        /// models built from its rows.
        /// </summary>
        void AddConnProfile()
        {

            TConnectionManager.RetrieveConnectionProfile(ref FDTProfile);

            FConnectionManagerViewModel.Value.ConnProfileCollection = ConvertDataTableToConnProfileDataModel(FDTProfile);

        }
        /// <summary>
        /// Change DataTable "conninfo" to be a list of connection information.
        /// </summary>
        /// <param name="dtTable">Connection information</param>
        ObservableCollection<ConnectionProfileDataModel> ConvertDataTableToConnProfileDataModel(DataTable dtTable)
        {

            // The view-model listener is detached while rows are converted and attached again
            // before the return, so the caller's assignment of the result happens with it
            // attached. If a row throws, the method exits with the listener still detached.
            ObservableCollection<ConnectionProfileDataModel> infoList = new ObservableCollection<ConnectionProfileDataModel>();
            RemoveWeakEventListener(FConnectionManagerViewModel.Value, FConnManagerViewModel_PropertyChanged);
            foreach (DataRow rowInfo in dtTable.Rows)
            {
                ConnectionProfile rwConnPro = new ConnectionProfile();
                // ToString turns a DBNull cell into an empty string, so missing text values become
                // "" rather than failing.
                rwConnPro.LoginName = rowInfo["User"].ToString();
                rwConnPro.ServerName = rowInfo["Server"].ToString();
                rwConnPro.ConnectToDatabase = rowInfo["ConnectToDatabase"].ToString();
                // Authentication is stored as text and converted back to the enum by
                // TConnectionManager.
                rwConnPro.AuthMode = TConnectionManager.StringToSQLSvrAuthMode(rowInfo["Authentication"].ToString());                
                // SavePassword goes through Convert.ToBoolean, which throws for DBNull or text
                // other than true/false, aborting the whole conversion.
                rwConnPro.SavePin = Convert.ToBoolean(rowInfo["SavePassword"]);
                rwConnPro.LookupDisplay = rowInfo["LookupDisplay"].ToString();
                rwConnPro.ProfileString = rowInfo["ProfileString"].ToString();
                rwConnPro.ErrorMessage = rowInfo["Message"].ToString();
                rwConnPro.PrivilegeUser = rowInfo["Privilege"].ToString();
                // When LastConnectionTime cannot be parsed, TryParse leaves DateTime.MinValue, so
                // a bad or empty cell gives that value instead of an error.
                DateTime.TryParse(rowInfo["LastConnectionTime"].ToString(), out rwConnPro.LastConnectionTime);

                ConnectionProfileDataModel infoDataModel = new ConnectionProfileDataModel(rwConnPro);
                // DisplaylPrivileges takes the stored Privilege text; UpdateLookupEditorLayout
                // compares it against the power-user, limited-user and SQLAzureUser strings to
                // pick the layout.
                infoDataModel.PrivilegesDateMode.DisplaylPrivileges = rowInfo["Privilege"].ToString();
                // Each row gets two listeners: profile changes go to
                // ConnProfileDataModel_PropertyChanged and privilege selection changes to
                // ConnPrivilegesDataMode_PropertyChanged.
                AddWeakEventListener(infoDataModel, ConnProfileDataModel_PropertyChanged);
                AddWeakEventListener(infoDataModel.PrivilegesDateMode, ConnPrivilegesDataMode_PropertyChanged);
                infoList.Add(infoDataModel);
                
                
            }
            AddWeakEventListener(FConnectionManagerViewModel.Value, FConnManagerViewModel_PropertyChanged);
            return infoList;
        }
        
        /// <summary>
        /// Rebuilds the missing-privilege rows for the displayed profile and sets the grid flag.
        /// Rows are appended in module order Scan SQL, Optimize SQL, Optimize Indexes, Find SQL,
        /// Manage Plan Guide, which is the order the list shows.
        /// </summary>
        void ShowPrivileges()
        {
            // No displayed profile means nothing to evaluate; the table and flag keep their
            // previous contents.
            if (FConnectionManagerViewModel.Value.DisplayedConnProfile == null)
            {
                return;
            }

            // The table is emptied before the query, so on an error the table is empty while the
            // displayed profile's Privileges list still holds its old entries and the flag keeps
            // its previous value.
            FDTPrivilege.Rows.Clear();

            string errMsg = "";
            ConnectionPrivilege? rwResetPriv;
            // GetPrivilege reports failure through errMsg; only an empty errMsg is handled as
            // success, and a null result then means no privilege data.
            TConnectionManager.GetPrivilege(FConnectionManagerViewModel.Value.DisplayedConnProfile.ConnProfile.ProfileString, out errMsg, out rwResetPriv);

            if (errMsg == "")
            {
                if (rwResetPriv.HasValue)
                {                    
                    // Example: a sysadmin missing only SHOWPLAN on a version matching none of the
                    // checked categories gets four rows, Scan SQL Show Plan, Optimize SQL Get
                    // Plan, Optimize Indexes Get Plan and Manage Plan Guide Get Plan.
                    ShowScanModulePriv(rwResetPriv.Value);
                    ShowOptimizeSQLPriv(rwResetPriv.Value);                    
                    ShowOptimizeIndexPriv(rwResetPriv.Value);                  
                    ShowFindSQLPriv(rwResetPriv.Value);
                    ShowManagePlanGuidePriv(rwResetPriv.Value);
                    // Copying into the list happens only after all five Show*Priv calls so the
                    // list gets every row at once.
                    ContructPrivilegeListSource(rwResetPriv);
                    // The grid flag is on for a sysadmin in the SQL2000_2005 category and for any
                    // SQL_Azure server, and off otherwise. The sysadmin test reads PrivRunResult,
                    // not the ServerRolePriv used by the row checks.
                    if (ConnectionProfile.MatchVersionCategory(rwResetPriv.Value.PrivAllModule.Version, DBVersionCategories.SQL2000_2005) &&
                        rwResetPriv.Value.PrivRunResult.IsSysAdmin)
                    {
                        FShowPrivGridAndSpliterEvenIsSysAdmin = true;
                    }
                    else if (ConnectionProfile.MatchVersionCategory(rwResetPriv.Value.PrivAllModule.Version, DBVersionCategories.SQL_Azure))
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
                    // When no privilege data comes back, the grid flag on the displayed profile and
                    // the controller-level flag are both turned off.
                    FConnectionManagerViewModel.Value.DisplayedConnProfile.PrivilegesDateMode.ShowPrivGridAndSpliterEvenIsSysAdmin = false;
                    FShowPrivGridAndSpliterEvenIsSysAdmin = false;
                    return;
                }
            }
            else
                FShowMessageSerive.Value.ShowError(FConnectionManagerViewModel.Value.View, "Error", errMsg);

        }
        /// <summary>
        /// Copies FDTPrivilege into the displayed profile's Privileges list, replacing its previous
        /// entries.
        /// </summary>
        void ContructPrivilegeListSource(ConnectionPrivilege? reqPrivilege)
        {
            // Guards callers that pass a null result; ShowPrivileges only calls it with a value.
            if(!reqPrivilege.HasValue)
                return;

            FConnectionManagerViewModel.Value.DisplayedConnProfile.PrivilegesDateMode.Privileges.Clear();
            foreach (DataRow rowPrivilive in FDTPrivilege.Rows)
            {
                Prilivege pri = new Prilivege();
                // Every Show*Priv row sets all four columns, so these casts do not yield null for
                // rows built here.
                pri.ModuleName = rowPrivilive[DTCN_MODULE] as string;
                pri.FunctionName = rowPrivilive[DTCN_FUNCTION] as string;
                pri.PrivilegeStr = rowPrivilive[DTCN_PRIVILEGES] as string;
                pri.HtmlFile = rowPrivilive[DTCN_HTML_FILE] as string;                
                FConnectionManagerViewModel.Value.DisplayedConnProfile.PrivilegesDateMode.Privileges.Add(pri);
            }
            // The last row is selected only when nothing is selected yet; an existing selection is
            // left as it is. With three rows, index 2 becomes the selection, which fires
            // ConnPrivilegesDataMode_PropertyChanged and sets RtfPath.
            if (FConnectionManagerViewModel.Value.DisplayedConnProfile.PrivilegesDateMode.Privileges.Count > 0 &&
                FConnectionManagerViewModel.Value.DisplayedConnProfile.PrivilegesDateMode.SelectedPrivilege == null)
            {
                FConnectionManagerViewModel.Value.DisplayedConnProfile.PrivilegesDateMode.SelectedPrivilege = FConnectionManagerViewModel.Value.DisplayedConnProfile.PrivilegesDateMode.Privileges[FConnectionManagerViewModel.Value.DisplayedConnProfile.PrivilegesDateMode.Privileges.Count - 1];
            }
        }
        /// <summary>
        /// Missing-privilege rows for the displayed profile; refilled by ShowPrivileges and read by
        /// ContructPrivilegeListSource.
        /// </summary>
        DataTable FDTPrivilege = new DataTable();
        /// <summary>
        /// Each Show*Priv method appends one row per missing privilege for its module and never
        /// clears the table; clearing is ShowPrivileges' job.
        /// </summary>
        void ShowScanModulePriv(ConnectionPrivilege aConnPriv)
        {
            
            // Scan SQL adds up to three rows: SHOWPLAN, SELECT on tempdb and CREATE TABLE on
            // tempdb, each checked on its own.
            DataRow nRow;
            // Show Plan
            if (!aConnPriv.DatabasePriv.HasPriv_ShowPlan)
            {
                nRow = FDTPrivilege.NewRow();
                nRow[DTCN_MODULE] = "Scan SQL";
                nRow[DTCN_FUNCTION] = "Show Plan";
                nRow[DTCN_PRIVILEGES] = "SHOWPLAN privilege is needed";
                nRow[DTCN_HTML_FILE] = "Privilege_SHOWPLAN.htm";                
                FDTPrivilege.Rows.Add(nRow);
            }

            // SELECT on tempdb
            if (!aConnPriv.TempTablePriv.HasPriv_SelectOnTempDB)
            {
                nRow = FDTPrivilege.NewRow();
                nRow[DTCN_MODULE] = "Scan SQL";
                nRow[DTCN_FUNCTION] = "Query Temp Table";
                nRow[DTCN_PRIVILEGES] = "SELECT privilege on tempdb is needed";
                nRow[DTCN_HTML_FILE] = "Privilege_QueryTempTable.htm";                
                FDTPrivilege.Rows.Add(nRow);

            }
            // CREATE TABLE
            if (!aConnPriv.TempTablePriv.HasPriv_CreataTableOnTempDB)
            {
                nRow = FDTPrivilege.NewRow();
                nRow[DTCN_MODULE] = "Scan SQL";
                nRow[DTCN_FUNCTION] = "Create Temp Table";
                nRow[DTCN_PRIVILEGES] = "CREATE TABLE privilege on tempdb is needed";
                nRow[DTCN_HTML_FILE] = "Privilege_CreateTempTable.htm";                
                FDTPrivilege.Rows.Add(nRow);

            }
        }
        /// <summary>
        /// Optimize SQL adds up to eight rows. The version checks replace a privilege check: in the
        /// SQL2000 category the Virtual Index row replaces the role-based Advise Index check, and
        /// in the SQL2005 category the unsupported plan guide row replaces the ALTER check.
        /// </summary>
        void ShowOptimizeSQLPriv(ConnectionPrivilege aConnPriv)
        {
            
            DataRow nRow;
            // Show Plan
            if (!aConnPriv.DatabasePriv.HasPriv_ShowPlan)
            {
                nRow = FDTPrivilege.NewRow();
                nRow[DTCN_MODULE] = "Optimize SQL";
                nRow[DTCN_FUNCTION] = "Get Plan";
                nRow[DTCN_PRIVILEGES] = "SHOWPLAN privilege is needed";
                nRow[DTCN_HTML_FILE] = "Privilege_SHOWPLAN.htm";                
                FDTPrivilege.Rows.Add(nRow);

            }
            // EXECUTE privilege on sp_executesql
            if (!aConnPriv.DatabasePriv.HasPriv_SP_EXECUTESQL)
            {
                nRow = FDTPrivilege.NewRow();
                nRow[DTCN_MODULE] = "Optimize SQL";
                nRow[DTCN_FUNCTION] = "Execute SQL";
                nRow[DTCN_PRIVILEGES] = "EXECUTE privilege on sp_executesql procedure is needed";
                nRow[DTCN_HTML_FILE] = "Privilege_sp_executesql.htm";                
                FDTPrivilege.Rows.Add(nRow);

            }
            // Execute on database
            if (!aConnPriv.DatabasePriv.HasPriv_Execute)
            {
                nRow = FDTPrivilege.NewRow();
                nRow[DTCN_MODULE] = "Optimize SQL";
                nRow[DTCN_FUNCTION] = "Run Result";
                nRow[DTCN_PRIVILEGES] = "EXECUTE privilege on database is needed";
                nRow[DTCN_HTML_FILE] = "Privilege_EXECUTE.htm";                
                FDTPrivilege.Rows.Add(nRow);

            }
            // REFERENCES privilege on object
            if (!aConnPriv.DatabasePriv.HasPriv_References)
            {
                nRow = FDTPrivilege.NewRow();
                nRow[DTCN_MODULE] = "Optimize SQL";
                nRow[DTCN_FUNCTION] = "Object References";
                nRow[DTCN_PRIVILEGES] = "REFERENCES privilege on database is needed";
                nRow[DTCN_HTML_FILE] = "Privilege_REFERENCES.htm";
                FDTPrivilege.Rows.Add(nRow);

            }
            // SELECT on tempdb
            if (!aConnPriv.TempTablePriv.HasPriv_SelectOnTempDB)
            {
                nRow = FDTPrivilege.NewRow();
                nRow[DTCN_MODULE] = "Optimize SQL";
                nRow[DTCN_FUNCTION] = "Query Temp Table";
                nRow[DTCN_PRIVILEGES] = "SELECT privilege on tempdb is needed";
                nRow[DTCN_HTML_FILE] = "Privilege_QueryTempTable.htm";                
                FDTPrivilege.Rows.Add(nRow);

            }


            // CREATE TABLE on tempdb
            if (!aConnPriv.TempTablePriv.HasPriv_CreataTableOnTempDB)
            {
                nRow = FDTPrivilege.NewRow();
                nRow[DTCN_MODULE] = "Optimize SQL";
                nRow[DTCN_FUNCTION] = "Create Temp Table";
                nRow[DTCN_PRIVILEGES] = "CREATE TABLE privilege on tempdb is needed";
                nRow[DTCN_HTML_FILE] = "Privilege_CreateTempTable.htm";                
                FDTPrivilege.Rows.Add(nRow);

            }
            // Schema information requires sysadmin, db_owner or db_ddladmin            
            if (!aConnPriv.ServerRolePriv.IsSysAdmin && !aConnPriv.DatabaseRolePriv.IsDBOwner && !aConnPriv.DatabaseRolePriv.IsDBDDLAdmin)
            {
                // Added when the login holds none of the three roles; holding any one of sysadmin,
                // db_owner or db_ddladmin suppresses the row.
                nRow = FDTPrivilege.NewRow();
                nRow[DTCN_MODULE] = "Optimize SQL";
                nRow[DTCN_FUNCTION] = "Schema Information";
                nRow[DTCN_PRIVILEGES] = "User must be a server role of sysadmin or a database role of db_owner or db_ddladmin";
                nRow[DTCN_HTML_FILE] = "Privilege_Role_schemainfo.htm";                
                FDTPrivilege.Rows.Add(nRow);
            }
            // SQL Rewrite Mode
            if (ConnectionProfile.MatchVersionCategory(aConnPriv.PrivAllModule.Version, DBVersionCategories.SQL2000))
            {
                // This row is added whatever the login's roles, and the Advise Index role check
                // below is then skipped.
                nRow = FDTPrivilege.NewRow();
                nRow[DTCN_MODULE] = "Optimize SQL (SQL Rewrite Mode)";
                nRow[DTCN_FUNCTION] = "Virtual Index";
                nRow[DTCN_PRIVILEGES] = "This database does not support virtual index";
                nRow[DTCN_HTML_FILE] = "Privilege_NotSupportVirtualIndex.htm";                
                FDTPrivilege.Rows.Add(nRow);
            }

            else if (!aConnPriv.ServerRolePriv.IsSysAdmin && !aConnPriv.DatabaseRolePriv.IsDBOwner && !aConnPriv.DatabaseRolePriv.IsDBDDLAdmin)
            {
                nRow = FDTPrivilege.NewRow();
                nRow[DTCN_MODULE] = "Optimize SQL (SQL Rewrite Mode)";
                nRow[DTCN_FUNCTION] = "Advise Index";
                nRow[DTCN_PRIVILEGES] = "User must be a server role of sysadmin or a database role of db_owner or db_ddladmin";
                nRow[DTCN_HTML_FILE] = "Privilege_Role_index.htm";                
                FDTPrivilege.Rows.Add(nRow);
            }
            // Plan Control Mode
            if (ConnectionProfile.MatchVersionCategory(aConnPriv.PrivAllModule.Version, DBVersionCategories.SQL2005))
            {
                nRow = FDTPrivilege.NewRow();
                nRow[DTCN_MODULE] = "Optimize SQL (Plan Control Mode)";
                nRow[DTCN_FUNCTION] = "Create Plan Guide";
                nRow[DTCN_PRIVILEGES] = "This database does not support plan guide";
                nRow[DTCN_HTML_FILE] = "Privilege_Version_restriction.htm";
                FDTPrivilege.Rows.Add(nRow);
            }
            else if (!aConnPriv.PlanGuidePriv.HasPriv_AlterDatabase)
            {
                // Reached only outside the SQL2005 category, so a version restriction and a
                // missing ALTER privilege never both appear for this function.
                nRow = FDTPrivilege.NewRow();
                nRow[DTCN_MODULE] = "Optimize SQL (Plan Control Mode)";
                nRow[DTCN_FUNCTION] = "Create Plan Guide";
                nRow[DTCN_PRIVILEGES] = "ALTER privilege on database is needed";
                nRow[DTCN_HTML_FILE] = "Privilege_ALTER.htm";  
                FDTPrivilege.Rows.Add(nRow);
            }


        }
        /// <summary>
        /// Optimize Indexes always checks VIEW SERVER STATE; in the SQL2000 category it adds one
        /// unsupported row and skips the other four checks, otherwise each of those four adds its
        /// own row.
        /// </summary>
        void ShowOptimizeIndexPriv(ConnectionPrivilege aConnPriv)
        {
            
            DataRow nRow;
            // VIEW SERVER STATE on server            
            if (!aConnPriv.ServerRolePriv.HasPriv_ViewServerState)
            {
                nRow = FDTPrivilege.NewRow();
                nRow[DTCN_MODULE] = "Optimize Indexes";
                nRow[DTCN_FUNCTION] = "View Plan Cache";
                nRow[DTCN_PRIVILEGES] = "VIEW SERVER STATE privilege is needed";
                nRow[DTCN_HTML_FILE] = "Privilege_VIEWSERVERSTATE_PlanCache.htm";                
                FDTPrivilege.Rows.Add(nRow);

            }
            // Virtual index
            if (ConnectionProfile.MatchVersionCategory(aConnPriv.PrivAllModule.Version, DBVersionCategories.SQL2000))
            {
                // Uses the _UIA help page, unlike the Optimize SQL row for the same restriction,
                // so the two modules open different pages.
                nRow = FDTPrivilege.NewRow();
                nRow[DTCN_MODULE] = "Optimize Indexes";
                nRow[DTCN_FUNCTION] = "Virtual Index";
                nRow[DTCN_PRIVILEGES] = "This database does not support virtual index";
                nRow[DTCN_HTML_FILE] = "Privilege_NotSupportVirtualIndex_UIA.htm";
                FDTPrivilege.Rows.Add(nRow);
            }

            else
            {
                // SHOWPLAN on database
                if (!aConnPriv.DatabasePriv.HasPriv_ShowPlan)
                {
                    nRow = FDTPrivilege.NewRow();
                    nRow[DTCN_MODULE] = "Optimize Indexes";
                    nRow[DTCN_FUNCTION] = "Get Plan";
                    nRow[DTCN_PRIVILEGES] = "SHOWPLAN privilege is needed";
                    nRow[DTCN_HTML_FILE] = "Privilege_SHOWPLAN.htm";                    
                    FDTPrivilege.Rows.Add(nRow);

                }
                // CREATE TABLE on tempdb
                if (!aConnPriv.TempTablePriv.HasPriv_CreataTableOnTempDB)
                {
                    nRow = FDTPrivilege.NewRow();
                    nRow[DTCN_MODULE] = "Optimize Indexes";
                    nRow[DTCN_FUNCTION] = "Create Temp Table";
                    nRow[DTCN_PRIVILEGES] = "CREATE TABLE privilege on tempdb is needed";
                    nRow[DTCN_HTML_FILE] = "Privilege_CreateTempTable.htm";                    
                    FDTPrivilege.Rows.Add(nRow);
                }
                // SELECT on tempdb
                if (!aConnPriv.TempTablePriv.HasPriv_SelectOnTempDB)
                {
                    nRow = FDTPrivilege.NewRow();
                    nRow[DTCN_MODULE] = "Optimize Indexes";
                    nRow[DTCN_FUNCTION] = "Query Temp Table";
                    nRow[DTCN_PRIVILEGES] = "SELECT privilege on tempdb is needed";
                    nRow[DTCN_HTML_FILE] = "Privilege_QueryTempTable.htm";                    
                    FDTPrivilege.Rows.Add(nRow);
                }
                // Same role rule as Optimize SQL: any one of sysadmin, db_owner or db_ddladmin
                // suppresses this row.
                if (!aConnPriv.ServerRolePriv.IsSysAdmin && !aConnPriv.DatabaseRolePriv.IsDBOwner && !aConnPriv.DatabaseRolePriv.IsDBDDLAdmin)
                {
                    nRow = FDTPrivilege.NewRow();
                    nRow[DTCN_MODULE] = "Optimize Indexes";
                    nRow[DTCN_FUNCTION] = "Advise Index";
                    nRow[DTCN_PRIVILEGES] = "User must be a server role of sysadmin or a database role of db_owner or db_ddladmin";
                    nRow[DTCN_HTML_FILE] = "Privilege_Role_index.htm";                     
                    FDTPrivilege.Rows.Add(nRow);
                }
            }
        }
        /// <summary>
        /// Find SQL adds one row at most: an unsupported row for SQL_Azure servers, otherwise a row
        /// only when VIEW SERVER STATE is missing.
        /// </summary>
        void ShowFindSQLPriv(ConnectionPrivilege aConnPriv)
        {
            
            DataRow nRow;
            if (ConnectionProfile.MatchVersionCategory(aConnPriv.PrivAllModule.Version, DBVersionCategories.SQL_Azure))
            {
                nRow = FDTPrivilege.NewRow();
                nRow[DTCN_MODULE] = "Find SQL";
                nRow[DTCN_FUNCTION] = "Plan Cache";
                nRow[DTCN_PRIVILEGES] = "This database does not support plan cache";
                nRow[DTCN_HTML_FILE] = "Privilege_NotSupportFindSQL.htm";
                FDTPrivilege.Rows.Add(nRow);
            }
            else
            {
                // VIEW SERVER STATE on server
                if (!aConnPriv.ServerRolePriv.HasPriv_ViewServerState)
                {
                    nRow = FDTPrivilege.NewRow();
                    nRow[DTCN_MODULE] = "Find SQL";
                    nRow[DTCN_FUNCTION] = "View Plan Cache";
                    nRow[DTCN_PRIVILEGES] = "VIEW SERVER STATE privilege is needed";
                    nRow[DTCN_HTML_FILE] = "Privilege_VIEWSERVERSTATE_PlanCache.htm";                    
                    FDTPrivilege.Rows.Add(nRow);
                }
            }
        }
        /// <summary>
        /// Manage Plan Guide adds one unsupported row in the SQL2005 category and returns,
        /// otherwise up to six rows.
        /// </summary>
        void ShowManagePlanGuidePriv(ConnectionPrivilege aConnPriv)
        {
            
            DataRow nRow;
            // Not support
            if (ConnectionProfile.MatchVersionCategory(aConnPriv.PrivAllModule.Version, DBVersionCategories.SQL2005))
            {
                nRow = FDTPrivilege.NewRow();
                nRow[DTCN_MODULE] = "Manage Plan Guide";
                nRow[DTCN_FUNCTION] = "Plan Guide";
                nRow[DTCN_PRIVILEGES] = "This database does not support plan guide";
                nRow[DTCN_HTML_FILE] = "Privilege_Version_restriction.htm";
                FDTPrivilege.Rows.Add(nRow);
                // Returning here skips every privilege check below, so only the version row shows
                // for this module.
                return;
            }
            // ALTER on database
            if (!aConnPriv.PlanGuidePriv.HasPriv_AlterDatabase)
            {
                nRow = FDTPrivilege.NewRow();
                nRow[DTCN_MODULE] = "Manage Plan Guide";
                nRow[DTCN_FUNCTION] = "Plan Guide";
                nRow[DTCN_PRIVILEGES] = "ALTER privilege on database is needed";
                nRow[DTCN_HTML_FILE] = "Privilege_ALTER.htm";
                FDTPrivilege.Rows.Add(nRow);
            }
            // SHOWPLAN on database
            if (!aConnPriv.DatabasePriv.HasPriv_ShowPlan)
            {
                nRow = FDTPrivilege.NewRow();
                nRow[DTCN_MODULE] = "Manage Plan Guide";
                nRow[DTCN_FUNCTION] = "Get Plan";
                nRow[DTCN_PRIVILEGES] = "SHOWPLAN privilege is needed";
                nRow[DTCN_HTML_FILE] = "Privilege_SHOWPLAN.htm";
                FDTPrivilege.Rows.Add(nRow);
            }
            // Execute on database
            if (!aConnPriv.DatabasePriv.HasPriv_Execute)
            {
                nRow = FDTPrivilege.NewRow();
                nRow[DTCN_MODULE] = "Manage Plan Guide";
                nRow[DTCN_FUNCTION] = "Execute SQL";
                nRow[DTCN_PRIVILEGES] = "EXECUTE privilege on database is needed";
                nRow[DTCN_HTML_FILE] = "Privilege_EXECUTE.htm";
                FDTPrivilege.Rows.Add(nRow);
            }
            // REFERENCES on database
            if (!aConnPriv.DatabasePriv.HasPriv_References)
            {
                nRow = FDTPrivilege.NewRow();
                nRow[DTCN_MODULE] = "Manage Plan Guide";
                nRow[DTCN_FUNCTION] = "Object References";
                nRow[DTCN_PRIVILEGES] = "REFERENCES privilege on database is needed";
                nRow[DTCN_HTML_FILE] = "Privilege_REFERENCES.htm";
                FDTPrivilege.Rows.Add(nRow);
            }
            // ALTER SERVER STATE
            if (!aConnPriv.PlanGuidePriv.HasPriv_AlterServerState)
            {
                nRow = FDTPrivilege.NewRow();
                nRow[DTCN_MODULE] = "Manage Plan Guide";
                nRow[DTCN_FUNCTION] = "Validate Plan Guide";
                nRow[DTCN_PRIVILEGES] = "ALTER SERVER STATE privilege is needed";
                nRow[DTCN_HTML_FILE] = "Privilege_ALTERSERVERSTATE_PlanGuide.htm";
                FDTPrivilege.Rows.Add(nRow);
            }
            // ALTER on database
            if (!aConnPriv.PlanGuidePriv.HasPriv_AlterDatabase)
            {
                // Missing ALTER on the database gives two rows, Plan Guide and Change Plan Guide,
                // both with the Privilege_ALTER page.
                nRow = FDTPrivilege.NewRow();
                nRow[DTCN_MODULE] = "Manage Plan Guide";
                nRow[DTCN_FUNCTION] = "Change Plan Guide";
                nRow[DTCN_PRIVILEGES] = "ALTER privilege on database is needed";
                nRow[DTCN_HTML_FILE] = "Privilege_ALTER.htm";
                FDTPrivilege.Rows.Add(nRow);
            }
        }
        
        /// <summary>
        /// Listens on every row's privilege model but always reads the displayed profile, whichever
        /// model raised the event.
        /// </summary>
        void ConnPrivilegesDataMode_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedPrivilege")
            {
                if (FConnectionManagerViewModel.Value.DisplayedConnProfile.PrivilegesDateMode.SelectedPrivilege != null)
                {
                    // The help page name loses its ".htm", so "Privilege_SHOWPLAN.htm" gives an
                    // RtfPath of "Privilege_SHOWPLAN".
                    string rtfPath= FConnectionManagerViewModel.Value.DisplayedConnProfile.PrivilegesDateMode.SelectedPrivilege.HtmlFile.Replace(".htm", "");
                    FConnectionManagerViewModel.Value.DisplayedConnProfile.PrivilegesDateMode.RtfPath = rtfPath;
                    
                }
                else
                {
                    // A cleared selection also clears RtfPath so no stale page stays shown.
                    FConnectionManagerViewModel.Value.DisplayedConnProfile.PrivilegesDateMode.RtfPath = string.Empty;
                    
                }
            }
        }                
        /// <summary>
        /// Listens on every profile row; only a "SavePwd" change does work, and the copy below is
        /// made for each event whatever its property name.
        /// </summary>
        void ConnProfileDataModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The profile of the row that raised the event is copied into rwConnectionProfile.
            // ModifyConnection may rewrite this copy and FDTProfile.
            ConnectionProfile rwConnectionProfile = new ConnectionProfile (((ConnectionProfileDataModel)sender).ConnProfile);  
           
            if (e.PropertyName == "SavePwd")
            {                
                // Any result other than FAILED counts as success, not only DONE.
                if (TConnectionManager.ModifyConnection(ref rwConnectionProfile, ref FDTProfile) == ConnectionManagerController.FAILED)
                {
                    FShowMessageSerive.Value.ShowError(FConnectionManagerViewModel.Value.View, "Error", rwConnectionProfile.ErrorMessage);
                }
                else
                {
                    // The row is found by equality with a new data model around the updated copy
                    // and gets that copy as its ConnProfile; when no row matches, only the detail
                    // update below runs.
                    int rwIndex = FConnectionManagerViewModel.Value.ConnProfileCollection.IndexOf(
                      new ConnectionProfileDataModel(rwConnectionProfile));
                    if (rwIndex >= 0)
                    {
                        FConnectionManagerViewModel.Value.ConnProfileCollection[rwIndex].ConnProfile = rwConnectionProfile;
                    }
                    // The detail form is updated from the displayed profile's SavePwd, not from
                    // the row that raised the event.
                    FConnnecitonDetailController.Value.UpdateConnectionDetailSavePin(FConnectionManagerViewModel.Value.DisplayedConnProfile.SavePwd);
                }
            }
        }
        /// <summary>
        /// Makes the connect button re-query CanCreateConnection; the detail controller calls it
        /// through the callback given in Initialize.
        /// </summary>
        void UpdateCommands()
        {            
            FConnectCommand.RaiseCanExecuteChanged();
        }        
        /// <summary>
        /// Decides from DisplaylPrivileges whether the missing-privilege grid or a help page shows.
        /// A value matching none of the branches leaves the grid flag and RtfPath unchanged.
        /// </summary>
        void UpdateLookupEditorLayout()
        {
            if (FConnectionManagerViewModel.Value.DisplayedConnProfile == null)
                return;
            string rtfPath="";
            bool showGrid = false;
            // The displayed profile's privilege model is reused below; a null model means no
            // change.
            ConnectionPrililegeDataModel rwPrivilegeModel = FConnectionManagerViewModel.Value.DisplayedConnProfile.PrivilegesDateMode;
            
            if (rwPrivilegeModel != null)
            {
                // An empty value or "Not Connected" hides the grid and shows the
                // Privilege_NotConnected page.
                if (string.IsNullOrEmpty(rwPrivilegeModel.DisplaylPrivileges) || rwPrivilegeModel.DisplaylPrivileges == "Not Connected")
                {
                    rwPrivilegeModel.ShowPrivGridAndSpliterEvenIsSysAdmin = showGrid;
                    rtfPath = C_NotConnected;
                    rtfPath = rtfPath.Replace(".htm", "");
                    FConnectionManagerViewModel.Value.DisplayedConnProfile.PrivilegesDateMode.RtfPath = rtfPath;
                }
                else if (rwPrivilegeModel.DisplaylPrivileges == rcCommon.PowerUser)
                {
                    // A power user sees the grid only when ShowPrivileges set the flag (sysadmin
                    // in SQL2000_2005 or any SQL_Azure server); otherwise the grid is hidden and
                    // the Privilege_PowerUser page is shown.
                    if (FShowPrivGridAndSpliterEvenIsSysAdmin)
                    {
                        rwPrivilegeModel.ShowPrivGridAndSpliterEvenIsSysAdmin = true;
                    }
                    else
                    {
                        rtfPath = C_PowerUser;
                        rtfPath = rtfPath.Replace(".htm", "");
                        FConnectionManagerViewModel.Value.DisplayedConnProfile.PrivilegesDateMode.RtfPath = rtfPath;
                        rwPrivilegeModel.ShowPrivGridAndSpliterEvenIsSysAdmin = showGrid;
                    }                    
                }
                else if (rwPrivilegeModel.DisplaylPrivileges == rcCommon.LimitedUser
                        || rwPrivilegeModel.DisplaylPrivileges == rcCommon.SQLAzureUser)
                {
                    // Limited and SQLAzureUser profiles always get the grid; RtfPath then comes
                    // from the selected privilege row.
                    rwPrivilegeModel.ShowPrivGridAndSpliterEvenIsSysAdmin = true;
                }
            }
        }
        /// <summary>
        /// Only the DisplayedConnProfile change is handled; other view-model notifications, such as
        /// a new ConnProfileCollection, are ignored.
        /// </summary>
        void FConnManagerViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "DisplayedConnProfile")
            {
                // Order is detail form, privilege rows, layout, then command state; the layout
                // reads the flag ShowPrivileges sets, and the command state depends on the detail
                // form just updated.
                FConnnecitonDetailController.Value.UpdateConnecitonDetail(FConnectionManagerViewModel.Value.DisplayedConnProfile);
                ShowPrivileges();
                UpdateLookupEditorLayout();
                UpdateCommands();
            }
        }
        #endregion

        #region Action
        /// <summary>
        /// Returns null when the view is not an IConnectionManagerView, otherwise the close result
        /// read after the dialog service returns.
        /// </summary>
        public bool? ShowDialog(bool aIsShowSelectBotton)
        {
            bool? handled=null;
            IConnectionManagerView rwView = FConnectionManagerViewModel.Value.View as IConnectionManagerView;

            if (rwView != null)
            {
                // Both services are resolved from the container on each call, not cached in
                // fields.
                IShellService shellService = FContainer.GetExportedValue<IShellService>();
                Lazy<IDialogService> dialogService = FContainer.GetExport<IDialogService>();
                if (aIsShowSelectBotton)
                {
                    // The select button is shown or collapsed per call, so each caller chooses it
                    // again.
                    FConnectionManagerViewModel.Value.SelectButtonVisibility = Visibility.Visible;
                }
                else
                {
                    FConnectionManagerViewModel.Value.SelectButtonVisibility = Visibility.Collapsed;
                }
                // The shell view serves as owner; WindowCloseResult is read only after ShowDialog
                // returns.
                dialogService.Value.ShowDialog(shellService.ShellView as IView, FConnectionManagerViewModel.Value);
                handled = FConnectionManagerViewModel.Value.OpenCloseDataModel.WindowCloseResult;
            }
            return handled;
        }
        #endregion

    }
}
