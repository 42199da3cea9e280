using ZalriTix.Core.Models;
using ZalriTix.Core.Services;

namespace ZalriTix.Tests;

public class RepositoryTests
{
    [Fact]
    public async Task Settings_SavedAndLoadedThroughANewRepository_AreKept()
    {
        using var files = new TestFiles();
        var path = files.PathOf("settings.json");
        // A missing file loads defaults with Language "es".
        Assert.Equal("es", (await new ConfigRepository(path).LoadAsync()).Language);

        var settings = new AppSettings
        {
            Language = "en",
            Groups = ["Tools", "Web"],
            SoftwareItems =
            [
                new SoftwareConfig
                {
                    Name = "Editor", ExecutablePath = "C:\\editor.exe", Arguments = "-n", Group = "Tools",
                    SortOrder = 2, LaunchCount = 4, LastLaunchTime = new DateTime(2026, 1, 2, 3, 4, 5),
                    CardTags = ["fast", "8K"], KeyMousePresets = new() { ["Fire"] = "LMB" }
                },
                new SoftwareConfig
                {
                    Name = "Router", LaunchType = SoftwareLaunchType.WebConfig, ConfigWebUrl = "http://localhost:8080",
                    Group = "Web", IsEnabled = false, IsPinned = true
                }
            ]
        };
        // Separate repositories for saving and loading keep instance state out of the round trip.
        await new ConfigRepository(path).SaveAsync(settings);

        var loaded = await new ConfigRepository(path).LoadAsync();

        Assert.Equal("en", loaded.Language);
        Assert.Equal(["Tools", "Web"], loaded.Groups);
        SoftwareAssert.Equal(settings.SoftwareItems, loaded.SoftwareItems);
        // After loading, preset lookup ignores case: "Fire" was saved and "fire" finds it.
        Assert.Equal("LMB", loaded.SoftwareItems[0].KeyMousePresets["fire"]);
    }

    [Fact]
    public async Task FeatureFlags_FileTurnsOffItsFlags_NoFileOrTheShippedFileEnablesAll()
    {
        using var files = new TestFiles();
        var path = files.Write("featureflags.json",
            """{ "Menu": { "Delete": { "Enabled": false } }, "Language": { "Chinese": { "Enabled": false } } }""");

        var flags = await new FeatureFlagsRepository(path).LoadAsync();
        Assert.False(flags.Menu.Delete.Enabled);
        Assert.False(flags.Language.Chinese.Enabled);
        // Flags not named in the file stay enabled. Delete and Chinese sit last in EnabledStates,
        // so SkipLast and TakeLast split them from the rest.
        Assert.All(EnabledStates(flags).SkipLast(2), Assert.True);
        Assert.Equal([false, false], EnabledStates(flags).TakeLast(2));

        Assert.All(EnabledStates(await new FeatureFlagsRepository(files.PathOf("none.json")).LoadAsync()), Assert.True);
        // The shipped flags file enables everything.
        Assert.All(EnabledStates(await new FeatureFlagsRepository(TestFiles.RepoPath("src", "featureflags.json")).LoadAsync()), Assert.True);
    }

    private static bool[] EnabledStates(FeatureFlagsConfig flags) =>
    [
        flags.Menu.Add.Enabled, flags.Menu.Edit.Enabled, flags.Menu.Import.Enabled, flags.Menu.Export.Enabled,
        flags.Menu.ManageGroups.Enabled, flags.Menu.Pin.Enabled, flags.Menu.ToggleEnabled.Enabled,
        flags.Menu.Delete.Enabled, flags.Language.Chinese.Enabled
    ];
}
