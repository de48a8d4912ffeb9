/*
 * Declares one operation that receives SQL text and returns void, so any outcome has to reach the
 * caller by some route other than the return value.
 */
using System.ComponentModel.Composition;
using Quest.Tuning.Common.Applications.Controllers;
using Quest.Tuning.SQLSvr.Applications.Common.DataModels;
using Quest.Tuning.SQLSvr.Business.Common.ConnecProfile;
using Quest.Tuning.Common.Applications.Interfaces;
using Quest.Tuning.SQLSvr.Business.Common;
using Quest.Tuning.SQLSvr.Domain.Common.SqlManagement.Utils;

namespace Quest.Tuning.SQLSvr.Applications.Common.Services
{
    public interface ISQLLabService
    {
        /// <summary>
        /// Rewrites the query.
        /// </summary>
        /// <param name="aSQLText">The original sql.</param>
        void Rewrite(string aSQLText);
    }
}
