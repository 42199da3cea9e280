using System.Runtime.Versioning;
using ZalriTix.Core;
using ZalriTix.Core.Models;
using ZalriTix.Core.Services;

namespace ZalriTix.Tests;

/// <summary>Starts scripts and the xdg-open stand-in: Unix only.</summary>
[UnsupportedOSPlatform("windows")]
public class LaunchTests
{
    private readonly LaunchService _launchService = new(new BrowserService());

    [Fact]
    public async Task Executable_StartsWithItsArgumentsAndWorkingDirectory_AndCountsEachLaunch()
    {
        using var files = new TestFiles();
        // Prints the working directory, then each argument on its own line. This shows that a
        // quoted argument reaches the process as one argument.
        var script = files.Write("tool.sh", "#!/bin/sh\nprintf '%s\\n' \"$PWD\" \"$@\" >> launched.txt\n");
        // Without the execute bit the script cannot be started directly.
        File.SetUnixFileMode(script, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        var workingDirectory = Directory.CreateDirectory(files.PathOf("work")).FullName;
        var software = new SoftwareConfig
        {
            Name = "Tool", ExecutablePath = script, Arguments = "one \"two words\"", WorkingDirectory = workingDirectory
        };

        // The process writes its output after LaunchAsync returns, so the lines are polled.
        await _launchService.LaunchAsync(software);
        Assert.Equal(1, software.LaunchCount);
        Assert.Equal([workingDirectory, "one", "two words"], await WaitForLines(Path.Combine(workingDirectory, "launched.txt"), 3));

        software.WorkingDirectory = "";
        await _launchService.LaunchAsync(software);
        Assert.Equal(2, software.LaunchCount);
        Assert.NotNull(software.LastLaunchTime);
        // With a blank working directory the process starts in the executable's folder.
        Assert.Equal([files.Root, "one", "two words"], await WaitForLines(files.PathOf("launched.txt"), 3));
    }

    [Fact]
    public async Task WebConfig_OpensItsUrlWithTheSystemHandler()
    {
        using var files = new TestFiles();
        var log = files.PathOf("opened.txt");
        Environment.SetEnvironmentVariable("XDG_OPEN_LOG", log);
        // Putting stubs first on PATH makes the stub xdg-open run, and it logs each URL to
        // XDG_OPEN_LOG.
        Environment.SetEnvironmentVariable("PATH", TestFiles.RepoPath("stubs") + ":" + Environment.GetEnvironmentVariable("PATH"));
        var software = new SoftwareConfig
        {
            Name = "Router", LaunchType = SoftwareLaunchType.WebConfig, ConfigWebUrl = " http://router.lan/setup?page=1 "
        };

        await _launchService.LaunchAsync(software);

        // The URL is trimmed before it is opened.
        Assert.Equal(["http://router.lan/setup?page=1"], await WaitForLines(log, 1));
        Assert.Equal(1, software.LaunchCount);
    }

    [Fact]
    public async Task Refusals_AreLocalizedFaults_AndCountNothing()
    {
        using var files = new TestFiles();
        var script = files.Write("tool.sh", "#!/bin/sh\n");
        var missingFolder = files.PathOf("missing");
        (SoftwareConfig Software, string Key, object?[] Args)[] cases =
        [
            (new SoftwareConfig { ExecutablePath = script, IsEnabled = false }, "Error.SoftwareDisabled", []),
            (new SoftwareConfig { LaunchType = SoftwareLaunchType.WebConfig, ConfigWebUrl = "ftp://host/" }, "Error.WebConfigNotConfigured", []),
            (new SoftwareConfig { ExecutablePath = " " }, "Error.ExecutableNotConfigured", []),
            (new SoftwareConfig { ExecutablePath = files.PathOf("none.sh") }, "Error.ExecutableNotFound", [files.PathOf("none.sh")]),
            (new SoftwareConfig { ExecutablePath = script, WorkingDirectory = missingFolder }, "Error.WorkingDirectoryNotFound", [missingFolder]),
        ];

        foreach (var (software, key, args) in cases)
        {
            var fault = await Assert.ThrowsAsync<LocalizedFaultException>(() => _launchService.LaunchAsync(software));
            Assert.Equal(key, fault.Key);
            Assert.Equal(args, fault.Args);
            // A refused launch never increments LaunchCount.
            Assert.Equal(0, software.LaunchCount);
        }

        // BrowserService refuses a URL without a scheme on its own.
        var invalid = await Assert.ThrowsAsync<LocalizedFaultException>(() => new BrowserService().OpenUrlAsync("router.lan"));
        Assert.Equal("Error.InvalidUrl", invalid.Key);
    }

    [Theory]
    [InlineData(" https://host/path ", true)]
    [InlineData("host/path", false)]
    [InlineData("ftp://host", false)]
    [InlineData(null, false)]
    public void IsValidHttpUrl_AcceptsAbsoluteHttpAndHttpsOnly(string? url, bool valid)
    {
        Assert.Equal(valid, LaunchService.IsValidHttpUrl(url));
    }

    private static async Task<string[]> WaitForLines(string path, int count)
    {
        // Polls at most 100 times, 100 ms apart (about 10 s). After that the file is read anyway,
        // so a timeout surfaces as a failed comparison.
        for (var i = 0; i < 100 && (!File.Exists(path) || File.ReadAllLines(path).Length < count); i++)
        {
            await Task.Delay(100);
        }

        return File.ReadAllLines(path);
    }
}
