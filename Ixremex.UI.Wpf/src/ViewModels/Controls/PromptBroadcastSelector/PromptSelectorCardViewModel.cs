/*
 * Backs one card in a prompt selection window. It holds the card's name, two team labels and three
 * images, shows either the team or the standard selection layout, and offers two commands. Each
 * command first closes the window, then awaits the supplied callback with one team label, the top
 * image, the matching bottom image and the team visibility.
 */
namespace Ixremex.UI.Wpf.ViewModels.Controls.PromptBroadcastSelector;

using Ixremex.UI.Wpf.Abstraction;

using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;

public class PromptSelectorCardViewModel
{
    public string Name { get; }
    public string TeamA { get; }
    public string TeamB { get; }
    public Visibility TeamSelectionVisibility { get; }
    public Visibility StandardSelectionVisibility { get; }
    public BitmapImage TopPrompt { get; }
    public BitmapImage BottomPositivePrompt { get; }
    public BitmapImage BottomNegativePrompt { get; }
    public ICommand PositivePromptSelected { get; }
    public ICommand NegativePromptSelected { get; }

    private PromptSelectorCardViewModel() { }

    public PromptSelectorCardViewModel(string name, string teamA, string teamB, bool teamSelectionEnabled,
        BitmapImage topPrompt, BitmapImage bottomPositivePrompt, BitmapImage bottomNegativePrompt,
        Action closePromptSelectionWindow,
        Func<string, BitmapImage, BitmapImage, Visibility, Task> afterDecisionSelected)
    {
        this.Name = name;
        this.TeamA = teamA;
        this.TeamB = teamB;
        // Exactly one of the two visibility values is Visible and the other is Collapsed, so the
        // view shows only one selection layout.
        this.TeamSelectionVisibility = teamSelectionEnabled ? Visibility.Visible : Visibility.Collapsed;
        this.StandardSelectionVisibility = teamSelectionEnabled ? Visibility.Collapsed : Visibility.Visible;
        this.TopPrompt = topPrompt;
        this.BottomPositivePrompt = bottomPositivePrompt;
        this.BottomNegativePrompt = bottomNegativePrompt;

        this.PositivePromptSelected = new AsyncCommand(async args =>
        {
            closePromptSelectionWindow();
            // Passes TeamA with the positive bottom image, while the negative command pairs TeamB
            // with the negative image.
            await afterDecisionSelected(TeamA, topPrompt, bottomPositivePrompt, this.TeamSelectionVisibility);
        });
        this.NegativePromptSelected = new AsyncCommand(async args =>
        {
            closePromptSelectionWindow();
            await afterDecisionSelected(TeamB, topPrompt, bottomNegativePrompt, this.TeamSelectionVisibility);

        });
    }
}
