/*
 * Holds the fixed identifier, name and optional logo for one team card, plus the delete and edit
 * commands supplied by its creator. The public constructor sets all of them once.
 */
namespace Ixremex.UI.Wpf.ViewModels.Controls.Teams;

using System;

using global::Ixremex.UI.Wpf.Abstraction;
using System.Windows.Media.Imaging;

public class TeamCardViewModel
{
    public Guid TeamId { get; }
    public string Name { get; } = default!;
    public BitmapImage? Logo { get; }

    public AsyncCommand DeleteTeam { get; }

    public AsyncCommand OpenTeamEdit { get; }

    private TeamCardViewModel() { }

    public TeamCardViewModel(Guid teamId, string name, BitmapImage? logo, AsyncCommand deleteTeam, AsyncCommand openTeamEdit)
    {
        this.TeamId = teamId;
        this.Name = name;
        this.Logo = logo;
        this.DeleteTeam = deleteTeam;
        this.OpenTeamEdit = openTeamEdit;
    }
}
