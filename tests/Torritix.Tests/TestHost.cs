/*
 * Acts as the host program for the tests. It composes the library's MEF parts with test views and
 * services in a CompositionContainer and exports itself so views can import it. The browser and
 * filter views record each ShowDialog in ShownDialogs and then synchronously run the host's
 * OnBrowser or OnFilter script, and DialogService does the same with OnDialog; a test scripts a
 * modal dialog by setting the callback before the command that opens it. Each host gets its own
 * temp folder, named from a new Guid, which holds the profile store and log set through
 * environment variables; Dispose deletes it. The assembly attribute turns off parallel tests
 * because these variables and the static settings are process-wide.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Waf.Applications;
using Torritix.Tuning.Common.Applications.Interfaces;
using Torritix.Tuning.Common.Applications.Services;
using Torritix.Tuning.Common.Applications.Tab;
using Torritix.Tuning.Common.Business.DebugLog;
using Torritix.Tuning.SQLSvr.Applications.Common.Controllers;
using Torritix.Tuning.SQLSvr.Applications.Common.Views;
using Torritix.Tuning.SQLSvr.Business.Common;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Torritix.Tests
{
    /// <summary>
    /// Plays the host program: composes the library's parts with these views and services, as the
    /// host composes them, and lets a test script what each modal view does while it is shown.
    /// </summary>
    public sealed class TestHost : IDisposable
    {
        public readonly CompositionContainer Container;
        public readonly MessageService Messages = new MessageService();
        public readonly TabService Tabs = new TabService();
        public readonly List<string> ShownDialogs = new List<string>();
        /// <summary>
        /// These callbacks are no-ops by default, so a dialog with no script returns at once.
        /// </summary>
        public Action<object> OnDialog = vm => { };
        public Action<BrowserView> OnBrowser = v => { };
        public Action<FilterDialogView> OnFilter = v => { };
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "torritix-" + Guid.NewGuid().ToString("N"));

        public TestHost()
        {
            Directory.CreateDirectory(Folder);
            // These settings are static and remain in place for every later host in the process.
            TBaseLogMessage.WriteToLogFile = false;
            TBaseLogMessage.IgornExceptionHandle = false;
            TBaseLogMessage.OnOpenSupport_Usage_Statistic = null;
            TParaComm.Instance.OptimizeWithDefault = "PM_SQLab";
            Environment.SetEnvironmentVariable("TORRITIX_PROFILE_STORE", Path.Combine(Folder, "profiles.xml"));
            Environment.SetEnvironmentVariable("TORRITIX_LOG_FILE", Path.Combine(Folder, "log.txt"));
            AggregateCatalog lCatalog = new AggregateCatalog(
                new AssemblyCatalog(typeof(ConnectionManagerController).Assembly),
                new TypeCatalog(typeof(ManagerView), typeof(DetailView), typeof(BrowserView), typeof(FilterDialogView), typeof(FilterControlView), typeof(MessageView)));
            // DisableSilentRejection makes a part with unmet imports fail composition with an
            // error instead of being dropped without notice.
            Container = new CompositionContainer(lCatalog, CompositionOptions.DisableSilentRejection);
            Container.ComposeExportedValue(Container);
            // Exporting the host lets BrowserView and FilterDialogView get it through their
            // importing constructors.
            Container.ComposeExportedValue(this);
            Container.ComposeExportedValue<IShowMessageService>(Messages);
            Container.ComposeExportedValue<ITabService>(Tabs);
            Container.ComposeExportedValue<IShellService>(new ShellService());
            Container.ComposeExportedValue<IDialogService>(new DialogService(this));
            Container.ComposeExportedValue<ISynchronizationService>(new SynchronizationService());
        }

        public string LogText
        {
            // An empty string means nothing was logged yet.
            get { return File.Exists(Path.Combine(Folder, "log.txt")) ? File.ReadAllText(Path.Combine(Folder, "log.txt")) : ""; }
        }

        public void Dispose()
        {
            Container.Dispose();
            Directory.Delete(Folder, true);
        }
    }

    public abstract class TestView : IView
    {
        public object DataContext { get; set; }
    }

    /// <summary>
    /// NonShared gives every import a new view, so a reopened browser starts with Closed false.
    /// </summary>
    [Export(typeof(IConnectionManagerView)), PartCreationPolicy(CreationPolicy.NonShared)]
    public class ManagerView : TestView, IConnectionManagerView
    {
        public object GetView() { return this; }
    }

    [Export(typeof(IConnectionDetailView)), PartCreationPolicy(CreationPolicy.NonShared)]
    public class DetailView : TestView, IConnectionDetailView { }

    [Export(typeof(IFilterControl)), PartCreationPolicy(CreationPolicy.NonShared)]
    public class FilterControlView : TestView, IFilterControl { }

    [Export(typeof(IErrorMessage)), PartCreationPolicy(CreationPolicy.NonShared)]
    public class MessageView : TestView, IErrorMessage { }

    [Export(typeof(IConnectionServerBrowserView)), PartCreationPolicy(CreationPolicy.NonShared)]
    public class BrowserView : TestView, IConnectionServerBrowserView
    {
        private readonly TestHost FHost;
        public bool Closed;

        [ImportingConstructor]
        public BrowserView(TestHost aHost) { FHost = aHost; }

        /// <summary>
        /// The script runs inside ShowDialog; the dialog counts as closed once the script returns,
        /// and CloseDialog only sets the flag.
        /// </summary>
        public void ShowDialog(object aOwner) { FHost.ShownDialogs.Add("browser"); FHost.OnBrowser(this); }

        public void CloseDialog() { Closed = true; }
    }

    [Export(typeof(IServiceFilterView)), PartCreationPolicy(CreationPolicy.NonShared)]
    public class FilterDialogView : TestView, IServiceFilterView
    {
        private readonly TestHost FHost;

        [ImportingConstructor]
        public FilterDialogView(TestHost aHost) { FHost = aHost; }

        public void ShowDialog(object aOwner) { FHost.ShownDialogs.Add("filter"); FHost.OnFilter(this); }
    }

    public class MessageService : IShowMessageService
    {
        public readonly List<string> Errors = new List<string>();
        public readonly List<string> Questions = new List<string>();
        public bool Answer;

        public void ShowError(object aOwner, string aMessage) { Errors.Add(aMessage); }

        public void ShowError(object aOwner, string aCaption, string aMessage) { Errors.Add(aMessage); }

        /// <summary>
        /// This returns Answer, which is false unless a test sets it.
        /// </summary>
        public bool ShowYesNoQuestion(object aOwner, string aMessage) { Questions.Add(aMessage); return Answer; }
    }

    public class TabService : ITabService
    {
        public readonly Tab SupportBundle = new Tab();
        public readonly List<LabModules> Selected = new List<LabModules>();

        /// <summary>
        /// Only the SupportBundle module has a tab; any other module gets null.
        /// </summary>
        public ITabItem FindTabItem(LabModules aModule) { return aModule == LabModules.SupportBundle ? SupportBundle : null; }

        public void SetTabVisibility(ITabItem aTabItem, bool aVisible) { ((Tab)aTabItem).Visible = aVisible; }

        public void PerformSelectTabModule(LabModules aModule) { Selected.Add(aModule); }

        public class Tab : ITabItem
        {
            public bool Visible { get; set; }

            public LabModules Tag { get { return LabModules.SupportBundle; } }
        }
    }

    public class ShellService : IShellService
    {
        public object ShellView { get { return null; } }
    }

    public class DialogService : IDialogService
    {
        private readonly TestHost FHost;

        public DialogService(TestHost aHost) { FHost = aHost; }

        /// <summary>
        /// This records the type name of the view model, and scripts receive it through OnDialog.
        /// </summary>
        public void ShowDialog(IView aOwner, object aViewModel) { FHost.ShownDialogs.Add(aViewModel.GetType().Name); FHost.OnDialog(aViewModel); }
    }

    /// <summary>
    /// The UI thread is played by a lock: every invoke runs under it, and a test reads the view
    /// models under it too.
    /// </summary>
    public class SynchronizationService : ISynchronizationService
    {
        /// <summary>
        /// This is static so that tests can take the lock without the service instance. Invoke
        /// blocks while a test holds it, so work from other threads waits until the test's reads
        /// are done.
        /// </summary>
        public static readonly object UI = new object();

        public void Invoke(Delegate aMethod, params object[] aArgs)
        {
            lock (UI)
            {
                aMethod.DynamicInvoke(aArgs);
            }
        }
    }
}
