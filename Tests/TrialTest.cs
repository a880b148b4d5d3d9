using System;
using System.IO;
using Microsoft.Win32;
using SellerStore;

/// <summary>
/// Each test starts a fresh trial with the store unpaid, in a folder of its own that goes when it ends.
/// </summary>
public abstract class TrialTest : IDisposable
{
    protected readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

    protected TrialTest()
    {
        using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\WELVEVEL\ZipBot"))
            key.DeleteValue("Uses", false);
    }

    public void Dispose()
    {
        Store.paid = false;
        Directory.Delete(dir, true);
    }

    /// <summary>
    /// A folder of a few files and a subfolder.
    /// </summary>
    protected string MakeFolder(string name)
    {
        string folder = Path.Combine(dir, name);
        Directory.CreateDirectory(Path.Combine(folder, "sub"));
        File.WriteAllText(Path.Combine(folder, "a.txt"), "hello");
        File.WriteAllBytes(Path.Combine(folder, "b.bin"), new byte[] { 0, 1, 2, 255 });
        File.WriteAllText(Path.Combine(folder, "sub", "c.txt"), "nested");
        return folder;
    }

    /// <summary>
    /// Checks that copy holds the same files as folder.
    /// </summary>
    protected static void AssertSameFiles(string folder, string copy)
    {
        string[] files = Directory.GetFiles(folder, "*", SearchOption.AllDirectories);
        Xunit.Assert.Equal(files.Length, Directory.GetFiles(copy, "*", SearchOption.AllDirectories).Length);
        foreach (string file in files)
            Xunit.Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(copy + file.Substring(folder.Length)));
    }
}
