/*
 * Keeps saved SQL Server connection profiles in an XML file and a pool of open SqlConnections
 * keyed by ProfileString. NewConnection opens a connection, runs one privilege query, classes the
 * login, pools the connection and writes the profile to the top of the store.
 * RetrieveConnectionProfile, ModifyConnection and RemoveConnection then read or rewrite that same
 * store, and GetPrivilege and GetPassword answer from the pool or the store. Every pool or store
 * access runs under FLock, and each one reloads the file through LoadStore rather than caching it.
 * Callers get DONE or FAILED, and on failure the reason is in the profile's ErrorMessage.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using Torritix.Tuning.SQLSvr.Applications.Common;
using Torritix.Tuning.SQLSvr.Domain.Common;

namespace Torritix.Tuning.SQLSvr.ConnectionPoolWrapper
{
    /// <summary>
    /// Keeps the saved connection profiles and this process's open connections.
    /// The profiles live in one XML file, named by the TORRITIX_PROFILE_STORE environment variable
    /// or lying under the user's application-data folder; a password is stored only when the
    /// profile saves it. Each open connection is pooled by its ProfileString, together with the
    /// privileges read when it connected.
    /// </summary>
    public static class TConnectionManager
    {
        public const int DONE = 0;
        public const int FAILED = -1;

        /// <summary>
        /// Written into the Privilege column for every profile that has no pooled connection in
        /// this process.
        /// </summary>
        private const string C_NotConnected = "Not Connected";
        /// <summary>
        /// Both texts are written into the Authentication column and into ProfileString, so
        /// changing either stops old keys from matching.
        /// </summary>
        private const string C_Authentication_SQLSvr = "SQL Server";
        private const string C_Authentication_Windows = "Windows";

        /// <summary>
        /// Column names of the store; ReadXml fills columns by these names, so renaming one stops
        /// files already written from filling it.
        /// </summary>
        private const string DTCN_USER = "User";
        private const string DTCN_SERVER = "Server";
        private const string DTCN_CONNECT_TO_DATABASE = "ConnectToDatabase";
        private const string DTCN_AUTHENTICATION = "Authentication";
        private const string DTCN_SAVE_PASSWORD = "SavePassword";
        private const string DTCN_LOOKUP_DISPLAY = "LookupDisplay";
        private const string DTCN_PROFILE_STRING = "ProfileString";
        private const string DTCN_MESSAGE = "Message";
        private const string DTCN_PRIVILEGE = "Privilege";
        private const string DTCN_LAST_CONNECTION_TIME = "LastConnectionTime";
        private const string DTCN_PASSWORD = "Password";

        /// <summary>
        /// The version and privilege batch run once on every new connection.
        /// </summary>
        private const string C_PrivilegeSQL =
            "SELECT SERVERPROPERTY('ProductVersion'), SERVERPROPERTY('Edition'), SERVERPROPERTY('EngineEdition'), " +
            "IS_SRVROLEMEMBER('sysadmin'), HAS_PERMS_BY_NAME(NULL, NULL, 'VIEW SERVER STATE'), " +
            "HAS_PERMS_BY_NAME(NULL, NULL, 'ALTER SERVER STATE'), IS_MEMBER('db_owner'), IS_MEMBER('db_ddladmin'), " +
            "HAS_PERMS_BY_NAME(DB_NAME(), 'DATABASE', 'SHOWPLAN'), HAS_PERMS_BY_NAME(DB_NAME(), 'DATABASE', 'EXECUTE'), " +
            "HAS_PERMS_BY_NAME(DB_NAME(), 'DATABASE', 'REFERENCES'), HAS_PERMS_BY_NAME(DB_NAME(), 'DATABASE', 'ALTER'), " +
            "HAS_PERMS_BY_NAME('sys.sp_executesql', 'OBJECT', 'EXECUTE'), " +
            "HAS_PERMS_BY_NAME('tempdb', 'DATABASE', 'CREATE TABLE'), HAS_PERMS_BY_NAME('tempdb', 'DATABASE', 'SELECT')";

        /// <summary>
        /// One live connection, with what was learnt when it opened. Password keeps the password it
        /// connected with, for ModifyConnection to save later.
        /// </summary>
        private class PooledConnection
        {
            public SqlConnection Connection;
            public ConnectionPrivilege Privilege;
            public string PrivilegeUser;
            public string Password;
        }

        /// <summary>
        /// At most one entry per ProfileString; NewConnection disposes the old entry before
        /// replacing it, and RemoveConnection disposes and removes it.
        /// </summary>
        private static readonly Dictionary<string, PooledConnection> FPool = new Dictionary<string, PooledConnection>();
        private static readonly object FLock = new object();

        public static string StorePath
        {
            get
            {
                // A set variable wins; otherwise the file is ConnectionProfiles.xml in a Torritix
                // folder under the roaming application-data folder.
                string lPath = Environment.GetEnvironmentVariable("TORRITIX_PROFILE_STORE");
                if (string.IsNullOrEmpty(lPath))
                {
                    lPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Torritix", "ConnectionProfiles.xml");
                }
                return lPath;
            }
        }

        /// <summary>
        /// Replaces aTable with the saved profiles, without their passwords. Privilege shows what
        /// the login may do for profiles connected in this process, and "Not Connected" for the
        /// others.
        /// </summary>
        public static void RetrieveConnectionProfile(ref DataTable aTable)
        {
            lock (FLock)
            {
                // LoadStore builds a fresh table on each call, so dropping the Password column
                // affects only the copy handed out, never the file.
                DataTable lTable = LoadStore();
                lTable.Columns.Remove(DTCN_PASSWORD);
                foreach (DataRow lRow in lTable.Rows)
                {
                    PooledConnection lPooled;
                    // Privilege is recomputed from the pool on each call, so the value the file
                    // holds from an earlier process is not shown.
                    lRow[DTCN_PRIVILEGE] = FPool.TryGetValue(lRow[DTCN_PROFILE_STRING].ToString(), out lPooled) ? lPooled.PrivilegeUser : C_NotConnected;
                }
                // aTable receives a new instance, so a caller still holding the old table does not
                // see the change.
                aTable = lTable;
            }
        }

        /// <summary>
        /// Opens a connection for the profile, reads the server's version and the login's
        /// privileges, pools the connection and saves the profile, first in the list. A profile of
        /// the same server, authentication and login is updated. On failure the profile's
        /// ErrorMessage holds the reason.
        /// </summary>
        public static int NewConnection(ref ConnectionProfile aProfile, ref DataTable aTable)
        {
            try
            {
                // The connection is opened and the privileges are read before anything else
                // changes, so a failure leaves the pool and the store as they were.
                PooledConnection lPooled = new PooledConnection();
                lPooled.Connection = new SqlConnection(BuildConnectionString(aProfile));
                try
                {
                    lPooled.Connection.Open();
                    lPooled.Privilege = ReadPrivilege(lPooled.Connection);
                }
                catch
                {
                    // Disposes the unpooled connection, then rethrows so that the outer catch
                    // records the message.
                    lPooled.Connection.Dispose();
                    throw;
                }
                // Kept so ModifyConnection can still save this password when the profile passed to
                // it later carries none.
                lPooled.Password = aProfile.Pin;
                // Sysadmin is checked first, so a sysadmin login on SQL Azure is a PowerUser; SQL
                // Azure logins without sysadmin become SQLAzureUser, and all others become
                // LimitedUser.
                if (lPooled.Privilege.ServerRolePriv.IsSysAdmin)
                {
                    lPooled.PrivilegeUser = rcCommon.PowerUser;
                }
                else if (lPooled.Privilege.PrivAllModule.Version.MatchVersionCategory(DBVersionCategories.SQLAzure))
                {
                    lPooled.PrivilegeUser = rcCommon.SQLAzureUser;
                }
                else
                {
                    lPooled.PrivilegeUser = rcCommon.LimitedUser;
                }

                // For example, server srv1 with a SQL Server login sa gives
                // "Server=srv1;Authentication=SQL Server;User=sa". ConnectToDatabase is not part
                // of the key, so two profiles that differ only by database share one pool entry
                // and one store row.
                aProfile.ProfileString = string.Format("Server={0};Authentication={1};User={2}", aProfile.ServerName, AuthModeToString(aProfile.AuthMode), aProfile.LoginName);
                aProfile.LookupDisplay = string.Format("{0} ({1})", aProfile.ServerName, aProfile.LoginName);
                aProfile.PrivilegeUser = lPooled.PrivilegeUser;
                aProfile.LastConnectionTime = DateTime.Now;
                aProfile.ErrorMessage = string.Empty;

                lock (FLock)
                {
                    PooledConnection lOld;
                    // Disposing the previous connection for the same key keeps the pool at one
                    // open connection per key.
                    if (FPool.TryGetValue(aProfile.ProfileString, out lOld))
                    {
                        lOld.Connection.Dispose();
                    }
                    FPool[aProfile.ProfileString] = lPooled;

                    DataTable lStore = LoadStore();
                    // Any existing row for the key is removed and a new one is inserted at index
                    // 0, so the list stays ordered by most recent connection.
                    DataRow lRow = FindRow(lStore, aProfile.ProfileString);
                    if (lRow != null)
                    {
                        lStore.Rows.Remove(lRow);
                    }
                    lRow = lStore.NewRow();
                    lRow[DTCN_USER] = aProfile.LoginName;
                    lRow[DTCN_SERVER] = aProfile.ServerName;
                    lRow[DTCN_CONNECT_TO_DATABASE] = aProfile.ConnectToDatabase;
                    lRow[DTCN_AUTHENTICATION] = AuthModeToString(aProfile.AuthMode);
                    lRow[DTCN_SAVE_PASSWORD] = aProfile.SavePin;
                    lRow[DTCN_LOOKUP_DISPLAY] = aProfile.LookupDisplay;
                    lRow[DTCN_PROFILE_STRING] = aProfile.ProfileString;
                    lRow[DTCN_MESSAGE] = aProfile.ErrorMessage;
                    lRow[DTCN_PRIVILEGE] = aProfile.PrivilegeUser;
                    // The "s" format gives sortable text without a time zone.
                    lRow[DTCN_LAST_CONNECTION_TIME] = aProfile.LastConnectionTime.ToString("s");
                    // When SavePin is false, a password saved earlier for this key is dropped as
                    // well.
                    lRow[DTCN_PASSWORD] = aProfile.SavePin ? (object)aProfile.Pin : DBNull.Value;
                    lStore.Rows.InsertAt(lRow, 0);
                    WriteStore(lStore);
                    // Calling this inside the lock is allowed because C# lock is re-entrant on the
                    // same thread.
                    RetrieveConnectionProfile(ref aTable);
                }
                return DONE;
            }
            catch (Exception ex)
            {
                // Reached from any step, including building the connection string, opening,
                // reading privileges or writing the file.
                aProfile.ErrorMessage = ex.Message;
                return FAILED;
            }
        }

        /// <summary>
        /// Gives the privileges read when the profile connected in this process; a profile not
        /// connected here gives none, and no error.
        /// </summary>
        public static void GetPrivilege(string aProfileString, ref string aError, ref ConnectionPrivilege? aPrivilege)
        {
            lock (FLock)
            {
                PooledConnection lPooled;
                // A null profile string or a key with no pool entry gives null, and aError is left
                // unchanged.
                aPrivilege = aProfileString != null && FPool.TryGetValue(aProfileString, out lPooled) ? lPooled.Privilege : (ConnectionPrivilege?)null;
            }
        }

        /// <summary>
        /// Deletes the profile from the store and closes its connection. FAILED when the store does
        /// not hold it.
        /// </summary>
        public static int RemoveConnection(ConnectionProfile aProfile)
        {
            lock (FLock)
            {
                DataTable lStore = LoadStore();
                // Matching is by ProfileString alone; on no match, FindSavedRow has already set
                // the profile's ErrorMessage.
                DataRow lRow = FindSavedRow(lStore, aProfile);
                if (lRow == null)
                {
                    return FAILED;
                }
                lStore.Rows.Remove(lRow);
                WriteStore(lStore);

                PooledConnection lPooled;
                // The connection is closed only after the row is gone from the file.
                if (FPool.TryGetValue(aProfile.ProfileString, out lPooled))
                {
                    lPooled.Connection.Dispose();
                    FPool.Remove(aProfile.ProfileString);
                }
                return DONE;
            }
        }

        /// <summary>
        /// Stores whether the profile saves its password: the password is kept when it does and
        /// dropped when it does not. A profile without a password of its own saves the one it
        /// connected with in this process.
        /// </summary>
        public static int ModifyConnection(ref ConnectionProfile aProfile, ref DataTable aTable)
        {
            lock (FLock)
            {
                DataTable lStore = LoadStore();
                DataRow lRow = FindSavedRow(lStore, aProfile);
                if (lRow == null)
                {
                    return FAILED;
                }
                // For example, an empty Pin with a pooled password "x" and SavePin true stores
                // "x"; a non-empty Pin always wins over the pooled one.
                string lPassword = aProfile.Pin;
                PooledConnection lPooled;
                if (string.IsNullOrEmpty(lPassword) && FPool.TryGetValue(aProfile.ProfileString, out lPooled))
                {
                    lPassword = lPooled.Password;
                }
                lRow[DTCN_SAVE_PASSWORD] = aProfile.SavePin;
                // With SavePin false, the column is set to DBNull, and later GetPassword calls
                // return an empty string.
                lRow[DTCN_PASSWORD] = aProfile.SavePin ? (object)lPassword : DBNull.Value;
                WriteStore(lStore);
                RetrieveConnectionProfile(ref aTable);
                return DONE;
            }
        }

        /// <summary>
        /// The saved password of the profile, or an empty string when none is saved.
        /// </summary>
        public static string GetPassword(string aProfileString)
        {
            lock (FLock)
            {
                DataRow lRow = FindRow(LoadStore(), aProfileString);
                // A missing row and a row without a password both give an empty string, so callers
                // cannot tell them apart.
                return lRow == null || lRow.IsNull(DTCN_PASSWORD) ? string.Empty : lRow[DTCN_PASSWORD].ToString();
            }
        }

        public static SQLSvrAuthMode StringToSQLSvrAuthMode(string aAuthentication)
        {
            // Any other text, including null or "SQL Server", maps to SQLSvr.
            return aAuthentication == C_Authentication_Windows ? SQLSvrAuthMode.Windows : SQLSvrAuthMode.SQLSvr;
        }

        private static string AuthModeToString(SQLSvrAuthMode aMode)
        {
            return aMode == SQLSvrAuthMode.Windows ? C_Authentication_Windows : C_Authentication_SQLSvr;
        }

        private static string BuildConnectionString(ConnectionProfile aProfile)
        {
            SqlConnectionStringBuilder lBuilder = new SqlConnectionStringBuilder();
            lBuilder.DataSource = aProfile.ServerName;
            if (aProfile.AuthMode == SQLSvrAuthMode.Windows)
            {
                // Integrated security ignores LoginName and Pin.
                lBuilder.IntegratedSecurity = true;
            }
            else
            {
                lBuilder.UserID = aProfile.LoginName;
                // A null Pin is sent as an empty password.
                lBuilder.Password = aProfile.Pin ?? string.Empty;
            }
            if (!string.IsNullOrEmpty(aProfile.ConnectToDatabase))
            {
                lBuilder.InitialCatalog = aProfile.ConnectToDatabase;
            }
            // Server names containing database.windows.net, compared after lower-casing, get
            // encryption with server certificate validation.
            if (aProfile.ServerName.ToLower().IndexOf("database.windows.net") >= 0)
            {
                lBuilder.Encrypt = true;
                lBuilder.TrustServerCertificate = false;
            }
            return lBuilder.ToString();
        }

        private static ConnectionPrivilege ReadPrivilege(SqlConnection aConnection)
        {
            using (SqlCommand lCommand = new SqlCommand(C_PrivilegeSQL, aConnection))
            using (SqlDataReader lReader = lCommand.ExecuteReader())
            {
                // No row raises an exception, which NewConnection's inner catch turns into a
                // disposed connection and a FAILED result.
                if (!lReader.Read())
                {
                    throw new InvalidOperationException("The server returned no privileges.");
                }
                // A column counts as granted only when it is non-null and equals 1; for example,
                // NULL or 0 both give false.
                Func<int, bool> lFlag = i => !lReader.IsDBNull(i) && Convert.ToInt32(lReader.GetValue(i)) == 1;

                ConnectionPrivilege lPrivilege = new ConnectionPrivilege();
                // Column indexes follow the SELECT order in C_PrivilegeSQL, so reordering that
                // query means renumbering every index below.
                lPrivilege.PrivAllModule.Version = new DBVersion(Convert.ToString(lReader.GetValue(0)), Convert.ToString(lReader.GetValue(1)), Convert.ToInt32(lReader.GetValue(2)));
                lPrivilege.ServerRolePriv.IsSysAdmin = lFlag(3);
                // PrivRunResult mirrors the sysadmin role read into ServerRolePriv.
                lPrivilege.PrivRunResult.IsSysAdmin = lPrivilege.ServerRolePriv.IsSysAdmin;
                lPrivilege.ServerRolePriv.HasPriv_ViewServerState = lFlag(4);
                lPrivilege.PlanGuidePriv.HasPriv_AlterServerState = lFlag(5);
                lPrivilege.DatabaseRolePriv.IsDBOwner = lFlag(6);
                lPrivilege.DatabaseRolePriv.IsDBDDLAdmin = lFlag(7);
                lPrivilege.DatabasePriv.HasPriv_ShowPlan = lFlag(8);
                lPrivilege.DatabasePriv.HasPriv_Execute = lFlag(9);
                lPrivilege.DatabasePriv.HasPriv_References = lFlag(10);
                lPrivilege.PlanGuidePriv.HasPriv_AlterDatabase = lFlag(11);
                lPrivilege.DatabasePriv.HasPriv_SP_EXECUTESQL = lFlag(12);
                lPrivilege.TempTablePriv.HasPriv_CreataTableOnTempDB = lFlag(13);
                lPrivilege.TempTablePriv.HasPriv_SelectOnTempDB = lFlag(14);
                return lPrivilege;
            }
        }

        private static DataTable LoadStore()
        {
            // The columns are declared before ReadXml, so a missing file still yields an empty
            // table with every column, and SavePassword is typed as bool.
            DataTable lTable = new DataTable("ConnectionProfile");
            foreach (string lColumn in new[] { DTCN_USER, DTCN_SERVER, DTCN_CONNECT_TO_DATABASE, DTCN_AUTHENTICATION })
            {
                lTable.Columns.Add(lColumn);
            }
            lTable.Columns.Add(DTCN_SAVE_PASSWORD, typeof(bool));
            foreach (string lColumn in new[] { DTCN_LOOKUP_DISPLAY, DTCN_PROFILE_STRING, DTCN_MESSAGE, DTCN_PRIVILEGE, DTCN_LAST_CONNECTION_TIME, DTCN_PASSWORD })
            {
                lTable.Columns.Add(lColumn);
            }
            // When no file exists yet, the store is simply empty; the first WriteStore creates the
            // file and its folder.
            if (File.Exists(StorePath))
            {
                lTable.ReadXml(StorePath);
            }
            return lTable;
        }

        private static void WriteStore(DataTable aTable)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(StorePath)));
            // Writing the schema with the rows keeps the column types when the file is read back.
            aTable.WriteXml(StorePath, XmlWriteMode.WriteSchema);
        }

        /// <summary>
        /// The profile's row in the store; when there is none, the profile's ErrorMessage says so.
        /// </summary>
        private static DataRow FindSavedRow(DataTable aStore, ConnectionProfile aProfile)
        {
            DataRow lRow = FindRow(aStore, aProfile.ProfileString);
            if (lRow == null)
            {
                aProfile.ErrorMessage = "The connection profile is not saved: " + aProfile.ProfileString;
            }
            return lRow;
        }

        private static DataRow FindRow(DataTable aTable, string aProfileString)
        {
            foreach (DataRow lRow in aTable.Rows)
            {
                // The comparison is exact and case-sensitive, and the first matching row wins.
                if (lRow[DTCN_PROFILE_STRING].ToString() == aProfileString)
                {
                    return lRow;
                }
            }
            return null;
        }
    }
}
