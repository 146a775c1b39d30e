/*
 * Turns one volume's nullable size figures, in GB, into display text, visibility flags, a usage
 * percentage and a background brush for a card view. The constructor computes every stored value
 * once; only the background brush and the arc geometry are evaluated on each read, and both work
 * from PercentageUsed.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Ixremex.UI.Wpf.Helpers;

namespace Ixremex.UI.Wpf.Controls.Maintenance
{
    public class LogicalVolumeCardModel
    {
        public string Name { get; }
        public double? TotalSpaceGB { get; }
        public double? UsedSpaceGB { get; }
        public double? FreeSpaceGB { get; }

        public string TotalSpaceGBLabel { get; }
        public string UsedSpaceGBLabel { get; }
        public string FreeSpaceGBLabel { get; }
        public Visibility SpaceIndicatorVisibility { get; }

        public Visibility UnknownVisibility { get; }

        public double? PercentageUsed { get; }
        public string PercentageUsedLabel { get; }

        public Brush PercentageUsedBackground
        {
            get
            {
                if (PercentageUsed.HasValue == false)
                    return Brushes.Transparent;

                // Three bands: under 50, from 50 up to under 75, and 75 or more. Each read builds
                // a new brush.
                if (PercentageUsed.Value < 50)
                    return new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF016E4E"));

                if (PercentageUsed.Value < 75)
                    return new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFC06028"));

                return new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF70000E"));
            }
        }
        /// <summary>
        /// An unknown percentage is passed to the arc generator as 0.
        /// </summary>
        public PathGeometry ArcPath => ArcPathGenerator.CreateArcGeometry(PercentageUsed ?? 0);
        public LogicalVolumeCardModel(string letter, string volumeName, double? totalSpaceGB, double? usedSpaceGB, double? freeSpaceGB)
        {
            Name = $"Volume {letter} ({volumeName})";
            TotalSpaceGB = totalSpaceGB;
            UsedSpaceGB = usedSpaceGB;
            FreeSpaceGB = freeSpaceGB;
            // Math.Round with no rounding mode rounds halves to even, so 2.5 GB shows as "2GB" and
            // 3.5 GB as "4GB".
            TotalSpaceGBLabel = !totalSpaceGB.HasValue ? "UNKNOWN" : $"{Math.Round(totalSpaceGB.Value, 0)}GB";
            UsedSpaceGBLabel = !usedSpaceGB.HasValue ? "UNKNOWN" : $"{Math.Round(usedSpaceGB.Value, 0)}GB";
            FreeSpaceGBLabel = !freeSpaceGB.HasValue ? "UNKNOWN" : $"{Math.Round(freeSpaceGB.Value, 0)}GB";
            // Visible only when all three sizes are known. UnknownVisibility below uses the
            // opposite test, so exactly one of the two is visible.
            SpaceIndicatorVisibility = !totalSpaceGB.HasValue || !usedSpaceGB.HasValue || !freeSpaceGB.HasValue ? Visibility.Collapsed : Visibility.Visible;

            // Needs only the used and total sizes, not the free size. For example, 120 used of 480
            // total gives 25, which falls in the lowest brush band.
            PercentageUsed = usedSpaceGB.HasValue && totalSpaceGB.HasValue ? Math.Round((usedSpaceGB / totalSpaceGB) * 100.0 ?? 0.0, 0) : null;
            PercentageUsedLabel = $"{PercentageUsed}%";
            UnknownVisibility = (!totalSpaceGB.HasValue || !usedSpaceGB.HasValue || !freeSpaceGB.HasValue) ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
