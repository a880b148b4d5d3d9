/*
 * Checks that BlackBox round-trips values and refuses others, and that RijndaelEnhanced decrypts
 * what it encrypted. Both BlackBox tests build it with generateVars(29, 41, 3); the refused value
 * 1189 is 29 × 41.
 */
using System;
using System.Text;
using EncryptionUtils;
using Xunit;

public class EncryptionUtilsTests
{
    [Fact]
    public void BlackBoxRoundTripsItsSizesAndRefusesOthers()
    {
        BlackBox box = new BlackBox();
        box.generateVars(29, 41, 3);
        Assert.Equal(187, box.d);
        byte[] v = BitConverter.GetBytes((ulong)1000);
        Assert.Equal(v, box.decode(box.encode(v)));
        Assert.Null(box.encode(new byte[3]));
    }

    [Fact]
    public void BlackBoxRefusesAValueAtOrAboveNAndReducesALargeBase()
    {
        BlackBox box = new BlackBox();
        box.generateVars(29, 41, 3);
        Assert.Null(box.encode(BitConverter.GetBytes((ushort)1189)));
        Assert.Equal(box.oldEncode((4294967296 + 5) % 1189), box.oldEncode(4294967296 + 5));
    }

    [Fact]
    public void RijndaelEnhancedRoundTripsWithTheKeyCommandsArguments()
    {
        // A key size of 64 is raised to 128 bits; the 16-character IV gives the 16 bytes a 128-bit
        // block needs.
        RijndaelEnhanced rijn = new RijndaelEnhanced("PASSPHRASE_PLACEHOLDER", "IV_PLACEHOLDER16", RijndaelEnhanced.MIN_ALLOWED_SALT_LEN, RijndaelEnhanced.MAX_ALLOWED_SALT_LEN, 64);
        byte[] x = Encoding.ASCII.GetBytes("V");
        byte[] encoded = rijn.encode(x);
        Assert.NotEqual(x, encoded);
        Assert.Equal(x, rijn.decode(encoded));
    }
}
