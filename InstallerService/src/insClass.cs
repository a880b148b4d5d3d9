/*
 * Installer that registers and unregisters a shell-extension library with regasm and cleans up the
 * per-user .zip association keys. After install, RegisterGAC runs regasm on shellextenddll.dll
 * beside this assembly and waits for it. It then saves that folder as Install_Dir under the
 * current user's Software key and tells the shell that associations changed. Before uninstall,
 * UnregisterGAC reads Install_Dir back to find the library, so it depends on the value the install
 * step stored. After uninstall, a handler deletes the HKCU class keys and resets two .zip
 * settings, each in its own try block.
 */
using System;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using Microsoft.Win32;
using System.Runtime.InteropServices;


namespace InstallerService
{
    [RunInstaller(true)]
    public class insClass : System.Configuration.Install.Installer
    {
        [DllImport("Shell32.dll")]
        static extern void SHChangeNotify(int wEventId, uint uFlags, IntPtr dwItem1, IntPtr dwItem2);

        const int SHCNE_ASSOCCHANGED = 0x08000000; // Refresh icons

        private System.ComponentModel.Container components = null;

        public insClass()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Hooks the three handlers; the installer base class raises AfterInstall after installing,
        /// and BeforeUninstall then AfterUninstall around uninstalling.
        /// </summary>
        private void InitializeComponent()
        {
            this.AfterUninstall += new System.Configuration.Install.InstallEventHandler(this.Installer_AfterUninstall);
            this.AfterInstall += new System.Configuration.Install.InstallEventHandler(this.Installer_AfterInstall);
            this.BeforeUninstall += new System.Configuration.Install.InstallEventHandler(this.insClass_BeforeUninstall);
        }

        /// <summary>
        /// Runs before files are removed, so the library regasm needs is still on disk.
        /// </summary>
        private void insClass_BeforeUninstall(object sender, InstallEventArgs e)
        {
            // here we have to clean GAC
            UnregisterGAC();
        }

        /// <summary>
        /// Any failure, from a missing registry key to a failed launch, lands in the empty catch,
        /// so uninstall goes on regardless.
        /// </summary>
        private void UnregisterGAC()
        {
            try
            {
                string DotNetRootDir = System.Runtime.InteropServices.RuntimeEnvironment.GetRuntimeDirectory();
                string RegAsm = System.IO.Path.Combine(DotNetRootDir, "regasm.exe");
                // Lower-cases the whole path, then points a 32-bit Framework folder at the 64-bit
                // one, so the 64-bit regasm registers the library.
                RegAsm = RegAsm.ToLower().Replace(@"\framework\", @"\framework64\");


                Microsoft.Win32.RegistryKey Registry_key = null;

                // When this key is absent, OpenSubKey returns null, the GetValue call throws, and
                // the catch skips regasm and the icon refresh.
                Registry_key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\WELVEVEL\ZipBot", true);


                string Install_Dir = (string)Registry_key.GetValue("Install_Dir");
                string TargetDllCom = System.IO.Path.Combine(Install_Dir, "shellextenddll.dll");


                // calls regasm to uninstall the shellextenddll.dll from GAC

                SpawnProcessResult RegAsmResult = SpawnProcess.runProgram(RegAsm, " \"" + TargetDllCom + "\" /unregister ", DotNetRootDir, false);
                // Waits for regasm, so the library is still there while it unregisters, and the icons refresh after it.
                if (RegAsmResult.proc != null)
                {
                    RegAsmResult.proc.WaitForExit();
                    RegAsmResult.proc.Close();
                }


                // Refresh icons
                SHChangeNotify(SHCNE_ASSOCCHANGED, 0, IntPtr.Zero, IntPtr.Zero);

            }
            catch (System.Exception)
            { }

        }
        /// <summary>
        /// Every step runs in order inside one try, so a throw during the regasm launch leaves
        /// Install_Dir unsaved, and the uninstall step then has no folder to read.
        /// </summary>
        private void RegisterGAC()

        {
            try
            {
                // get the path of the Framework dir

                string DotNetRootDir = System.Runtime.InteropServices.RuntimeEnvironment.GetRuntimeDirectory();
                string RegAsm = System.IO.Path.Combine(DotNetRootDir, "regasm.exe");
                // Example: ...\Framework\vX\regasm.exe becomes ...\framework64\vx\regasm.exe; a
                // path with no \framework\ segment is only lower-cased.
                RegAsm = RegAsm.ToLower().Replace(@"\framework\", @"\framework64\");

                // obtain the path where install the ShellextendDLL
                // Mono's installutil hands the installer no Context: this assembly's folder is then the install folder.
                string Install_dir = System.IO.Path.GetDirectoryName(Context != null ? Context.Parameters["AssemblyPath"] : GetType().Assembly.Location);
                string TargetDllCom = System.IO.Path.Combine(Install_dir, "shellextenddll.dll");


                // calls regasm to register the shellextenddll.dll in GAC

                SpawnProcessResult RegAsmResult = SpawnProcess.runProgram(RegAsm, "\"" + TargetDllCom + "\"", DotNetRootDir, false);
                // A null proc, the result class's default, skips the wait; otherwise the registry
                // write and refresh happen only after regasm exits.
                if (RegAsmResult.proc != null)
                {
                    RegAsmResult.proc.WaitForExit();
                    RegAsmResult.proc.Close();
                }

                // save install path in registry
                Microsoft.Win32.RegistryKey Registry_key = null;
                // CreateSubKey opens the key or creates it, so both a first install and a
                // reinstall reach SetValue.
                Registry_key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\WELVEVEL\ZipBot");

                Registry_key.SetValue("Install_Dir", Install_dir);

                // Refresh icons
                SHChangeNotify(SHCNE_ASSOCCHANGED, 0, IntPtr.Zero, IntPtr.Zero);

            }
            catch (System.Exception)
            {
            }

        }

        private void Installer_AfterInstall(object sender, InstallEventArgs e)
        {
            RegisterGAC();
        }

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }



        /* This handler clean registry changes made when install */
        private void Installer_AfterUninstall(object sender, InstallEventArgs e)
        {
            Microsoft.Win32.RegistryKey Registry_key = null;

            // Opened writable because subkeys are deleted under it; when it is missing, both
            // deletions are skipped.
            Registry_key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Classes", true);
            if (Registry_key != null)
            {
                try
                {
                    // DeleteSubKeyTree throws on a missing key, so existence is checked first;
                    // separate try blocks let ZipBot_File be removed even if .zip fails.
                    if (Registry_key.OpenSubKey(".zip") != null)
                    {
                        Registry_key.DeleteSubKeyTree(".zip");
                    }
                }
                catch { }
                try
                {
                    if (Registry_key.OpenSubKey("ZipBot_File") != null)
                    {
                        Registry_key.DeleteSubKeyTree("ZipBot_File");
                    }
                }
                catch { }
            }
            try
            {
                // If this key is missing, SetValue on null throws and the catch moves on; the
                // empty name sets the key's default value to the listed CLSID.
                Registry_key = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey("SystemFileAssociations\\.zip\\CLSID", true);
                Registry_key.SetValue("", "{E88DCCE0-B7B3-11d1-A9F0-00AA0060FA31}");

            }
            catch { }
            try
            {
                // Sets the per-user .zip choice to Progid Explorer; a missing UserChoice key is
                // passed over through the catch.
                Registry_key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Explorer\FileExts\.zip\UserChoice"
                    , true);

                Registry_key.SetValue("Progid", "Explorer");
            }
            catch { }

            try
            {
                // Refresh icons
                SHChangeNotify(SHCNE_ASSOCCHANGED, 0, IntPtr.Zero, IntPtr.Zero);

            }
            catch (System.Exception)
            {
            }
        }

    }
}
