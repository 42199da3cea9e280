using System;

namespace ZalriTix.Core;

public static class AppConstants
{
    /// <summary>
    /// "en" and "en-*" give "en", "zh" and "zh-*" give "zh", anything else "es"; trims and
    /// ignores case.
    /// </summary>
    public static string NormalizeLanguageCode(string? code)
    {
        var value = code?.Trim().ToLowerInvariant() ?? string.Empty;
        if (value == "en" || value.StartsWith("en-", StringComparison.Ordinal))
        {
            return "en";
        }

        if (value == "zh" || value.StartsWith("zh-", StringComparison.Ordinal))
        {
            return "zh";
        }

        return "es";
    }
}
