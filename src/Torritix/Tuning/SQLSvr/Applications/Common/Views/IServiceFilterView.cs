/*
 * A view shown as a dialog for an owner, returning nothing.
 */
using System.Waf.Applications;

namespace Torritix.Tuning.SQLSvr.Applications.Common.Views
{
    public interface IServiceFilterView : IView
    {
        void ShowDialog(object aOwner);
    }
}
