using System;
using System.Linq;
using System.Waf.Applications;

using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Waf.Foundation;


using Quest.Tuning.SQLSvr.Applications.Common.ViewModels;
using Quest.Tuning.SQLSvr.Applications.Common.Views;

namespace Quest.Tuning.SQLSvr.Applications.Common.Controllers
{
	/// <summary>
	/// Controller for the <see cref="Views.IServiceFilterView"/>.
	/// </summary>
	internal class ServerFilterController : Controller
	{

		#region Private Members

		private readonly CompositionContainer FContainer;
		private Lazy<ServerFilterViewModel> FServerFilterViewModel;
		private Action<string, string, string> FUpdateServerBrowserConn;

		#endregion

		#region Public Properties

		/// <summary>
		/// The view model for the server filter view.
		/// </summary>
		/// <value>The ServerFilterViewModel.</value>
		public ServerFilterViewModel ServerFilterViewModel
		{
			get
			{
				return this.FServerFilterViewModel.Value;
			}
		}

		#endregion

		#region Constructors and Destructor

		public ServerFilterController(CompositionContainer aContainer)
		{
			this.FContainer = aContainer;
			// The export is fetched once here and released when ShowDialog's dialog has closed.
			this.FServerFilterViewModel = FContainer.GetExport<ServerFilterViewModel>();
			// The dialog's update command is wired at construction, so it exists before ShowDialog
			// is ever called.
			this.FServerFilterViewModel.Value.UpdateServerBrowserCommand = new DelegateCommand(UpdateServerBrowserCriteria);
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Clears filter values whose checkbox is off before passing them on, so an unchecked
		/// filter always reaches the callback as empty strings.
		/// </summary>
		private void UpdateServerBrowserCriteria()
		{
			if (!this.FServerFilterViewModel.Value.DomainCheck )
			{
				this.FServerFilterViewModel.Value.DomainName = string.Empty;
			}
			if (!this.FServerFilterViewModel.Value.IPAdressCheck)
			{
				this.FServerFilterViewModel.Value.IPStart = string.Empty;
				this.FServerFilterViewModel.Value.IPEnd = string.Empty;
			}

			// The callback is null until ShowDialog has stored one; without it the cleared values
			// stay only in the view model.
			if (FUpdateServerBrowserConn != null)
			{
				FUpdateServerBrowserConn(FServerFilterViewModel.Value.DomainName, FServerFilterViewModel.Value.IPStart, FServerFilterViewModel.Value.IPEnd);
			}

		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Shows the modal dialog to edit the server filter.
		/// </summary>
		public void ShowDialog(object aOwner, Action<string, string, string> aDelegateUpdateServerBrowser)
		{
			// Init Server Filter Dialog
			FUpdateServerBrowserConn = aDelegateUpdateServerBrowser;

			
			// Checkbox state is derived from the stored values each time the dialog opens, so a
			// filter left empty reopens unchecked.
			if (!String.IsNullOrEmpty(this.FServerFilterViewModel.Value.DomainName))
			{
				this.FServerFilterViewModel.Value.DomainCheck = true;
			}
			else
			{
				this.FServerFilterViewModel.Value.DomainCheck = false;
			}

			// Either end of the IP range being set is enough to mark the IP filter as checked.
			if (!String.IsNullOrEmpty(this.FServerFilterViewModel.Value.IPStart) || !String.IsNullOrEmpty(this.FServerFilterViewModel.Value.IPEnd))
			{
				this.FServerFilterViewModel.Value.IPAdressCheck = true;
			}
			else
			{
				this.FServerFilterViewModel.Value.IPAdressCheck = false;
			}
			
			// Get the Dialog from View and Show it.
			IServiceFilterView vView = this.FServerFilterViewModel.Value.View as IServiceFilterView;
			// If the view does not implement IServiceFilterView nothing is shown, and the stored
			// callback still remains for later commands.
			if (vView != null)
			{
				vView.ShowDialog(aOwner);
			}

			// The dialog has closed: hand the export back to the container on the caller's thread.
			this.FContainer.ReleaseExport<ServerFilterViewModel>(FServerFilterViewModel);
			this.FServerFilterViewModel = null;
		}

		#endregion
	}
}
