/*
 * Static shortcuts that pass keys, format arguments and exceptions to the shared
 * LocalizationService instance.
 */
using System;

namespace ZalriTix.Localization;

/// <summary>Short access to the texts of <see cref="LocalizationService.Instance"/>.</summary>
public static class L
{
    public static string Get(string key) => LocalizationService.Instance.Get(key);

    public static string Format(string key, params object?[] args) => LocalizationService.Instance.Format(key, args);

    public static string Error(Exception ex) => LocalizationService.Instance.FromException(ex);
}
