/*
 * Checks the installer through installutil, and the process helpers directly, by their effects on
 * the registry and on running processes. Install must write the current folder as Install_Dir, and
 * uninstall must remove the .zip and ZipBot_File class keys. One process test starts a 30-second
 * sleep and ends it by pid; the other starts a path that does not exist.
 */
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using InstallerService;
using Microsoft.Win32;
using Xunit;

public class InstallerServiceTests
{
    // Runs Mono's installutil, the host that loads insClass, in this process so that it shares the test's registry.
    // It takes a leading '/' for an option, so the dll is named from its own folder.
    static void InstallUtil(params string[] args)
    {
        Directory.SetCurrentDirectory(Path.GetDirectoryName(typeof(insClass).Assembly.Location));
        string installUtil = Path.Combine(RuntimeEnvironment.GetRuntimeDirectory(), "installutil.exe");
        Assembly.LoadFrom(installUtil).EntryPoint.Invoke(null, new object[] { args });
    }

    [Fact]
    public void InstallRecordsTheFolderAndUninstallRemovesTheZipAssociation()
    {
        string dll = Path.GetFileName(typeof(insClass).Assembly.Location);
        InstallUtil(dll);
        using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\WELVEVEL\ZipBot"))
            Assert.Equal(Directory.GetCurrentDirectory(), key.GetValue("Install_Dir"));

        // The keys are made here so that uninstall has them to delete.
        Registry.CurrentUser.CreateSubKey(@"Software\Classes\.zip").Close();
        Registry.CurrentUser.CreateSubKey(@"Software\Classes\ZipBot_File\shell").Close();
        InstallUtil("/u", dll);
        using (RegistryKey classes = Registry.CurrentUser.OpenSubKey(@"Software\Classes"))
        {
            Assert.Null(classes.OpenSubKey(".zip"));
            Assert.Null(classes.OpenSubKey("ZipBot_File"));
        }
    }

    [Fact]
    public void RunProgram2StartsAProgramThatKillProcessByIdEnds()
    {
        SpawnProcessResult res = SpawnProcess.runProgram("sleep", "30", Path.GetTempPath(), false);
        Assert.True(res.pid > 0, res.info);
        Assert.False(res.proc.HasExited);
        SpawnProcess.KillProcessById(res.pid);
        // True only if the sleep ended within 5 seconds of the kill, long before its 30 seconds
        // were up.
        Assert.True(res.proc.WaitForExit(5000));
    }

    [Fact]
    public void RunProgram2OfAMissingProgramGivesMinusOneAndTheError()
    {
        SpawnProcessResult res = SpawnProcess.runProgram("/no/such/program", Path.GetTempPath());
        Assert.Equal(-1, res.pid);
        Assert.Contains("/no/such/program", res.info);
        // The info must say more than the path followed by two spaces and a newline.
        Assert.True(res.info.Length > "/no/such/program  \n".Length);
    }
}
