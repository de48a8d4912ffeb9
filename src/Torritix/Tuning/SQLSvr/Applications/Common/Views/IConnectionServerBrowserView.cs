/*
 * A view shown with an owner object and closable by code.
 */
using System.Waf.Applications;

namespace Torritix.Tuning.SQLSvr.Applications.Common.Views
{
    public interface IConnectionServerBrowserView:IView
    {
        void ShowDialog(object aOwner);
        void CloseDialog();
    }
}
