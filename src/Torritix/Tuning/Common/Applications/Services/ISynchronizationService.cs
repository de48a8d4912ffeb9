using System;

namespace Torritix.Tuning.Common.Applications.Services
{
    /// <summary>
    /// Runs a delegate on the host's UI thread.
    /// </summary>
    public interface ISynchronizationService
    {
        void Invoke(Delegate aMethod, params object[] aArgs);
    }
}
