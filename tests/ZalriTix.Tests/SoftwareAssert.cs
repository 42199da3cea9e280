/*
 * Compares software entry lists by flattening each entry into one pipe-joined string, so
 * Assert.Equal checks entries pairwise, in order.
 */
using ZalriTix.Core.Models;

namespace ZalriTix.Tests;

internal static class SoftwareAssert
{
    /// <summary>Every field of each entry is equal, tags and presets too.</summary>
    public static void Equal(IReadOnlyList<SoftwareConfig> expected, IReadOnlyList<SoftwareConfig> actual)
    {
        Assert.Equal(expected.Select(Fields), actual.Select(Fields));
    }

    /// <summary>
    /// The "O" format keeps the timestamp's full precision, and a null time becomes an empty field.
    /// </summary>
    private static string Fields(SoftwareConfig s) => string.Join("|",
        s.Id, s.Name, s.LaunchType, s.ConfigWebUrl, s.CardImagePath, string.Join(",", s.CardTags),
        s.ExecutablePath, s.Arguments, s.WorkingDirectory, s.RunAsAdmin, s.IsEnabled, s.IsPinned, s.Group,
        s.SortOrder, s.LaunchCount, s.LastLaunchTime?.ToString("O"),
        string.Join(",", s.KeyMousePresets.Select(p => $"{p.Key}={p.Value}")));
}
