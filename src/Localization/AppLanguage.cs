namespace ZalriTix.Localization;

/// <summary>The interface languages; Es is the start value.</summary>
public enum AppLanguage
{
    Es,
    En,
    Zh
}
