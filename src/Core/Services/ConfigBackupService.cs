/*
 * Moves settings between the launcher and backup files, choosing JSON or XML by the file's
 * extension. Export writes the whole settings: JSON with the repository's serializer options, XML
 * as a Settings root with a Language attribute and Groups and SoftwareItems elements. Import reads
 * either such a full backup or a bare list of entries and refuses a file with no entries. It
 * returns the entries, plus the whole settings for a full backup in Replace mode, and leaves
 * applying them to the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using ZalriTix.Core.Models;

namespace ZalriTix.Core.Services;

/// <summary>
/// Within ImportAsync, the mode only decides whether a full backup's settings are returned.
/// </summary>
public enum ConfigImportMode
{
    Merge,
    Replace
}

/// <summary>
/// FullSettings is set only when the file was a full backup and the mode was Replace.
/// </summary>
public sealed class ConfigImportResult
{
    public bool IsFullBackup { get; init; }

    /// <summary>The backup's whole settings, in Replace mode only.</summary>
    public AppSettings? FullSettings { get; init; }

    public IReadOnlyList<SoftwareConfig> SoftwareItems { get; init; } = [];
    public int ImportedItemCount => SoftwareItems.Count;
}

/// <summary>
/// Exports the whole settings to a JSON or XML file (a full backup), and imports such a file or
/// one that holds entries alone: a JSON array of entries, or an XML root of Software elements.
/// </summary>
public sealed class ConfigBackupService
{
    public async Task ExportAsync(AppSettings settings, string filePath)
    {
        // The extension is checked before File.Create, so an unsupported name throws without
        // leaving an empty file.
        var json = IsJson(filePath);
        await using var stream = File.Create(filePath);
        if (json)
        {
            await JsonSerializer.SerializeAsync(stream, settings, ConfigRepository.JsonOptions);
        }
        else
        {
            // XML export always writes a SoftwareItems element, so importing that file counts as a
            // full backup.
            await new XDocument(ToXml(settings)).SaveAsync(stream, SaveOptions.None, default);
        }
    }

    public async Task<ConfigImportResult> ImportAsync(string filePath, ConfigImportMode mode)
    {
        var json = IsJson(filePath);
        var text = await File.ReadAllTextAsync(filePath);
        var (settings, isFullBackup) = json ? ReadJson(text) : ReadXml(text);
        // Both modes stop here when there are no entries, so an import never goes on with zero
        // items.
        if (settings.SoftwareItems.Count == 0)
        {
            throw new LocalizedFaultException("Error.NoImportableItems");
        }

        return new ConfigImportResult
        {
            IsFullBackup = isFullBackup,
            FullSettings = isFullBackup && mode == ConfigImportMode.Replace ? settings : null,
            SoftwareItems = settings.SoftwareItems
        };
    }

    /// <summary>True for .json, false for .xml, ignoring case; any other extension is refused.</summary>
    private static bool IsJson(string filePath)
    {
        var extension = Path.GetExtension(filePath);
        // Example: "Backup.JSON" is JSON; "backup.txt" throws with ".txt", and a name without an
        // extension throws with an empty string.
        return extension.ToLowerInvariant() switch
        {
            ".json" => true,
            ".xml" => false,
            _ => throw new LocalizedFaultException("Error.UnsupportedConfigFormat", extension)
        };
    }

    private static (AppSettings Settings, bool IsFullBackup) ReadJson(string text)
    {
        try
        {
            var node = JsonNode.Parse(text);
            // A top-level array is a list of entries alone; any other value is read as a full
            // AppSettings. Example: {"Language":"en"} is a full backup with no entries and is
            // refused by ImportAsync.
            return node is JsonArray
                ? (new AppSettings { SoftwareItems = node.Deserialize<List<SoftwareConfig>>(ConfigRepository.JsonOptions) ?? [] }, false)
                : (node.Deserialize<AppSettings>(ConfigRepository.JsonOptions) ?? new AppSettings(), true);
        }
        catch (JsonException)
        {
            // Only JsonException becomes a localization key; the parser's message is not passed
            // on.
            throw new LocalizedFaultException("Error.JsonInvalid");
        }
    }

    private static (AppSettings Settings, bool IsFullBackup) ReadXml(string text)
    {
        XElement root;
        try
        {
            // Any document that parses has a root element, since XML requires one.
            root = XDocument.Parse(text).Root!;
        }
        catch (XmlException)
        {
            // Every XML parse error is reported with this key, not only a missing root.
            throw new LocalizedFaultException("Error.XmlRootMissing");
        }

        // This element decides the kind: present means a full backup in the Settings shape, absent
        // means Software elements sit directly under the root.
        var items = root.Element("SoftwareItems");
        var settings = new AppSettings
        {
            SoftwareItems = (items ?? root).Elements("Software").Select(FromXml).ToList(),
            Groups = root.Element("Groups")?.Elements("Group").Select(group => group.Value).ToList() ?? []
        };
        // A missing attribute keeps the default "es"; the value is not normalized here.
        settings.Language = (string?)root.Attribute("Language") ?? settings.Language;
        return (settings, items is not null);
    }

    private static XElement ToXml(AppSettings settings) => new("Settings",
        new XAttribute("Language", settings.Language),
        new XElement("Groups", settings.Groups.Select(group => new XElement("Group", group))),
        new XElement("SoftwareItems", settings.SoftwareItems.Select(ToXml)));

    /// <summary>
    /// Element names match those FromXml reads. LaunchType is written as its enum name, and a null
    /// LastLaunchTime adds no element because XElement skips null content.
    /// </summary>
    private static XElement ToXml(SoftwareConfig software) => new("Software",
        new XElement("Id", software.Id),
        new XElement("Name", software.Name),
        new XElement("LaunchType", software.LaunchType),
        new XElement("ConfigWebUrl", software.ConfigWebUrl),
        new XElement("CardImagePath", software.CardImagePath),
        new XElement("CardTags", software.CardTags.Select(tag => new XElement("Tag", tag))),
        new XElement("ExecutablePath", software.ExecutablePath),
        new XElement("Arguments", software.Arguments),
        new XElement("WorkingDirectory", software.WorkingDirectory),
        new XElement("RunAsAdmin", software.RunAsAdmin),
        new XElement("IsEnabled", software.IsEnabled),
        new XElement("IsPinned", software.IsPinned),
        new XElement("Group", software.Group),
        new XElement("SortOrder", software.SortOrder),
        new XElement("LaunchCount", software.LaunchCount),
        software.LastLaunchTime is null ? null : new XElement("LastLaunchTime", software.LastLaunchTime),
        new XElement("KeyMousePresets", software.KeyMousePresets.Select(preset =>
            new XElement("Preset", new XAttribute("Key", preset.Key), preset.Value))));

    /// <summary>An element that an entry leaves out keeps the new entry's default.</summary>
    private static SoftwareConfig FromXml(XElement element)
    {
        // A missing element gives an empty string rather than null.
        string Text(string name) => (string?)element.Element(name) ?? string.Empty;

        // The nullable casts give null for a missing element and throw FormatException for text
        // they cannot parse.
        var software = new SoftwareConfig
        {
            Name = Text("Name"),
            LaunchType = Enum.TryParse<SoftwareLaunchType>(Text("LaunchType"), true, out var launchType) ? launchType : default,
            ConfigWebUrl = Text("ConfigWebUrl"),
            CardImagePath = Text("CardImagePath"),
            CardTags = element.Element("CardTags")?.Elements("Tag").Select(tag => tag.Value).ToList() ?? [],
            ExecutablePath = Text("ExecutablePath"),
            Arguments = Text("Arguments"),
            WorkingDirectory = Text("WorkingDirectory"),
            RunAsAdmin = (bool?)element.Element("RunAsAdmin") ?? false,
            IsEnabled = (bool?)element.Element("IsEnabled") ?? true,
            IsPinned = (bool?)element.Element("IsPinned") ?? false,
            Group = Text("Group"),
            SortOrder = (int?)element.Element("SortOrder") ?? 0,
            LaunchCount = (int?)element.Element("LaunchCount") ?? 0,
            LastLaunchTime = (DateTime?)element.Element("LastLaunchTime")
        };
        // Presets go into the case-insensitive dictionary, so keys that differ only by case keep
        // the last value, and a Preset without a Key attribute is stored under an empty key.
        foreach (var preset in element.Element("KeyMousePresets")?.Elements("Preset") ?? [])
        {
            software.KeyMousePresets[(string?)preset.Attribute("Key") ?? string.Empty] = preset.Value;
        }

        // Without an Id element the entry keeps its constructor's fresh Guid, so MergeImported
        // appends it instead of replacing an existing entry.
        if ((Guid?)element.Element("Id") is { } id)
        {
            software.Id = id;
        }

        return software;
    }
}
