namespace RecEngine.Engine.Abstractions.Camera.Settings.Properties;

/// <summary>
/// In microseconds.
/// </summary>
public class ExposureTimeProperty
{
    public PropertyGetResult Result { get; set; }
    public double MinValue { get; set; }
    public double Value { get; set; }
    public double MaxValue { get; set; }

    /// <summary>
    /// For Newtonsoft.Json, which sets the properties after it.
    /// </summary>
    private ExposureTimeProperty()
    {
    }

    public ExposureTimeProperty(PropertyGetResult result)
    {
        Result = result;
    }

    public ExposureTimeProperty(double min, double value, double max)
    {
        Result = PropertyGetResult.Success;
        MinValue = min;
        Value = value;
        MaxValue = max;
    }
}
