/*
 * Main-window view model for a WPF launcher: it holds the settings loaded from the config
 * repository, and feature flags decide which menu commands can run. Most commands change
 * `_settings` in place, save it whole through the repository, and then call `RefreshGroups` and
 * `ApplyFilter` to rebuild `Groups` and `SoftwareGroups`. After a rebuild the selection is found
 * again by `Id`. `LoadAsync` must run before the lists are filled; it loads the flags first so
 * that `Languages` is known before the stored language is checked. Language switches from anywhere
 * arrive through the `LocalizationService` event and re-raise every localized text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using ZalriTix.Core;
using ZalriTix.Core.Models;
using ZalriTix.Core.Services;
using ZalriTix.Helpers;
using ZalriTix.Localization;
using Microsoft.Win32;
using ZalriTix.Views;

namespace ZalriTix.ViewModels;

public sealed class MainViewModel : INotifyPropertyChanged
{
    private readonly ConfigRepository _repository;
    private readonly FeatureFlagsRepository _featureFlagsRepository;
    private readonly LaunchService _launchService;
    private readonly BrowserService _browserService;
    private readonly CardImageService _cardImageService;
    /// <summary>
    /// Held by reference; after each rebuild it is looked up again by `Id` in
    /// `_settings.SoftwareItems`.
    /// </summary>
    private SoftwareConfig? _selectedSoftware;
    private AppLanguage _selectedLanguage;
    private readonly ConfigBackupService _backupService = new();
    private readonly SoftwareCatalogService _catalogService = new();
    /// <summary>
    /// Replaced whole by `LoadAsync` and by a full-backup restore; every edit mutates this instance
    /// and saves all of it.
    /// </summary>
    private AppSettings _settings = new();
    private string _searchText = string.Empty;
    /// <summary>
    /// `"__ALL__"` means no group filter; the same string is always the first entry of `Groups`.
    /// </summary>
    private string _selectedGroup = "__ALL__";
    /// <summary>
    /// Resolved once at construction, in whatever language is active then; it stays as it is until
    /// something assigns `StatusMessage`.
    /// </summary>
    private string _statusMessage = L.Get("Status.Ready");
    /// <summary>
    /// Until `LoadFeatureFlagsAsync` runs, the menu flags read from this default instance.
    /// </summary>
    private FeatureFlagsConfig _featureFlags = new();

    public MainViewModel(ConfigRepository repository, LaunchService launchService, BrowserService browserService, FeatureFlagsRepository featureFlagsRepository)
    {
        _repository = repository;
        _featureFlagsRepository = featureFlagsRepository;
        _launchService = launchService;
        _browserService = browserService;
        // Only the delete path uses this, to remove a program's card images.
        _cardImageService = new CardImageService(ApplicationPaths.Root);
        SoftwareGroups = new ObservableCollection<GroupSoftwareSection>();
        Groups = new ObservableCollection<string> { "__ALL__" };
        // Each predicate gates its command on a feature flag, and most also need a selection. The
        // view model calls `CommandManager.InvalidateRequerySuggested` after the selection or the
        // flags change, so these predicates are asked again.
        AddCommand = new RelayCommand(_ => ShowEditor(null), _ => ShowAddMenu);
        EditCommand = new RelayCommand(_ => ShowEditor(SelectedSoftware), _ => ShowEditMenu && SelectedSoftware is not null);
        DeleteCommand = new RelayCommand(async _ => await DeleteSelectedAsync(), _ => ShowDeleteMenu && SelectedSoftware is not null);
        ToggleEnabledCommand = new RelayCommand(async _ => await ToggleEnabledAsync(), _ => ShowToggleEnabledMenu && SelectedSoftware is not null);
        TogglePinCommand = new RelayCommand(async _ => await TogglePinAsync(), _ => ShowPinMenu && SelectedSoftware is not null);
        LaunchCommand = new RelayCommand(async _ => await LaunchSelectedAsync(), _ => CanLaunchSelected());
        ImportCommand = new RelayCommand(async _ => await ImportAsync(), _ => ShowImportMenu);
        ExportCommand = new RelayCommand(async _ => await ExportAsync(), _ => ShowExportMenu);
        // No predicate: refresh reloads the flags and the settings even when every menu flag is
        // off.
        RefreshCommand = new RelayCommand(async _ => await LoadAsync());
        ManageGroupsCommand = new RelayCommand(_ => ShowGroupManager(), _ => ShowManageGroupsMenu);
        OpenConfigToolCommand = new RelayCommand(async _ => await OpenConfigToolAsync(), _ => CanOpenConfigTool());
        Languages = new ObservableCollection<LanguageOption>();
        // This first fill uses the default flags; `LoadFeatureFlagsAsync` builds the list again
        // once the real flags are loaded.
        RefreshLanguages();
        // The handler runs on every language change, including those made by this class through
        // `SelectedLanguage`.
        LocalizationService.Instance.LanguageChanged += (_, _) => OnLanguageChanged();
    }

    internal AppSettings Settings => _settings;
    public ObservableCollection<GroupSoftwareSection> SoftwareGroups { get; }
    public ObservableCollection<string> Groups { get; }
    public ObservableCollection<LanguageOption> Languages { get; }
    /// <summary>
    /// Sums only the items in the displayed sections, so it follows the search and group filter.
    /// With 10 programs and a search that matches 3, it is 3.
    /// </summary>
    public int TotalSoftwareCount => SoftwareGroups.Sum(section => section.Items.Count);
    public string TotalCountText => L.Format("Main.TotalCountFormat", TotalSoftwareCount);

    /// <summary>
    /// The group name is turned into its localized display name before it is formatted.
    /// </summary>
    public string? SelectedSoftwareGroupText => SelectedSoftware is null
        ? null
        : L.Format("Main.GroupFormat", LocalizationService.Instance.GetGroupDisplayName(SelectedSoftware.Group));

    public string? SelectedSoftwareTypeText => SelectedSoftware is null
        ? null
        : L.Format("Main.TypeFormat", SelectedSoftware.LaunchType == SoftwareLaunchType.WebConfig
            ? L.Get("LaunchType.WebConfig")
            : L.Get("LaunchType.Executable"));

    public AppLanguage SelectedLanguage
    {
        get => _selectedLanguage;
        set
        {
            // The early return compares against the requested value, before the fallback. Asking
            // for Zh while Es is current and Zh is not offered still runs the rest with Es.
            if (_selectedLanguage == value)
            {
                return;
            }

            // A language missing from `Languages` falls back to Es. For example, Zh with the
            // Chinese flag off becomes Es.
            if (!Languages.Any(option => option.Language == value))
            {
                value = AppLanguage.Es;
            }

            _selectedLanguage = value;
            // Setting the language raises `LanguageChanged`, which reaches `OnLanguageChanged` and
            // refreshes all localized texts.
            LocalizationService.Instance.SetLanguage(value);
            _settings.Language = value.ToCode();
            OnPropertyChanged();
            // Not awaited; `PersistLanguageAsync` reports its own failure.
            _ = PersistLanguageAsync();
        }
    }

    public SoftwareConfig? SelectedSoftware
    {
        get => _selectedSoftware;
        set
        {
            // The comparison is by reference, so a different object with the same `Id` still
            // counts as a new selection.
            if (!ReferenceEquals(_selectedSoftware, value))
            {
                _selectedSoftware = value;
                OnPropertyChanged();
                NotifySelectedSoftwareDetailTexts();
                // This lets Edit, Delete, Launch and the other selection-based commands update
                // whether they are enabled.
                CommandManager.InvalidateRequerySuggested();
            }
        }
    }

    public string SearchText
    {
        get => _searchText;
        set
        {
            if (_searchText != value)
            {
                _searchText = value;
                OnPropertyChanged();
                // `CanReorder` depends on the search text, so its binding must be refreshed too.
                OnPropertyChanged(nameof(CanReorder));
                // The sections are rebuilt on every change to the text.
                ApplyFilter();
            }
        }
    }

    public string SelectedGroup
    {
        get => _selectedGroup;
        set
        {
            if (_selectedGroup != value)
            {
                _selectedGroup = value;
                OnPropertyChanged();
                ApplyFilter();
            }
        }
    }

    public string StatusMessage
    {
        get => _statusMessage;
        set
        {
            _statusMessage = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// The catalog service decides from the search text whether dragging to reorder is allowed.
    /// </summary>
    public bool CanReorder => _catalogService.CanReorder(SearchText);
    public bool ShowAddMenu => _featureFlags.Menu.Add.Enabled;
    public bool ShowEditMenu => _featureFlags.Menu.Edit.Enabled;
    public bool ShowImportMenu => _featureFlags.Menu.Import.Enabled;
    public bool ShowExportMenu => _featureFlags.Menu.Export.Enabled;
    public bool ShowManageGroupsMenu => _featureFlags.Menu.ManageGroups.Enabled;
    public bool ShowPinMenu => _featureFlags.Menu.Pin.Enabled;
    public bool ShowToggleEnabledMenu => _featureFlags.Menu.ToggleEnabled.Enabled;
    public bool ShowDeleteMenu => _featureFlags.Menu.Delete.Enabled;
    public bool ShowChineseLanguage => _featureFlags.Language.Chinese.Enabled;

    public ICommand AddCommand { get; }
    public ICommand EditCommand { get; }
    public ICommand DeleteCommand { get; }
    public ICommand ToggleEnabledCommand { get; }
    public ICommand TogglePinCommand { get; }
    public ICommand LaunchCommand { get; }
    public ICommand ImportCommand { get; }
    public ICommand ExportCommand { get; }
    public ICommand RefreshCommand { get; }
    public ICommand ManageGroupsCommand { get; }
    public ICommand OpenConfigToolCommand { get; }

    public async Task InitializeAsync()
    {
        await LoadAsync();
    }

    /// <summary>
    /// The order matters here: the Chinese option depends on the flags, so `Languages` is rebuilt
    /// before the visibility and command states are refreshed.
    /// </summary>
    private async Task LoadFeatureFlagsAsync()
    {
        _featureFlags = await _featureFlagsRepository.LoadAsync();
        RefreshLanguages();
        NotifyFeatureMenuVisibility();
        CommandManager.InvalidateRequerySuggested();
    }

    private void RefreshLanguages()
    {
        // Es and En are always offered; Zh is added only when its flag is on.
        Languages.Clear();
        Languages.Add(new LanguageOption { Language = AppLanguage.Es, LabelKey = "Lang.Es" });
        Languages.Add(new LanguageOption { Language = AppLanguage.En, LabelKey = "Lang.En" });
        if (ShowChineseLanguage)
        {
            Languages.Add(new LanguageOption { Language = AppLanguage.Zh, LabelKey = "Lang.Zh" });
        }
    }

    private void NotifyFeatureMenuVisibility()
    {
        OnPropertyChanged(nameof(ShowAddMenu));
        OnPropertyChanged(nameof(ShowEditMenu));
        OnPropertyChanged(nameof(ShowImportMenu));
        OnPropertyChanged(nameof(ShowExportMenu));
        OnPropertyChanged(nameof(ShowManageGroupsMenu));
        OnPropertyChanged(nameof(ShowPinMenu));
        OnPropertyChanged(nameof(ShowToggleEnabledMenu));
        OnPropertyChanged(nameof(ShowDeleteMenu));
        OnPropertyChanged(nameof(ShowChineseLanguage));
    }

    public async Task LoadAsync()
    {
        // The flags load first so that the language check below sees the final `Languages` list.
        await LoadFeatureFlagsAsync();
        _settings = await _repository.LoadAsync();
        _settings.Language = AppConstants.NormalizeLanguageCode(_settings.Language);
        // Assigned to the backing field directly so the setter's checks and its save are skipped
        // for a value that was only read.
        _selectedLanguage = AppLanguageExtensions.FromCode(_settings.Language);
        if (!Languages.Any(option => option.Language == _selectedLanguage))
        {
            // Goes through the setter so the fallback is applied and saved. For example, a stored
            // Zh with the flag off becomes Es, and the settings are written back.
            SelectedLanguage = AppLanguage.Es;
        }
        else
        {
            // An offered language is applied without saving, since it came from the stored
            // settings.
            LocalizationService.Instance.SetLanguage(_selectedLanguage);
            OnPropertyChanged(nameof(SelectedLanguage));
        }
        // The order is: normalize the group filter, rebuild the group list, then rebuild the
        // sections that use both.
        NormalizeSelectedGroup();
        RefreshGroups();
        ApplyFilter();
        // Counts every stored program, unlike `TotalCountText`, which counts only the filtered
        // ones.
        StatusMessage = L.Format("Status.Loaded", _settings.SoftwareItems.Count);
    }

    private async Task PersistLanguageAsync()
    {
        // Nobody awaits this save, so a failure is shown here instead of being lost in the task.
        try
        {
            await _repository.SaveAsync(_settings);
        }
        catch (Exception ex)
        {
            MessageBox.Show(L.Error(ex), L.Get("Error.SaveFailed"), MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private void NormalizeSelectedGroup()
    {
        // If the localization service says the value means all groups, it is reset to the
        // `"__ALL__"` sentinel so it matches the first entry of `Groups`. The field is set
        // directly and no change is raised.
        if (LocalizationService.IsAllGroupsFilter(_selectedGroup))
        {
            _selectedGroup = "__ALL__";
        }
    }

    private void OnLanguageChanged()
    {
        OnPropertyChanged(nameof(TotalCountText));
        NotifySelectedSoftwareDetailTexts();
        // Raised so that bound language labels are read again in the new language.
        OnPropertyChanged(nameof(Languages));

        RefreshGroups();
        ApplyFilter();
        // Replaces whatever status was shown with the loaded count, in the new language.
        StatusMessage = L.Format("Status.Loaded", _settings.SoftwareItems.Count);
    }

    private void NotifySelectedSoftwareDetailTexts()
    {
        OnPropertyChanged(nameof(SelectedSoftwareGroupText));
        OnPropertyChanged(nameof(SelectedSoftwareTypeText));
    }

    private void RefreshGroups()
    {
        Groups.Clear();
        // The sentinel is put back first because `Clear` removed it.
        Groups.Add("__ALL__");
        foreach (var group in _catalogService.GetGroups(_settings, true))
        {
            Groups.Add(group);
        }
    }

    /// <summary>
    /// Public so that callers that changed `Settings` directly, such as the group manager, can save
    /// the settings and refresh the lists.
    /// </summary>
    public async Task SaveSettingsAsync()
    {
        await _repository.SaveAsync(_settings);
        RefreshGroups();
        ApplyFilter();
    }

    public async Task ReorderSoftwareInGroupAsync(string groupName, IReadOnlyList<SoftwareConfig> groupItems, int sourceIndex, int targetIndex)
    {
        // When the catalog service forbids reordering for the current search, nothing changes and
        // only a status is shown.
        if (!CanReorder)
        {
            StatusMessage = L.Get("Status.ReorderBlocked");
            return;
        }

        var selectedId = SelectedSoftware?.Id;
        // The indices refer to positions in `groupItems` as shown in the group.
        _catalogService.ApplyVisibleReorder(_settings, groupItems, sourceIndex, targetIndex, groupName);
        await SaveSettingsAsync();
        // The earlier selection is found again by `Id`, because the rebuild replaced the displayed
        // sections.
        SelectedSoftware = selectedId is null
            ? null
            : _settings.SoftwareItems.FirstOrDefault(s => s.Id == selectedId);
        StatusMessage = L.Get("Status.ReorderUpdated");
    }

    private void ShowGroupManager()
    {
        // The flag is checked again when the method runs, not only in the command predicate.
        if (!ShowManageGroupsMenu)
        {
            return;
        }

        // A modal dialog owned by the main window; it gets this view model so it can edit and save
        // the settings.
        var window = new GroupManagerWindow(this)
        {
            Owner = Application.Current.MainWindow
        };
        window.ShowDialog();
    }

    private IReadOnlyList<string> GetAssignableGroups()
    {
        return _catalogService.GetGroups(_settings, true);
    }

    private void ApplyFilter()
    {
        var selectedId = SelectedSoftware?.Id;
        // The catalog service filters by search text and group; each result section is copied into
        // a new `GroupSoftwareSection` for binding.
        var sections = _catalogService.QueryGrouped(_settings, SearchText, SelectedGroup, false);

        SoftwareGroups.Clear();
        foreach (var section in sections)
        {
            var uiSection = new GroupSoftwareSection
            {
                GroupName = section.Name
            };
            foreach (var item in section.Items)
            {
                uiSection.Items.Add(item);
            }

            SoftwareGroups.Add(uiSection);
        }

        // The lookup searches all stored programs, not just the visible ones. A selected item
        // hidden by the search stays selected; a deleted one becomes null.
        SelectedSoftware = selectedId is null
            ? null
            : _settings.SoftwareItems.FirstOrDefault(s => s.Id == selectedId);

        OnPropertyChanged(nameof(TotalSoftwareCount));
        OnPropertyChanged(nameof(TotalCountText));
    }

    /// <summary>
    /// `async void` because a synchronous command lambda calls it, so save errors are caught
    /// inside. A null `existing` means add, and otherwise edit; each path checks its own flag.
    /// </summary>
    private async void ShowEditor(SoftwareConfig? existing)
    {
        if (existing is null && !ShowAddMenu)
        {
            return;
        }

        if (existing is not null && !ShowEditMenu)
        {
            return;
        }

        var window = new SoftwareEditorWindow(existing, GetAssignableGroups())
        {
            Owner = Application.Current.MainWindow
        };

        // Only a confirmed dialog that produced a `Result` leads to a save.
        if (window.ShowDialog() == true && window.Result is not null)
        {
            // The dialog has closed by now; a save that fails shows its error instead of a status.
            try
            {
                await SaveEditedAsync(existing, window.Result);
            }
            catch (Exception ex)
            {
                MessageBox.Show(L.Error(ex), L.Get("Error.SaveFailed"), MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }

    private async Task SaveEditedAsync(SoftwareConfig? existing, SoftwareConfig result)
    {
        if (existing is null)
        {
            // A new entry always gets a fresh `Guid`, whatever the editor set.
            result.Id = Guid.NewGuid();
            if (result.SortOrder == 0)
            {
                // A `SortOrder` of 0 places the entry after the others: with 4 programs stored, it
                // becomes 5.
                result.SortOrder = _settings.SoftwareItems.Count + 1;
            }

            _settings.SoftwareItems.Add(result);
        }
        else
        {
            // An edit copies the fields onto the existing object, so the object already held by
            // the settings and the list stays the same one.
            CopyEditableFields(result, existing);
        }

        // Registers the group name so that it shows up in `Groups` after `RefreshGroups`.
        _catalogService.EnsureKnownGroup(_settings, result.Group);
        await _repository.SaveAsync(_settings);
        RefreshGroups();
        ApplyFilter();
        SelectedSoftware = _settings.SoftwareItems.FirstOrDefault(s => s.Id == result.Id);
        StatusMessage = existing is null
            ? L.Get("Status.Added")
            : L.Get("Status.Updated");
    }

    /// <summary>
    /// Copies only the fields listed; `Id` and every other field on `target` keep their values.
    /// </summary>
    private static void CopyEditableFields(SoftwareConfig source, SoftwareConfig target)
    {
        target.Name = source.Name;
        target.ExecutablePath = source.ExecutablePath;
        target.Arguments = source.Arguments;
        target.WorkingDirectory = source.WorkingDirectory;
        target.RunAsAdmin = source.RunAsAdmin;
        target.IsEnabled = source.IsEnabled;
        target.IsPinned = source.IsPinned;
        target.Group = source.Group;
        target.SortOrder = source.SortOrder;
        target.LaunchType = source.LaunchType;
        target.ConfigWebUrl = source.ConfigWebUrl;
        // If the path is unchanged, a change notice is still raised so that image bindings read
        // the image again.
        if (target.CardImagePath != source.CardImagePath)
        {
            target.CardImagePath = source.CardImagePath;
        }
        else
        {
            target.NotifyCardImagePathChanged();
        }

        // `ToList` gives `target` its own list instead of sharing `source`'s list.
        target.CardTags = source.CardTags.ToList();
        target.KeyMousePresets = source.KeyMousePresets;
    }

    private async Task DeleteSelectedAsync()
    {
        if (!ShowDeleteMenu || SelectedSoftware is null)
        {
            return;
        }

        // Nothing is removed unless the user answers Yes.
        if (MessageBox.Show(L.Format("Main.DeleteConfirm", SelectedSoftware.Name), L.Get("Common.ConfirmDelete"), MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
        {
            return;
        }

        // The images are removed before the entry: first by the program's `Id`, then the file
        // named by its current `CardImagePath`.
        _cardImageService.DeleteAllImagesForSoftware(SelectedSoftware.Id);
        _cardImageService.DeleteImage(SelectedSoftware.CardImagePath);
        // The program is removed by `Id`; the following `ApplyFilter` then finds no match and
        // clears the selection.
        _settings.SoftwareItems.RemoveAll(s => s.Id == SelectedSoftware.Id);
        await _repository.SaveAsync(_settings);
        RefreshGroups();
        ApplyFilter();
        StatusMessage = L.Get("Status.Deleted");
    }

    private async Task ToggleEnabledAsync()
    {
        if (!ShowToggleEnabledMenu || SelectedSoftware is null)
        {
            return;
        }

        // The flag is flipped on the object held in the settings, so the save below includes it.
        SelectedSoftware.IsEnabled = !SelectedSoftware.IsEnabled;
        await _repository.SaveAsync(_settings);
        RefreshGroups();
        ApplyFilter();
        // `ApplyFilter` found the same object again by `Id`, so this reads the value that was just
        // flipped.
        StatusMessage = SelectedSoftware is { IsEnabled: true } ? L.Get("Status.Enabled") : L.Get("Status.Disabled");
    }

    private async Task TogglePinAsync()
    {
        if (!ShowPinMenu || SelectedSoftware is null)
        {
            return;
        }

        SelectedSoftware.IsPinned = !SelectedSoftware.IsPinned;
        await _repository.SaveAsync(_settings);
        // Unlike enable/disable, pinning does not rebuild `Groups`.
        ApplyFilter();
        StatusMessage = SelectedSoftware is { IsPinned: true } ? L.Get("Status.Pinned") : L.Get("Status.Unpinned");
    }

    private async Task LaunchSelectedAsync()
    {
        if (SelectedSoftware is null)
        {
            return;
        }

        await LaunchSoftwareAsync(SelectedSoftware);
    }

    /// <summary>
    /// After a successful launch the settings are saved, and the status shows the program's
    /// `LaunchCount` as it is after the launch. A failure in the save is caught by the general
    /// handler and shown as a launch failure.
    /// </summary>
    private async Task LaunchSoftwareAsync(SoftwareConfig software, bool forceRunAsAdmin = false)
    {
        try
        {
            await _launchService.LaunchAsync(software, forceRunAsAdmin);
            await _repository.SaveAsync(_settings);
            SelectedSoftware = software;
            // Raised explicitly because the setter does nothing when the same object is assigned
            // again, and bindings should still refresh.
            OnPropertyChanged(nameof(SelectedSoftware));
            StatusMessage = L.Format("Status.Launched", software.Name, software.LaunchCount);
        }
        catch (Exception ex) when (IsElevationIssue(ex))
        {
            // A first failure offers to run as admin; a failure while already forcing admin uses
            // the retry prompt. Each Yes calls this method again with elevation forced, so the
            // retries continue until the launch succeeds or the user says No.
            var prompt = forceRunAsAdmin
                ? L.Get("Error.LaunchUacDeniedRetry")
                : L.Get("Error.LaunchOfferRunAsAdmin");
            var retry = MessageBox.Show(
                prompt,
                L.Get("Error.LaunchFailed"),
                MessageBoxButton.YesNo,
                MessageBoxImage.Question);
            if (retry == MessageBoxResult.Yes)
            {
                await LaunchSoftwareAsync(software, forceRunAsAdmin: true);
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show(L.Error(ex), L.Get("Error.LaunchFailed"), MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// Only a `LocalizedFaultException` whose key is the user-cancel key or the requires-elevation
    /// key counts; every other error goes to the general handler.
    /// </summary>
    private static bool IsElevationIssue(Exception ex)
    {
        return ex is LocalizedFaultException faultEx
               && faultEx.Key is "Error.LaunchCanceledByUser" or "Error.LaunchRequiresElevation";
    }

    private async Task ExportAsync()
    {
        if (!ShowExportMenu)
        {
            return;
        }

        var dialog = new SaveFileDialog
        {
            Title = L.Get("Main.ExportTitle"),
            Filter = L.Get("Main.ExportFilter"),
            FileName = $"raptor-banco-soft-{DateTime.Now:yyyyMMdd-HHmmss}.json",
            DefaultExt = ".json",
        };

        // A cancelled dialog exports nothing.
        if (dialog.ShowDialog() != true)
        {
            return;
        }

        try
        {
            await _backupService.ExportAsync(_settings, dialog.FileName);
            StatusMessage = L.Format("Status.Exported", Path.GetFileName(dialog.FileName), _settings.SoftwareItems.Count);
        }
        catch (Exception ex)
        {
            MessageBox.Show(L.Error(ex), L.Get("Error.ExportFailed"), MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private async Task ImportAsync()
    {
        if (!ShowImportMenu)
        {
            return;
        }

        var dialog = new OpenFileDialog
        {
            Title = L.Get("Main.ImportTitle"),
            Filter = L.Get("Main.FileFilter"),
            Multiselect = true,
        };

        if (dialog.ShowDialog() != true)
        {
            return;
        }

        try
        {
            // With one file, the mode is chosen first, and then the file is imported with that
            // mode.
            if (dialog.FileNames.Length == 1)
            {
                var importMode = await ResolveImportModeAsync(dialog.FileNames[0]);
                if (importMode is null)
                {
                    // A null mode means the user cancelled the prompt, so nothing is imported.
                    return;
                }

                var importResult = await _backupService.ImportAsync(dialog.FileNames[0], importMode.Value);
                await ApplyImportResultAsync(importResult, dialog.FileNames[0]);
                return;
            }

            // With several files, each one is merged without saving or refreshing, then settings
            // are saved once after the loop. Each file is imported in Merge mode, so a full backup
            // among them merges its entries too and never replaces the whole settings.
            var importedCount = 0;
            foreach (var filePath in dialog.FileNames)
            {
                var importResult = await _backupService.ImportAsync(filePath, ConfigImportMode.Merge);
                importedCount += await ApplyImportResultAsync(importResult, filePath, persist: false, updateStatus: false);
            }

            await _repository.SaveAsync(_settings);
            RefreshGroups();
            ApplyFilter();
            // The status reports the summed item count and the number of files chosen.
            StatusMessage = L.Format("Status.ImportedMultiple", importedCount, dialog.FileNames.Length);
        }
        catch (Exception ex)
        {
            MessageBox.Show(L.Error(ex), L.Get("Error.ImportFailed"), MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private async Task<ConfigImportMode?> ResolveImportModeAsync(string filePath)
    {
        // This import is done only to read `IsFullBackup`; its result is thrown away and the file
        // is read again with the chosen mode.
        var imported = await _backupService.ImportAsync(filePath, ConfigImportMode.Merge);
        if (!imported.IsFullBackup)
        {
            return ConfigImportMode.Merge;
        }

        var answer = MessageBox.Show(
            L.Get("Main.ImportFullBackupPrompt"),
            L.Get("Main.ImportTitle"),
            MessageBoxButton.YesNoCancel,
            MessageBoxImage.Question);
        // Yes merges, No replaces, and Cancel or closing the box gives null, which stops the
        // import.
        return answer switch
        {
            MessageBoxResult.Yes => ConfigImportMode.Merge,
            MessageBoxResult.No => ConfigImportMode.Replace,
            _ => null,
        };
    }

    private async Task<int> ApplyImportResultAsync(ConfigImportResult result, string filePath, bool persist = true, bool updateStatus = true)
    {
        // The settings are replaced only when the result is a full backup and it carries
        // `FullSettings`; otherwise its items are merged into the current settings.
        if (result.IsFullBackup && result.FullSettings is not null)
        {
            _settings = result.FullSettings;
            // Cleared because the old objects are not part of the new settings.
            SelectedSoftware = null;
            // Batch imports pass `persist` and `updateStatus` as false, so they can save, refresh
            // and report once for all files.
            if (persist)
            {
                await _repository.SaveAsync(_settings);
                RefreshGroups();
                ApplyFilter();
            }

            if (updateStatus)
            {
                StatusMessage = L.Format("Status.Restored", Path.GetFileName(filePath), result.ImportedItemCount);
            }

            // The returned count is what the batch caller adds up.
            return result.ImportedItemCount;
        }

        _catalogService.MergeImported(_settings, result.SoftwareItems);
        if (persist)
        {
            await _repository.SaveAsync(_settings);
            RefreshGroups();
            ApplyFilter();
        }

        if (updateStatus)
        {
            StatusMessage = L.Format("Status.ImportedFile", result.ImportedItemCount, Path.GetFileName(filePath));
        }

        return result.ImportedItemCount;
    }

    private bool CanLaunchSelected()
    {
        // Needs an enabled selection with a launch target. Web-config entries need a valid HTTP
        // URL; all other types need a non-blank `ExecutablePath`. No feature flag is checked here.
        return SelectedSoftware is { IsEnabled: true } software && CanLaunch(software);
    }

    private static bool CanLaunch(SoftwareConfig software)
    {
        if (software.LaunchType == SoftwareLaunchType.WebConfig)
        {
            return LaunchService.IsValidHttpUrl(software.ConfigWebUrl);
        }

        return !string.IsNullOrWhiteSpace(software.ExecutablePath);
    }

    private bool CanOpenConfigTool()
    {
        // The null-conditional makes this false when nothing is selected.
        return SelectedSoftware?.LaunchType == SoftwareLaunchType.WebConfig
               && LaunchService.IsValidHttpUrl(SelectedSoftware?.ConfigWebUrl);
    }

    private async Task OpenConfigToolAsync()
    {
        // The URL is checked again when the method runs, since the selection may have changed
        // after the predicate was last asked.
        if (SelectedSoftware is null || !LaunchService.IsValidHttpUrl(SelectedSoftware.ConfigWebUrl))
        {
            return;
        }

        try
        {
            await _browserService.OpenUrlAsync(SelectedSoftware.ConfigWebUrl);
            StatusMessage = L.Format("Status.ConfigToolOpened", SelectedSoftware.Name);
        }
        catch (Exception ex)
        {
            MessageBox.Show(L.Error(ex), L.Get("Error.OpenFailed"), MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// When this is called from a setter, `CallerMemberName` fills in the property's own name.
    /// </summary>
    private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
