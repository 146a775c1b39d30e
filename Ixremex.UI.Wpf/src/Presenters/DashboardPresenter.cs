/*
 * Hosts the main dashboard window, whose view model holds one command per menu entry and a
 * CurrentPage that the window displays. Each navigation command runs a handler here that builds a
 * fresh page view, sets a new view model as its DataContext and puts the page into CurrentPage.
 * The exit command instead asks the app manager to shut down. Some page view models are given the
 * service container and the rest are built with no arguments.
 */
using System.Windows.Input;
using LightInject;
using Ixremex.UI.Wpf.Abstraction;
using Ixremex.UI.Wpf.Pages.Dashboard;
using Ixremex.UI.Wpf.Services.AppManager;
using Ixremex.UI.Wpf.ViewModels;
using Ixremex.UI.Wpf.ViewModels.Pages;
using Ixremex.UI.Wpf.Views;

namespace Ixremex.UI.Wpf.Presenters;

internal sealed class DashboardPresenter : BasePresenter<Dashboard>
{
    public DashboardViewModel ViewModel { get; set; }
    private readonly IAppManager _appManager;
    private readonly IServiceContainer _services;

    public DashboardPresenter(IAppManager appManager, IServiceContainer services)
    {
        _appManager = appManager;
        _services = services;

        // All eleven commands go to the DashboardViewModel constructor by position, so reordering
        // them or its parameters can wire a menu entry to the wrong handler without a compile
        // error wherever the types agree.
        var newMatchCommand = new RelayCommand(NavigateToNewMatch);
        var videoConverterCommand = new RelayCommand(NavigateToVideoConverter);
        var promptGroupCommand = new RelayCommand(NavigateToPrompts);
        var teamsCommand = new RelayCommand(NavigateToTeams);
        ICommand exitCommand = new RelayCommand(Exit);
        ICommand cameraCommand = new RelayCommand(NavigateToCameras);
        ICommand licenseCommand = new RelayCommand(NavigateToLicense);
        ICommand presetsCommand = new RelayCommand(NavigateToPresets);
        ICommand maintenanceCommand = new RelayCommand(NavigateToMaintenance);
        ICommand scenesManagerCommand = new RelayCommand(NavigateToScenesManager);
        ICommand translationsCommand = new RelayCommand(NavigateToTranslations);

        ViewModel = new DashboardViewModel(newMatchCommand, videoConverterCommand, promptGroupCommand, teamsCommand,
            exitCommand, cameraCommand, licenseCommand, presetsCommand, maintenanceCommand, scenesManagerCommand,
            translationsCommand);

        // New Match is the page the dashboard opens on. It is placed before the DataContext is
        // set, so the view first binds to a model whose CurrentPage is already filled. The handler
        // ignores its argument, so passing null is fine.
        NavigateToNewMatch(null);

        View.DataContext = ViewModel;
    }

    /// <summary>
    /// Like every navigation handler here, this builds a new page and view model on each call.
    /// Returning to a page starts from fresh state rather than from the earlier instance.
    /// </summary>
    private void NavigateToCameras(object arg)
    {
        var cameras = new Cameras();
        cameras.DataContext = new CamerasViewModel(_services);
        ViewModel.CurrentPage = cameras;
    }

    private void Exit(object? arg)
    {
        // Shutdown is left to the app manager; nothing here closes the dashboard window itself.
        _appManager.Shutdown();
    }

    private void NavigateToVideoConverter(object? arg)
    {
        var page = new VideoConverter();
        page.DataContext = new VideoConverterViewModel();

        ViewModel.CurrentPage = page;
    }

    private void NavigateToPrompts(object? arg)
    {
        var page = new PromptGroups();
        page.DataContext = new PromptGroupsViewModel();

        ViewModel.CurrentPage = page;
    }

    private void NavigateToScenesManager(object? arg)
    {
        var page = new ScenesManager();
        page.DataContext = new ScenesManagerViewModel();

        ViewModel.CurrentPage = page;
    }

    private void NavigateToPresets(object? arg)
    {
        var page = new Presets();
        page.DataContext = new PresetsViewModel(_services);

        ViewModel.CurrentPage = page;
    }

    private void NavigateToNewMatch(object? arg)
    {
        var page = new Pages.Dashboard.NewMatch();
        page.DataContext = new NewMatchViewModel(_services);

        ViewModel.CurrentPage = page;
    }

    private void NavigateToTeams(object? arg)
    {
        var page = new Pages.Dashboard.Teams();
        page.DataContext = new TeamsViewModel(_services);

        ViewModel.CurrentPage = page;
    }

    private void NavigateToLicense(object? arg)
    {
        var page = new Pages.Dashboard.License();
        page.DataContext = new LicenseViewModel(_services);

        ViewModel.CurrentPage = page;
    }
    
    private void NavigateToTranslations(object? arg)
    {
        var page = new Pages.Dashboard.Translations();
        page.DataContext = new TranslationsViewModel(_services);

        ViewModel.CurrentPage = page;
    }
    
    private void NavigateToMaintenance(object? arg)
    {
        var page = new Pages.Dashboard.Maintenance();
        page.DataContext = new MaintenanceViewModel(_services);

        ViewModel.CurrentPage = page;
    }
}
