using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using MAPIConfigurationSupport;

namespace Backend.Tests
{
    /// <summary>Reaches the stand-ins that stubs/with-standins started, and starts the 2003-only directory.</summary>
    internal static class StandIns
    {
        public static readonly string Root = FindRoot();

        private static string FindRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "stubs", "ad"))) dir = Path.GetDirectoryName(dir);
            return dir;
        }

        /// <summary>Runs the body against the 2003-only directory, with the program's environment read anew.</summary>
        public static void WithExchange2003Directory(Action body)
        {
            const string port = "10390";
            string original = Environment.GetEnvironmentVariable("STUBS_LDAP_PORT");
            // The script gets the port through its own environment, so this works before the
            // variable is set here.
            Run("start", port, Path.Combine(Root, "stubs", "ad", "exchange2003.ldif"));
            Environment.SetEnvironmentVariable("STUBS_LDAP_PORT", port);
            // Clearing the cached instance makes the next CExchEnvironment use read
            // STUBS_LDAP_PORT again.
            ResetEnvironment();
            try
            {
                body();
            }
            finally
            {
                // Restores the prior value (null removes the variable) and clears the cache again
                // so later tests do not keep port 10390.
                Environment.SetEnvironmentVariable("STUBS_LDAP_PORT", original);
                ResetEnvironment();
                Run("stop", port, "");
            }
        }

        private static void ResetEnvironment()
        {
            // Depends on the private static field being named m_instance; if the name changes,
            // GetField returns null and this throws.
            typeof(CExchEnvironment).GetField("m_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        private static void Run(string script, string port, string args)
        {
            var info = new ProcessStartInfo("bash", $"\"{Path.Combine(Root, "stubs", "ad", script)}\" \"{args}\"") { UseShellExecute = false };
            info.EnvironmentVariables["STUBS_LDAP_PORT"] = port;
            using (Process process = Process.Start(info))
            {
                process.WaitForExit();
                if (process.ExitCode != 0) throw new InvalidOperationException("stubs/ad/" + script + " failed");
            }
        }
    }
}
