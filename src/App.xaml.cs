/*
 * Wires the launcher together at startup: one BrowserService is shared by the launch service and
 * the view model, and the window appears before the view model's asynchronous initialization is
 * awaited.
 */
using System.IO;
using System.Windows;
using ZalriTix.Core.Services;
using ZalriTix.Helpers;
using ZalriTix.ViewModels;
using ZalriTix.Views;

namespace ZalriTix;

public partial class App : Application
{
    private async void App_Startup(object sender, StartupEventArgs e)
    {
        var browserService = new BrowserService();
        var viewModel = new MainViewModel(
            new ConfigRepository(Path.Combine(ApplicationPaths.Root, "settings.json")),
            new LaunchService(browserService),
            browserService,
            new FeatureFlagsRepository(Path.Combine(ApplicationPaths.Root, "featureflags.json")));
        var window = new MainWindow { DataContext = viewModel };
        MainWindow = window;
        window.Show();
        // Runs after Show, so the window is visible while settings load.
        await viewModel.InitializeAsync();
    }
}
