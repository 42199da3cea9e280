/*
 * Serves UI strings for the current AppLanguage from one shared instance, looking keys up in
 * LocalizationResources and returning the key itself when no entry exists. SetLanguage raises
 * change events so bound views re-read their lookups. Exceptions and group names are also turned
 * into display text.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ZalriTix.Localization;

public sealed class LocalizationService : INotifyPropertyChanged
{
    public static LocalizationService Instance { get; } = new();

    private AppLanguage _language;

    public AppLanguage Language
    {
        get => _language;
        private set => _language = value;
    }

    public event PropertyChangedEventHandler? PropertyChanged;
    public event EventHandler? LanguageChanged;

    public void SetLanguage(AppLanguage language)
    {
        // Returning early when the language is unchanged means no events fire.
        if (_language == language)
        {
            return;
        }

        Language = language;
        // An empty property name tells listeners that every property, the indexer included, has
        // changed, so all bound lookups refresh.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Language)));
        LanguageChanged?.Invoke(this, EventArgs.Empty);
    }

    public string this[string key] => Get(key);

    public string Get(string key)
    {
        return LocalizationResources.TryGet(_language, key, out var value)
            ? value
            : key;
    }

    public string Format(string key, params object?[] args)
    {
        var template = Get(key);
        // With no args the template is returned untouched, so a template containing literal braces
        // does not reach string.Format.
        return args.Length == 0 ? template : string.Format(template, args);
    }

    public string FromException(Exception ex)
    {
        // This exception carries a key and args that are rendered in the current language; any
        // other exception shows its own Message.
        if (ex is ZalriTix.Core.LocalizedFaultException localized)
        {
            return Format(localized.Key, localized.Args);
        }

        return ex.Message;
    }

    private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Blank names count as uncategorized, and any unrecognized name is shown unchanged.
    /// </summary>
    public string GetGroupDisplayName(string groupName)
    {
        if (string.IsNullOrWhiteSpace(groupName))
        {
            return Get("Group.Uncategorized");
        }

        if (IsAllGroupsFilter(groupName))
        {
            return Get("GroupFilter.All");
        }

        if (IsUncategorizedGroup(groupName))
        {
            return Get("Group.Uncategorized");
        }

        return groupName;
    }

    /// <summary>
    /// Matching ignores case and accepts the internal marker or a localized name.
    /// </summary>
    public static bool IsAllGroupsFilter(string? groupName)
    {
        return string.Equals(groupName, "__ALL__", StringComparison.OrdinalIgnoreCase)
            || string.Equals(groupName, "全部", StringComparison.OrdinalIgnoreCase)
            || string.Equals(groupName, "Todos", StringComparison.OrdinalIgnoreCase);
    }

    public static bool IsUncategorizedGroup(string? groupName)
    {
        return string.Equals(groupName, "__UNCATEGORIZED__", StringComparison.OrdinalIgnoreCase)
            || string.Equals(groupName, "未分组", StringComparison.OrdinalIgnoreCase)
            || string.Equals(groupName, "Sin grupo", StringComparison.OrdinalIgnoreCase);
    }
}
