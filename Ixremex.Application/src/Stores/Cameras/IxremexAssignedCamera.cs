/*
 * Plain settings objects for one camera, stored per serial number by IxremexCameraStore and
 * round-tripped through JSON, so their property names and shapes define the saved file format. The
 * nested preset, canvas placement and image transforms each start as fresh instances unless a
 * factory sets them.
 */
using RecEngine.Engine.Abstractions.Camera.Settings.Properties;

namespace Ixremex.Application.Stores.Cameras;

public class IxremexAssignedCamera
{
    public string SerialNumber { get; set; }
    public string UserDefinedName { get; set; }    
    public bool UseInChallenge { get; set; }
    public CameraPreset Preset { get; set; } = new();
    public CanvasPlacement CanvasPlacement { get; set; } = new();
    public ImageTransforms ImageTransforms { get; set; } = new();

    public string Model { get; set; }
    public string InterfaceType { get; set; }
    public string Manufacturer { get; set; }

    /// <summary>
    /// Builds a new camera entry enabled for the challenge, placed at the canvas origin with a 400
    /// by 400 preview on a 1000 by 1000 canvas scale. Preset and ImageTransforms keep their empty
    /// initial objects, and serial AB12, for example, gets the name Camera AB12.
    /// </summary>
    public static IxremexAssignedCamera CreateDefault(string serialNumber) => new()
    {
        SerialNumber = serialNumber,
        UserDefinedName = $"Camera {serialNumber}",
        UseInChallenge = true,
        CanvasPlacement = new()
        {
            Top = 0,
            Left = 0,
            PreviewWidth = 400,
            PreviewHeight = 400,
            WasInitialized = false,
            Scale = new()
            {
                CanvasWidth = 1000,
                CanvasHeight = 1000
            }
        }
    };
}

public class CameraPreset
{
    public string Name { get; set; }
    public FpsProperty Fps { get; set; }
    public FrameWidthProperty FrameWidth { get; set; }
    public FrameHeightProperty FrameHeight { get; set; }
    public PixelTypeProperty PixelType { get; set; }
}

public class ImageTransforms
{
    public ushort RotationDegrees { get; set; } = 0; 
    public bool FlipX { get; set; } = false;
    public bool FlipY { get; set; } = false;
}

public class CanvasPlacement
{
    public double Left { get; set; }
    public double Top { get; set; }
    public double PreviewWidth { get; set; }
    public double PreviewHeight { get; set; }
    public bool WasInitialized { get; set; }
    public CanvasScale Scale { get; set; }

    /// <summary>
    /// Moves the preview back to 5,5 at 400 by 400; WasInitialized and Scale keep their current
    /// values.
    /// </summary>
    public void ResetToDefault()
    {
        Left = 5;
        Top = 5;
        PreviewWidth = 400;
        PreviewHeight = 400;
    }

    /// <summary>
    /// Scale is left null here, unlike IxremexAssignedCamera.CreateDefault.
    /// </summary>
    public static CanvasPlacement CreateDefault() => new()
    {
        Left = 5,
        Top = 5,
        PreviewWidth = 400,
        PreviewHeight = 400
    };
}

public class CanvasScale
{
    public double CanvasWidth { get; set; }
    public double CanvasHeight { get; set; }
}
