/*
 * Holds one launcher entry as a bindable object. Each property setter goes through SetField, which
 * does nothing for an equal value and otherwise stores the value and raises PropertyChanged with
 * the calling property's name. String setters turn null into empty, and KeyMousePresets copies any
 * assigned dictionary that lacks a case-insensitive comparer. NotifyCardImagePathChanged lets
 * callers refresh bindings when the image file changes under the same path.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace ZalriTix.Core.Models;

/// <summary>
/// One launcher entry: a local program or a web configuration page. Every property raises
/// PropertyChanged when it changes; strings are never null.
/// </summary>
public sealed class SoftwareConfig : INotifyPropertyChanged
{
    /// <summary>
    /// Each new entry starts with a fresh Guid, so an entry read without an Id still has a unique
    /// one.
    /// </summary>
    private Guid _id = Guid.NewGuid();
    private string _name = string.Empty;
    /// <summary>
    /// Defaults to the first member, Executable.
    /// </summary>
    private SoftwareLaunchType _launchType;
    private string _configWebUrl = string.Empty;
    private string _cardImagePath = string.Empty;
    private List<string> _cardTags = [];
    private string _executablePath = string.Empty;
    private string _arguments = string.Empty;
    private string _workingDirectory = string.Empty;
    private bool _runAsAdmin;
    /// <summary>
    /// New entries start enabled.
    /// </summary>
    private bool _isEnabled = true;
    private bool _isPinned;
    private string _group = string.Empty;
    private int _sortOrder;
    private int _launchCount;
    private DateTime? _lastLaunchTime;
    private Dictionary<string, string> _keyMousePresets = new(StringComparer.OrdinalIgnoreCase);

    public event PropertyChangedEventHandler? PropertyChanged;

    public Guid Id { get => _id; set => SetField(ref _id, value); }
    public string Name { get => _name; set => SetField(ref _name, value ?? string.Empty); }
    public SoftwareLaunchType LaunchType { get => _launchType; set => SetField(ref _launchType, value); }
    public string ConfigWebUrl { get => _configWebUrl; set => SetField(ref _configWebUrl, value ?? string.Empty); }

    /// <summary>The card image's path relative to the program's folder; blank for none.</summary>
    [AllowNull]
    public string CardImagePath { get => _cardImagePath; set => SetField(ref _cardImagePath, value ?? string.Empty); }

    /// <summary>
    /// Unlike the string setters, null is not replaced here; SetField compares lists by reference,
    /// so changing the list's contents raises no event.
    /// </summary>
    public List<string> CardTags { get => _cardTags; set => SetField(ref _cardTags, value); }
    public string ExecutablePath { get => _executablePath; set => SetField(ref _executablePath, value ?? string.Empty); }
    public string Arguments { get => _arguments; set => SetField(ref _arguments, value ?? string.Empty); }
    public string WorkingDirectory { get => _workingDirectory; set => SetField(ref _workingDirectory, value ?? string.Empty); }
    public bool RunAsAdmin { get => _runAsAdmin; set => SetField(ref _runAsAdmin, value); }
    public bool IsEnabled { get => _isEnabled; set => SetField(ref _isEnabled, value); }
    public bool IsPinned { get => _isPinned; set => SetField(ref _isPinned, value); }

    /// <summary>Blank is the default group.</summary>
    public string Group { get => _group; set => SetField(ref _group, value ?? string.Empty); }

    public int SortOrder { get => _sortOrder; set => SetField(ref _sortOrder, value); }
    public int LaunchCount { get => _launchCount; set => SetField(ref _launchCount, value); }
    public DateTime? LastLaunchTime { get => _lastLaunchTime; set => SetField(ref _lastLaunchTime, value); }

    /// <summary>
    /// Keys stay case-insensitive whatever dictionary is assigned, a deserialized one too.
    /// </summary>
    public Dictionary<string, string> KeyMousePresets
    {
        get => _keyMousePresets;
        // Example: a deserialized dictionary with the default ordinal comparer is copied, so "F1"
        // and "f1" reach the same key; one already using OrdinalIgnoreCase is kept as is. Copying
        // a dictionary whose keys differ only by case throws.
        set => SetField(ref _keyMousePresets, value.Comparer == StringComparer.OrdinalIgnoreCase
            ? value
            : new Dictionary<string, string>(value, StringComparer.OrdinalIgnoreCase));
    }

    /// <summary>Raises the change of CardImagePath when the file behind an unchanged path changed.</summary>
    public void NotifyCardImagePathChanged() => OnPropertyChanged(nameof(CardImagePath));

    /// <summary>
    /// CallerMemberName supplies the calling property's name, so setters pass only the field and
    /// value.
    /// </summary>
    private void SetField<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
    {
        // Assigning the current value returns here and raises nothing; reference types use their
        // default Equals.
        if (EqualityComparer<T>.Default.Equals(field, value))
        {
            return;
        }

        field = value;
        // Raised after the field is stored, so handlers read the new value.
        OnPropertyChanged(propertyName);
    }

    private void OnPropertyChanged(string? propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
