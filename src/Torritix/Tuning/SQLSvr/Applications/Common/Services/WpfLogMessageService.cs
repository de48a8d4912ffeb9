/*
 * Logs an exception through TBaseLogMessage and then steers the user to the support bundle tab;
 * the container holds one shared instance. The overloads that take an exception, or a message and
 * call stack, return at once when TBaseLogMessage.IgornExceptionHandle is set. Otherwise they
 * funnel into one private routine. That routine resolves the message and tab services from the
 * container on each call and releases them in a finally block. WriteToLogFile ties the static log
 * switch to the debug flag on the injected TWpfQSOI.
 */
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Text;
using System.Windows;
using Torritix.Tuning.Common.Applications;
using Torritix.Tuning.Common.Applications.Interfaces;
using Torritix.Tuning.Common.Applications.Services;
using Torritix.Tuning.Common.Applications.Tab;
using Torritix.Tuning.Common.Business.DebugLog;
using Torritix.Tuning.SQLSvr.Business.Common;
using Torritix.Tuning.SQLSvr.ConnectionPoolWrapper;

namespace Torritix.Tuning.SQLSvr.Applications.Common.Services
{
    /// <summary>
    /// This class implements the IWpfLogMessageService  interface for SQL Lab
    /// </summary>
    [Export(typeof(IWpfLogMessageService))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class WpfLogMessageService : IWpfLogMessageService
    {
        [ImportingConstructor]
        public WpfLogMessageService(CompositionContainer aContainer, TWpfQSOI aTWpfQSOI)
        {
            // Both dependencies come from the container through the importing constructor and are
            // kept for the object's lifetime.
            FContainer = aContainer;
            FWpfQSOI = aTWpfQSOI;

        }

        public bool WriteToLogFile
        {
            get
            {
                return TBaseLogMessage.WriteToLogFile;
            }
            set
            {
                // The static switch is written only on a change, but DebugOn is set on every
                // assignment. Both therefore end up holding the assigned value even if they
                // differed before.
                if (value != TBaseLogMessage.WriteToLogFile)
                {
                    TBaseLogMessage.WriteToLogFile = value;
                }
                FWpfQSOI.DebugOn = value;
                
            }
        }


        #region IWPFLogMessageService members

        /// <summary>
        /// Log and display an exceptipon message
        /// </summary>
        /// <param name="aEx">exception</param>
        public void HandleException(Exception aEx)
        {
            if (TBaseLogMessage.IgornExceptionHandle)
                return;
            // The ignore check lives here. The category overload below does not repeat it, so
            // calling that overload directly is not skipped by the flag.
            HandleException(LogCategory.Exception, aEx); 
        }

        public void HandleException(string aExceptionMsg, string aExceptionCallStack)
        {

            if (TBaseLogMessage.IgornExceptionHandle)
                return;

            HandleExceptionWithSupportBundlePopUp(LogCategory.Exception, aExceptionMsg, aExceptionCallStack);
        
        }



        #endregion
        
        #region IWPFLogMessageService methods

        public void HandleException(LogCategory aCategory, Exception aEx)
        {
            // aEx must not be null, because its Message and StackTrace are read before anything
            // else.
            HandleExceptionWithSupportBundlePopUp(aCategory, aEx.Message, aEx.StackTrace);
        }


        private void HandleExceptionWithSupportBundlePopUp(LogCategory aCategory, string aExceptionMsg, string aExceptionCallStack)
        {
            StringBuilder lBuilder = new StringBuilder();
            // write a log using base method and open a message box
            Lazy<IShowMessageService> lShowMessageService = FContainer.GetExport<IShowMessageService>();
            // Both services are fetched per call and released in the finally block, even when a
            // step throws.
            Lazy<ITabService> lTabService = FContainer.GetExport<ITabService>();
            try
            {

                // A null tab item throws at the Visible check below, and the finally block still
                // releases both services.
                ITabItem lTabitem = lTabService.Value.FindTabItem(LabModules.SupportBundle);

                // When the tab is hidden, the user is asked first, and the tab is shown only on a
                // yes. When it is already visible, the user gets an error message and is then
                // taken to the tab.
                if (!lTabitem.Visible)
                {
                    WriteToLogFile = true; //This is important as it will turn customer masking off so exception elaborates
                    // Logging is switched on before SendException so the exception is written with
                    // that setting in force. A no answer switches it back off. On a yes, and in
                    // the visible-tab branch, it stays on.
                    TBaseLogMessage.SendException(aCategory, aExceptionMsg, aExceptionCallStack);
                    lBuilder.AppendLine(rcCommon.SupportBundle_Line0);
                    lBuilder.AppendLine("");
                    lBuilder.AppendLine(aExceptionMsg);
                    lBuilder.AppendLine("");
                    lBuilder.AppendLine(rcCommon.SupportBundle_OPENLine1);
                    lBuilder.AppendLine(rcCommon.SupportBundle_OPENLine2);
                    lBuilder.AppendLine("");
                    lBuilder.AppendLine(rcCommon.SupportBundle_OPENLine3);
                    if (lShowMessageService.Value.ShowYesNoQuestion(null, lBuilder.ToString()))
                    {
                        // The usage-statistics callback is optional and runs only when a handler
                        // is attached.
                        if (TBaseLogMessage.OnOpenSupport_Usage_Statistic != null)
                            TBaseLogMessage.OnOpenSupport_Usage_Statistic();

                        lTabService.Value.SetTabVisibility(lTabitem, true); //This hides after loss focus
                        // The tab is first made visible and then selected, using its Tag as the
                        // module key.
                        lTabService.Value.PerformSelectTabModule(lTabitem.Tag);
                    }
                    else //No Message and continue
                    {
                        WriteToLogFile = false;
                    }
                }
                else
                {
                    if (TBaseLogMessage.OnOpenSupport_Usage_Statistic != null)
                        TBaseLogMessage.OnOpenSupport_Usage_Statistic();

                    WriteToLogFile = true; //This is important as it will turn customer masking off so exception elaborates
                    TBaseLogMessage.SendException(aCategory, aExceptionMsg, aExceptionCallStack);
                    lBuilder.AppendLine(rcCommon.SupportBundle_Line0);
                    lBuilder.AppendLine("");
                    lBuilder.AppendLine(aExceptionMsg);
                    lBuilder.AppendLine("");
                    lBuilder.AppendLine(rcCommon.SupportBundle_CLOSELine1);
                    lBuilder.AppendLine(rcCommon.SupportBundle_CLOSELine2);
                    lShowMessageService.Value.ShowError(null, lBuilder.ToString());
                    lTabService.Value.PerformSelectTabModule(lTabitem.Tag);
                }
            }
            finally
            {
                FContainer.ReleaseExport<IShowMessageService>(lShowMessageService);
                FContainer.ReleaseExport<ITabService>(lTabService);
            }
        }
      
        #endregion
        

        #region private variables

        private readonly TWpfQSOI FWpfQSOI;
        private readonly CompositionContainer FContainer;

        #endregion
    }
}
