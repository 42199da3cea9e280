/*
 * Pairs an AppLanguage with a LabelKey; Label is worked out from the key again on every read.
 */
using ZalriTix.Localization;

namespace ZalriTix.ViewModels;

public sealed class LanguageOption
{
    public required AppLanguage Language { get; init; }
    public required string LabelKey { get; init; }
    public string Label => L.Get(LabelKey);
}
