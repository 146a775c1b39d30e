using RecEngine.Engine.Abstractions.Camera.Settings.Properties;

namespace RecEngine.Engine.Abstractions.Camera.Settings;

/// <summary>
/// Never throws. A getter's Result is Success, NotSupported (the camera lacks the feature) or
/// Failed (the camera could not be reached); a setter reads only Value.
/// </summary>
public interface ICameraSettingsAccessor
{
    FpsProperty GetFps();
    PropertySetResult SetFps(FpsProperty fps);
    GainProperty GetGain();
    PropertySetResult SetGain(GainProperty gain);
    ExposureTimeProperty GetExposureTime();
    PropertySetResult SetExposureTime(ExposureTimeProperty exposureTime);
    LightSourcePresetProperty GetLightSourcePreset();
    PropertySetResult SetLightSourcePreset(LightSourcePresetProperty preset);
    FrameWidthProperty GetFrameWidth();
    PropertySetResult SetFrameWidth(FrameWidthProperty frameWidth);
    FrameHeightProperty GetFrameHeight();
    PropertySetResult SetFrameHeight(FrameHeightProperty frameHeight);
    PixelTypeProperty GetPixelType();
    PropertySetResult SetPixelType(PixelTypeProperty pixelType);
    DeviceUserIdProperty GetDeviceUserId();
    PropertySetResult SaveUserProfile();
}
