/*
 * Runs a modal server filter dialog. It takes a view model from the composition container and
 * wires that view model's update command to a handler. ShowDialog stores a caller's callback,
 * ticks the domain and IP check boxes from the values already held, and shows the view. When the
 * user runs the update command, unchecked filters are blanked, and then the domain, start IP and
 * end IP are passed to that callback. ShowDialog releases and clears the view model at its end.
 */
using System;
using System.ComponentModel.Composition.Hosting;
using System.Diagnostics.CodeAnalysis;
using System.Waf.Applications;
using Torritix.Tuning.SQLSvr.Applications.Common.ViewModels;
using Torritix.Tuning.SQLSvr.Applications.Common.Views;

namespace Torritix.Tuning.SQLSvr.Applications.Common.Controllers
{
    internal class ServerFilterController : Controller
    {
        #region public methods

        public ServerFilterViewModel ServerFilterViewModel
        {
            get { return FServerFilterViewModel.Value; }
        }

        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        public ServerFilterController(CompositionContainer aContainer)
        {
            FContainer = aContainer;
            // The export is lazy, and reading Value on the next line creates the view model, so
            // the command is in place before any dialog is shown.
            FServerFilterViewModel = FContainer.GetExport<ServerFilterViewModel>();
            FServerFilterViewModel.Value.UpdateServerBrowserCommand = new DelegateCommand(UpdateServerBrowserCriteria);
        }

        private void UpdateServerBrowserCriteria()
        {
            // Blanking unchecked filters makes the callback receive an empty string for a disabled
            // filter. For example, with DomainCheck off and DomainName "corp", the callback gets
            // "" as the domain.
            if (!FServerFilterViewModel.Value.DomainCheck)
            {
                FServerFilterViewModel.Value.DomainName = string.Empty;
            }

            if (!FServerFilterViewModel.Value.IPAdressCheck)
            {
                FServerFilterViewModel.Value.IPStart = string.Empty;
                FServerFilterViewModel.Value.IPEnd = string.Empty;
            }

            // No callback is stored before ShowDialog runs, so running the command then only
            // clears fields.
            if (null != FUpdateServerBrowserConn)
            {
                FUpdateServerBrowserConn(FServerFilterViewModel.Value.DomainName, FServerFilterViewModel.Value.IPStart, FServerFilterViewModel.Value.IPEnd);
            }
        }

        #endregion

        #region private methods and variables

        private readonly CompositionContainer FContainer;

        private Lazy<ServerFilterViewModel> FServerFilterViewModel;

        /// <summary>
        /// Callback that takes the domain name, the IP start and the IP end, in that order;
        /// ShowDialog assigns it.
        /// </summary>
        private System.Action<string, string, string> FUpdateServerBrowserConn;

        public void ShowDialog(object aOwner, Action<string, string, string> aDelegateUpdateServerBrowser)
        {
            FUpdateServerBrowserConn = aDelegateUpdateServerBrowser;

            // A check box starts ticked only when its filter already holds text.
            if (!string.IsNullOrEmpty(FServerFilterViewModel.Value.DomainName))
            {
                FServerFilterViewModel.Value.DomainCheck = true;
            }
            else
            {
                FServerFilterViewModel.Value.DomainCheck = false;
            }

            // Either end of the range ticks the IP box, e.g. a filled IPStart with an empty IPEnd
            // still ticks it.
            if (!string.IsNullOrEmpty(FServerFilterViewModel.Value.IPStart) || !string.IsNullOrEmpty(FServerFilterViewModel.Value.IPEnd))
            {
                FServerFilterViewModel.Value.IPAdressCheck = true;
            }
            else
            {
                FServerFilterViewModel.Value.IPAdressCheck = false;
            }


            // A view that does not implement IServiceFilterView is not shown, and the method goes
            // straight on to releasing the export.
            IServiceFilterView lView = FServerFilterViewModel.Value.View as IServiceFilterView;
            if (lView != null)
            {
                lView.ShowDialog(aOwner);
            }

            // Once the dialog has closed, the export is handed back to the container that created
            // it, on the caller's thread; this controller is not used after that.
            FContainer.ReleaseExport<ServerFilterViewModel>(FServerFilterViewModel);
            FServerFilterViewModel = null;
        }

        #endregion
    }
}
