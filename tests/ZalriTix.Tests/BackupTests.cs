using ZalriTix.Core;
using ZalriTix.Core.Models;
using ZalriTix.Core.Services;

namespace ZalriTix.Tests;

public class BackupTests
{
    private readonly ConfigBackupService _backup = new();

    [Theory]
    [InlineData("backup.json")]
    [InlineData("backup.XML")]
    public async Task Export_ThenImport_GivesTheEntriesBack_AndTheWholeSettingsOnlyInReplaceMode(string fileName)
    {
        using var files = new TestFiles();
        var settings = new AppSettings
        {
            Language = "zh",
            Groups = ["Tools", "Web"],
            SoftwareItems =
            [
                new SoftwareConfig
                {
                    Name = "Editor <&>", ExecutablePath = "C:\\editor.exe", Arguments = "-n \"x\"", WorkingDirectory = "C:\\",
                    CardImagePath = "CardImages\\a.png", Group = "Tools", RunAsAdmin = true, SortOrder = 3, LaunchCount = 7,
                    LastLaunchTime = new DateTime(2026, 5, 6, 7, 8, 9), CardTags = ["8K", "wireless"],
                    KeyMousePresets = new() { ["Fire"] = "LMB", ["Jump"] = "Space" }
                },
                new SoftwareConfig
                {
                    Name = "Router", LaunchType = SoftwareLaunchType.WebConfig, ConfigWebUrl = "https://router.lan",
                    IsEnabled = false, IsPinned = true
                }
            ]
        };
        var path = files.PathOf(fileName);
        await _backup.ExportAsync(settings, path);

        var merged = await _backup.ImportAsync(path, ConfigImportMode.Merge);
        Assert.True(merged.IsFullBackup);
        Assert.Null(merged.FullSettings);
        Assert.Equal(2, merged.ImportedItemCount);
        SoftwareAssert.Equal(settings.SoftwareItems, merged.SoftwareItems);
        Assert.Equal("Space", merged.SoftwareItems[0].KeyMousePresets["JUMP"]);

        var replaced = await _backup.ImportAsync(path, ConfigImportMode.Replace);
        Assert.Equal("zh", replaced.FullSettings?.Language);
        Assert.Equal(["Tools", "Web"], replaced.FullSettings?.Groups);
        SoftwareAssert.Equal(settings.SoftwareItems, replaced.FullSettings!.SoftwareItems);
    }

    [Fact]
    public async Task Import_OfEntriesAlone_IsNoFullBackup()
    {
        using var files = new TestFiles();
        var json = files.Write("items.json", """[{ "Name": "A", "Group": "Tools", "CardTags": ["x"] }, { "Name": "B" }]""");
        var xml = files.Write("items.xml",
            "<Items><Software><Name>A</Name><LaunchType>WebConfig</LaunchType><IsPinned>true</IsPinned></Software><Software><Name>B</Name></Software></Items>");

        var fromJson = await _backup.ImportAsync(json, ConfigImportMode.Replace);
        var fromXml = await _backup.ImportAsync(xml, ConfigImportMode.Replace);

        Assert.False(fromJson.IsFullBackup);
        Assert.Null(fromJson.FullSettings);
        Assert.Equal(["A", "B"], fromJson.SoftwareItems.Select(s => s.Name));
        Assert.Equal(["x"], fromJson.SoftwareItems[0].CardTags);
        Assert.False(fromXml.IsFullBackup);
        Assert.Null(fromXml.FullSettings);
        Assert.Equal(2, fromXml.ImportedItemCount);
        Assert.Equal((SoftwareLaunchType.WebConfig, true, true), (fromXml.SoftwareItems[0].LaunchType, fromXml.SoftwareItems[0].IsPinned, fromXml.SoftwareItems[0].IsEnabled));
        Assert.NotEqual(fromXml.SoftwareItems[0].Id, fromXml.SoftwareItems[1].Id);
    }

    [Fact]
    public async Task Refusals_AreLocalizedFaults()
    {
        using var files = new TestFiles();

        async Task<string> ImportKey(string name, string content) =>
            (await Assert.ThrowsAsync<LocalizedFaultException>(() => _backup.ImportAsync(files.Write(name, content), ConfigImportMode.Merge))).Key;

        var export = await Assert.ThrowsAsync<LocalizedFaultException>(() => _backup.ExportAsync(new AppSettings(), files.PathOf("backup.txt")));
        Assert.Equal("Error.UnsupportedConfigFormat", export.Key);
        Assert.Equal([".txt"], export.Args);
        Assert.False(File.Exists(files.PathOf("backup.txt")));
        Assert.Equal("Error.UnsupportedConfigFormat", await ImportKey("backup.csv", "a,b"));
        Assert.Equal("Error.JsonInvalid", await ImportKey("bad.json", "{ \"Language\": "));
        Assert.Equal("Error.XmlRootMissing", await ImportKey("empty.xml", "<?xml version=\"1.0\"?>"));
        Assert.Equal("Error.NoImportableItems", await ImportKey("none.json", "[]"));
        Assert.Equal("Error.NoImportableItems", await ImportKey("none.xml", "<Settings Language=\"en\"><SoftwareItems /></Settings>"));
    }
}
