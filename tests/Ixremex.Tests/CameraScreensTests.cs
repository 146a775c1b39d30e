/*
 * Drives CameraSettingsViewModel over a camera taken straight from CameraProvider. On Save, the
 * edited fields go to the camera, and the chosen rotation goes both to the callback and to the
 * stored entry for that serial. A value the camera refuses leaves the fields showing what the
 * camera holds.
 */
using System;
using System.Linq;
using Ixremex.Application.Stores.Cameras;
using Ixremex.UI.Wpf.ViewModels;
using RecEngine.Engine.Abstractions.Camera;
using RecEngine.Engine.Abstractions.Discovery;
using RecEngine.VendorLibs.Basler.Core.Providers;
using RecEngine.VendorLibs.Basler.Discovery;
using Xunit;

namespace Ixremex.Tests
{
    /// <summary>
    /// The camera screens' view models that use no WPF type, over a stand-in camera.
    /// </summary>
    [Collection("Stand-in cameras")]
    public class CameraScreensTests
    {
        [Fact]
        public void CameraSettingsAreSavedToTheCameraAndTheRotationToItsStoredEntry()
        {
            Environment.SetEnvironmentVariable("BASLER_STANDIN_CAMERAS", "SETTINGS-1");
            var (found, camera) = new CameraProvider(new IDiscoveryService[] { new BaslerDiscoveryService() })
                .GetCameraInstance(new ConnectId("SETTINGS-1"), "basler");
            Assert.True(found);
            using var _ = camera;
            // Captures the degrees that the view model hands to its rotation callback.
            ushort? rotated = null;
            var settings = new CameraSettingsViewModel(camera, degrees => rotated = degrees);

            // The stand-in allows exposures up to 1 000 000 µs; the screen offers 10 000 at most.
            Assert.Equal(10_000, settings.ExposureMax);
            Assert.Contains(settings.SelectedLightSourcePreset, settings.LightSourcePresets);
            settings.ExposureValue = 8000;
            settings.GainValue = 12;
            settings.SelectedLightSourcePreset = "Tungsten2800K";
            // The 90-degree option is picked from those the screen offers rather than built here.
            settings.CurrentImageRotationOption = settings.ImageRotationOptions.Single(o => o.RotationDegrees == 90);
            settings.Save.Execute(null);

            Assert.Equal("Settings saved", settings.SavingValidationMessage);
            Assert.Equal((8000d, 12d, "Tungsten2800K"), (camera.SettingsAccessor.GetExposureTime().Value,
                camera.SettingsAccessor.GetGain().Value, camera.SettingsAccessor.GetLightSourcePreset().Value));
            Assert.Equal((ushort)90, rotated);
            // The rotation also lands in IxremexCameraStore under the camera's serial.
            Assert.Equal(90, IxremexCameraStore.GetBySerialNumber("SETTINGS-1").ImageTransforms.RotationDegrees);

            // A value the camera refuses is reported, and the fields show what the camera holds.
            settings.SelectedLightSourcePreset = "Candlelight";
            settings.Save.Execute(null);
            Assert.Equal("Saving error occured", settings.SavingValidationMessage);
            // After the refused save, the preset field is reloaded from the camera, so it shows
            // Tungsten2800K again rather than Candlelight.
            Assert.Equal("Tungsten2800K", settings.SelectedLightSourcePreset);
        }
    }
}
