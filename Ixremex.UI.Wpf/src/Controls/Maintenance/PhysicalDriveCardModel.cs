/*
 * Turns one physical drive's nullable readings into display labels and background brushes for a
 * card view. The constructor keeps the raw numbers in private fields and formats every label once.
 * The brush getters read those fields on each access and build a new brush each time. The three
 * temperature brushes share the same warning and critical thresholds. Condition is derived as 100
 * minus the reported percentage used, and the SMART brush depends only on the result text.
 */
using System.Windows.Media;

namespace Ixremex.UI.Wpf.Controls.Maintenance
{
    public class PhysicalDriveCardModel
    {
        /// <summary>
        /// Holds 100 minus the percentage used passed to the constructor, so 30 becomes 70. It is
        /// null when that input is null.
        /// </summary>
        private int? _condition;
        private int? _currentTemperature;
        private int? _warningTemperature;
        private int? _criticalTemperature;
        private int? _sensor1Temperature;
        private int? _sensor2Temperature;

        public string Model { get; }
        public string DriveType { get; }
        public string SerialNumber { get; }
        public string CurrentTemperatureLabel { get; }
        public string Sensor1Label { get; }
        public string Sensor2Label { get; }
        public string WarningCompTempThresholdLabel { get; }
        public string CriticalCompTempThresholdLabel { get; }
        public string SmartOverallHealthTestResult { get; }
        public string Condition { get; }
        public Brush TemperatureBackground
        {
            get
            {
                // Any missing reading or threshold leaves the cell transparent instead of picking
                // a band.
                if (_currentTemperature == null || _warningTemperature == null || _criticalTemperature == null)
                    return Brushes.Transparent;

                // Critical is tested before warning, so a reading at or above critical gets the
                // critical brush even when the thresholds are out of order. With warning 70 and
                // critical 80, a reading of 70 gets the middle brush and 69 gets the last one.
                if (_currentTemperature >= _criticalTemperature)
                    return new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF70000E"));
                if (_currentTemperature >= _warningTemperature)
                    return new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFC06028"));

                return new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF016E4E"));
            }
        }
        public Brush Sensor1Background
        {
            get
            {
                // Follows the same rule as TemperatureBackground, applied to the first sensor
                // reading.
                if (_sensor1Temperature == null || _warningTemperature == null || _criticalTemperature == null)
                    return Brushes.Transparent;

                if (_sensor1Temperature >= _criticalTemperature)
                    return new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF70000E"));
                if (_sensor1Temperature >= _warningTemperature)
                    return new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFC06028"));

                return new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF016E4E"));
            }
        }
        public Brush Sensor2Background
        {
            get
            {
                // Follows the same rule as TemperatureBackground, applied to the second sensor
                // reading.
                if (_sensor2Temperature == null || _warningTemperature == null || _criticalTemperature == null)
                    return Brushes.Transparent;

                if (_sensor2Temperature >= _criticalTemperature)
                    return new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF70000E"));
                if (_sensor2Temperature >= _warningTemperature)
                    return new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFC06028"));

                return new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF016E4E"));
            }
        }
        public Brush ConditionBackground
        {
            get
            {
                if (_condition == null)
                    return Brushes.Transparent;

                // A lower condition means more has been used: 40 or less takes the first brush, 41
                // to 55 the middle one, and anything above 55 the last. A percentage used over 100
                // makes condition negative, which lands in the first band.
                if (_condition <= 40)
                    return new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF70000E"));
                if (_condition <= 55)
                    return new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFC06028"));

                return new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF016E4E"));
            }
        }
        public Brush SmartBackground
        {
            get
            {
                if (SmartOverallHealthTestResult == null)
                    return Brushes.Transparent;

                // The PASSED match is exact and case-sensitive, while any text containing FAILED
                // counts as a failure. Anything else, including an empty string, gets a fourth,
                // neutral brush.
                if (SmartOverallHealthTestResult == "PASSED")
                    return new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF016E4E"));

                if (SmartOverallHealthTestResult.Contains("FAILED"))
                    return new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF70000E"));

                return new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF909090"));
            }
        }
        public PhysicalDriveCardModel(string model, string driveType, string serialNumber, int? currentTemperature, int? warningCompTempThreshold, int? criticalCompTempThreshold, string smartOverallHealthTestResult, int? percentageUsed, int? sensor1Temperature, int? sensor2Temperature)
        {
            _sensor1Temperature = sensor1Temperature;
            _sensor2Temperature = sensor2Temperature;
            _currentTemperature = currentTemperature;
            _warningTemperature = warningCompTempThreshold;
            _criticalTemperature = criticalCompTempThreshold;
            _condition = percentageUsed == null ? null : 100 - percentageUsed.Value;

            const string deg = "°";
            const string C = "C";

            Model = model;
            // Drive type and serial number become empty strings when null, while Model is kept as
            // given.
            DriveType = driveType ?? "";
            SerialNumber = serialNumber ?? "";
            // Each temperature label is either "Unknown" or the value with a degree-C suffix, so
            // 45 becomes "45°C".
            CurrentTemperatureLabel = currentTemperature.HasValue == false ? "Unknown" : $"{currentTemperature}{deg}{C}";
            Sensor1Label = sensor1Temperature.HasValue == false ? "Unknown" : $"{sensor1Temperature}{deg}{C}";
            Sensor2Label = sensor2Temperature.HasValue == false ? "Unknown" : $"{sensor2Temperature}{deg}{C}";
            WarningCompTempThresholdLabel = warningCompTempThreshold.HasValue == false ? "Unknown" : $"{warningCompTempThreshold}{deg}{C}";
            CriticalCompTempThresholdLabel = criticalCompTempThreshold.HasValue == false ? "Unknown" : $"{criticalCompTempThreshold}{deg}{C}";
            SmartOverallHealthTestResult = smartOverallHealthTestResult;
            // Shows the same figure as the private condition field, so a percentage used of 30
            // gives "70%".
            Condition = percentageUsed.HasValue ? $"{100 - percentageUsed.Value}%" : "Unknown";
        }
    }
}
