namespace Torritix.Tuning.SQLSvr.ConnectionPoolWrapper
{
    /// <summary>
    /// How a connection signs in: with the Windows account, or with a SQL Server login.
    /// </summary>
    public enum SQLSvrAuthMode
    {
        Windows,
        SQLSvr
    }
}
