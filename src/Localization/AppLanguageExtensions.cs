/*
 * Maps AppLanguage values to and from short language codes, treating Spanish as the fallback for
 * any value or code that is not English or Chinese.
 */
using ZalriTix.Core;
namespace ZalriTix.Localization;

/// <summary>Extension helpers for <see cref="AppLanguage"/>.</summary>
public static class AppLanguageExtensions
{
    public static string ToCode(this AppLanguage language) => language switch
    {
        AppLanguage.En => "en",
        AppLanguage.Zh => "zh",
        _ => "es"
    };

    public static AppLanguage FromCode(string code)
    {
        // Matching runs on the normalized code, so any input that does not normalize to "en" or
        // "zh" yields Es.
        return AppConstants.NormalizeLanguageCode(code) switch
        {
            "en" => AppLanguage.En,
            "zh" => AppLanguage.Zh,
            _ => AppLanguage.Es
        };
    }

    public static string NormalizeCode(string code) => AppConstants.NormalizeLanguageCode(code);
}
