using Torritix.Tuning.SQLSvr.Domain.Common;

namespace Torritix.Tuning.SQLSvr.ConnectionPoolWrapper
{
    /// <summary>
    /// What a connected login may do, read from the server when it connected.
    /// </summary>
    public struct ConnectionPrivilege
    {
        public AllModulePrivilege PrivAllModule;
        public PrivilegeRunResult PrivRunResult;
        public ServerRolePrivilege ServerRolePriv;
        public DatabaseRolePrivilege DatabaseRolePriv;
        public DatabasePrivilege DatabasePriv;
        public TempTablePrivilege TempTablePriv;
        public PlanGuidePrivilege PlanGuidePriv;
    }

    /// <summary>
    /// What every module depends on: the server's version.
    /// </summary>
    public struct AllModulePrivilege
    {
        public DBVersion Version;
    }

    /// <summary>
    /// The overall result of the privilege check.
    /// </summary>
    public struct PrivilegeRunResult
    {
        public bool IsSysAdmin;
    }

    public struct ServerRolePrivilege
    {
        public bool IsSysAdmin;
        public bool HasPriv_ViewServerState;
    }

    /// <summary>
    /// Roles in the connected database.
    /// </summary>
    public struct DatabaseRolePrivilege
    {
        public bool IsDBOwner;
        public bool IsDBDDLAdmin;
    }

    /// <summary>
    /// Permissions in the connected database.
    /// </summary>
    public struct DatabasePrivilege
    {
        public bool HasPriv_ShowPlan;
        public bool HasPriv_SP_EXECUTESQL;
        public bool HasPriv_Execute;
        public bool HasPriv_References;
    }

    public struct TempTablePrivilege
    {
        public bool HasPriv_CreataTableOnTempDB;
        public bool HasPriv_SelectOnTempDB;
    }

    public struct PlanGuidePrivilege
    {
        public bool HasPriv_AlterDatabase;
        public bool HasPriv_AlterServerState;
    }
}
