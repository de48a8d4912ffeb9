using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Diagnostics;
using System.Text;
using System.Waf.Foundation;
using Quest.Tuning.Common.Applications;
using Quest.Tuning.Common.Applications.Interfaces;
using Quest.Tuning.Common.Applications.Services;
using Quest.Tuning.Common.Applications.Tab;
using Quest.Tuning.Common.Business.DebugLog;
using Quest.Tuning.SQLSvr.Business.Common;
namespace Quest.Tuning.SQLSvr.Applications.Common.Services
{

	/// <summary>
	/// Service for providing access to the shared logging functions
	/// </summary>
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(IWpfLogMessageService))]
	public class WpfLogMessageService : IWpfLogMessageService
	{
		#region Private Members
		/// <summary>
		/// Holds the debug switch that is kept in step with WriteToLogFile.
		/// </summary>
		private readonly TWpfQSOI FWpfQSOI;
		private readonly CompositionContainer FContainer;
		#endregion
		#region Constructors and Destructors
		/// <summary>
		/// Constructor.
		/// </summary>
		[ImportingConstructor]
		public WpfLogMessageService(CompositionContainer aContainer, TWpfQSOI aTWpfQSOI)
		{
			FContainer = aContainer;
			FWpfQSOI = aTWpfQSOI;
		}
		#endregion
		#region Public Methods

		/// <summary>
		/// Write log to LogFile if value is True
		/// </summary>
		public bool WriteToLogFile
		{
			get
			{
				// TBaseLogMessage class writes log if True
				return TBaseLogMessage.WriteToLogFile;
			}
			// DebugOn is always set, even when the log flag already matches, since logging follows
			// DebugOn.
			set
			{
				if (value != TBaseLogMessage.WriteToLogFile)
				{
					TBaseLogMessage.WriteToLogFile = value;
				}
				// The library will always write log as long as DebugOn == true
				FWpfQSOI.DebugOn = value;
			}
		}

		/// <summary>
		/// Itrecept Exceptiion And prompt Support Bundle
		/// </summary>
		/// <param name="aEx"></param>
		public void HandleException(Exception aEx)
		{
			// When TBaseLogMessage says to skip exception handling, nothing is logged or shown.
			if (!TBaseLogMessage.IgornExceptionHandle)
			{
				HandleException(TBaseLogMessage.ExceptionCategory, aEx);
			}
		}

		public void HandleException(string aExceptionMsg, string aExceptionCallStack)
		{
			if (!TBaseLogMessage.IgornExceptionHandle)
			{
				HandleExceptionWithSupportBundlePopUp(TBaseLogMessage.ExceptionCategory, aExceptionMsg, aExceptionCallStack);
			}
		}
		/// <summary>
		/// Itrecept Exceptiion And prompt Support Bundle
		/// </summary>
		/// <param name="aEx"></param>
		public void HandleException(LogCategory aCategory, Exception aEx)
		{
			// This overload skips the IgornExceptionHandle check that the other two make.
			HandleExceptionWithSupportBundlePopUp(aCategory, aEx.Message, aEx.StackTrace);

		}

		/// <summary>
		/// Logs the exception and offers to show the support bundle.
		/// </summary>
		/// <param name="aCategory">The log category.</param>
		/// <param name="aExceptionMsg">The exception message.</param>
		/// <param name="aExceptionCallStack">The exception call stack.</param>
		private void HandleExceptionWithSupportBundlePopUp(LogCategory aCategory, String aExceptionMsg, String aExceptionCallStack)
		{
			StringBuilder vMessage = new StringBuilder();

			// Services are taken from the container per call and released in the finally block, so
			// each lookup is released even if showing the message throws.
			Lazy<IShowMessageService> vShowMessageSvr = this.FContainer.GetExport<IShowMessageService>();
			Lazy<ITabService> vTtabSvr = this.FContainer.GetExport<ITabService>();
			try
			{
				// The branches differ on whether the support bundle tab is already visible.
				ITabItem vTabItem = vTtabSvr.Value.FindTabItem(LabModules.SupportBundle); // Support bundle is hard code in ITabService, use the facts to get support bundle's TabItem
				if (!vTabItem.Visible)
				{
					// Logging is switched on before the exception is sent, so the entry is always
					// written.
					WriteToLogFile = true;
					TBaseLogMessage.SendException(aCategory, aExceptionMsg, aExceptionCallStack);

					vMessage.AppendLine(rcCommon.SupportBundle_Line0);
					vMessage.AppendLine(@"");
					vMessage.AppendLine(aExceptionMsg);
					vMessage.AppendLine(@"");
					vMessage.AppendLine(rcCommon.SupportBundle_OPENLine1);
					vMessage.AppendLine(rcCommon.SupportBundle_OPENLine2);
					vMessage.AppendLine(@"");
					vMessage.AppendLine(rcCommon.SupportBundle_OPENLine3);
					// Yes opens and selects the support bundle tab; No switches logging back off.
					if (vShowMessageSvr.Value.ShowYesNoQuestion(null, vMessage.ToString()))
					{
						vTtabSvr.Value.SetModuleVisibility(vTabItem, true);
						vTtabSvr.Value.PerformSelectTabModule(vTabItem.Module);
					}
					else
					{
						WriteToLogFile = false;
					}
				}
				else
				{
					// With the tab already visible, the user is only told and taken to it, and
					// logging stays on.
					WriteToLogFile = true;
					TBaseLogMessage.SendException(aCategory, aExceptionMsg, aExceptionCallStack);

					vMessage.AppendLine(rcCommon.SupportBundle_Line0);
					vMessage.AppendLine(@"");
					vMessage.AppendLine(aExceptionMsg);
					vMessage.AppendLine(@"");
					vMessage.AppendLine(rcCommon.SupportBundle_CLOSELine1);
					vMessage.AppendLine(rcCommon.SupportBundle_CLOSELine2);
					vShowMessageSvr.Value.ShowError(null, vMessage.ToString());
					vTtabSvr.Value.PerformSelectTabModule(vTabItem.Module);
				}
			}
			finally
			{
				this.FContainer.ReleaseExport<IShowMessageService>(vShowMessageSvr);
				this.FContainer.ReleaseExport<ITabService>(vTtabSvr);
			}
		}
		#endregion
	}
}
