/*
 * Names which split-screen player is targeted, or none yet.
 */
namespace Ixremex.UI.Wpf.Features.SplitScreen
{
    public enum SplitPlayerTarget
    {
        Unselected = 0,
        First = 1,
        Second = 2
    }
}
