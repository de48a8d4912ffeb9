using System.Waf.Applications;

namespace Torritix.Tuning.Common.Applications.Interfaces
{
    /// <summary>
    /// Shows the view of a dialog view model modally over its owner, until the dialog closes.
    /// </summary>
    public interface IDialogService
    {
        void ShowDialog(IView aOwner, object aViewModel);
    }
}
