// The example's Connection Manager view: the profile list, the privileges of the displayed
// profile and the connection detail pane, driven by typed lines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Torritix.Example
{
    public static class ConnectionManager
    {
        public static void Show(object vm, Func<bool> aClosed)
        {
            Ui.Dialog("manager", "show N | server NAME | auth windows|sqlsvr | login NAME | password TEXT | savepwd on|off | database NAME"
                + " | databases | browse | connect | privilege N | remember on|off | remove N [N ...] | select | close", () => Print(vm), w => Act(vm, w), aClosed);
        }

        private static void Print(object vm)
        {
            object lShown = Ui.Get(vm, "DisplayedConnProfile");
            Console.WriteLine("  Profiles:");
            int i = 0;
            foreach (object p in (IEnumerable)Ui.Get(vm, "ConnProfileCollection"))
            {
                // "*" marks the displayed profile. The printed index is the N that "show N" and
                // "remove N" take.
                Console.WriteLine("  {0}{1} {2,-28} {3,-13} last connected {4}", p == lShown ? "*" : " ", i++,
                    Ui.Get(p, "ConnProfile.LookupDisplay"), Ui.Get(p, "PrivilegesDateMode.DisplaylPrivileges"), Ui.Get(p, "LastConnectTime"));
            }
            // The privilege block needs a displayed profile, because the foreach over a null
            // Privileges collection would throw.
            if (lShown != null)
            {
                object lPrivileges = Ui.Get(lShown, "PrivilegesDateMode");
                Console.WriteLine("  Privileges of the displayed profile (grid {0}, selected {1}, help page {2}):",
                    (bool)Ui.Get(lPrivileges, "ShowPrivGridAndSpliterEvenIsSysAdmin") ? "shown" : "hidden",
                    Ui.Get(lPrivileges, "SelectedPrivilege.FunctionName"), Ui.Get(lPrivileges, "RtfPath"));
                i = 0;
                foreach (object r in (IEnumerable)Ui.Get(lPrivileges, "Privileges"))
                {
                    Console.WriteLine("  {0}{1} {2} / {3}: {4}", r == Ui.Get(lPrivileges, "SelectedPrivilege") ? "*" : " ",
                        i++, Ui.Get(r, "ModuleName"), Ui.Get(r, "FunctionName"), Ui.Get(r, "PrivilegeStr"));
                }
                Console.WriteLine("  save password of the displayed profile: {0}", (bool)Ui.Get(lShown, "SavePwd") ? "on" : "off");
            }
            // The detail pane has its own view model, reached through the detail view's
            // DataContext. The server, login and password edits act on that model, not on the
            // manager's.
            object d = ((System.Waf.Applications.IView)Ui.Get(vm, "ConnDetailView")).DataContext;
            object c = Ui.Get(d, "CurrentConnProfile");
            Console.WriteLine("  Detail: server {0} ({1})  authentication {2}  login {3}  password {4}  save password {5}  database {6}",
                Ui.Get(c, "Server"), string.Join(", ", ((IEnumerable)Ui.Get(d, "ConnProfileServerCollection")).Cast<object>()), Ui.Get(c, "DisplayAuthentication"),
                Ui.Get(c, "Login"), new string('*', ((string)Ui.Get(c, "Password") ?? "").Length), (bool)Ui.Get(c, "SavePwd") ? "on" : "off", Ui.Get(c, "ConnectToDatabase"));
            Console.WriteLine("  Databases: {0}", string.Join(", ", ((IEnumerable)Ui.Get(c, "ContainDatabaseList")).Cast<object>()));
            // Select is the dialog's OK command. Its visibility prints separately because a
            // disabled button can still be visible.
            Console.WriteLine("  Connect {0}, Select {1} ({2})", Enabled(vm, "ConnectCommand"), Enabled(vm, "OpenCloseDataModel.OKCommand"), Ui.Get(vm, "SelectButtonVisibility"));
        }

        private static string Enabled(object vm, string aCommand)
        {
            return ((System.Windows.Input.ICommand)Ui.Get(vm, aCommand)).CanExecute(null) ? "enabled" : "disabled";
        }

        private static bool Act(object vm, string[] w)
        {
            object d = ((System.Waf.Applications.IView)Ui.Get(vm, "ConnDetailView")).DataContext;
            // Dialog splits a line into at most two words, so lArg holds the whole rest of the
            // line. For example, "remove 1 3" gives "1 3". lArg is empty when no argument was
            // typed.
            string lArg = w.Length > 1 ? w[1] : "";
            switch (w[0])
            {
                // Item parses the index. A non-number or an out-of-range index throws, and Dialog
                // reports it as "failed".
                case "show": Ui.Set(vm, "DisplayedConnProfile", Ui.Item(vm, "ConnProfileCollection", lArg)); return true;
                case "server": Ui.Set(d, "CurrentConnProfile.Server", lArg); return true;
                // Set parses enum names ignoring case, so "SQLSVR" works too.
                case "auth": Ui.Set(d, "CurrentConnProfile.Authentication", lArg); return true;
                case "login": Ui.Set(d, "CurrentConnProfile.Login", lArg); return true;
                case "password": Ui.Set(d, "CurrentConnProfile.Password", lArg); return true;
                // Set turns only "on" into true; any other word, such as "yes", sets false.
                case "savepwd": Ui.Set(d, "CurrentConnProfile.SavePwd", lArg); return true;
                case "database": Ui.Set(d, "CurrentConnProfile.ConnectToDatabase", lArg); return true;
                case "databases": Ui.Run(d, "GetDatabaseListCommand"); return true;
                case "browse": Ui.Run(d, "ServerBrowserCommand"); return true;
                case "connect": Ui.Run(vm, "ConnectCommand"); return true;
                case "privilege": Ui.Set(vm, "DisplayedConnProfile.PrivilegesDateMode.SelectedPrivilege", Ui.Item(vm, "DisplayedConnProfile.PrivilegesDateMode.Privileges", lArg)); return true;
                case "remember": Ui.Set(vm, "DisplayedConnProfile.SavePwd", lArg); return true;
                case "remove":
                    // Every space-separated word must be an integer, so "1  3" with a doubled
                    // space throws. ToList runs before Set, so on a parse error neither the
                    // indexes nor the removal change.
                    Ui.Set(vm, "SelectedConnProfileIndexes", lArg.Split(' ').Select(int.Parse).ToList());
                    Ui.Run(vm, "RemoveSelectedConnProfileCommand");
                    return true;
                case "select": Ui.Run(vm, "OpenCloseDataModel.OKCommand"); return true;
                case "close": Ui.Run(vm, "OpenCloseDataModel.CancelCommand"); return true;
                // Returning false makes Dialog reprint the command list.
                default: return false;
            }
        }
    }
}
