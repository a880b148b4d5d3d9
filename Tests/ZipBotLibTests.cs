/*
 * Calls ZipBotLib directly to check the trial count it keeps in the registry, the events of a run,
 * and the purchase. Each test starts with the store unpaid and no count stored, so a new instance
 * reads 10 uses.
 */
using System.IO;
using System.Threading;
using SellerStore;
using Xunit;
using ZipBotDll;

public class ZipBotLibTests : TrialTest
{
    [Fact]
    public void ARunTakesOneUseAcrossInstancesAndNoneLeftRefusesToWrite()
    {
        string data = MakeFolder("data");
        string zip = Path.Combine(dir, "data.zip");
        ZipBotLib first = new ZipBotLib();
        Assert.Equal(10, first.uses);
        Assert.Equal(0, first.Compress(new[] { data }));
        // A second instance reads the count that the first left, so uses are shared through the
        // registry.
        ZipBotLib lib = new ZipBotLib();
        Assert.Equal(9, lib.uses);
        // Nine more runs take the count from 9 down to 0.
        for (int left = 8; left >= 0; left--)
        {
            Assert.Equal(0, lib.DeCompress(new[] { zip }));
            Assert.Equal(left, lib.uses);
        }

        lib.replaceDir = Directory.CreateDirectory(Path.Combine(dir, "out")).FullName;
        Assert.Equal(-1, lib.Compress(new[] { data }));
        Assert.Equal(-1, lib.DeCompress(new[] { zip }));
        // The refused runs wrote nothing into out.
        Assert.Empty(Directory.GetFileSystemEntries(lib.replaceDir));
    }

    [Fact]
    public void ARunRaisesStartAStepPerEntryAndEndEvenWhenItFails()
    {
        // As in the console: no message loop, so the events come on the working thread.
        SynchronizationContext.SetSynchronizationContext(null);
        ZipBotLib lib = new ZipBotLib();
        int max = -1, steps = 0, end = 1;
        lib.OnCompStart += (sender, e) => max = e.max;
        lib.OnCompIncrement += (sender, e) => steps++;
        lib.OnCompEnd += (sender, e) => end = e;
        Assert.Equal(0, lib.Compress(new[] { MakeFolder("data") }));
        // The folder's entries are a.txt, b.bin, sub and sub/c.txt, so there are 4, with
        // directories counted too.
        Assert.Equal(4, max);
        Assert.Equal(max, steps);
        Assert.Equal(0, end);

        string notAZip = Path.Combine(dir, "data", "a.txt");
        lib.OnDcompEnd += (sender, e) => end = e;
        // a.txt is not a zip, so opening it fails and the end event still reports -1.
        Assert.Equal(-1, lib.DeCompress(new[] { notAZip }));
        Assert.Equal(-1, end);
    }

    [Fact]
    public void OnlyAPaidPurchaseEndsTheTrial()
    {
        ZipBotLib lib = new ZipBotLib();
        bool over = false;
        lib.OnTrialOver += () => over = true;
        Assert.False(lib.Purchase());
        Assert.True(lib.trial);
        Assert.False(over);

        Store.paid = true;
        Assert.True(lib.Purchase());
        Assert.False(lib.trial);
        Assert.True(over);
    }
}
