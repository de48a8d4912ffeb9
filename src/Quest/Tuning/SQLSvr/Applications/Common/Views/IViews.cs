/*
 * Declares view contracts: one returns its content, two show a dialog and return a bool, and two
 * show a dialog and return nothing, one of which can also close it.
 */
using System.Waf.Applications;
namespace Quest.Tuning.SQLSvr.Applications.Common.Views
{
    public interface IConnectionManagerView : IView
    {
        object GetView();
    }

    public interface ISelectConnectionView : IView
    {
        bool ShowDialog(object aOwner);
    }
    public interface ISelectTraceTableView : IView
    {
        bool ShowDialog(object aOwner);

    }
    public interface IServiceFilterView : IView
    {
        void ShowDialog(object aOwner);
    }
    public interface IConnectionServerBrowserView : IView
    {
        void ShowDialog(object aOwner);
        void CloseDialog();
    }
}
