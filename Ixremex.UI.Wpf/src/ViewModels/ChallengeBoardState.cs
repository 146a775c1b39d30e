/*
 * Names the challenge board states: uninitialized, recording, or challenge.
 */
namespace Ixremex.UI.Wpf.ViewModels
{
    public enum ChallengeBoardState
    {
        Uninitialized = 0,
        Recording = 1,
        Challenge = 2
    }
}
