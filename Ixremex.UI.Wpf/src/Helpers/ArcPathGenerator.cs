using System;
using System.Windows;
using System.Windows.Media;

namespace Ixremex.UI.Wpf.Helpers
{
    /// <summary>
    /// Builds the open ring arc for a usage gauge. Coordinates assume a 120x120 drawing area
    /// centred on (60,60).
    /// </summary>
    public static class ArcPathGenerator
    {
        public static PathGeometry CreateArcGeometry(double usagePercent)
        {
            // Out-of-range input is clamped, so -5 draws nothing and 150 draws the full ring.
            usagePercent = Math.Max(0, Math.Min(usagePercent, 100)); // Clamp between 0-100%
            var centerX = 60.0;
            var centerY = 60.0;
            var radius = 50.0;

            // The arc starts at 12 o'clock.
            var startPoint = new Point(centerX, centerY - radius);
            // A full turn would end on the start point, so 100% stops just short of it.
            var angle = Math.Min((usagePercent * 360) / 100, 359.99); // Percentage to degrees
            var angleInRadians = Math.PI / 180 * angle;

            // Sin gives X and cos gives Y because the angle runs clockwise from the top and screen
            // Y grows downward. Example: 25% is 90°, which ends at (110,60).
            var endX = centerX + radius * Math.Sin(angleInRadians);
            var endY = centerY - radius * Math.Cos(angleInRadians);
            var endPoint = new Point(endX, endY);

            // Two arcs of the same radius join the same two points, so past 180° the long one must
            // be requested.
            var largeArc = angle > 180;

            // At 0% the end point equals the start point, so WPF draws no arc.
            var arcSegment = new ArcSegment
            {
                Point = endPoint,
                Size = new Size(radius, radius),
                SweepDirection = SweepDirection.Clockwise,
                IsLargeArc = largeArc
            };

            var pathFigure = new PathFigure
            {
                StartPoint = startPoint,
                Segments = { arcSegment },
                IsFilled = false
            };

            return new PathGeometry
            {
                Figures = { pathFigure }
            };
        }
    }
}
