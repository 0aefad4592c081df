using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Tests
{
    /// <summary>
    /// A private Mono registry store and a way to run the built programs against it.
    /// </summary>
    public class Sandbox : IDisposable
    {
        public static readonly string Root = FindRoot();
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "tk-test-" + Guid.NewGuid().ToString("N"));

        public Sandbox()
        {
            Home = Path.Combine(Dir, "home");
            Directory.CreateDirectory(Dir);
        }

        public string Registry { get { return Path.Combine(Dir, "registry"); } }
        public string Home;

        private static string FindRoot()
        {
            var d = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(d, "TrueKey.slnx")))
                d = Path.GetDirectoryName(d.TrimEnd('/'));
            return d;
        }

        public static string Built(string projectDir, string exe)
        {
            var config = AppDomain.CurrentDomain.BaseDirectory.Contains("/Release/") ? "Release" : "Debug";
            return Path.Combine(Root, projectDir, "bin", config, "net48", exe);
        }

        public static string SmartNotifier { get { return Built("src/LorviTo/Truekey/SmartNotifier", "SmartNotifier.exe"); } }

        /// <summary>
        /// The store that Microsoft.Win32.Registry of this test process itself uses; Mono reads HOME
        /// once at start, so its HKEY_CURRENT_USER stays the user's own.
        /// </summary>
        public static readonly Sandbox InProcess = ForThisProcess();

        private static Sandbox ForThisProcess()
        {
            var box = new Sandbox();
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", box.Registry);
            box.Home = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            box.LinkCurrentUser();
            return box;
        }

        /// <summary>The stand-in setup that makes HKEY_USERS\&lt;user&gt; this store's HKEY_CURRENT_USER.</summary>
        public void LinkCurrentUser()
        {
            var psi = new ProcessStartInfo("sh", "\"" + Path.Combine(Root, "stubs", "link-current-user.sh") + "\"") { UseShellExecute = false };
            psi.EnvironmentVariables["MONO_REGISTRY_PATH"] = Registry;
            psi.EnvironmentVariables["HOME"] = Home;
            Process.Start(psi).WaitForExit();
        }

        public static string InstallerEvents { get { return Built("src/InstallerEvents", "InstallerEvents.exe"); } }
        public static string InstallerExample { get { return Built("examples/InstallerExample", "InstallerExample.exe"); } }

        public Process Start(string exe, params string[] args)
        {
            var psi = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = Dir,
            };
            psi.EnvironmentVariables["MONO_REGISTRY_PATH"] = Registry;
            psi.EnvironmentVariables["HOME"] = Home;
            psi.EnvironmentVariables["TMPDIR"] = Dir;
            return Process.Start(psi);
        }

        public string Run(string exe, params string[] args)
        {
            return RunWithCode(exe, args).Item2;
        }

        public Tuple<int, string> RunWithCode(string exe, params string[] args)
        {
            using (var p = Start(exe, args))
            {
                var err = p.StandardError.ReadToEndAsync();
                var output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return Tuple.Create(p.ExitCode, output + err.Result);
            }
        }

        /// <summary>Folder of a key in the store, e.g. ("LocalMachine", @"Software\TrueKey\InstallInfo").</summary>
        public string KeyDir(string hive, string path)
        {
            var root = hive == "CurrentUser" ? Path.Combine(Home, ".mono", "registry") : Registry;
            return Path.Combine(new[] { root, hive }.Concat(path.ToLowerInvariant().Split('\\')).ToArray());
        }

        /// <summary>Writes one value: type is string, int, qword, bytearray, expand or string-array.</summary>
        public void SetValue(string hive, string path, string name, string type, string data)
        {
            var dir = KeyDir(hive, path);
            Directory.CreateDirectory(dir);
            var file = Path.Combine(dir, "values.xml");
            var doc = File.Exists(file) ? XDocument.Load(file) : new XDocument(new XElement("values"));
            doc.Root.Elements("value").Where(v => (string)v.Attribute("name") == name).Remove();
            doc.Root.Add(new XElement("value", new XAttribute("name", name), new XAttribute("type", type), data));
            File.WriteAllText(file, doc.ToString());
        }

        public string GetValue(string hive, string path, string name)
        {
            var file = Path.Combine(KeyDir(hive, path), "values.xml");
            if (!File.Exists(file))
                return null;
            try
            {
                return XDocument.Load(file).Root.Elements("value").Where(v => (string)v.Attribute("name") == name).Select(v => v.Value).FirstOrDefault();
            }
            catch (System.Xml.XmlException)
            {
                // Read while a running program rewrites it: not there yet.
                return null;
            }
        }

        public void Dispose()
        {
            try { Directory.Delete(Dir, true); } catch { }
        }
    }
}
