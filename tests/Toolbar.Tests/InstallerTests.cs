/*
 * Runs Mono's installutil as a child process on the built Toolbar.dll and reads the registry to
 * check what install writes, what uninstall removes, and that commit runs a matching earlier
 * edition's uninstaller. xUnit makes a new instance per test, so each test gets its own dir for
 * uninstaller scripts. Dispose deletes every key and value any of these tests may leave, and the
 * InstallState file, so the next install starts clean.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Win32;
using Xunit;

namespace Toolbar.Tests
{
    // Runs the framework's installutil on the built assembly, as a user does, and reads Mono's registry back.
    public class InstallerTests : IDisposable
    {
        const string Clsid = "{4d02e7e6-5930-4b51-b9b0-9f21b3789400}";
        const string Uninstall = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";
        const string IEToolbar = @"SOFTWARE\Microsoft\Internet Explorer\Toolbar";
        /// <summary>
        /// The helper key sits under the shell's browser helper list, named by the same CLSID.
        /// </summary>
        const string Helper = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\Browser Helper Objects\" + Clsid;
        /// <summary>
        /// Located through a type in the toolbar assembly; InstallUtil runs in that folder.
        /// </summary>
        static readonly string Built = typeof(MivaroToolbar).Assembly.Location;
        readonly string dir = Browser.NewHome();

        [Fact]
        public void InstallRegistersTheToolbarWithTheShell()
        {
            InstallUtil();
            // Both class roots get the same checks; a missing key makes GetValue throw rather than
            // fail an assertion.
            foreach (RegistryKey key in new[] { Registry.ClassesRoot.OpenSubKey(@"CLSID\" + Clsid), Registry.LocalMachine.OpenSubKey(@"Software\Classes\CLSID\" + Clsid) })
            {
                // The default value, MenuText and HelpText are all expected to carry the toolbar's
                // name.
                Assert.Equal(new object[] { "Mivaro Toolbar", "Mivaro Toolbar", "Mivaro Toolbar" }, new[] { key.GetValue(null), key.GetValue("MenuText"), key.GetValue("HelpText") });
                RegistryKey server = key.OpenSubKey("InprocServer32");
                Assert.Equal("Toolbar.MivaroToolbar", server.GetValue("Class"));
                // The full name, read from the built file, includes version, culture and public
                // key token.
                Assert.Equal(AssemblyName.GetAssemblyName(Built).FullName, server.GetValue("Assembly"));
                // Category names are lower-cased and sorted first, so the case and order the
                // installer writes them in don't matter.
                Assert.Equal(new[] { "{00021492-0000-0000-c000-000000000046}", "{00021494-0000-0000-c000-000000000046}" },
                    key.OpenSubKey("Implemented Categories").GetSubKeyNames().Select(name => name.ToLower()).OrderBy(name => name));
            }
            Assert.Equal("Mivaro Toolbar", Registry.LocalMachine.OpenSubKey(IEToolbar).GetValue(Clsid));
            // Expects the integer 1, not a string.
            Assert.Equal(1, Registry.LocalMachine.OpenSubKey(Helper).GetValue("Barre de confiance"));
        }

        [Fact]
        public void CommitRunsThePreviousEditionsUninstaller()
        {
            // Two fake editions: only the one whose display name is exactly "Barre de Confiance"
            // is expected to run, not one whose name merely starts with it.
            Previous("BarreTest", "Barre de Confiance");
            Previous("OtherTest", "Barre de Confiance Banque Exemple");
            InstallUtil();
            string ran = Path.Combine(dir, "BarreTest.ran");
            // The uninstaller may run without being waited for, so this polls up to 50 × 100 ms,
            // five seconds, for its output.
            for (int i = 0; i < 50 && !File.Exists(ran); i++)
                System.Threading.Thread.Sleep(100);
            // The script echoes its arguments, so "-u" shows the arguments in UninstallString were
            // passed along.
            Assert.Equal("-u", File.ReadAllText(ran).Trim());
            Assert.False(File.Exists(Path.Combine(dir, "OtherTest.ran")));
        }

        [Fact]
        public void UninstallRemovesTheRegistration()
        {
            InstallUtil();
            InstallUtil("/u");
            Assert.Null(Registry.ClassesRoot.OpenSubKey(@"CLSID\" + Clsid));
            Assert.Null(Registry.LocalMachine.OpenSubKey(@"Software\Classes\CLSID\" + Clsid));
            // The toolbar list key itself stays; only this CLSID's value is expected to go.
            Assert.Null(Registry.LocalMachine.OpenSubKey(IEToolbar).GetValue(Clsid));
            Assert.Null(Registry.LocalMachine.OpenSubKey(Helper));
        }

        public void Dispose()
        {
            // Passing false skips missing keys, so cleanup works whichever test ran and however
            // far it got.
            Registry.ClassesRoot.DeleteSubKeyTree(@"CLSID\" + Clsid, false);
            Registry.LocalMachine.DeleteSubKeyTree(@"Software\Classes\CLSID\" + Clsid, false);
            Registry.LocalMachine.DeleteSubKeyTree(Helper, false);
            Registry.LocalMachine.DeleteSubKeyTree(Uninstall + "BarreTest", false);
            Registry.LocalMachine.DeleteSubKeyTree(Uninstall + "OtherTest", false);
            // CreateSubKey opens or creates the key, so DeleteValue always has one; a missing
            // value is ignored.
            using (RegistryKey toolbars = Registry.LocalMachine.CreateSubKey(IEToolbar))
                toolbars.DeleteValue(Clsid, false);
            // installutil keeps its state in Toolbar.InstallState beside the assembly; removing it
            // lets the next test install afresh.
            File.Delete(Path.ChangeExtension(Built, "InstallState"));
        }

        // An installed edition whose uninstaller records its arguments.
        void Previous(string name, string displayName)
        {
            string script = Path.Combine(dir, name + ".sh");
            // The script writes "$@" to name.ran in dir.
            File.WriteAllText(script, "#!/bin/sh\necho \"$@\" > \"" + Path.Combine(dir, name + ".ran") + "\"\n");
            // Waiting for chmod makes the script executable before installutil can look for it.
            Process.Start("chmod", "+x \"" + script + "\"").WaitForExit();
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Uninstall + name))
            {
                key.SetValue("DisplayName", displayName);
                key.SetValue("UninstallString", "\"" + script + "\" -u");
                // Flushed so the separate installutil process can see the new key.
                key.Flush();
            }
        }

        static void InstallUtil(string option = "")
        {
            // An empty option leaves a double space, which the argument split ignores; "/u" gives
            // ".../installutil.exe /u Toolbar.dll".
            using (Process run = Process.Start(new ProcessStartInfo("mono", "/usr/lib/mono/4.5/installutil.exe " + option + " Toolbar.dll")
            { WorkingDirectory = Path.GetDirectoryName(Built), UseShellExecute = false, RedirectStandardOutput = true }))
            {
                // Draining standard output before WaitForExit keeps a full pipe from stalling the
                // child.
                run.StandardOutput.ReadToEnd();
                run.WaitForExit();
                Assert.Equal(0, run.ExitCode);
            }
        }
    }
}
