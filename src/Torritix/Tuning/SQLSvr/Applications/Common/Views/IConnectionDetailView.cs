using System.Waf.Applications;

namespace Torritix.Tuning.SQLSvr.Applications.Common.Views
{
    /// <summary>
    /// The connection detail pane, hosted inside the Connection Manager view.
    /// </summary>
    public interface IConnectionDetailView : IView
    {
    }
}
