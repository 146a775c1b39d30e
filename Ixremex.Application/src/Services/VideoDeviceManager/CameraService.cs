/*
 * Manages cameras through an ICameraProvider and the static IxremexCameraStore, gating the
 * challenge-camera features on a license loaded by LicenseManager with the key from CertProvider.
 * Discovery runs FindCameras on a worker thread, then opens each camera with GetCameraInstance,
 * reads its settings and disposes it. The plugged-camera lists are built in parallel into
 * ConcurrentBags, so their order is not fixed. Each license-dependent method reloads the license
 * on every call, so nothing about the license is cached. Most failures are swallowed and turned
 * into empty lists, null or false instead of exceptions.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixremex.Application.DTO;
using RecEngine.Engine.Abstractions.Providers;
using Ixremex.Application.DTO.VideoDeviceManager;
using Ixremex.Application.Providers;
using Ixremex.Application.Stores.Cameras;
using RecEngine.Engine.Abstractions.Camera;
using RecEngine.Engine.Abstractions.Camera.Settings;
using RecEngine.Engine.Abstractions.Camera.Settings.Properties;
using Ixremex.Application.License;
using Ixremex.Application.License.IxremexLicenses.V1;

namespace Ixremex.Application.Services.VideoDeviceManager
{
    /// <summary>
    /// The provider is the only instance state; all camera assignments live in IxremexCameraStore.
    /// </summary>
    public sealed class CameraService : ICameraService
    {
        private readonly ICameraProvider _cameraProvider;

        public CameraService(ICameraProvider cameraProvider)
        {
            _cameraProvider = cameraProvider;
        }

        /// <summary>
        /// Returns false whenever the license is not Active; otherwise it allows a camera that is
        /// already in the challenge list or any camera while the list is below the licensed count.
        /// </summary>
        public bool CheckCanBeSaveAsUseInChallengeCamera(string serialNumber)
        {
            var (status, license) = LicenseManager.LoadLicense(CertProvider.GetPublicKey());
            if (status != LicenseManager.LicenseStatus.Active) return false;

            var challengeCameras = IxremexCameraStore.GetAllChallengeCameras();

            // Example: with AllowedCameraCount 3 and three stored challenge cameras, a new serial
            // gives false, while one of the three stored serials gives true, because re-saving it
            // does not raise the count.
            if (challengeCameras.Any(c => c.SerialNumber == serialNumber) ||
                challengeCameras.Count < license.Payload.AdditionalData.AllowedCameraCount)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// A result of 0 covers both an inactive license and a license that allows no cameras.
        /// </summary>
        public ushort GetChallengeCameraCountLimit()
        {
            var (status, license) = LicenseManager.LoadLicense(CertProvider.GetPublicKey());
            return status != LicenseManager.LicenseStatus.Active ? (ushort)0 : license.Payload.AdditionalData.AllowedCameraCount;
        }

        /// <summary>
        /// Reads the store directly and does not check the license, so it can differ from the
        /// number of entries GetAllCamerasForChallenge returns, which are capped by Take.
        /// </summary>
        public ushort GetUseInChallengeCameraCount()
        {
            var challengeCameras = IxremexCameraStore.GetAllChallengeCameras().Count;
            return (ushort) challengeCameras;
        }

        /// <summary>
        /// Method to retrieve all cameras for challenge, including connected and non-connected ones.
        /// </summary>
        /// <returns>List of IxremexAssignedCameraWithStatus objects.</returns>
        public async Task<IReadOnlyList<IxremexAssignedCameraWithStatus>> GetAllCamerasForChallenge()
        {
            try
            {
                // An inactive license yields an empty list, the same result the catch produces for
                // any error.
                var (status, license) = LicenseManager.LoadLicense(CertProvider.GetPublicKey());
                if (status != LicenseManager.LicenseStatus.Active) return new List<IxremexAssignedCameraWithStatus>();
                // Take keeps only the first AllowedCameraCount entries in store order. For
                // example, with a limit of 2 and stored A, B, C, camera C is left out entirely,
                // not even reported as disconnected.
                var assignedChallengeCameras = IxremexCameraStore.GetAllChallengeCameras()
                    .Take(license.Payload.AdditionalData.AllowedCameraCount)
                    .ToList();

                // Get the currently connected cameras in the environment
                var pluggedCameras = (await Task.Run(() => _cameraProvider.FindCameras()))
                    .Where(c => assignedChallengeCameras.Any(acc => acc.SerialNumber == c.SerialNumber))
                    .ToList();

                // A ConcurrentBag is used because the parallel loop below adds entries from
                // several threads at once.
                var camerasWithStatus = new ConcurrentBag<IxremexAssignedCameraWithStatus>();

                // Each matching camera is opened concurrently with the fixed provider key; a
                // camera that is found but cannot be opened is still reported, as disconnected
                // with Failed properties.
                Parallel.ForEach(pluggedCameras, pluggedCamera =>
                {
                    var (success, camera) = _cameraProvider.GetCameraInstance(pluggedCamera.ConnectId, "basler");

                    if (success)
                    {
                        // Camera connected, update its status and properties
                        var fps = camera.SettingsAccessor.GetFps();
                        var frameWidth = camera.SettingsAccessor.GetFrameWidth();
                        var frameHeight = camera.SettingsAccessor.GetFrameHeight();
                        var deviceUserId = camera.SettingsAccessor.GetDeviceUserId();
                        var pixelType = camera.SettingsAccessor.GetPixelType();

                        // The First lookup cannot miss here, because pluggedCameras was filtered
                        // to serials present in assignedChallengeCameras.
                        camerasWithStatus.Add(new IxremexAssignedCameraWithStatus
                        (
                            true,
                            fps!,
                            frameWidth!,
                            frameHeight!,
                            pixelType,
                            assignedChallengeCameras.First(c => c.SerialNumber == pluggedCamera.SerialNumber),
                            "Connected"
                        ));
                    }
                    else
                    {
                        // FindCameras saw this camera, but it could not be opened, so its status
                        // is Disconnected with every property marked Failed.
                        camerasWithStatus.Add(new IxremexAssignedCameraWithStatus
                        (
                            false,
                            new FpsProperty(PropertyGetResult.Failed),
                            new FrameWidthProperty(PropertyGetResult.Failed),
                            new FrameHeightProperty(PropertyGetResult.Failed),
                            new PixelTypeProperty(PropertyGetResult.Failed),
                            assignedChallengeCameras.First(c => c.SerialNumber == pluggedCamera.SerialNumber),
                            "Disconnected"
                        ));
                    }
                    // Runs for both outcomes; a camera that failed to open comes back null and has
                    // nothing to release.
                    camera?.Dispose();
                });


                // Add cameras from the assignedChallengeCameras list that were not found among the connected ones
                foreach (var camera in assignedChallengeCameras.Where(c =>
                             camerasWithStatus.All(cws => cws.Camera.SerialNumber != c.SerialNumber)))
                {
                    // This runs after Parallel.ForEach has returned, so the bag is no longer
                    // written concurrently. The All check skips serials already added by the
                    // parallel pass, leaving only assigned cameras that were not plugged in.
                    camerasWithStatus.Add(new IxremexAssignedCameraWithStatus(false, new FpsProperty(PropertyGetResult.Failed),
                        new FrameWidthProperty(PropertyGetResult.Failed), new FrameHeightProperty(PropertyGetResult.Failed), new PixelTypeProperty(PropertyGetResult.Failed), camera, "Disconnected"));
                }


                // OrderBy on a bool puts false before true. The bag's order is arbitrary, so the
                // order inside each group can change from call to call.
                return camerasWithStatus.OrderBy(c => c.IsConnected) // shows disconnected cameras first
                    .ToList();
            }
            catch (Exception)
            {
                // Errors from loading the license, from discovery or from any parallel iteration
                // all collapse into an empty list, discarding any entries already collected.
                return new List<IxremexAssignedCameraWithStatus>();
            }
        }
        
        /// <summary>
        /// Returns null when no plugged camera has this serial or when anything throws.
        /// </summary>
        public async Task<PluggedCamera?> GetCamera(string serialNumber)
        {
            try
            {
                var pluggedCameras = await Task.Run(() => _cameraProvider.FindCameras());

                var pluggedCamera = pluggedCameras.FirstOrDefault(c => c.SerialNumber == serialNumber);
                if (pluggedCamera is null) return null;

                // Get Recengine camera connection instance
                var (success, camera) = _cameraProvider.GetCameraInstance(new ConnectId(serialNumber), "basler");
                var fps = camera.SettingsAccessor.GetFps();
                var frameWidth = camera.SettingsAccessor.GetFrameWidth();
                var frameHeight = camera.SettingsAccessor.GetFrameHeight();
                var deviceUserId = camera.SettingsAccessor.GetDeviceUserId();
                var pixelType = camera.SettingsAccessor.GetPixelType();

                // The serial number fills both the first and the fifth constructor arguments, the
                // same pattern GetPluggedCameras uses.
                var updatedCamera = new PluggedCamera(
                    pluggedCamera.SerialNumber,
                    pluggedCamera.InterfaceType,
                    pluggedCamera.Model,
                    pluggedCamera.Vendor,
                    pluggedCamera.SerialNumber,
                    fps,
                    frameWidth,
                    frameHeight,
                    deviceUserId!,
                    pixelType
                );

                // Not reached if a settings read throws, since the catch returns directly.
                camera.Dispose();

                return updatedCamera;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns every enumerated camera, including those that could not be opened, which carry
        /// Failed for all five properties.
        /// </summary>
        public async Task<IReadOnlyList<PluggedCamera>> GetPluggedCameras()
        {
            try
            {
                var connectedCameras = new ConcurrentBag<PluggedCamera>();
                var pluggedCameras = await Task.Run(() => _cameraProvider.FindCameras());
                // Parallel.ForEach blocks until every iteration finishes, so the ToList below sees
                // the complete set, though in no fixed order.
                Parallel.ForEach(pluggedCameras,
                    pluggedCamera =>
                    {
                        var (success, camera) = _cameraProvider.GetCameraInstance(pluggedCamera.ConnectId, "basler");

                        if (success)
                        {
                            var fps = camera.SettingsAccessor.GetFps();
                            var frameWidth = camera.SettingsAccessor.GetFrameWidth();
                            var frameHeight = camera.SettingsAccessor.GetFrameHeight();
                            var deviceUserId = camera.SettingsAccessor.GetDeviceUserId();
                            var pixelType = camera.SettingsAccessor.GetPixelType();

                            connectedCameras.Add(
                                new PluggedCamera
                                (
                                    pluggedCamera.SerialNumber,
                                    pluggedCamera.InterfaceType,
                                    pluggedCamera.Model,
                                    pluggedCamera.Vendor,
                                    pluggedCamera.SerialNumber,
                                    fps!,
                                    frameWidth!,
                                    frameHeight!,
                                    deviceUserId!,
                                    pixelType
                                )
                            );
                        }
                        else
                        {
                            connectedCameras.Add(
                                new PluggedCamera
                                (
                                    pluggedCamera.SerialNumber,
                                    pluggedCamera.InterfaceType,
                                    pluggedCamera.Model,
                                    pluggedCamera.Vendor,
                                    pluggedCamera.SerialNumber,
                                    new FpsProperty(PropertyGetResult.Failed),
                                    new FrameWidthProperty(PropertyGetResult.Failed),
                                    new FrameHeightProperty(PropertyGetResult.Failed),
                                    new DeviceUserIdProperty(PropertyGetResult.Failed),
                                    new PixelTypeProperty(PropertyGetResult.Failed)
                                )
                            );
                        }

                        camera?.Dispose();
                    }
                );

                return connectedCameras.ToList();
            }
            catch (Exception)
            {
                // An exception from FindCameras or from any iteration, which Parallel.ForEach
                // rethrows as an AggregateException, replaces the whole result with an empty list.
                return new List<PluggedCamera>();
            }
        }

        /// <summary>
        /// Method to retrieve all cameras which has not been assigned yet
        /// </summary>
        /// <returns>List of unassigned plugged cameras.</returns>
        public async Task<IReadOnlyCollection<PluggedCamera>> GetUnassignedPluggedCameras()
        {
            // GetPluggedCameras swallows its own errors, so a failed discovery simply yields an
            // empty unassigned list. This method does not check the license.
            var connectedCameras = await GetPluggedCameras();
            var assignedCameras = IxremexCameraStore.GetAllIxremexAssignedCameras();

            var unassignedCameras = new List<PluggedCamera>();

            foreach (var connectedCamera in connectedCameras)
            {
                // A plugged camera counts as assigned when any stored camera's SerialNumber equals
                // its ConnectId. Cameras that failed to open still take part in this match.
                if (assignedCameras.Any(c => c.SerialNumber == connectedCamera.ConnectId))
                {
                    continue;
                }

                unassignedCameras.Add(connectedCamera); // Add to the result if not assigned
            }

            return unassignedCameras;
        }

        /// <summary>
        /// Contains no await, so the whole sequence runs synchronously before the returned task
        /// completes. The steps run in a fixed order: fps, width, height, pixel type, then saving
        /// the user profile. The first failure disposes the camera and returns Failed, so
        /// SaveUserProfile is not called for settings applied before it.
        /// </summary>
        public async Task<ApplySettingsToCameraResults> ApplyAndPersistSettingsToCamera(string serialNumber, CameraSettingsToApply settings)
        {
            var (result, camera) = _cameraProvider.GetCameraInstance(new ConnectId(serialNumber), "basler");
            // No instance was opened, so there is nothing to dispose before returning.
            if (result is false)
            {
                return ApplySettingsToCameraResults.CameraConnectionFailed;
            }

            // Each setting is touched only when its Apply flag is set; the value of a setting
            // whose flag is false is never read.
            if (settings.ApplyFps)
            {
                if (camera.SettingsAccessor.SetFps(settings.Fps) is PropertySetResult.Failed)
                {
                    camera.Dispose();
                    Console.WriteLine("ApplyFps failed");
                    return ApplySettingsToCameraResults.Failed;
                }
            }

            if (settings.ApplyWidth)
            {
                if (camera.SettingsAccessor.SetFrameWidth(settings.FrameWidth) is PropertySetResult.Failed)
                {
                    camera.Dispose();
                    Console.WriteLine("ApplyWidth failed");
                    return ApplySettingsToCameraResults.Failed;
                }
            }

            if (settings.ApplyHeight)
            {
                if (camera.SettingsAccessor.SetFrameHeight(settings.FrameHeight) is PropertySetResult.Failed)
                {
                    camera.Dispose();
                    Console.WriteLine("ApplyHeight failed");
                    return ApplySettingsToCameraResults.Failed;
                }
            }

            if (settings.ApplyPixelType)
            {
                if (camera.SettingsAccessor.SetPixelType(settings.PixelType) is PropertySetResult.Failed)
                {
                    camera.Dispose();
                    Console.WriteLine("ApplyPixelType failed " + settings.PixelType.Value);
                    return ApplySettingsToCameraResults.Failed;
                }
                Console.WriteLine("ApplyPixelType success " + settings.PixelType.Value);
            }


            // Runs even when no Apply flag is set, in which case it saves whatever settings the
            // camera currently holds.
            if (camera.SettingsAccessor.SaveUserProfile() is PropertySetResult.Failed)
            {
                camera.Dispose();
                Console.WriteLine("SaveUserProfile failed");
                return ApplySettingsToCameraResults.Failed;
            }

            // Every exit path that follows a successful open disposes the camera exactly once.
            camera.Dispose();
            return ApplySettingsToCameraResults.Success;
        }

        /// <summary>
        /// Stores the camera keyed by its serial, so assigning an existing serial replaces the
        /// earlier entry. No license or count check is made here;
        /// CheckCanBeSaveAsUseInChallengeCamera is the separate check. The method returns false
        /// only if the store throws.
        /// </summary>
        public async Task<bool> AssignNewCamera(IxremexAssignedCamera ixremexAssignedCamera)
        {
            try
            {
                IxremexCameraStore.AddOrUpdate(ixremexAssignedCamera.SerialNumber, ixremexAssignedCamera);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Unlike GetUnassignedPluggedCameras, which reads the store regardless, this returns an
        /// empty list whenever the license is not Active.
        /// </summary>
        public IReadOnlyList<IxremexAssignedCamera> GetIxremexAssignedCameras()
        {
            var (status, license) = LicenseManager.LoadLicense(CertProvider.GetPublicKey());
            if (status == LicenseManager.LicenseStatus.Active)
            {
                return IxremexCameraStore.GetAllIxremexAssignedCameras().ToList();
            }

            return Enumerable.Empty<IxremexAssignedCamera>().ToList();
        }
    }

    /// <summary>
    /// Pairs each camera setting with a flag; ApplyAndPersistSettingsToCamera uses a value only
    /// when its flag is true, so the values behind false flags may be placeholders.
    /// </summary>
    public class CameraSettingsToApply
    {
        public FpsProperty Fps { get; }
        public bool ApplyFps { get; }
        public FrameWidthProperty  FrameWidth { get; }
        public bool ApplyWidth { get; }
        public FrameHeightProperty  FrameHeight { get; }
        public bool ApplyHeight { get; }
        public PixelTypeProperty PixelType { get; }
        public bool ApplyPixelType { get; }

        /// <summary>
        /// Each value comes just before its flag. Nothing is validated here, so a value the camera
        /// rejects shows up as a Failed set result in ApplyAndPersistSettingsToCamera.
        /// </summary>
        public CameraSettingsToApply(FpsProperty fps, bool applyFps, FrameWidthProperty frameWidth, bool applyWidth,
            FrameHeightProperty frameHeight, bool applyHeight, PixelTypeProperty pixelType, bool applyPixelType)
        {
            Fps = fps;
            ApplyFps = applyFps;
            FrameWidth = frameWidth;
            ApplyWidth = applyWidth;
            FrameHeight = frameHeight;
            ApplyHeight = applyHeight;
            PixelType = pixelType;
            ApplyPixelType = applyPixelType;
        }
    }
}
