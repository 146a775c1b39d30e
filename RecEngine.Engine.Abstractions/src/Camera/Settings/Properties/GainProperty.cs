/*
 * Gain read from or written to a camera; unlike the frame-rate and frame-size types it has no
 * value-only constructor, so a Success gain is built with a range.
 */
namespace RecEngine.Engine.Abstractions.Camera.Settings.Properties;

public class GainProperty
{
    public PropertyGetResult Result { get; set; }
    public double MinValue { get; set; }
    public double Value { get; set; }
    public double MaxValue { get; set; }

    /// <summary>
    /// For Newtonsoft.Json, which sets the properties after it.
    /// </summary>
    private GainProperty()
    {
    }

    /// <summary>
    /// Value, MinValue and MaxValue stay 0 here, as a Failed or NotSupported read carries them.
    /// </summary>
    public GainProperty(PropertyGetResult result)
    {
        Result = result;
    }

    public GainProperty(double min, double value, double max)
    {
        Result = PropertyGetResult.Success;
        MinValue = min;
        Value = value;
        MaxValue = max;
    }
}
