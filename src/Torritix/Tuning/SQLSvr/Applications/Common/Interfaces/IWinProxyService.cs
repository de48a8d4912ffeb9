/*
 * Exposes a read-only action callback that takes a MainTabActions value.
 */
using Torritix.Tuning.SQLSvr.Business.Common;
using System;

namespace Torritix.Tuning.SQLSvr.Applications.Common.Interfaces
{
    public interface IWinProxyService
    {
        Action<MainTabActions> MainTabAction { get; }
    }
}
