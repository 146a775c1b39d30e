/*
 * Holds a read-only left and top offset; the parameterless constructor places it at the origin (0,
 * 0).
 */
namespace Ixremex.UI.Wpf.Shared
{
    public class PositionInCanvas
    {
        public PositionInCanvas()
        {
            Left = 0;
            Top = 0;
        }
        public PositionInCanvas(double left, double top)
        {
            Left = left;
            Top = top;
        }
        public double Left { get; }
        public double Top { get; }
    }
}
