/*
 * Exposes two get-only delegates that callers fetch and then invoke: one takes three strings, the
 * other a MainTabActions value; the implementer decides what each one does.
 */
using System;
using System.ComponentModel.Composition;
using Quest.Tuning.SQLSvr.Domain.Common;
using Quest.Tuning.SQLSvr.Business.Common;
using Quest.Tuning.SQLSvr.Domain.Common.SqlGeneral.Entities;
using Quest.Tuning.SQLSvr.Business.Common.Entities;

using Quest.Tuning.SQLSvr.Business.Common.Machines;

namespace Quest.Tuning.SQLSvr.Applications.Common.Interfaces
{
    public interface IWinProxyService
    {
        Action<string, string, string> MainTabSearch
        { 
            get; 
        }
        Action<MainTabActions> MainTabAction
        {
            get;
        }
    }
}
