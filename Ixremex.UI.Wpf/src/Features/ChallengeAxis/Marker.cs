/*
 * Holds data for challenge-axis markers. AxisMarker pairs a millisecond timestamp with a WPF brush
 * and a canvas position, Marker pairs an engine timestamp with a drawing colour, and
 * StartStopPeriod holds two timestamps. Values are set only through the constructors.
 */
using RecEngine.Engine.Abstractions.Time;
using System.Drawing;

namespace Ixremex.UI.Wpf.Features.ChallengeAxis
{
    public class AxisMarker
    {
        public long Timestamp { get; private set; }
        public System.Windows.Media.Brush Color { get; private set; }
        public Shared.PositionInCanvas Position { get; private set; }

        private AxisMarker() { }

        public AxisMarker(long timestampMilliseconds, Color color, Shared.PositionInCanvas positionInCanvas)
        {
            Timestamp = timestampMilliseconds;
            // Copies the A, R, G and B channels of the System.Drawing colour into a new WPF
            // SolidColorBrush, so transparency carries over and each marker gets its own brush.
            Color = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B));
            Position = positionInCanvas;
        }
    }

    public class Marker
    {
        public Color Color { get; private set; }
        public ReTimestamp Timestamp { get; private set; }
        private Marker() { }

        public Marker(ReTimestamp timestamp, Color color)
        {
            Timestamp = timestamp;
            Color = color;
        }
    }

    public class StartStopPeriod 
    {
        public long StartAtTimestamp {get;}
        public long EndsAtTimestamp {get;}
        private StartStopPeriod() { }

        /// <summary>
        /// Stores both bounds exactly as given.
        /// </summary>
        public StartStopPeriod(long startAtTimestamp, long endsAtTimestamp)
        {
            StartAtTimestamp = startAtTimestamp;
            EndsAtTimestamp = endsAtTimestamp;
        }
    }
}
