using System;

namespace Torritix.Tuning.Common.Applications.Services
{
    /// <summary>
    /// Logs an unhandled exception and tells the user about it.
    /// </summary>
    public interface IWpfLogMessageService
    {
        void HandleException(Exception aEx);

        void HandleException(string aExceptionMsg, string aExceptionCallStack);
    }
}
