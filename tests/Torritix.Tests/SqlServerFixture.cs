/*
 * Starts three local server processes under mono before any test in the "SQL Server" collection
 * and kills them after the last one. Start launches each process with a port and a config file,
 * then blocks until its first output line says "listening", so no test connects too early. The
 * first server uses the shipped config, while the other two get configs written to the temp
 * folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Torritix.Tests
{
    /// <summary>
    /// Starts the SQL Server stand-ins these tests connect to: "localhost" (port 1433, with the
    /// configuration shipped in stubs/), a Standard edition of version 8 on port 14331, and a SQL
    /// Azure database on port 14332.
    /// </summary>
    public sealed class SqlServerFixture : IDisposable
    {
        public const string OldServer = "localhost,14331";
        public const string AzureServer = "localhost,14332";
        private readonly List<Process> FServers = new List<Process>();

        public SqlServerFixture()
        {
            Start(1433, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "standin.conf"));
            Start(14331, WriteConfig("old.conf", "version 8.0.2039\nedition Standard Edition\nengineedition 2\ndatabase master\ndatabase tempdb\nlogin sa Adm1n!Pass sysadmin\n"));
            Start(14332, WriteConfig("azure.conf", "version 12.0.2000.8\nedition SQL Azure\nengineedition 5\ndatabase master\ndatabase tempdb\nlogin admin Azur3!Pass\nrole admin master db_owner\n"));
        }

        private static string WriteConfig(string aName, string aText)
        {
            // The name is fixed, so each run overwrites the file left by the run before.
            string lPath = Path.Combine(Path.GetTempPath(), "torritix-" + aName);
            File.WriteAllText(lPath, aText);
            return lPath;
        }

        private void Start(int aPort, string aConfig)
        {
            // Only the 1433 server listens on browser port 1434; the others pass 0.
            ProcessStartInfo lStart = new ProcessStartInfo("mono", string.Format("\"{0}\" --port {1} --config \"{2}\" --browser-port {3}",
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SqlServerStandIn.exe"), aPort, aConfig, aPort == 1433 ? 1434 : 0));
            lStart.UseShellExecute = false;
            lStart.RedirectStandardOutput = true;
            Process lServer = Process.Start(lStart);
            FServers.Add(lServer);
            // ReadLine blocks until the process writes a line, and returns null if it exits first.
            string lLine = lServer.StandardOutput.ReadLine();
            Assert.True(lLine != null && lLine.Contains("listening"), "the SQL Server stand-in did not start: " + lLine);
        }

        /// <summary>
        /// The processes are killed in start order, and each one is awaited until it exits.
        /// </summary>
        public void Dispose()
        {
            foreach (Process lServer in FServers)
            {
                lServer.Kill();
                lServer.WaitForExit();
            }
        }
    }

    /// <summary>
    /// xUnit shares one SqlServerFixture across every class marked [Collection("SQL Server")].
    /// </summary>
    [CollectionDefinition("SQL Server")]
    public class SqlServerCollection : ICollectionFixture<SqlServerFixture>
    {
    }
}
