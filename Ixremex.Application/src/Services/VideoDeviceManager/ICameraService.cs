/*
 * Contract for camera discovery, assignment and configuration. It lists plugged cameras,
 * unassigned plugged cameras and assigned cameras with their live status, applies and persists
 * settings by serial number, and reports the challenge camera limit and the current count.
 */
using Ixremex.Application.DTO;
using Ixremex.Application.DTO.VideoDeviceManager;
using Ixremex.Application.Stores.Cameras;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Ixremex.Application.Services.VideoDeviceManager
{
    /// <summary>
    /// Tells a failure to reach the camera apart from any other failure while applying settings.
    /// </summary>
    public enum ApplySettingsToCameraResults
    {
        Success,
        Failed,
        CameraConnectionFailed
    }
    public interface ICameraService
    {
        Boolean CheckCanBeSaveAsUseInChallengeCamera(string serialNumber);

        UInt16 GetChallengeCameraCountLimit();
        UInt16 GetUseInChallengeCameraCount();

        Task<IReadOnlyList<IxremexAssignedCameraWithStatus>> GetAllCamerasForChallenge();
        Task<PluggedCamera> GetCamera(string serialNumber);
        Task<IReadOnlyList<PluggedCamera>> GetPluggedCameras();
        Task<IReadOnlyCollection<PluggedCamera>> GetUnassignedPluggedCameras();
        
        Task<ApplySettingsToCameraResults> ApplyAndPersistSettingsToCamera(string serialNumber, CameraSettingsToApply settings);
        
        Task<bool> AssignNewCamera(IxremexAssignedCamera ixremexAssignedCamera);
        IReadOnlyList<IxremexAssignedCamera> GetIxremexAssignedCameras();
    }
}
