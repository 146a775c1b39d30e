/*
 * Finds cameras and creates camera objects by connect id; both creation methods return a success
 * flag alongside the camera. GetMonitoredCamera also takes callbacks for loss, reconnect and fps
 * updates, plus the preset's fps, frame size and pixel type.
 */
using System;
using System.Collections.Generic;
using RecEngine.Engine.Abstractions.Camera;
using RecEngine.Engine.Abstractions.Discovery;

namespace RecEngine.Engine.Abstractions.Providers;

public interface ICameraProvider
{
    IReadOnlyList<DiscoveredCamera> FindCameras();

    /// <summary>
    /// (false, null) when the camera cannot be created.
    /// </summary>
    (bool success, IRecEngineCamera camera) GetCameraInstance(ConnectId connectId, string vendor);

    (bool success, IRecEngineCamera camera) GetMonitoredCamera(ConnectId connectId, Action cameraLostHandler, Action cameraReconnectHandler, Func<bool> shouldPlayAfterReconnect, Action<string> updateCurrentFps, ushort presetFps, long presetFrameWidth, long presetFrameHeight, string presetPixelType);
}
