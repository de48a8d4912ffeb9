// The host's part for the example: console views that read lines and act on their view model the
// way the WPF views' bindings would, and console versions of the host services.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Waf.Applications;
using System.Windows.Input;
using Torritix.Tuning.Common.Applications.Interfaces;
using Torritix.Tuning.Common.Applications.Services;
using Torritix.Tuning.Common.Applications.Tab;
using Torritix.Tuning.SQLSvr.Applications.Common.Views;
using Torritix.Tuning.SQLSvr.Business.Common;

namespace Torritix.Example
{
    /// <summary>
    /// Reads the user's lines, and reaches the bound view models by property path, as bindings do.
    /// </summary>
    public static class Ui
    {
        /// <summary>
        /// The UI thread: the library's worker threads invoke under this lock, and the console
        /// views act and print under it.
        /// </summary>
        public static readonly object Lock = new object();

        /// <summary>
        /// Counts how often this thread has entered Lock through Locked, which nested dialogs do
        /// once per level.
        /// </summary>
        private static int FHeld;

        /// <summary>
        /// Runs the function with the UI lock released, however deep in nested dialogs, so the
        /// library's worker threads can invoke meanwhile.
        /// </summary>
        public static T Released<T>(Func<T> aFunction)
        {
            // Monitor is reentrant, so one Exit would not release a lock held by nested dialogs.
            // Every entry is exited here and re-entered in the finally, even when the function
            // throws.
            int lHeld = FHeld;
            for (; FHeld > 0; FHeld--) Monitor.Exit(Lock);
            try { return aFunction(); }
            finally { for (; FHeld < lHeld; FHeld++) Monitor.Enter(Lock); }
        }

        private static void Locked(Action aAction)
        {
            // The lock is entered before the count rises, so FHeld never counts an entry that was
            // not made.
            Monitor.Enter(Lock);
            FHeld++;
            try { aAction(); }
            finally { FHeld--; Monitor.Exit(Lock); }
        }

        public static string Read(string aPrompt)
        {
            return Released(() =>
            {
                Console.Write(aPrompt + "> ");
                string lLine = Console.ReadLine();
                // With redirected input the typed text is not echoed, so it is written out to keep
                // the transcript readable.
                if (lLine != null && Console.IsInputRedirected) Console.WriteLine(lLine);
                return lLine;
            });
        }

        public static object Get(object aModel, string aPath)
        {
            foreach (string lName in aPath.Split('.'))
            {
                // A null along the path yields null instead of throwing. An unknown property name
                // throws, because GetProperty returns null.
                aModel = aModel == null ? null : aModel.GetType().GetProperty(lName).GetValue(aModel, null);
            }
            return aModel;
        }

        public static void Set(object aModel, string aPath, object aValue)
        {
            // Without a dot lDot is -1, so the owner is the model itself and the name is the whole
            // path.
            int lDot = aPath.LastIndexOf('.');
            object lOwner = lDot < 0 ? aModel : Get(aModel, aPath.Substring(0, lDot));
            var lProperty = lOwner.GetType().GetProperty(aPath.Substring(lDot + 1));
            // String arguments convert to the property type: enum names ignore case, and bool is
            // true only for "on".
            if (aValue is string && lProperty.PropertyType.IsEnum) aValue = Enum.Parse(lProperty.PropertyType, (string)aValue, true);
            else if (aValue is string && lProperty.PropertyType == typeof(bool)) aValue = (string)aValue == "on";
            lProperty.SetValue(lOwner, aValue, null);
        }

        public static void Run(object aModel, string aPath)
        {
            ICommand lCommand = (ICommand)Get(aModel, aPath);
            // A missing or disabled command prints a notice instead of throwing.
            if (lCommand == null || !lCommand.CanExecute(null)) Console.WriteLine("  (that button is disabled)");
            else lCommand.Execute(null);
        }

        public static object Item(object aModel, string aPath, string aIndex)
        {
            return ((IList)Get(aModel, aPath))[int.Parse(aIndex)];
        }

        /// <summary>
        /// Runs a dialog: after each line the dialog acts under the UI lock and prints its state,
        /// until it closes or the input ends. Returns false when the input ended.
        /// </summary>
        public static bool Dialog(string aName, string aCommands, Action aPrint, Func<string[], bool> aAct, Func<bool> aClosed)
        {
            Console.WriteLine("  commands: " + aCommands);
            Locked(aPrint);
            while (!aClosed())
            {
                string lLine = Read(aName);
                if (lLine == null) return false;
                // The line splits into the command word and the rest. Removing empty entries makes
                // a blank line give no words, and it is skipped.
                string[] lWords = lLine.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
                if (lWords.Length == 0) continue;
                Locked(() =>
                {
                    try
                    {
                        if (!aAct(lWords)) Console.WriteLine("  commands: " + aCommands);
                    }
                    catch (Exception ex)
                    {
                        // Property sets by reflection and DynamicInvoke wrap the real error in an
                        // outer exception, so the inner message is shown.
                        Console.WriteLine("  failed: " + (ex.InnerException ?? ex).Message);
                    }
                    // Once the action closed the dialog, its state is not printed again.
                    if (!aClosed()) aPrint();
                });
            }
            return true;
        }
    }

    /// <summary>
    /// The library assigns each view's view model to DataContext.
    /// </summary>
    public abstract class ConsoleView : IView
    {
        public object DataContext { get; set; }
    }

    /// <summary>
    /// NonShared gives every dialog a fresh view, so one dialog's closed flag never leaks into
    /// another.
    /// </summary>
    [Export(typeof(IConnectionManagerView)), PartCreationPolicy(CreationPolicy.NonShared)]
    public class ManagerView : ConsoleView, IConnectionManagerView
    {
        public object GetView() { return this; }
    }

    [Export(typeof(IConnectionDetailView)), PartCreationPolicy(CreationPolicy.NonShared)]
    public class DetailView : ConsoleView, IConnectionDetailView { }

    [Export(typeof(IFilterControl)), PartCreationPolicy(CreationPolicy.NonShared)]
    public class FilterControlView : ConsoleView, IFilterControl { }

    [Export(typeof(IErrorMessage)), PartCreationPolicy(CreationPolicy.NonShared)]
    public class MessageView : ConsoleView, IErrorMessage { }

    /// <summary>
    /// The server browser: pick a row, filter, refresh or abort the search, select.
    /// </summary>
    [Export(typeof(IConnectionServerBrowserView)), PartCreationPolicy(CreationPolicy.NonShared)]
    public class BrowserView : ConsoleView, IConnectionServerBrowserView
    {
        private bool FClosed;

        /// <summary>
        /// A refresh started a search whose thread has not shown the progress bar yet.
        /// </summary>
        private volatile bool FSearchStarting;

        public void CloseDialog() { FClosed = true; }

        private void Model_PropertyChanged(object aSender, PropertyChangedEventArgs e)
        {
            // A change of the progress bar shows the search thread has started, so "wait" can rely
            // on ProgressBarVisible from then on.
            if (e.PropertyName == "ProgressBarVisible") FSearchStarting = false;
        }

        public void ShowDialog(object aOwner)
        {
            FClosed = false;
            object vm = DataContext;
            ((INotifyPropertyChanged)vm).PropertyChanged -= Model_PropertyChanged;
            ((INotifyPropertyChanged)vm).PropertyChanged += Model_PropertyChanged;
            Ui.Dialog("browser", "wait | refresh | name TEXT | filter | pick N | select | close", () =>
            {
                Console.WriteLine("  [{0}] {1}  domain: {2}  IP: {3}  name filter: {4}  {5}", Ui.Get(vm, "RefleshBtnCaption"), Ui.Get(vm, "StatusBarValue"),
                    Ui.Get(vm, "DomainName"), Ui.Get(vm, "IPAddressRange"), Ui.Get(vm, "NameFilter"), Ui.Get(vm, "ActiveSerives"));
                int i = 0;
                foreach (object s in (IEnumerable)Ui.Get(vm, "VisibleServerBrowserDataModels"))
                {
                    Console.WriteLine("  {0}{1} {2,-12} {3,-10} {4,-15} {5,-12} {6}", s == Ui.Get(vm, "SelectedServer") ? "*" : " ", i++, Ui.Get(s, "ServerName"),
                        Ui.Get(s, "DomainName"), Ui.Get(s, "IPAddress"), Ui.Get(s, "Version"), Ui.Get(s, "Description"));
                }
            }, w =>
            {
                switch (w[0])
                {
                    case "wait":
                        // Wait polls with the UI lock released so the search thread can invoke its
                        // updates. It returns only once the search has started, the status reads
                        // "Complete" and the progress bar is hidden.
                        return Ui.Released(() =>
                        {
                            while (FSearchStarting || !Equals(Ui.Get(vm, "StatusBarValue"), "Complete") || (bool)Ui.Get(vm, "ProgressBarVisible")) Thread.Sleep(100);
                            return true;
                        });
                    case "refresh":
                        // Refresh leaves the caption as it is when it starts a search, and turns
                        // Abort back into Refresh when it stops one.
                        object lCaption = Ui.Get(vm, "RefleshBtnCaption");
                        Ui.Run(vm, "RefleshServerBrowserCommand");
                        // An unchanged caption means a search was started. The flag holds until
                        // that search's first progress bar change.
                        FSearchStarting = Equals(lCaption, Ui.Get(vm, "RefleshBtnCaption"));
                        return true;
                    case "name": Ui.Set(vm, "NameFilter", w.Length > 1 ? w[1] : ""); return true;
                    case "filter": Ui.Run(vm, "CriteriaClickCommand"); return true;
                    case "pick": Ui.Set(vm, "SelectedServer", Ui.Item(vm, "VisibleServerBrowserDataModels", w[1])); return true;
                    case "select":
                        // Select is gated by SelectBtnActive rather than by the command's
                        // CanExecute.
                        if ((bool)Ui.Get(vm, "SelectBtnActive")) Ui.Run(vm, "UpdateConnectionProfilerCommand");
                        else Console.WriteLine("  (that button is disabled)");
                        return true;
                    case "close": FClosed = true; return true;
                    default: return false;
                }
            }, () => FClosed);
        }
    }

    /// <summary>
    /// The server filter: a domain and an IP range, each on or off.
    /// </summary>
    [Export(typeof(IServiceFilterView)), PartCreationPolicy(CreationPolicy.NonShared)]
    public class FilterDialogView : ConsoleView, IServiceFilterView
    {
        public void ShowDialog(object aOwner)
        {
            bool lClosed = false;
            object vm = DataContext;
            Ui.Dialog("filter", "domain NAME | domain off | ip START END | ip off | ok | cancel", () =>
            {
                Console.WriteLine("  domain [{0}] {1}   (known: {2})", (bool)Ui.Get(vm, "DomainCheck") ? "x" : " ", Ui.Get(vm, "DomainName"),
                    string.Join(", ", ((IEnumerable)Ui.Get(vm, "DomainNameList")).Cast<object>()));
                Console.WriteLine("  IP [{0}] {1} - {2}", (bool)Ui.Get(vm, "IPAdressCheck") ? "x" : " ", Ui.Get(vm, "IPStart"), Ui.Get(vm, "IPEnd"));
            }, w =>
            {
                string[] lArgs = w.Length > 1 ? w[1].Split(' ') : new string[0];
                switch (w[0])
                {
                    case "domain":
                        // "domain" alone or "domain off" unchecks the domain and leaves the name
                        // as it was.
                        Ui.Set(vm, "DomainCheck", lArgs.Length > 0 && lArgs[0] != "off");
                        if (lArgs.Length > 0 && lArgs[0] != "off") Ui.Set(vm, "DomainName", lArgs[0]);
                        return true;
                    case "ip":
                        // Exactly two addresses check the range. Any other count unchecks it and
                        // keeps the old addresses.
                        Ui.Set(vm, "IPAdressCheck", lArgs.Length == 2);
                        if (lArgs.Length == 2) { Ui.Set(vm, "IPStart", lArgs[0]); Ui.Set(vm, "IPEnd", lArgs[1]); }
                        return true;
                    // OK closes the dialog even when the update command was disabled and did not
                    // run.
                    case "ok": Ui.Run(vm, "UpdateServerBrowserCommand"); lClosed = true; return true;
                    case "cancel": lClosed = true; return true;
                    default: return false;
                }
            }, () => lClosed);
        }
    }

    /// <summary>
    /// Shows the dialog view models: the Connection Manager and the message dialog.
    /// </summary>
    public class DialogService : IDialogService
    {
        public void ShowDialog(IView aOwner, object aViewModel)
        {
            object lClose = Ui.Get(aViewModel, "OpenCloseDataModel");
            // The result is cleared first, so a result left from an earlier showing does not close
            // the dialog at once. Any non-null result counts as closed.
            Ui.Set(lClose, "WindowCloseResult", null);
            Func<bool> lClosed = () => Ui.Get(lClose, "WindowCloseResult") != null;
            // The view model is matched by type name; every other view model is shown as the
            // message dialog.
            if (aViewModel.GetType().Name == "ConnectionManagerViewModel")
            {
                ConnectionManager.Show(aViewModel, lClosed);
                return;
            }
            Ui.Dialog("message", "ok", () =>
            {
                Console.WriteLine("  The trace source {0} is not valid{1}.", Ui.Get(aViewModel, "InvalidTraceSource"),
                    (bool)Ui.Get(aViewModel, "IsTraceTableSource") ? " (a trace table)" : "");
            }, w => w[0] == "ok" && Run(lClose, "OKCommand"), lClosed);
        }

        private static bool Run(object aModel, string aCommand)
        {
            Ui.Run(aModel, aCommand);
            return true;
        }
    }

    public class ShowMessageService : IShowMessageService
    {
        public void ShowError(object aOwner, string aMessage) { Console.WriteLine("  ERROR: " + aMessage.TrimEnd()); }

        public void ShowError(object aOwner, string aCaption, string aMessage) { Console.WriteLine("  {0}: {1}", aCaption, aMessage.TrimEnd()); }

        public bool ShowYesNoQuestion(object aOwner, string aMessage)
        {
            // Continuation lines of the question get the same indent as the first.
            Console.WriteLine("  QUESTION: " + aMessage.TrimEnd().Replace(Environment.NewLine, Environment.NewLine + "  "));
            string lAnswer = Ui.Read("yes/no");
            // The end of input counts as "no", and so does any answer that does not start with
            // "y".
            return lAnswer != null && lAnswer.Trim().StartsWith("y", StringComparison.OrdinalIgnoreCase);
        }
    }

    public class ShellService : IShellService
    {
        public object ShellView { get { return null; } }
    }

    public class SynchronizationService : ISynchronizationService
    {
        public void Invoke(Delegate aMethod, params object[] aArgs)
        {
            // Runs synchronously under the UI lock. Because Monitor is reentrant, a call from the
            // thread already holding it does not deadlock.
            lock (Ui.Lock) aMethod.DynamicInvoke(aArgs);
        }
    }

    /// <summary>
    /// The host's module tabs; only the support bundle tab is known here.
    /// </summary>
    public class TabService : ITabService
    {
        public readonly Tab SupportBundle = new Tab();

        /// <summary>
        /// Modules other than SupportBundle have no tab here, so they get null.
        /// </summary>
        public ITabItem FindTabItem(LabModules aModule) { return aModule == LabModules.SupportBundle ? SupportBundle : null; }

        public void SetTabVisibility(ITabItem aTabItem, bool aVisible)
        {
            ((Tab)aTabItem).Visible = aVisible;
            Console.WriteLine("  tab {0} is now {1}", aTabItem.Tag, aVisible ? "visible" : "hidden");
        }

        public void PerformSelectTabModule(LabModules aModule) { Console.WriteLine("  tab {0} selected", aModule); }

        public class Tab : ITabItem
        {
            public bool Visible { get; set; }

            public LabModules Tag { get { return LabModules.SupportBundle; } }
        }
    }
}
