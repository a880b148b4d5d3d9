/*
 * Runs ZipBotCmd's Main in this process with command-line arguments and checks what it prints, the
 * files it writes, the trial uses in the registry and the exit code. Each test gets its own folder
 * and a fresh trial from TrialTest.
 */
using System;
using System.IO;
using System.Reflection;
using Xunit;
using ZipBotDll;

public class ZipBotCmdTests : TrialTest
{
    // Calls ZipBotCmd's Main and returns what it printed.
    static string Run(params string[] args)
    {
        StringWriter output = new StringWriter();
        TextWriter console = Console.Out;
        Console.SetOut(output);
        try
        {
            // Main receives the arguments as one string array, wrapped in the object array that
            // Invoke takes.
            Assembly.Load("ZipBotCmd").EntryPoint.Invoke(null, new object[] { args });
        }
        finally
        {
            Console.SetOut(console);
        }
        return output.ToString();
    }

    [Fact]
    public void CompressThenDecompressGivesBackTheSameFiles()
    {
        string data = MakeFolder("data");
        string zips = Directory.CreateDirectory(Path.Combine(dir, "zips")).FullName;
        string back = Directory.CreateDirectory(Path.Combine(dir, "back")).FullName;
        Run("-c", "-s", data, "-e", zips);
        Run("-d", "-s", Path.Combine(zips, "data.zip"), "-e", back);
        AssertSameFiles(data, Path.Combine(back, "data"));
    }

    [Fact]
    public void AMissingDestinationPrintsItsErrorAndWritesNothing()
    {
        string data = MakeFolder("data");
        Assert.Contains("Error: Destination directory does not exist.", Run("-c", "-s", data, "-e", Path.Combine(dir, "missing")));
        // Only the source folder is left in dir, so no zip was made.
        Assert.Equal(new[] { data }, Directory.GetFileSystemEntries(dir));
        // A new ZipBotLib reads the count from the registry, so 10 shows that the refused run took
        // no use.
        Assert.Equal(10, new ZipBotLib().uses);
    }

    [Fact]
    public void AFailedDecompressionPrintsItsErrorAndExitsWithOne()
    {
        string bad = Path.Combine(dir, "bad.zip");
        File.WriteAllText(bad, "not a zip");
        Assert.Contains("Error encountered during decompression operation.", Run("-d", "-s", bad, "-e", dir));
        Assert.Equal(1, Environment.ExitCode);
        // Reset so that later tests do not see this failure's exit code.
        Environment.ExitCode = 0;
    }

    [Fact]
    public void GiveMeAKeyWritesItsFileAndLeavesTheTrial()
    {
        Directory.SetCurrentDirectory(dir);
        Run("-givemeakey");
        string[] lines = File.ReadAllLines(Path.Combine(dir, "givemeakey.txt"));
        Assert.Equal("========", lines[0]);
        Assert.NotEmpty(Convert.FromBase64String(lines[1]));
        Assert.Equal("========", lines[2]);
        // The trial stays on after the key file is written.
        Assert.True(new ZipBotLib().trial);
    }
}
