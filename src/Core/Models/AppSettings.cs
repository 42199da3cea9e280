using System.Collections.Generic;

namespace ZalriTix.Core.Models;

/// <summary>Everything the launcher keeps in settings.json.</summary>
public sealed class AppSettings
{
    public string Language { get; set; } = "es";
    public List<SoftwareConfig> SoftwareItems { get; set; } = [];

    /// <summary>The named groups in their order; the default group (blank) is not listed.</summary>
    public List<string> Groups { get; set; } = [];
}
