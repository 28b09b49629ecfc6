/*
 * Registers the toolbar type as an in-process COM class and browser helper object in the machine
 * registry during install, and removes those entries after uninstall. Register and Unregister both
 * derive key names from the type's GUID and read the style from its BandObjectAttribute, so both
 * remove what the other added. After commit, the uninstall list is scanned for an entry named
 * "Barre de Confiance", and its uninstaller is launched elevated. Errors from that scan and from
 * Unregister are swallowed, while errors from Register propagate.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using Microsoft.Win32;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;

namespace PRIVERIO.SD.Toolbar
{
    using Toolbar = global::Toolbar.MivaroToolbar;

    [RunInstaller(true)]
    public class ToolbarInstaller : Installer
    {

        /// <summary>
        /// Register runs after base.Install and outside any try, so a registry failure propagates
        /// out of Install.
        /// </summary>
        public override void Install(System.Collections.IDictionary stateSaver)
        {
            base.Install(stateSaver);
            Register(typeof(Toolbar));
        }

        /// <summary>
        /// Runs only once the new install has been committed. Any exception from the scan, such as
        /// a malformed UninstallString, ends it silently.
        /// </summary>
        protected override void OnCommitted(System.Collections.IDictionary savedState)
        {
            base.OnCommitted(savedState);
            try
            {
                UninstallPreviousVersion();
            }
            catch
            {
                // Dans le cas ou la version précédente a été uninstallé à la main.
            }
        }


        /// <summary>
        /// Exceptions from Unregister are swallowed so uninstall completes even when some keys are
        /// already gone.
        /// </summary>
        protected override void OnAfterUninstall(System.Collections.IDictionary savedState)
        {
            base.OnAfterUninstall(savedState);
            try
            {
                Unregister(typeof(Toolbar));
            }
            catch
            {
                // Dans le cas ou la nouvelle version a été uninstallé à la main.
            }
        }

        /// <summary>
        /// Desinstalle automatiquement l'ancienne version.
        /// </summary>
        private void UninstallPreviousVersion()
        {
            string registryKey = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall";

            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(registryKey))
            {
                // Each subkey is one product's uninstall entry. An exception on any entry stops
                // the scan of the remaining entries.
                foreach (string subkeyName in key.GetSubKeyNames())
                {
                    RegistryKey subkey = key.OpenSubKey(subkeyName);
                    try
                    {
                        object displayName = subkey.GetValue("DisplayName");
                        // Starting from an empty string means entries without a DisplayName never
                        // match below.
                        string strValue = "";

                        if (displayName != null)
                        {
                            strValue = displayName.ToString();
                        }

                        // The comparison is exact and case-sensitive, and every entry with this
                        // display name is handled.
                        if (strValue.Equals("Barre de Confiance"))
                        {
                            object uninstallstring = subkey.GetValue("UninstallString");

                            if (uninstallstring != null)
                            {
                                String uninstallCommand = uninstallstring.ToString();
                                // Drops the first character and the last four, so "C:\x\setup.exe"
                                // -u gives C:\x\setup.exe. Strings shorter than five characters
                                // throw.
                                String uninstallerPath = uninstallCommand.Substring(1, uninstallCommand.Length - 5);
                                FileInfo uninstaller = new FileInfo(uninstallerPath);

                                if (uninstaller.Exists)
                                {
                                    ProcessStartInfo psi = new ProcessStartInfo();
                                    psi.CreateNoWindow = true;
                                    // UseShellExecute must be true for the runas verb to request
                                    // elevation. Process.Start does not wait, so the old
                                    // uninstaller runs alongside the rest of commit.
                                    psi.UseShellExecute = true;

                                    psi.Verb = "runas";
                                    psi.FileName = uninstallerPath;
                                    psi.WindowStyle = ProcessWindowStyle.Hidden;
                                    psi.Arguments = "-u"; // Paramètres passés à l'installer
                                    Process.Start(psi);
                                }
                            }
                        }
                    }
                    finally
                    {
                        // Disposing in finally releases each opened entry even when reading it
                        // throws.
                        if (subkey != null) subkey.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// SPECIFIC REGISTRY ENTRIES REQUIRED BY THE SHELL
        /// </summary>
        /// <param name="t"></param>
        private void Register(Type t)
        {
            // CLASSES ROOT (HKEY_CLASSES_ROOT)
            string guid = t.GUID.ToString("B");
            // The same CLSID tree is written twice, through HKEY_CLASSES_ROOT and directly under
            // HKLM Software\Classes, and Unregister deletes both.
            RegistryKey kck = Registry.ClassesRoot.CreateSubKey(@"CLSID\" + guid);
            RegistryKey kcu = Registry.LocalMachine.CreateSubKey(@"Software\Classes\CLSID\" + guid);
            RegistryKey kick = kck.CreateSubKey(@"Implemented Categories");
            RegistryKey kicu = kcu.CreateSubKey(@"Implemented Categories");
            RegistryKey kckis = kck.CreateSubKey("InprocServer32");
            RegistryKey kcuis = kcu.CreateSubKey("InprocServer32");

            // DEFAULTS
            object[] attributes = t.GetCustomAttributes(typeof(BandObjectsLib.BandObjectAttribute), false);
            // Name and help text fall back to the type's name. Style stays 0 unless exactly one
            // attribute is present, and a zero style adds no category keys and no Internet
            // Explorer toolbar value.
            string name = t.Name;
            string helptext = t.Name;
            BandObjectsLib.BandObjectStyle style = 0;
            if (attributes.Length == 1)
            {
                if (((BandObjectsLib.BandObjectAttribute)attributes[0]).Name != null)
                    name = ((BandObjectsLib.BandObjectAttribute)attributes[0]).Name;
                if (((BandObjectsLib.BandObjectAttribute)attributes[0]).HelpText != null)
                    helptext = ((BandObjectsLib.BandObjectAttribute)attributes[0]).HelpText;
                style = ((BandObjectsLib.BandObjectAttribute)attributes[0]).Style;
            }
            kck.SetValue(null, name);
            kck.SetValue("MenuText", name);
            kck.SetValue("HelpText", helptext);
            kcu.SetValue(null, name);
            kcu.SetValue("MenuText", name);
            kcu.SetValue("HelpText", helptext);
            // With mscoree.dll as the in-process server, the .NET runtime loads the class named by
            // Class from the Assembly value, using RuntimeVersion to pick the runtime.
            kckis.SetValue(null, "mscoree.dll");
            kckis.SetValue("ThreadingModel", "Both");
            kckis.SetValue("Class", t.FullName);
            kckis.SetValue("Assembly", Constants.Assembly);
            kckis.SetValue("RuntimeVersion", "v2.0.50727");
            kcuis.SetValue(null, "mscoree.dll");
            kcuis.SetValue("ThreadingModel", "Both");
            kcuis.SetValue("Class", t.FullName);
            kcuis.SetValue("Assembly", Constants.Assembly);
            kcuis.SetValue("RuntimeVersion", "v2.0.50727");

            // Each style flag is tested separately, so a combined style registers every matching
            // category key under both trees.
            if ((style & BandObjectsLib.BandObjectStyle.Vertical) != 0)
            {
                kick.CreateSubKey(@"{00021493-0000-0000-C000-000000000046}");
                kicu.CreateSubKey(@"{00021493-0000-0000-C000-000000000046}");
            }
            if ((style & BandObjectsLib.BandObjectStyle.Horizontal) != 0)
            {
                kick.CreateSubKey(@"{00021494-0000-0000-C000-000000000046}");
                kicu.CreateSubKey(@"{00021494-0000-0000-C000-000000000046}");
            }
            if ((style & BandObjectsLib.BandObjectStyle.TaskbarToolBar) != 0)
            {
                kick.CreateSubKey(@"{00021492-0000-0000-C000-000000000046}");
                kicu.CreateSubKey(@"{00021492-0000-0000-C000-000000000046}");
            }
            // Only the ExplorerToolbar flag lists the GUID under the Internet Explorer toolbar
            // key, with the display name as its data.
            if ((style & BandObjectsLib.BandObjectStyle.ExplorerToolbar) != 0)
            {
                RegistryKey kh = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Internet Explorer\Toolbar");
                kh.SetValue(guid, name);
            }

            // HKEY_LOCAL_MACHINE/SOFTWARE/MICROSOFT/WINDOWS/CURRENTVERSION/EXPLORER/BROWSER HELPER OBJECTS/{CLSID}
            RegistryKey khk = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\Browser Helper Objects\" + guid);
            // This helper-object key is written whatever the style.
            khk.SetValue("Barre de confiance", 1, RegistryValueKind.DWord);

        }

        /// <summary>
        /// REMOVE ALL THE REGISTRY ENTRIES REQUIRED BY THE SHELL
        /// </summary>
        /// <param name="t"></param>
        private void Unregister(Type t)
        {
            // The braced "B" format must match Register so the same key names are found.
            string guid = t.GUID.ToString("B");

            // TOOLBAR
            object[] attributes = t.GetCustomAttributes(typeof(BandObjectsLib.BandObjectAttribute), false);
            BandObjectsLib.BandObjectStyle style = 0;
            if (attributes.Length == 1)
                style = ((BandObjectsLib.BandObjectAttribute)attributes[0]).Style;
            // Reads the style the same way Register does. DeleteValue with false does not throw
            // when the value is absent.
            if ((style & BandObjectsLib.BandObjectStyle.ExplorerToolbar) != 0)
            {
                RegistryKey kh = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Internet Explorer\Toolbar");
                kh.DeleteValue(guid, false);
            }

            // BROWSER HELPER OBJECTS
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\Browser Helper Objects\" + guid, false);

            // CLASSES ROOT
            RegistryKey kck = Registry.ClassesRoot.CreateSubKey(@"CLSID");
            // The browser helper key is removed before this point. Here, DeleteSubKeyTree throws
            // if the GUID key is missing, which skips the HKLM deletion below.
            kck.DeleteSubKeyTree(guid);
            RegistryKey kcu = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Classes\CLSID");
            kcu.DeleteSubKeyTree(guid);
        }
    }
}
