/*
 * A view shown as a dialog for an owner, returning a bool.
 */
using System.Waf.Applications;

namespace Torritix.Tuning.SQLSvr.Applications.Common.Views
{
    public interface ISelectTraceTableView : IView
    {
        bool ShowDialog(object aOwner);
    }
}
