/*
 * Backs the form for starting a new match. A background Init loads teams, decision groups, scenes
 * and translations, preselects the first of each list and fills in the current date and time.
 * OpenChallengeBoard builds a match record from the form's current selections and opens a
 * ChallengeBoardPresenter with camera services taken from the container. StartMatchButtonIsEnabled
 * is recomputed whenever SelectedPromptGroup is assigned. NewMatchButtonVisibility is decided
 * once, from the license status, during construction.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using LightInject;
using RecEngine.Engine.Abstractions.Providers;
using LicenseManager = Ixremex.Application.License.LicenseManager;
using Ixremex.Application.Providers;
using Ixremex.Application.Services.VideoDeviceManager;
using Ixremex.Application.Stores.Decisions;
using Ixremex.Application.Stores.Scenes;
using Ixremex.Infrastructure.DAL.Entities;
using Ixremex.UI.Wpf.Abstraction;
using Ixremex.UI.Wpf.Presenters;
using Ixremex.UI.Wpf.Services.Images;
using Ixremex.UI.Wpf.ViewModels.Shared;

namespace Ixremex.UI.Wpf.ViewModels.Pages;

public class NewMatchViewModel : INotifyPropertyChanged
{
	private TeamPreviewViewModel? _selectedTeamA;
	private TeamPreviewViewModel? _selectedTeamB;
	private List<TeamPreviewViewModel>? _teams;
	private DecisionGroup? _selectedPromptGroup;
	private List<DecisionGroup>? _promptGroups;
	private IEnumerable<Scene> _scenes;
	private Scene _selectedScene;
	private string _date;
	private string _time;

	private IEnumerable<TranslationsEntity>? _translations;
	private TranslationsEntity? _selectedTranslations;
	private bool _startMatchButtonIsEnabled;
	public Visibility NewMatchButtonVisibility { get; }
	public TeamPreviewViewModel? SelectedTeamA { get => _selectedTeamA; set { _selectedTeamA = value; OnPropertyChanged(nameof(SelectedTeamA)); } }
	public TeamPreviewViewModel? SelectedTeamB { get => _selectedTeamB; set { _selectedTeamB = value; OnPropertyChanged(nameof(SelectedTeamB)); } }
	public List<TeamPreviewViewModel>? Teams { get => _teams; private set { _teams = value; OnPropertyChanged(nameof(Teams)); } }

	public DecisionGroup? SelectedPromptGroup
	{
		get => _selectedPromptGroup;
		set
		{
			_selectedPromptGroup = value;
			OnPropertyChanged(nameof(SelectedPromptGroup));

			// The button is disabled only when no group is selected while groups exist. If Init
			// finds no groups, FirstOrDefault gives null, Any() is false, and the button is
			// enabled. With two groups and the first preselected, it is also enabled. Clearing the
			// selection while those groups exist disables it.
			if (this.SelectedPromptGroup is null && this.PromptGroups.Any())
			{
				this.StartMatchButtonIsEnabled = false;
				return;
			}

			this.StartMatchButtonIsEnabled = true;
		}
	}

	public List<DecisionGroup>? PromptGroups { get => _promptGroups; set { _promptGroups = value; OnPropertyChanged(nameof(PromptGroups)); } }
	public IEnumerable<Scene>? Scenes { get => _scenes; set { _scenes = value; OnPropertyChanged(nameof(Scenes)); } }
	public Scene? SelectedScene { get => _selectedScene; set { _selectedScene = value; OnPropertyChanged(nameof(SelectedScene)); } }
	public string? Date { get => _date; set { _date = value; OnPropertyChanged(nameof(Date)); } }
	public string? Time { get => _time; set { _time = value; OnPropertyChanged(nameof(Time)); } }
	public IEnumerable<TranslationsEntity>? Translations { get => _translations; set { _translations = value; OnPropertyChanged(nameof(Translations)); } }
	public TranslationsEntity? SelectedTranslations { get => _selectedTranslations; set { _selectedTranslations = value; OnPropertyChanged(nameof(SelectedTranslations)); } }

	public ICommand OpenChallengeBoard { get; }
	public ICommand SetTimeNow { get; }

	public event PropertyChangedEventHandler? PropertyChanged;
	public bool StartMatchButtonIsEnabled
	{
		get => _startMatchButtonIsEnabled;
		set
		{
			_startMatchButtonIsEnabled = value;
			OnPropertyChanged(nameof(StartMatchButtonIsEnabled));
		}
	}

	/// <summary>
	/// Leaves every property at its default and creates no commands.
	/// </summary>
	private NewMatchViewModel()
	{
	}

	private void SetCurrentTime()
	{
		var now = DateTime.Now;
		// Date is written as day.month.year with dots, and Time uses the 24-hour clock, for
		// example "14:05". Both come from local time, whereas Timestamp below uses UTC.
		this.Date = now.ToString("dd.MM.yyyy");
		this.Time = now.ToString("HH:mm");
	}

	public NewMatchViewModel(IServiceContainer services)
	{
		// Starts disabled and stays so until Init assigns SelectedPromptGroup.
		this.StartMatchButtonIsEnabled = false;

		this.SetTimeNow = new RelayCommand(args =>
		{
			this.SetCurrentTime();
		});

		this.OpenChallengeBoard = new RelayCommand(args =>
		{
			// Each click creates a new Guid, so every opening produces a separate match record.
			// TeamA and TeamB are null when no team is selected. Date and Time carry whatever
			// strings the form holds at that moment.
			var matchInfoEntity = new MatchInfoEntity
			{
				Id = Guid.NewGuid(),
				Date = this.Date,
				Time = this.Time,
				Timestamp = DateTime.UtcNow,
				TeamA = this.SelectedTeamA?.Name,
				TeamB = this.SelectedTeamB?.Name
			};
			// Both camera services are resolved from the container on each click, not in the
			// constructor.
			var cameraManager = services.GetInstance<ICameraService>();
			var cameraProvider = services.GetInstance<ICameraProvider>();

			// The presenter receives the selections as they are at click time, and Show is then
			// called on it.
			var match = new ChallengeBoardPresenter(cameraManager, cameraProvider, matchInfoEntity, this.SelectedPromptGroup, this.SelectedScene, this.SelectedTranslations);
			match.Show();
		});

		// Init runs on the thread pool and the constructor does not wait for it, so Teams,
		// PromptGroups, Scenes and Translations stay null until Init assigns them.
		Task.Run(this.Init);

		// Item1 of the result is the license status. Only Active makes the button visible; any
		// other status collapses it. The property has no setter, so it keeps this value for the
		// object's lifetime.
		if (LicenseManager.LoadLicense(CertProvider.GetPublicKey()).Item1 == LicenseManager.LicenseStatus.Active)
			this.NewMatchButtonVisibility = Visibility.Visible;
		else
			this.NewMatchButtonVisibility = Visibility.Collapsed;
	}

	/// <summary>
	/// PromptGroups must be assigned before SelectedPromptGroup, because that setter calls
	/// PromptGroups.Any() to decide the button state.
	/// </summary>
	private async Task Init()
	{
		var teams = TeamProvider.GetAll();
		this.Teams = teams
			.Select(team => new TeamPreviewViewModel(team.Id, team.Name, ImageSerializer.DeserializeBitmapImage(team.Logo)))
			.ToList();

		var promptGroups = DecisionStore.GetAllDecisionGroups();
		// Each stored group and each of its decisions are copied field by field into new
		// DecisionGroup and Decision objects, and the form works with these copies.
		this.PromptGroups = promptGroups
			.Select(promptGroup => new DecisionGroup
			{
				Id = promptGroup.Id,
				Name = promptGroup.Name,
				Decisions = promptGroup.Decisions
					.Select(prompt => new Decision
					{
						Id = prompt.Id,
						CallUnderReview = prompt.CallUnderReview,
						OutcomeByTeamEnabled = prompt.OutcomeByTeamEnabled,
						ConfirmedOutcome = prompt.ConfirmedOutcome,
						OverturnedOutcome = prompt.OverturnedOutcome,
						SuccessfulDecisionBackgroundColor = prompt.SuccessfulDecisionBackgroundColor,
						UnsuccessfulDecisionBackgroundColor = prompt.UnsuccessfulDecisionBackgroundColor,
					})
					.ToList(),
			})
			.ToList();

		// This is null when no groups are stored. Assigning it also runs the button logic in the
		// setter.
		this.SelectedPromptGroup = this.PromptGroups.FirstOrDefault();

		this.Scenes = SceneStore.GetAllScenes();
		this.SelectedScene = this.Scenes.FirstOrDefault();

		this.Translations = TranslationsProvider.GetAll();
		this.SelectedTranslations = this.Translations.FirstOrDefault();

		// Date and Time are filled last. The SetTimeNow command calls the same method to refresh
		// them.
		this.SetCurrentTime();
	}

	protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
		=> this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

	/// <summary>
	/// Returns false and raises nothing when the values are equal. Otherwise it stores the value,
	/// notifies and returns true.
	/// </summary>
	protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
	{
		if (EqualityComparer<T>.Default.Equals(field, value))
			return false;
		field = value;
		this.OnPropertyChanged(propertyName);
		return true;
	}
}
