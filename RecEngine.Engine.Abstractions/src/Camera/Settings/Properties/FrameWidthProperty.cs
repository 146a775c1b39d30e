/*
 * Frame width as a whole number read from or written to a camera, with the allowed range when the
 * reading supplies one.
 */
namespace RecEngine.Engine.Abstractions.Camera.Settings.Properties;

public class FrameWidthProperty
{
    public PropertyGetResult Result { get; set; }
    public long MinValue { get; set; }
    public long Value { get; set; }
    public long MaxValue { get; set; }

    /// <summary>
    /// For Newtonsoft.Json, which sets the properties after it.
    /// </summary>
    private FrameWidthProperty()
    {
    }

    /// <summary>
    /// For a Failed or NotSupported read; Value and both range bounds stay 0.
    /// </summary>
    public FrameWidthProperty(PropertyGetResult result)
    {
        Result = result;
    }

    /// <summary>
    /// Success with only a value: MinValue and MaxValue stay 0, so a 0..0 range here is not a
    /// camera limit.
    /// </summary>
    public FrameWidthProperty(long value)
    {
        Result = PropertyGetResult.Success;
        Value = value;
    }

    public FrameWidthProperty(long min, long value, long max)
    {
        Result = PropertyGetResult.Success;
        MinValue = min;
        Value = value;
        MaxValue = max;
    }
}
