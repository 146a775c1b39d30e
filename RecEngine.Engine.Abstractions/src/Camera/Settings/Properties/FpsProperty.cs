/*
 * Frame rate read from or written to a camera, with the allowed range when the reading supplies
 * one.
 */
namespace RecEngine.Engine.Abstractions.Camera.Settings.Properties;

public class FpsProperty
{
    public PropertyGetResult Result { get; set; }
    public double MinValue { get; set; }
    public double Value { get; set; }
    public double MaxValue { get; set; }

    /// <summary>
    /// For Newtonsoft.Json, which sets the properties after it.
    /// </summary>
    private FpsProperty()
    {
    }

    /// <summary>
    /// For a Failed or NotSupported read; Value and both range bounds stay 0.
    /// </summary>
    public FpsProperty(PropertyGetResult result)
    {
        Result = result;
    }

    /// <summary>
    /// Success with only a value: MinValue and MaxValue stay 0, so this form carries no range.
    /// </summary>
    public FpsProperty(double value)
    {
        Result = PropertyGetResult.Success;
        Value = value;
    }

    public FpsProperty(double min, double value, double max)
    {
        Result = PropertyGetResult.Success;
        MinValue = min;
        Value = value;
        MaxValue = max;
    }
}
