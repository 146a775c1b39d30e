/*
 * Names split-screen layouts with one or two players.
 */
namespace Ixremex.UI.Wpf.Features.SplitScreen
{
    public enum SplitScreenMode
    {
        One = 0,
        Two = 1
    }
}
