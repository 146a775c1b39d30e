/*
 * Persists camera settings as one file per serial number in an IXREMEX, Challenge, Cameras
 * directory chain under the roaming application data folder. Each write serializes a camera to
 * JSON, converts the text with BinaryStringHelper and stores the UTF-8 bytes; each read reverses
 * those steps. Every public entry point creates any missing directories first, so callers need no
 * setup. Reading an unknown serial number writes a default camera file as a side effect. All
 * members are static and share only the computed paths.
 */
using Newtonsoft.Json;
using Ixremex.Application.Helpers;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Ixremex.Application.Stores.Cameras;

public static class IxremexCameraStore
{
    private static readonly string AppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

    private const string IxremexDataDirectory = "IXREMEX";
    private const string ChallengeDataDirectory = "Challenge";
    private const string CamerasDataDirectory = "Cameras";

    /// <summary>
    /// Returns the saved camera, or creates, saves and returns a default one when no file exists
    /// yet.
    /// </summary>
    public static IxremexAssignedCamera GetBySerialNumber(string serialNumber)
    {
        return GetFromDisk(serialNumber);
    }

    /// <summary>
    /// Loads every camera file and then keeps only those with UseInChallenge set.
    /// </summary>
    public static IReadOnlyCollection<IxremexAssignedCamera> GetAllChallengeCameras() => GetAllIxremexAssignedCameras().Where(c => c.UseInChallenge).ToList();

    public static IReadOnlyCollection<IxremexAssignedCamera> GetAllIxremexAssignedCameras()
    {
        EnsureFolderStructureExists(
            Path.Combine(
                AppDataPath,
                IxremexDataDirectory),
            Path.Combine(
                AppDataPath,
                IxremexDataDirectory,
                ChallengeDataDirectory),
            Path.Combine(
                AppDataPath,
                IxremexDataDirectory,
                ChallengeDataDirectory,
                CamerasDataDirectory));

        var directoryPath = Path.Combine(
            AppDataPath,
            IxremexDataDirectory,
            ChallengeDataDirectory,
            CamerasDataDirectory);

        // Takes every file in the directory regardless of its name, so any file placed there is
        // decoded as a camera.
        var files = Directory.GetFiles(directoryPath);

        var result = new ConcurrentBag<IxremexAssignedCamera>();

        // Files are decoded in parallel into a thread-safe bag, so the returned order does not
        // follow the files and can vary between calls.
        Parallel.ForEach(files, path =>
        {
            var ixremexAssignedCamera = DecodeCameraData(path);

            result.Add(ixremexAssignedCamera);
        });

        return result.ToList();
    }

    /// <summary>
    /// Only the serialNumber argument picks the target file; the camera's own SerialNumber property
    /// is saved but plays no part in the path.
    /// </summary>
    public static void AddOrUpdate(string serialNumber, IxremexAssignedCamera ixremexAssignedCamera)
    {
        SaveToDisk(serialNumber, ixremexAssignedCamera);
    }

    private static IxremexAssignedCamera DecodeCameraData(string cameraDataPath)
    {
        // Reads the raw bytes and decodes them as UTF-8 to recover the converted text that
        // EncodeCameraData wrote.
        var bytes = File.ReadAllBytes(cameraDataPath);

        var text = Encoding.UTF8.GetString(bytes);

        var unwrappedJson = BinaryStringHelper.ConvertBinaryToString(text);

        return JsonConvert.DeserializeObject<IxremexAssignedCamera>(unwrappedJson);
    }

    private static byte[] EncodeCameraData(IxremexAssignedCamera ixremexAssignedCamera)
    {
        var unWrappedJson = JsonConvert.SerializeObject(ixremexAssignedCamera);
        var json = BinaryStringHelper.ConvertStringToBinary(unWrappedJson);
        var bytes = Encoding.UTF8.GetBytes(json);

        return bytes;
    }

    /// <summary>
    /// The name is lowercased, so serials that differ only in case, such as AB12 and ab12, share
    /// one file.
    /// </summary>
    private static string GetIxremexAssignedCameraFilePath(string serialNumber)
    {
        var fileName = $"basler-{serialNumber}.bin".ToLowerInvariant();

        return Path.Combine(
            AppDataPath,
            IxremexDataDirectory,
            ChallengeDataDirectory,
            CamerasDataDirectory,
            fileName);
    }
    
    private static void SaveToDisk(string serialNumber, IxremexAssignedCamera ixremexAssignedCamera)
    {
        var path = GetIxremexAssignedCameraFilePath(serialNumber);

        EnsureFolderStructureExists(
            Path.Combine(
                AppDataPath,
                IxremexDataDirectory),
            Path.Combine(
                AppDataPath,
                IxremexDataDirectory,
                ChallengeDataDirectory),
            Path.Combine(
                AppDataPath,
                IxremexDataDirectory,
                ChallengeDataDirectory,
                CamerasDataDirectory));

        File.WriteAllBytes(path, EncodeCameraData(ixremexAssignedCamera));
    }

    private static IxremexAssignedCamera GetFromDisk(string serialNumber)
    {
        var filePath = GetIxremexAssignedCameraFilePath(serialNumber);

        EnsureFolderStructureExists(
            Path.Combine(
                AppDataPath,
                IxremexDataDirectory),
            Path.Combine(
                AppDataPath,
                IxremexDataDirectory,
                ChallengeDataDirectory),
            Path.Combine(
                AppDataPath,
                IxremexDataDirectory,
                ChallengeDataDirectory,
                CamerasDataDirectory));

        var exists = File.Exists(filePath);

        // A first read for a serial creates its file, so later reads and
        // GetAllIxremexAssignedCameras see the default.
        if (!exists)
        {
            var defaultIxremexAssignedCamera = IxremexAssignedCamera.CreateDefault(serialNumber);

            SaveToDisk(serialNumber, defaultIxremexAssignedCamera);

            return defaultIxremexAssignedCamera;
        }

        return DecodeCameraData(filePath);
    }

    private static void EnsureFolderStructureExists(string ixremexDataDirectoryPath, string challengeDirectoryPath, string camerasDataDirectory)
    {
        if (!Directory.Exists(ixremexDataDirectoryPath))
            Directory.CreateDirectory(ixremexDataDirectoryPath);

        if (!Directory.Exists(challengeDirectoryPath))
            Directory.CreateDirectory(challengeDirectoryPath);

        if (!Directory.Exists(camerasDataDirectory))
            Directory.CreateDirectory(camerasDataDirectory);
    }
}
