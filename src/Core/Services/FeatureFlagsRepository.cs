/*
 * Loads feature flags from a JSON file. Unlike ConfigRepository it uses the serializer's default
 * options, so property names must match the model's casing exactly.
 */
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using ZalriTix.Core.Models;

namespace ZalriTix.Core.Services;

/// <summary>Reads featureflags.json, which ships beside the program.</summary>
public sealed class FeatureFlagsRepository
{
    private readonly string _filePath;

    public FeatureFlagsRepository(string filePath)
    {
        _filePath = filePath;
    }

    /// <summary>With no file, every feature is enabled.</summary>
    public async Task<FeatureFlagsConfig> LoadAsync()
    {
        if (!File.Exists(_filePath))
        {
            return new FeatureFlagsConfig();
        }

        await using var stream = File.OpenRead(_filePath);
        // A file that holds the JSON literal null also leaves every flag enabled.
        return await JsonSerializer.DeserializeAsync<FeatureFlagsConfig>(stream) ?? new FeatureFlagsConfig();
    }
}
