/*
 * Stores the launcher's settings as indented JSON at the path given to the constructor. Loading
 * gives defaults when the file is absent, and saving creates the folder first. JsonOptions is
 * shared with ConfigBackupService, so JSON backups use the same format.
 */
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using ZalriTix.Core.Models;

namespace ZalriTix.Core.Services;

/// <summary>Reads and writes the whole settings as one JSON file.</summary>
public sealed class ConfigRepository
{
    internal static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };

    private readonly string _filePath;

    public ConfigRepository(string filePath)
    {
        _filePath = filePath;
    }

    /// <summary>With no file yet, the settings are the defaults.</summary>
    public async Task<AppSettings> LoadAsync()
    {
        if (!File.Exists(_filePath))
        {
            return new AppSettings();
        }

        await using var stream = File.OpenRead(_filePath);
        // A file that holds the JSON literal null also gives defaults.
        return await JsonSerializer.DeserializeAsync<AppSettings>(stream, JsonOptions) ?? new AppSettings();
    }

    public async Task SaveAsync(AppSettings settings)
    {
        // GetFullPath turns a bare file name into an absolute path first; otherwise
        // GetDirectoryName would return empty, and CreateDirectory throws on an empty path.
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_filePath))!);
        await using var stream = File.Create(_filePath);
        await JsonSerializer.SerializeAsync(stream, settings, JsonOptions);
    }
}
