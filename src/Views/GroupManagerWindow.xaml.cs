using System.Windows;
using ZalriTix.Core.Services;
using ZalriTix.Helpers;
using ZalriTix.Localization;
using ZalriTix.ViewModels;

namespace ZalriTix.Views;

/// <summary>Adds, renames and deletes groups on the view model's live settings, saving each change.</summary>
public partial class GroupManagerWindow : Window
{
    private readonly MainViewModel _viewModel;
    private readonly SoftwareCatalogService _catalogService = new();

    public GroupManagerWindow(MainViewModel viewModel)
    {
        InitializeComponent();
        RaptorLogoHelper.ApplyWindowIcon(this);
        _viewModel = viewModel;
        RefreshList();
    }

    /// <summary>Every named group, empty ones too, then the default group, with their entry counts.</summary>
    private void RefreshList()
    {
        GroupsListView.ItemsSource = _catalogService
            .QueryGrouped(_viewModel.Settings, string.Empty, "__ALL__", true)
            .Select(section => new GroupRow(
                section.Name,
                LocalizationService.Instance.GetGroupDisplayName(section.Name),
                section.Items.Count))
            .ToList();
    }

    private async Task ApplyChangeAsync(string statusMessage)
    {
        await _viewModel.SaveSettingsAsync();
        _viewModel.StatusMessage = statusMessage;
        RefreshList();
    }

    private async void Add_Click(object sender, RoutedEventArgs e)
    {
        var name = NewGroupTextBox.Text.Trim();
        try
        {
            _catalogService.AddGroup(_viewModel.Settings, name);
        }
        catch (Exception ex)
        {
            MessageBox.Show(L.Error(ex), L.Get("Group.AddFailed"), MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        NewGroupTextBox.Clear();
        await ApplyChangeAsync(L.Format("Status.GroupAdded", name));
    }

    private async void Rename_Click(object sender, RoutedEventArgs e)
    {
        if (GroupsListView.SelectedItem is not GroupRow row)
        {
            MessageBox.Show(L.Get("Group.SelectRename"), L.Get("Common.Notice"), MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }

        var dialog = new TextInputDialog(L.Get("Group.RenameTitle"), L.Get("Group.RenamePrompt"), row.Name) { Owner = this };
        if (dialog.ShowDialog() != true)
        {
            return;
        }

        var newName = dialog.InputText.Trim();
        try
        {
            _catalogService.RenameGroup(_viewModel.Settings, row.Name, newName);
        }
        catch (Exception ex)
        {
            MessageBox.Show(L.Error(ex), L.Get("Group.RenameFailed"), MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        await ApplyChangeAsync(L.Format("Status.GroupRenamed", row.DisplayName, newName));
    }

    private async void Delete_Click(object sender, RoutedEventArgs e)
    {
        if (GroupsListView.SelectedItem is not GroupRow row)
        {
            MessageBox.Show(L.Get("Group.SelectDelete"), L.Get("Common.Notice"), MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }

        if (string.IsNullOrEmpty(row.Name))
        {
            MessageBox.Show(L.Get("Group.CannotDeleteDefault"), L.Get("Common.Notice"), MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        var question = row.Count > 0
            ? L.Format("Group.DeleteWithItems", row.Name, row.Count, LocalizationService.Instance.GetGroupDisplayName(string.Empty))
            : L.Format("Group.DeleteEmpty", row.Name);
        if (MessageBox.Show(question, L.Get("Common.ConfirmDelete"), MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
        {
            return;
        }

        try
        {
            _catalogService.DeleteGroup(_viewModel.Settings, row.Name);
        }
        catch (Exception ex)
        {
            MessageBox.Show(L.Error(ex), L.Get("Group.DeleteFailed"), MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        await ApplyChangeAsync(L.Format("Status.GroupDeleted", row.Name));
    }

    private void Close_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }

    /// <summary>One line of the list: Name "" is the default group.</summary>
    private sealed record GroupRow(string Name, string DisplayName, int Count);
}
