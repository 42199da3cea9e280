/*
 * Models featureflags.json as nested objects. Every section and every FeatureFlag is created on
 * construction, and Enabled starts true, so a section, flag or Enabled value that the JSON leaves
 * out reads as enabled.
 */
namespace ZalriTix.Core.Models;

/// <summary>The switches of featureflags.json; a flag that the file leaves out stays enabled.</summary>
public sealed class FeatureFlagsConfig
{
    /// <summary>
    /// Initialized so a file without this section still yields enabled flags rather than a null
    /// section.
    /// </summary>
    public MenuFeatureFlags Menu { get; set; } = new();
    public LanguageFeatureFlags Language { get; set; } = new();
}

public sealed class MenuFeatureFlags
{
    public FeatureFlag Add { get; set; } = new();
    public FeatureFlag Edit { get; set; } = new();
    public FeatureFlag Import { get; set; } = new();
    public FeatureFlag Export { get; set; } = new();
    public FeatureFlag ManageGroups { get; set; } = new();
    public FeatureFlag Pin { get; set; } = new();
    public FeatureFlag ToggleEnabled { get; set; } = new();
    public FeatureFlag Delete { get; set; } = new();
}

public sealed class LanguageFeatureFlags
{
    public FeatureFlag Chinese { get; set; } = new();
}

public sealed class FeatureFlag
{
    public bool Enabled { get; set; } = true;
}
