/*
 * Names the two run states of the challenge time axis.
 */
namespace Ixremex.UI.Wpf.Features.ChallengeAxis
{
    public enum TimeAxisState
    {
        Started = 0,
        Stopped = 1
    }
}
