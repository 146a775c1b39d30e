using System.Collections.Generic;
using System.Linq;

namespace RecEngine.Engine.Abstractions.Camera.Settings.Properties;

/// <summary>
/// Value and AvailableValues are never null. The available values are copied into a list, as callers
/// pass queries that are stored later.
/// </summary>
public class PixelTypeProperty
{
    public PropertyGetResult Result { get; set; }
    public string Value { get; set; } = string.Empty;
    public IEnumerable<string> AvailableValues { get; set; } = new List<string>();

    /// <summary>
    /// For Newtonsoft.Json, which sets the properties after it.
    /// </summary>
    private PixelTypeProperty()
    {
    }

    public PixelTypeProperty(PropertyGetResult result)
    {
        Result = result;
    }

    public PixelTypeProperty(string value, IEnumerable<string> availableValues = null)
    {
        Result = PropertyGetResult.Success;
        Value = value;
        AvailableValues = availableValues?.ToList() ?? new List<string>();
    }
}
