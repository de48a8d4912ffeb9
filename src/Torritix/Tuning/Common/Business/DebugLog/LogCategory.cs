namespace Torritix.Tuning.Common.Business.DebugLog
{
    /// <summary>
    /// The area a log line comes from.
    /// </summary>
    public enum LogCategory
    {
        Info,
        TraceInfo,
        Exception,
        BrowserServer
    }
}
