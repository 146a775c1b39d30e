/*
 * Finds cameras through every injected discovery service and creates Basler camera objects on
 * request. FindCameras concatenates the results of each service in the order the services are
 * enumerated. GetCameraInstance builds a plain camera for the vendor "basler" and returns (false,
 * null) for other vendors or when creation throws. GetMonitoredCamera builds a camera that reports
 * loss, reconnection and current frame rate through the given callbacks, starting from a preset
 * made from the given size, rate and pixel type.
 */
using RecEngine.Engine.Abstractions.Camera;
using RecEngine.Engine.Abstractions.Discovery;
using RecEngine.Engine.Abstractions.Providers;
using RecEngine.VendorLibs.Basler.Camera;
using RecEngine.VendorLibs.Basler.Camera.Settings;
using RecEngine.VendorLibs.Basler.Discovery;

using System;
using System.Collections.Generic;

namespace RecEngine.VendorLibs.Basler.Core.Providers;

public sealed class CameraProvider : ICameraProvider
{
    private readonly IEnumerable<IDiscoveryService> _discoveryServices;
    public CameraProvider(IEnumerable<IDiscoveryService> discoveryServices)
    {
        _discoveryServices = discoveryServices;
    }

    public IReadOnlyList<DiscoveredCamera> FindCameras()
    {
        var discoveredCameras = new List<DiscoveredCamera>();
        // An exception from any service ends the whole search, because nothing here catches it.
        foreach (var cameraDiscoveryService in _discoveryServices)
        {
            var foundCameras = cameraDiscoveryService.FindCameras();
            // Cameras reported by more than one service are kept as duplicates.
            discoveredCameras.AddRange(foundCameras);
        }
        return discoveredCameras;
    }

    public (bool success, IRecEngineCamera camera) GetCameraInstance(ConnectId connectId, string vendor)
    {
        try
        {
            switch (vendor)
            {
                // Only the exact, case-sensitive string "basler" matches.
                case "basler":
                    var baslerCamera = BaslerCamera.CreateInstance(connectId);
                    return (true, baslerCamera);

                default:
                    return (false, null);
            }
        }
        catch (Exception)
        {
            // Failure is reported as (false, null), so callers must check success before using the
            // camera.
            return (false, null);
        }
    }

    public (bool success, IRecEngineCamera camera) GetMonitoredCamera(
        ConnectId connectId,
        Action cameraLostHandler,
        Action cameraReconnectHandler,
        Func<bool> shouldPlayAfterReconnect,
        Action<string> updateCurrentFps,
        ushort presetFps,
        long presetFrameWidth,
        long presetFrameHeight,
        string presetPixelType)
    {
        // The test passes only while the public static BaslerModule.ModuleId holds "basler".
        if ("basler" == BaslerModule.ModuleId)
        {
            // Unlike in GetCameraInstance, an exception here reaches the caller. The preset gets a
            // fresh Guid and an empty name, and the pixel type goes in separately as
            // SpecificCameraSettings.
            var baslerCamera = BaslerCamera.CreateMonitoredInstance(
                connectId,
                cameraLostHandler,
                cameraReconnectHandler,
                shouldPlayAfterReconnect,
                updateCurrentFps,
                new CameraPreset(
                    id: Guid.NewGuid(),
                    name: string.Empty,
                    frameWidth: presetFrameWidth,
                    frameHeight: presetFrameHeight,
                    fps: presetFps),
                new SpecificCameraSettings(presetPixelType));

            return (true, baslerCamera);
        }
        else return (false, null);
    }
}
