using System.Waf.Applications;

namespace Torritix.Tuning.SQLSvr.Applications.Common.Views
{
    /// <summary>
    /// The refine bar's filter control, which lists the filter criteria rows.
    /// </summary>
    public interface IFilterControl : IView
    {
    }
}
