using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using Microsoft.Win32;
using Portal;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CoursePlayer.Tests
{
    /// <summary>
    /// The program as it runs in these tests: a temporary folder stands for the exe's folder (the program
    /// writes Courses/ and reads language.xml there), the portal stand-in answers on a loopback port as the
    /// proxy, the system browser is a script that records what it was asked to open, and the registry keys
    /// the program uses are put back as they were when the tests end.
    /// </summary>
    public static class App
    {
        public static readonly string Bin = Path.GetDirectoryName(typeof(App).Assembly.Location);
        public static readonly string Dir = NewTempDir("cp-app");
        public static readonly string DataDir = NewTempDir("cp-data");
        public static readonly string BrowserDir = NewTempDir("cp-browser");
        private static readonly string BrowserLog = Path.Combine(BrowserDir, "opened.txt");
        public static readonly PortalServer Portal;
        private static readonly Dictionary<string, Dictionary<string, object>> savedKeys = new Dictionary<string, Dictionary<string, object>>();

        static App()
        {
            foreach (string file in Directory.GetFiles(Bin, "*.*").Where(f => f.EndsWith(".pdf") || Path.GetFileName(f).StartsWith("language")))
            {
                File.Copy(file, Path.Combine(Dir, Path.GetFileName(file)));
            }
            AppDomain.CurrentDomain.AssemblyResolve += (s, e) =>
            {
                string path = Path.Combine(Bin, new AssemblyName(e.Name).Name + ".dll");
                return File.Exists(path) ? Assembly.LoadFrom(path) : null;
            };
            AppDomainSetup setup = (AppDomainSetup)typeof(AppDomain).GetProperty("SetupInformationNoCopy", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(AppDomain.CurrentDomain);
            setup.ApplicationBase = Dir + Path.DirectorySeparatorChar;
            Directory.SetCurrentDirectory(Dir);

            CopyFolder(Path.Combine(Bin, "data"), DataDir);
            string pfx = Path.Combine(DataDir, "cert.pfx");
            Run("openssl", "req -x509 -newkey rsa:2048 -nodes -days 2 -subj /CN=portal-test -keyout key.pem -out cert.pem");
            Run("openssl", "pkcs12 -export -in cert.pem -inkey key.pem -out cert.pfx -passout pass: -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1");
            string thumbprint = new X509Certificate2(pfx, "").Thumbprint;
            ServicePointManager.ServerCertificateValidationCallback = (s, cert, chain, errors) => new X509Certificate2(cert).Thumbprint == thumbprint;
            Portal = PortalServer.Start(0, DataDir, pfx);
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", Portal.Port);

            Environment.SetEnvironmentVariable("PATH", BrowserDir + ":" + Environment.GetEnvironmentVariable("PATH"));

            foreach (string key in new[] { CommonConst.REGISTRY_KEY, CommonConst.REGISTRY_KEY_CLOUDDISK })
            {
                using (RegistryKey k = Registry.CurrentUser.OpenSubKey(key))
                {
                    savedKeys[key] = k == null ? null : k.GetValueNames().ToDictionary(n => n, n => k.GetValue(n));
                }
                Registry.CurrentUser.DeleteSubKeyTree(key, false);
            }
            AppDomain.CurrentDomain.ProcessExit += (s, e) => RestoreRegistry();
        }

        private static void RestoreRegistry()
        {
            foreach (var saved in savedKeys)
            {
                Registry.CurrentUser.DeleteSubKeyTree(saved.Key, false);
                if (saved.Value == null) continue;
                using (RegistryKey k = Registry.CurrentUser.CreateSubKey(saved.Key))
                {
                    foreach (var value in saved.Value) k.SetValue(value.Key, value.Value);
                }
            }
        }

        public static string NewTempDir(string prefix)
        {
            string dir = Path.Combine(Path.GetTempPath(), prefix + "-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        private static void CopyFolder(string from, string to)
        {
            foreach (string dir in Directory.GetDirectories(from, "*", SearchOption.AllDirectories))
            {
                Directory.CreateDirectory(dir.Replace(from, to));
            }
            foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                File.Copy(file, file.Replace(from, to), true);
            }
        }

        public static void Run(string program, string arguments)
        {
            using (Process p = Process.Start(new ProcessStartInfo(program, arguments) { WorkingDirectory = DataDir, UseShellExecute = false, RedirectStandardError = true }))
            {
                p.StandardError.ReadToEnd();
                p.WaitForExit();
            }
        }

        /// <summary>A program folder as after installation, started from it: no courses, no settings, nothing opened.</summary>
        public static void Clean()
        {
            Ui.Reset();
            Directory.SetCurrentDirectory(Dir);
            foreach (string dir in new[] { "Courses", "Courses_Series_Definition" })
            {
                if (Directory.Exists(Path.Combine(Dir, dir))) Directory.Delete(Path.Combine(Dir, dir), true);
            }
            Registry.CurrentUser.DeleteSubKeyTree(CommonConst.REGISTRY_KEY, false);
            Registry.CurrentUser.DeleteSubKeyTree(CommonConst.REGISTRY_KEY_CLOUDDISK, false);
            File.Delete(BrowserLog);
            SetVersions("3.2.0.0", "1.0.0");
        }

        /// <summary>The versions the portal gives for the program and the curriculum.</summary>
        public static void SetVersions(string platform, string curriculum)
        {
            File.WriteAllText(Path.Combine(DataDir, "versions.json"),
                string.Format("{{ \"platform\": {{ \"Id\": 1, \"VersionNum\": \"{0}\", \"ReleaseDate\": \"{2}\" }}, \"curriculum\": {{ \"Id\": 2, \"VersionNum\": \"{1}\", \"ReleaseDate\": \"{2}\" }} }}",
                    platform, curriculum, "2026-01-01T00:00:00"));
        }

        /// <summary>
        /// The system browser for one address. Mono 6.8 does not hand an address to xdg-open (mono/mono#19836),
        /// but Process.Start(url) runs a program found on PATH under the address's own name: the test's browser
        /// is such a program, made for the address the test expects; any other address finds none.
        /// </summary>
        public static void ExpectPage(string url)
        {
            string browser = BrowserDir + "/" + url;
            Directory.CreateDirectory(Path.GetDirectoryName(browser));
            File.WriteAllText(browser, "#!/bin/sh\necho \"$0\" >> '" + BrowserLog + "'\n");
            Run("chmod", "+x '" + browser + "'");
        }

        /// <summary>The system browser was asked to open these addresses (in any order).</summary>
        public static void AssertOpened(params string[] pages)
        {
            Func<string[]> opened = () => File.Exists(BrowserLog) ? File.ReadAllLines(BrowserLog).Select(l => l.Substring(BrowserDir.Length + 1)).ToArray() : new string[0];
            Ui.WaitFor(() => opened().Length >= pages.Length, "the system browser");
            Assert.Equal(pages.OrderBy(p => p), opened().OrderBy(p => p));
        }

        /// <summary>Starts the main window as Program.Main does; the sign-in window is answered by signIn.</summary>
        public static MainForm Start(Action<LoginForm> signIn)
        {
            MainForm.IsAccess = false;
            MainForm.IsOffline = false;
            CommonConst.IS_TRIAL = false;
            MainForm.ACCOUNT = MainForm.PASSWORD = MainForm.COSNUM = MainForm.STAFFID = MainForm.STAFFNAME = "";
            MainForm.CourseNumList.Clear();
            MainForm.CurriculumName = "";
            MainForm.CA = "1";
            Ui.OnDialog(signIn);
            MainForm main = new MainForm();
            main.Show();
            return main;
        }

        /// <summary>Signs in with the COS sample account and picks the series in the curriculum center if it opens.</summary>
        public static MainForm StartSignedIn(string series = "思维启蒙系列")
        {
            if (!File.Exists(Path.Combine(Dir, "Courses", "courses.json")))
            {
                ChooseSeries(series);
            }
            return Start(f => SignIn(f, "teacher", "teacher123"));
        }

        public static void SignIn(LoginForm form, string account, string password)
        {
            Ui.Field<TextBox>(form, "txtAccount").Text = account;
            Ui.Field<TextBox>(form, "txtPassword").Text = password;
            ((Button)form.AcceptButton).PerformClick();
        }

        public static void ChooseSeries(string series)
        {
            Ui.OnDialog<CurriculumCenterForm>(f =>
            {
                ListBox list = Ui.All<ListBox>(f).First();
                Ui.WaitFor(() => list.Items.Count > 0, "the series list");
                list.SelectedItem = list.Items.Cast<object>().First(i => list.GetItemText(i) == series);
                ((Button)f.AcceptButton).PerformClick();
            });
        }

        public static void Press(Control form, string text)
        {
            Ui.All<Button>(form).First(b => b.Text == text).PerformClick();
        }

        /// <summary>
        /// The program has ended: its main window is gone. Application.Exit() also posts a quit message to this
        /// thread, which may come a little later; it is taken here, not by the next test's first dialog.
        /// </summary>
        public static void Exited(MainForm main)
        {
            Ui.WaitFor(() => main.IsDisposed, "the program to end");
            Ui.Pump(500);
            MainForm.notifyIcon.Dispose();
        }

        public static void Close(MainForm main)
        {
            // a page's loading box closes when the page ends loading, which a closed window no longer hears
            Ui.WaitFor(() => !Application.OpenForms.OfType<LoadingProgress>().Any(f => f.Visible), "the pages to load");
            MainForm.notifyIcon.Dispose();
            main.Dispose();
        }
    }
}
