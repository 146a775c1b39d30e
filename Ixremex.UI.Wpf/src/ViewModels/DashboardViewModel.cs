/*
 * Holds the dashboard's navigation and exit commands, all built by the caller and passed in, plus
 * the page currently shown. The view binds to these commands, and anything that sets CurrentPage
 * raises PropertyChanged so the bound view can switch to the new page.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using System.Windows.Input;
using Page = System.Windows.Controls.Page;

namespace Ixremex.UI.Wpf.ViewModels;

public sealed class DashboardViewModel : INotifyPropertyChanged
{
    public ICommand NavigateToNewMatch { get; }
    public ICommand NavigateToVideoConverter { get; }
    public ICommand NavigateToCameras { get; }
    public ICommand NavigateToPresets { get; }
    public ICommand NavigateToPrompts { get; }
    public ICommand NavigateToTeams { get; }
    public ICommand NavigateToScenesManager { get; }
    public ICommand NavigateToLicense { get; }
    public ICommand NavigateToMaintenance { get; }
    public ICommand NavigateToTranslations { get; }
    public ICommand Exit { get; }

    private Page _currentPage;
    /// <summary>
    /// The setter raises PropertyChanged on every assignment, even when the same page is set again,
    /// unlike SetField, which would return early on an equal value.
    /// </summary>
    public Page CurrentPage
    {
        get => _currentPage;
        set
        {
            _currentPage = value;
            OnPropertyChanged(nameof(CurrentPage));
        }
    }

    private DashboardViewModel() { }
    /// <summary>
    /// The parameter order differs from the property declaration order: prompts, teams and exit
    /// come before cameras. Callers passing arguments by position must follow this constructor's
    /// order, or a button will run another screen's command.
    /// </summary>
    public DashboardViewModel(ICommand navigateToNewMatch, ICommand navigateToVideoConverter, ICommand navigateToPrompts, ICommand navigateToTeams, ICommand exit, ICommand navigateToCameras, ICommand navigateToLicense, ICommand navigateToPresets, ICommand navigateToMaintenance, ICommand navigateToScenesManager, ICommand navigateToTranslations)
    {
        NavigateToNewMatch = navigateToNewMatch;
        NavigateToVideoConverter = navigateToVideoConverter;
        NavigateToPrompts = navigateToPrompts;
        NavigateToTeams = navigateToTeams;
        NavigateToCameras = navigateToCameras;
        NavigateToLicense = navigateToLicense;
        NavigateToPresets = navigateToPresets;
        NavigateToScenesManager = navigateToScenesManager;
        NavigateToMaintenance = navigateToMaintenance;
        NavigateToTranslations = navigateToTranslations;
        Exit = exit;
    }

    // Event for property change notifications
    public event PropertyChangedEventHandler? PropertyChanged;

    // Method to notify that a property has changed
    private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

    // Helper method to set a property and notify if the value has changed
    private bool SetField<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
    {
        if (EqualityComparer<T>.Default.Equals(field, value)) return false;

        field = value;
        OnPropertyChanged(propertyName);
        return true;
    }
}
