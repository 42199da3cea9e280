/*
 * Edits a software entry in a modal window and hands the accepted copy back through Result. The
 * constructor works on a clone of an existing entry, or on a new entry with SortOrder 1. It binds
 * that copy as DataContext and keeps the launch-type combo, the executable and web panels, the
 * image preview and a separate tag list in step with it. Tags stay in _cardTags until Save_Click
 * copies them into Result. A card image file is written as soon as it is imported, but old image
 * files are deleted only on save. Save_Click validates by launch type and sets DialogResult true,
 * and Cancel_Click sets it false.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media.Imaging;
using ZalriTix.Core.Models;
using ZalriTix.Core.Services;
using ZalriTix.Helpers;
using ZalriTix.Localization;
using Microsoft.Win32;

namespace ZalriTix.Views;

public partial class SoftwareEditorWindow : Window
{
    private readonly BrowserService _browserService = new();
    /// <summary>
    /// Built in the constructor from ApplicationPaths.Root; it resolves, imports and deletes the
    /// files that Result.CardImagePath refers to.
    /// </summary>
    private readonly CardImageService _cardImageService;
    /// <summary>
    /// Working copy of the tags shown in CardTagsListBox; only SyncCardTagsToResult writes it back
    /// to Result, and only during save.
    /// </summary>
    private readonly ObservableCollection<string> _cardTags = [];
    /// <summary>
    /// True when no existing entry was passed in; it only decides which title text is shown.
    /// </summary>
    private readonly bool _isNew;
    /// <summary>
    /// Image path the entry had when the window opened; Save_Click compares the edited path against
    /// it to decide whether the old file goes.
    /// </summary>
    private readonly string _originalCardImagePath;
    /// <summary>
    /// The two launch types the combo offers. The constructor and OnLanguageChanged find the
    /// selected item here by Type with First, which throws if that type is not in this list.
    /// </summary>
    private readonly ObservableCollection<LaunchTypeOption> _launchTypeOptions =
    [
        new()
        {
            Type = SoftwareLaunchType.Executable,
            LabelKey = "LaunchType.ExecutableOption"
        },
        new()
        {
            Type = SoftwareLaunchType.WebConfig,
            LabelKey = "LaunchType.WebConfigOption"
        }
    ];
    /// <summary>
    /// The copy being edited; the caller reads it after ShowDialog returns true.
    /// </summary>
    public SoftwareConfig Result { get; private set; }

    /// <summary>
    /// A null existing starts a new entry; availableGroups only fills the group combo.
    /// </summary>
    public SoftwareEditorWindow(SoftwareConfig? existing, IReadOnlyList<string> availableGroups)
    {
        InitializeComponent();
        RaptorLogoHelper.ApplyWindowIcon(this);

        _isNew = existing is null;
        _cardImageService = new CardImageService(ApplicationPaths.Root);
        // Working on a clone keeps form edits off the caller's object, so a cancelled dialog
        // leaves existing as it was.
        Result = existing is null
            ? new SoftwareConfig { SortOrder = 1 }
            : Clone(existing);
        // Taken after cloning and before any edit, as the baseline for image cleanup in
        // Save_Click.
        _originalCardImagePath = Result.CardImagePath;

        DataContext = Result;
        GroupComboBox.ItemsSource = availableGroups;
        LaunchTypeComboBox.ItemsSource = _launchTypeOptions;
        LaunchTypeComboBox.DisplayMemberPath = nameof(LaunchTypeOption.Label);
        LaunchTypeComboBox.SelectedItem = _launchTypeOptions.First(o => o.Type == Result.LaunchType);
        RefreshTitle();
        // Unsubscribing on Closed stops the shared LocalizationService.Instance from calling into,
        // and holding on to, a closed window.
        LocalizationService.Instance.LanguageChanged += OnLanguageChanged;
        Closed += (_, _) => LocalizationService.Instance.LanguageChanged -= OnLanguageChanged;

        // Keeps the panels and the preview in step whenever LaunchType or CardImagePath change,
        // whether through bindings or through code.
        Result.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(SoftwareConfig.LaunchType))
                UpdateLaunchTypePanels();
            else if (e.PropertyName == nameof(SoftwareConfig.CardImagePath))
                RefreshCardImagePreview();
        };

        // Run once for the starting state, because the handler above only reacts to later changes.
        UpdateLaunchTypePanels();
        RefreshCardImagePreview();

        CardTagsListBox.ItemsSource = _cardTags;
        // Blank tags are dropped and the rest are trimmed, so " x " loads as "x".
        foreach (var tag in Result.CardTags)
        {
            if (!string.IsNullOrWhiteSpace(tag))
                _cardTags.Add(tag.Trim());
        }
    }

    /// <summary>
    /// Label raises no change notification, so the combo gets its ItemsSource again to re-read
    /// every Label. The type is captured first because clearing ItemsSource drops the selection,
    /// and SyncLaunchTypeFromCombo ignores that empty selection.
    /// </summary>
    private void OnLanguageChanged(object? sender, EventArgs e)
    {
        RefreshTitle();
        var selectedType = GetSelectedLaunchType();
        LaunchTypeComboBox.ItemsSource = null;
        LaunchTypeComboBox.ItemsSource = _launchTypeOptions;
        LaunchTypeComboBox.SelectedItem = _launchTypeOptions.First(o => o.Type == selectedType);
    }

    private void RefreshTitle()
    {
        Title = _isNew ? L.Get("Editor.TitleNew") : L.Get("Editor.TitleEdit");
    }

    /// <summary>
    /// Copies the listed properties into a new SoftwareConfig. CardTags and KeyMousePresets get new
    /// collections, the presets keyed case-insensitively, so adding or removing items in the copy
    /// leaves the source's collections alone.
    /// </summary>
    private static SoftwareConfig Clone(SoftwareConfig source)
    {
        return new SoftwareConfig
        {
            Id = source.Id,
            Name = source.Name,
            LaunchType = source.LaunchType,
            ConfigWebUrl = source.ConfigWebUrl,
            CardImagePath = source.CardImagePath,
            CardTags = source.CardTags.ToList(),
            ExecutablePath = source.ExecutablePath,
            Arguments = source.Arguments,
            WorkingDirectory = source.WorkingDirectory,
            RunAsAdmin = source.RunAsAdmin,
            IsEnabled = source.IsEnabled,
            IsPinned = source.IsPinned,
            Group = source.Group,
            SortOrder = source.SortOrder,
            LaunchCount = source.LaunchCount,
            LastLaunchTime = source.LastLaunchTime,
            KeyMousePresets = new Dictionary<string, string>(
                source.KeyMousePresets,
                StringComparer.OrdinalIgnoreCase)
        };
    }

    /// <summary>
    /// Falls back to the placeholder whenever the stored path resolves to no existing image,
    /// including an empty path after clearing.
    /// </summary>
    private void RefreshCardImagePreview()
    {
        if (Result is null)
        {
            CardImagePreview.Source = null;
            CardImagePlaceholder.Visibility = Visibility.Visible;
            return;
        }

        var fullPath = _cardImageService.ResolveFullPath(Result.CardImagePath);
        if (!_cardImageService.ImageExists(Result.CardImagePath))
        {
            CardImagePreview.Source = null;
            CardImagePlaceholder.Visibility = Visibility.Visible;
            return;
        }

        // The last write time goes into the URI as ?v=ticks and IgnoreImageCache is set, so a file
        // rewritten under the same name loads fresh instead of showing the earlier bitmap. OnLoad
        // reads the whole image at EndInit.
        var ticks = File.GetLastWriteTimeUtc(fullPath).Ticks;
        var bitmap = new BitmapImage();
        bitmap.BeginInit();
        bitmap.CacheOption = BitmapCacheOption.OnLoad;
        bitmap.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
        bitmap.UriSource = new Uri($"{new Uri(fullPath, UriKind.Absolute).AbsoluteUri}?v={ticks}");
        bitmap.EndInit();

        CardImagePreview.Source = bitmap;
        CardImagePlaceholder.Visibility = Visibility.Collapsed;
    }

    /// <summary>
    /// ImportImage gets the entry Id, the chosen file and the current path, and returns the new
    /// relative path. Any exception shows a warning and leaves CardImagePath unchanged, because
    /// ApplyCardImagePath is never reached.
    /// </summary>
    private void ImportCardImage_Click(object sender, RoutedEventArgs e)
    {
        if (Result is null)
            return;

        var dialog = new OpenFileDialog
        {
            Title = L.Get("Editor.SelectCardImage"),
            Filter = L.Get("Editor.ImageFilter")
        };

        if (dialog.ShowDialog() != true)
            return;

        try
        {
            var relativePath = _cardImageService.ImportImage(
                Result.Id,
                dialog.FileName,
                Result.CardImagePath);
            ApplyCardImagePath(relativePath);
            RefreshCardImagePreview();
        }
        catch (Exception ex)
        {
            MessageBox.Show(L.Error(ex), L.Get("Error.ImportImageFailed"), MessageBoxButton.OK,
                MessageBoxImage.Warning);
        }
    }

    private void ClearCardImage_Click(object sender, RoutedEventArgs e)
    {
        if (Result is null)
            return;

        // Only the path is cleared here; Save_Click deletes the files, so Cancel keeps the image.
        ApplyCardImagePath(string.Empty);
        RefreshCardImagePreview();
    }

    /// <summary>
    /// An import can return the same relative path it had before. In that case the setter is
    /// skipped and NotifyCardImagePathChanged is called instead, so listeners still hear about the
    /// rewritten file.
    /// </summary>
    private void ApplyCardImagePath(string? path)
    {
        if (Result is null)
            return;
        if (Result.CardImagePath != path)
            Result.CardImagePath = path;
        else
            Result.NotifyCardImagePathChanged();
    }

    private void LaunchTypeComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        SyncLaunchTypeFromCombo();
    }

    /// <summary>
    /// Both SelectionChanged and Save_Click use this to copy the combo's choice into Result. A null
    /// or foreign selection is ignored, such as during the rebind in OnLanguageChanged.
    /// </summary>
    private void SyncLaunchTypeFromCombo()
    {
        if (Result is null || LaunchTypeComboBox.SelectedItem is not LaunchTypeOption option)
            return;
        Result.LaunchType = option.Type;
        UpdateLaunchTypePanels();
    }

    /// <summary>
    /// Prefers the combo's choice, then Result.LaunchType, then Executable.
    /// </summary>
    private SoftwareLaunchType GetSelectedLaunchType()
    {
        return LaunchTypeComboBox.SelectedItem is LaunchTypeOption option
            ? option.Type
            : Result?.LaunchType ?? SoftwareLaunchType.Executable;
    }

    /// <summary>
    /// Label is read from LabelKey each time, which is why OnLanguageChanged rebinds the combo.
    /// </summary>
    private sealed class LaunchTypeOption
    {
        public required SoftwareLaunchType Type { get; init; }
        public required string LabelKey { get; init; }
        public string Label => L.Get(LabelKey);
    }

    /// <summary>
    /// Any type other than Executable shows the web panel; RunAsAdmin can only be changed for
    /// executables.
    /// </summary>
    private void UpdateLaunchTypePanels()
    {
        if (Result is null)
            return;

        var isExecutable = Result.LaunchType == SoftwareLaunchType.Executable;
        ExecutablePanel.Visibility = isExecutable ? Visibility.Visible : Visibility.Collapsed;
        WebConfigPanel.Visibility = isExecutable ? Visibility.Collapsed : Visibility.Visible;
        RunAsAdminCheckBox.IsEnabled = isExecutable;
    }

    /// <summary>
    /// An exception escaping an async void handler reaches no caller, so opening failures are
    /// caught and shown here.
    /// </summary>
    private async void OpenWebConfig_Click(object sender, RoutedEventArgs e)
    {
        if (Result is null)
            return;

        // Trimmed only for the check and the open; the bound value itself is not changed here.
        var url = Result.ConfigWebUrl.Trim();
        if (!LaunchService.IsValidHttpUrl(url))
        {
            MessageBox.Show(L.Get("Editor.UrlRequired"), L.Get("Editor.CannotOpen"),
                MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        try
        {
            await _browserService.OpenUrlAsync(url);
        }
        catch (Exception ex)
        {
            MessageBox.Show(L.Error(ex), L.Get("Error.OpenFailed"), MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private void BrowseExecutable_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new OpenFileDialog
        {
            Title = L.Get("Editor.SelectExecutable"),
            Filter = L.Get("Editor.ExecutableFilter")
        };

        // The working directory is filled from the executable's folder only while it is blank, so
        // one already chosen is kept; for example, C:\Tools\app.exe gives C:\Tools.
        if (dialog.ShowDialog() == true && Result is not null)
        {
            Result.ExecutablePath = dialog.FileName;
            if (string.IsNullOrWhiteSpace(Result.WorkingDirectory))
                Result.WorkingDirectory = Path.GetDirectoryName(dialog.FileName) ?? string.Empty;
        }
    }

    private void AddCardTag_Click(object sender, RoutedEventArgs e)
    {
        var tag = NewCardTagTextBox.Text.Trim();
        if (string.IsNullOrWhiteSpace(tag))
            return;

        // Duplicates are matched ignoring case, so "App" is refused when "app" is already listed.
        if (_cardTags.Any(t => string.Equals(t, tag, StringComparison.OrdinalIgnoreCase)))
        {
            MessageBox.Show(L.Get("Editor.TagExists"), L.Get("Common.Notice"), MessageBoxButton.OK,
                MessageBoxImage.Information);
            return;
        }

        _cardTags.Add(tag);
        // Clearing the box and refocusing it lets the next tag be typed straight away.
        NewCardTagTextBox.Clear();
        NewCardTagTextBox.Focus();
    }

    private void RemoveCardTag_Click(object sender, RoutedEventArgs e)
    {
        // The clicked button's DataContext is the tag of its list item; Remove takes out the first
        // equal string.
        if ((sender as System.Windows.Controls.Button)?.DataContext is string tag)
            _cardTags.Remove(tag);
    }

    private void SyncCardTagsToResult()
    {
        if (Result is null)
            return;

        // Trims, drops blanks and keeps the first of any case-insensitive duplicates; for example,
        // "a", " A ", "" and "b" become "a" and "b".
        Result.CardTags = _cardTags
            .Select(t => t.Trim())
            .Where(t => !string.IsNullOrWhiteSpace(t))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    private void BrowseWorkingDirectory_Click(object sender, RoutedEventArgs e)
    {
        // Cancelling the folder dialog leaves WorkingDirectory as it was.
        var dialog = new System.Windows.Forms.FolderBrowserDialog
        {
            Description = L.Get("Editor.SelectWorkingDir")
        };

        if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK && Result is not null)
            Result.WorkingDirectory = dialog.SelectedPath;
    }

    private void Save_Click(object sender, RoutedEventArgs e)
    {
        if (Result is null)
            return;

        // The combo is read again in case its selection and Result.LaunchType differ, and the type
        // it yields decides which validation runs.
        SyncLaunchTypeFromCombo();
        var launchType = GetSelectedLaunchType();
        Result.LaunchType = launchType;

        // Validation stops at the first failure and leaves the window open with all edits intact.
        if (string.IsNullOrWhiteSpace(Result.Name))
        {
            MessageBox.Show(L.Get("Editor.NameRequired"), L.Get("Common.ValidationFailed"),
                MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        if (launchType == SoftwareLaunchType.Executable)
        {
            if (string.IsNullOrWhiteSpace(Result.ExecutablePath))
            {
                MessageBox.Show(L.Get("Editor.ExecutableRequired"), L.Get("Common.ValidationFailed"),
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
        }
        else
        {
            var url = Result.ConfigWebUrl.Trim();
            if (!LaunchService.IsValidHttpUrl(url))
            {
                MessageBox.Show(L.Get("Editor.WebUrlRequired"), L.Get("Common.ValidationFailed"),
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // For web entries the trimmed URL is stored and the executable fields are reset, so no
            // leftover launch settings are saved with it.
            Result.ConfigWebUrl = url;
            Result.ExecutablePath = string.Empty;
            Result.Arguments = string.Empty;
            Result.WorkingDirectory = string.Empty;
            Result.RunAsAdmin = false;
        }

        // Tags must be copied here because _cardTags is not bound to Result.
        SyncCardTagsToResult();
        // A cleared or replaced image goes only now. Both deletes run: one removes every image
        // stored for this Id, the other the path the entry had, whose name may not follow the
        // per-Id layout.
        if (_cardImageService.ResolveFullPath(Result.CardImagePath) != _cardImageService.ResolveFullPath(_originalCardImagePath))
            _cardImageService.DeleteImage(_originalCardImagePath);
        if (string.IsNullOrWhiteSpace(Result.CardImagePath))
            _cardImageService.DeleteAllImagesForSoftware(Result.Id);
        // ShowDialog then returns true, telling the caller that Result holds the accepted edits.
        DialogResult = true;
        Close();
    }

    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
        // Result keeps whatever was edited; only ShowDialog returning false marks the edits as
        // rejected.
        DialogResult = false;
        Close();
    }
}
