/*
 * Backs the teams page, a list of team cards showing each team's decoded logo with edit and delete
 * commands. The constructor stores the service container, sets up the add command and starts a
 * background load. Every edit, add or delete ends by calling LoadTeams, which replaces the whole
 * Teams sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using LightInject;
using Ixremex.Application.Providers;
using Ixremex.UI.Wpf.Abstraction;
using Ixremex.UI.Wpf.Presenters;
using Ixremex.UI.Wpf.Services.Images;
using Ixremex.UI.Wpf.ViewModels.Controls.Teams;
using Ixremex.UI.Wpf.Views;

namespace Ixremex.UI.Wpf.ViewModels.Pages;

public class TeamsViewModel : System.ComponentModel.INotifyPropertyChanged
{
    private IEnumerable<TeamCardViewModel> _teams;
    private readonly IServiceContainer _services;

    /// <summary>
    /// Each load assigns a deferred LINQ query, not a list. The projection therefore runs again on
    /// every enumeration, creating fresh card view models, commands and decoded logos each time.
    /// </summary>
    public IEnumerable<TeamCardViewModel> Teams
    {
        get => _teams;
        private set
        {
            _teams = value;
            OnPropertyChanged();
        }
    }

    public ICommand OpenAddTeam { get; }

    /// <summary>
    /// This constructor leaves OpenAddTeam null and starts no load.
    /// </summary>
    private TeamsViewModel()
    {
    }

    public TeamsViewModel(IServiceContainer services)
    {
        _services = services;

        // A null id opens the edit window for a new team. Its callback reloads the cards.
        OpenAddTeam = new RelayCommand(args =>
        {
            var teamEdit = new TeamEdit(null, async () => { await LoadTeams(); });
            teamEdit.ShowDialog();
        });

        // Runs in the background, so Teams stays null until the first load assigns it.
        Task.Run(() => LoadTeams());
    }

    public async Task LoadTeams()
    {
        var teams = TeamProvider.GetAll();
        Teams = teams.Select(team => new TeamCardViewModel(
            team.Id,
            team.Name,
            ImageSerializer.DeserializeBitmapImage(team.Logo),
            openTeamEdit: new AsyncCommand(o =>
            {
                var editWindow = new TeamEdit(team.Id, async () => { await LoadTeams(); });
                editWindow.ShowDialog();
                return Task.CompletedTask;
            }),
            deleteTeam: new AsyncCommand(o =>
            {
                var deleteTeamPrompt = new QuestionPromptPresenter();
                deleteTeamPrompt.ShowDialog("Delete team",
                    $"Are you sure to delete the team {team.Name}?", async () =>
                    {
                        // Deletes, closes the prompt, then reloads so the card disappears.
                        TeamProvider.DeleteById(team.Id);
                        deleteTeamPrompt.Close();

                        await LoadTeams();
                    }, () =>
                    {
                        deleteTeamPrompt.Close();
                        return Task.CompletedTask;
                    });


                return Task.CompletedTask;
            })));
    }

    public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

    protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Assigns the value and notifies only when Equals reports a change, returning whether it did.
    /// </summary>
    protected bool SetField<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
    {
        if (Equals(field, value)) return false;
        field = value;
        OnPropertyChanged(propertyName);
        return true;
    }
}
