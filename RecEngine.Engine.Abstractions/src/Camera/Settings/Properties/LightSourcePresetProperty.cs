/*
 * Light-source preset name and its choices as read from a camera; get-only properties fix both at
 * construction.
 */
using System.Collections.Generic;

namespace RecEngine.Engine.Abstractions.Camera.Settings.Properties;

public class LightSourcePresetProperty
{
    public PropertyGetResult Result { get; }
    public string Value { get; }
    public IEnumerable<string> AvailableValues { get; }

    /// <summary>
    /// Value and AvailableValues are both null in this form.
    /// </summary>
    public LightSourcePresetProperty(PropertyGetResult result)
    {
        Result = result;
    }

    /// <summary>
    /// availableValues is kept as the enumerable passed in, not copied, so a deferred query runs
    /// again on each read.
    /// </summary>
    public LightSourcePresetProperty(string value, IEnumerable<string> availableValues)
    {
        Result = PropertyGetResult.Success;
        Value = value;
        AvailableValues = availableValues;
    }
}
