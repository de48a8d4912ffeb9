// SQL Server stand-in: its configuration (server properties, databases, logins, roles and
// permissions) and the answers of the built-in functions that the library's statements use.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SqlServerStandIn
{
    public class Config
    {
        public string ServerName = Environment.MachineName;
        public string InstanceName = "MSSQLSERVER";
        public string Version = "15.0.2000.5";
        public string Edition = "Developer Edition (64-bit)";
        public int EngineEdition = 3;
        public readonly List<string> Databases = new List<string>();
        public readonly Dictionary<string, string> Passwords = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly HashSet<string> FServerRoles = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private readonly HashSet<string> FDatabaseRoles = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private readonly HashSet<string> FGrants = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public static Config Load(string aPath)
        {
            Config lConfig = new Config();
            foreach (string lRawLine in File.ReadAllLines(aPath))
            {
                string lLine = lRawLine.Trim();
                if (lLine.Length == 0 || lLine.StartsWith("#"))
                {
                    continue;
                }
                string[] lWords = lLine.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                string lRest = lLine.Substring(lWords[0].Length).Trim();
                switch (lWords[0].ToLowerInvariant())
                {
                    case "server": lConfig.ServerName = lRest; break;
                    case "instance": lConfig.InstanceName = lRest; break;
                    case "version": lConfig.Version = lRest; break;
                    case "edition": lConfig.Edition = lRest; break;
                    case "engineedition": lConfig.EngineEdition = int.Parse(lRest); break;
                    case "database": lConfig.Databases.Add(lRest); break;
                    case "login":
                        lConfig.Passwords[lWords[1]] = lWords[2];
                        foreach (string lRole in lWords.Skip(3))
                        {
                            lConfig.FServerRoles.Add(lWords[1] + "|" + lRole);
                        }
                        break;
                    case "role": lConfig.FDatabaseRoles.Add(lWords[1] + "|" + lWords[2] + "|" + lWords[3]); break;
                    case "grant": lConfig.FGrants.Add(lWords[1] + "|" + lWords[2] + "|" + string.Join(" ", lWords.Skip(3))); break;
                    default: throw new FormatException("Unknown configuration line: " + lLine);
                }
            }
            return lConfig;
        }

        public string FindDatabase(string aName)
        {
            return Databases.FirstOrDefault(d => string.Equals(d, aName, StringComparison.OrdinalIgnoreCase));
        }

        public object ServerProperty(string aProperty)
        {
            switch (aProperty.ToLowerInvariant())
            {
                case "productversion": return Version;
                case "edition": return Edition;
                case "engineedition": return EngineEdition;
                case "servername": return ServerName;
                case "instancename": return InstanceName;
                default: return null;
            }
        }

        public bool IsServerRoleMember(string aLogin, string aRole)
        {
            return FServerRoles.Contains(aLogin + "|" + aRole);
        }

        /// <summary>
        /// A sysadmin is dbo, and so a member of db_owner, in every database.
        /// </summary>
        public bool IsDatabaseRoleMember(string aLogin, string aDatabase, string aRole)
        {
            // SQL Server's IS_MEMBER gives NULL for a role that does not exist. Here that case is
            // simply false, as is any role not listed for the login.
            return FDatabaseRoles.Contains(aLogin + "|" + aDatabase + "|" + aRole)
                || (string.Equals(aRole, "db_owner", StringComparison.OrdinalIgnoreCase) && IsServerRoleMember(aLogin, "sysadmin"));
        }

        /// <summary>
        /// HAS_PERMS_BY_NAME: a sysadmin has every permission, a db_owner every permission in its
        /// database and on the objects there; anyone else what was granted.
        /// </summary>
        public bool HasPermission(string aLogin, string aCurrentDatabase, string aSecurable, string aClass, string aPermission)
        {
            if (IsServerRoleMember(aLogin, "sysadmin"))
            {
                return true;
            }
            if (aSecurable == null)
            {
                return FGrants.Contains(aLogin + "|server|" + aPermission);
            }
            string lDatabase = string.Equals(aClass, "DATABASE", StringComparison.OrdinalIgnoreCase) ? aSecurable : aCurrentDatabase;
            // Only a grant of the exact permission name counts here. In SQL Server a covering
            // permission such as CONTROL on the securable or its database, or a grant to a role
            // the login belongs to, also gives the permission.
            return IsDatabaseRoleMember(aLogin, lDatabase, "db_owner") || FGrants.Contains(aLogin + "|" + aSecurable + "|" + aPermission);
        }
    }
}
