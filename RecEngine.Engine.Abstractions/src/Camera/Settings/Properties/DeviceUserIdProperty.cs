namespace RecEngine.Engine.Abstractions.Camera.Settings.Properties;

/// <summary>
/// Only the user id text is kept; the other text fields and lengths are taken and not read.
/// </summary>
public class DeviceUserIdProperty
{
    public PropertyGetResult Result { get; }
    public string Value { get; }

    public DeviceUserIdProperty(PropertyGetResult result)
    {
        Result = result;
    }

    public DeviceUserIdProperty(PropertyGetResult result, string minValue, string value, string maxValue, long minLength, long maxLength)
    {
        Result = result;
        Value = value;
    }
}
