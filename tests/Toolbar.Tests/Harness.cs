/*
 * Shared test helpers. Site starts a Python process that serves on a free port and makes it the
 * process-wide default web proxy, so the toolbar's requests to the site host reach that process.
 * Browser builds the host window in a fresh settings folder, chosen through the XDG variables, and
 * pumps the message loop so posted DocumentComplete callbacks run before assertions. Messages
 * closes message boxes and collects their texts. Parallel runs are turned off because environment
 * variables and DefaultWebProxy are global to the process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Toolbar.Tests
{
    // The site stand-in on a free port, reached as the toolbar's proxy.
    public class Site : IDisposable
    {
        /// <summary>
        /// Found by walking up from the test binaries' folder until one holds stubs/site.py.
        /// </summary>
        public static readonly string Root = FindRoot(AppDomain.CurrentDomain.BaseDirectory);
        readonly Process process;

        public Site() : this(null) { }

        internal Site(string dataDir)
        {
            // Port 0 and the optional data folder go on the command line; a null dataDir
            // concatenates as nothing, leaving just "... 0 ".
            process = Process.Start(new ProcessStartInfo("python3", "\"" + Path.Combine(Root, "stubs", "site.py") + "\" 0 " + dataDir)
            { UseShellExecute = false, RedirectStandardOutput = true });
            // Blocks until the script's first output line, which must be the port as a decimal
            // integer, or int.Parse throws.
            Port = int.Parse(process.StandardOutput.ReadLine());
            Use();
        }

        public int Port { get; private set; }

        public void Use()
        {
            // Every WebRequest and WebClient without a proxy of its own now goes to this process,
            // Get below included; tests that point the proxy elsewhere rely on the next Use to
            // restore it.
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", Port);
        }

        public string Get(string url)
        {
            using (WebClient client = new WebClient())
                return client.DownloadString(url);
        }

        public void Dispose()
        {
            // The process is killed, not asked to stop.
            process.Kill();
        }

        static string FindRoot(string dir)
        {
            // TrimEnd makes "/a/b/" give "/a" rather than "/a/b", so each call moves up one
            // folder.
            return File.Exists(Path.Combine(dir, "stubs", "site.py")) ? dir : FindRoot(Path.GetDirectoryName(dir.TrimEnd('/')));
        }
    }

    // The host's window, with the toolbar as the host joins it, in a fresh settings folder.
    public static class Browser
    {
        public static Host.BrowserWindow Open(string home = null)
        {
            home = home ?? NewHome();
            // The variables are set before the window exists, so the toolbar it creates reads and
            // writes settings under this home; passing the same home again reuses what the last
            // window saved.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(home, "config"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(home, "data"));
            Host.BrowserWindow window = new Host.BrowserWindow();
            window.Show();
            Go(window, "http://www.mivaro.example/");
            return window;
        }

        public static string NewHome()
        {
            // The "N" format gives 32 hex digits without hyphens, so each call yields a new, empty
            // folder.
            string home = Path.Combine(Path.GetTempPath(), "toolbar-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(home, "config"));
            Directory.CreateDirectory(Path.Combine(home, "data"));
            return home;
        }

        public static void Go(Host.BrowserWindow window, string url)
        {
            object none = null;
            window.Browser.Navigate(url, ref none, ref none, ref none, ref none);
            // Navigate only posts DocumentComplete to the UI synchronization context, so it fires
            // during this pump.
            Pump();
        }

        public static void Pump()
        {
            // Twenty DoEvents rounds with 10 ms sleeps give posted work about 200 ms; callers that
            // need longer call Pump again.
            for (int i = 0; i < 20; i++)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
        }

        public static T Item<T>(ToolStripItemCollection items, string name) where T : ToolStripItem
        {
            // First throws if no item has the name; the cast throws if the item is of another
            // type.
            return (T)items.Cast<ToolStripItem>().First(item => item.Name == name);
        }

        public static ToolStrip Strip(Host.BrowserWindow window)
        {
            // Assumes the toolbar's first child control is its ToolStrip.
            return (ToolStrip)window.Band.Controls[0];
        }

        // Runs the action, closes each message box it shows and returns their texts.
        public static string[] Messages(Action action)
        {
            var texts = new System.Collections.Generic.List<string>();
            using (Timer timer = new Timer { Interval = 20 })
            {
                // The timer ticks on the UI thread, so it still fires inside a message box's own
                // modal loop, closing the box and letting action return.
                timer.Tick += delegate
                {
                    foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToArray())
                    {
                        // Reads a private field of Mono's MessageBoxForm by reflection, which ties
                        // this helper to Mono's Windows Forms.
                        texts.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
                        box.Close();
                    }
                };
                timer.Start();
                action();
                // Pumping after action also catches boxes shown from posted work after action
                // returned.
                Pump();
            }
            return texts.ToArray();
        }
    }
}
