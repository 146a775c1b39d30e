/*
 * Builds a read-only card that compares a camera's live settings with a preset. The constructor
 * copies the camera's identity fields and formats the status text. It picks one brush for a
 * connected camera and another for a disconnected one. It then builds three
 * PropertyInspectionResult values for fps, frame width and frame height, each pairing an expected
 * value from the preset, a current value from the camera and a match rule.
 */
using RecEngine.Engine.Abstractions.Camera.Settings.Properties;
using System;
using System.Windows.Media;
using Ixremex.Application.Stores.Cameras;
using Ixremex.UI.Wpf.Features.CameraInspector;

namespace Ixremex.UI.Wpf.Controls.CamerasInspection
{

    public class CameraInspectionCardModel
    {
        public string UserDefinedName { get; }
        public string InterfaceType { get; }
        public string Model { get; }
        public string Vendor { get; }
        public string SerialNumber { get; }
        public string PresetName { get; }
        public string Status { get; }
        public Brush StatusColor { get; }

        public PropertyInspectionResult<FpsProperty> FpsInspection { get; }
        public PropertyInspectionResult<FrameWidthProperty> FrameWidthInspection { get; }
        public PropertyInspectionResult<FrameHeightProperty> FrameHeightInspection { get; }

        private CameraInspectionCardModel()
        {
        }
        public CameraInspectionCardModel(
            string connectId,
            string userDefinedName,
            string interfaceType,
            string model,
            string vendor,
            FpsProperty cameraFps, 
            FrameWidthProperty cameraFrameWidth,
            FrameHeightProperty cameraFrameHeight, 
            CameraPreset preset,
            string status, 
            bool isConnected)
        {
            UserDefinedName = userDefinedName;
            InterfaceType = interfaceType;
            Model = model;
            Vendor = vendor;
            // The serial number shown on the card comes from connectId. preset must not be null,
            // because its Name is read here.
            SerialNumber = connectId;
            PresetName = preset.Name;
            // The status is wrapped as "Status: (...)"; for example, "Connected" becomes "Status:
            // (Connected)".
            Status = $"Status: ({status})";
            StatusColor = isConnected 
                ? new SolidColorBrush((Color)ColorConverter.ConvertFromString("#42C323")) 
                : new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFC32328"));

            // Fps counts as a match when it is within 1.0 of the preset. When it is, the current
            // value shown is snapped to the preset value. For example, preset 30 and camera 29.97
            // gives a current value of 30, which matches. Preset 30 and camera 28.5 gives a
            // difference of 1.5, so the current value stays 28.5 and does not match. Min and max
            // come from the camera.
            FpsInspection = new PropertyInspectionResult<FpsProperty>(
                expectedProperty: new FpsProperty(preset.Fps.Value),
                currentProperty: new FpsProperty(cameraFps.MinValue, (Math.Abs(cameraFps.Value - preset.Fps.Value) < 1.0 ? preset.Fps.Value : cameraFps.Value), cameraFps.MaxValue),
                compareCondition: (FpsProperty currentFps, FpsProperty expectedFps) => Math.Abs(currentFps.Value - expectedFps.Value) < 1.0);

            // Width must match exactly. The current value is a new property built from the
            // camera's width value.
            FrameWidthInspection = new PropertyInspectionResult<FrameWidthProperty>(
                expectedProperty: new FrameWidthProperty(preset.FrameWidth.Value),
                currentProperty: new FrameWidthProperty(cameraFrameWidth.Value),
                compareCondition: (FrameWidthProperty currentFrameWidth, FrameWidthProperty expectedFrameWidth) => currentFrameWidth.Value == expectedFrameWidth.Value);

            // Height must match exactly. Unlike width, the camera's height property object is
            // passed through unchanged.
            FrameHeightInspection = new PropertyInspectionResult<FrameHeightProperty>(
                expectedProperty: new FrameHeightProperty(preset.FrameHeight.Value),
                currentProperty: cameraFrameHeight,
                compareCondition: (FrameHeightProperty currentFrameHeight, FrameHeightProperty expectedFrameHeight) => currentFrameHeight.Value == expectedFrameHeight.Value);
        }
    }
}
