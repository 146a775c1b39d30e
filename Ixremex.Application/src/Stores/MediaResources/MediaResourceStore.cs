/*
 * Tracks imported media files. Their metadata lives in media_resources.bin, and each file's
 * content is copied into a Media folder beside it, named by the resource Id plus its extension.
 * Every public method reads the whole list from disk, edits it in memory and rewrites it as JSON
 * converted with BinaryStringHelper and stored as UTF-8 bytes. Reads recompute each resource's
 * Path to point at its copy in the Media folder, so callers get the stored location rather than
 * the original source.
 */
using Newtonsoft.Json;
using Ixremex.Application.Helpers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Ixremex.Application.Stores.MediaResources;

public class MediaResourceStore
{
    private static readonly string AppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

    private const string IxremexDataDirectory = "IXREMEX";
    private const string ChallengeDataDirectory = "Challenge";
    private const string ResourcesDirectory = "Resources";
    private const string MediaDirectory = "Media";

    private const string MediaResourcesFile = "media_resources.bin";

    public static IEnumerable<MediaResource> GetAllMediaResources() => DecodeFromDisk();

    public static MediaResource GetMediaResourceById(Guid mediaResourceId) => GetAllMediaResources().FirstOrDefault(t => t.Id == mediaResourceId);

    /// <summary>
    /// For a new Id, copies the file at mediaResource.Path into the Media folder and then saves the
    /// record; for a known Id, only the Name changes and no file is copied.
    /// </summary>
    public static (bool success, string messageOrPath) AddOrUpdateMediaResource(MediaResource mediaResource)
    {
        // Loading first also creates the Media folder, which the copy below needs to exist.
        var allMediaResources = GetAllMediaResources().ToList();

        var index = allMediaResources.FindIndex(c => c.Id == mediaResource.Id);

        if (index == -1)
        {
            try
            {
                // The destination is Id plus Extension, so a .png resource becomes its Guid
                // followed by .png; File.Copy does not overwrite, so an existing destination also
                // lands in the catch.
                File.Copy(mediaResource.Path, Path.Combine(GetMediaResourcesDirectoryPath(), mediaResource.Id + mediaResource.Extension));
            }
            catch (Exception)
            {
                // On failure nothing is saved, so the list on disk stays unchanged.
                return (false, "Could not copy file");
            }
            allMediaResources.Add(mediaResource);
        }
        else
        {
            var existing = allMediaResources.First(t => t.Id == mediaResource.Id);

            existing.Name = mediaResource.Name;

            allMediaResources[index] = existing;
        }

        SaveToDisk(allMediaResources);

        // Returns the Path on the argument, which for a new resource is still the source path it
        // was copied from.
        return (true, mediaResource.Path);
    }

    public static void DeleteMediaResourceById(Guid mediaResourceId)
    {
        var allMediaResources = GetAllMediaResources().ToList();

        var index = allMediaResources.FindIndex(c => c.Id == mediaResourceId);

        if (index == -1)
        {
            return;
        }

        var existing = allMediaResources.First(t => t.Id == mediaResourceId);

        allMediaResources.RemoveAt(index);

        // The record is saved as removed before the file is deleted, and a failed delete is
        // swallowed, so the list can lose an entry while its file stays in the Media folder.
        SaveToDisk(allMediaResources);

        try
        {
            File.Delete(Path.Combine(GetMediaResourcesDirectoryPath(), existing.Id + existing.Extension));
        }
        catch (Exception) { }
    }

    private static IEnumerable<MediaResource> DecodeFromDisk()
    {
        var path = GetMediaResourceFilePath();

        // Writes an empty list so the read below finds a file.
        if (!File.Exists(path))
        {
            SaveToDisk(Enumerable.Empty<MediaResource>());
        }

        EnsureFolderStructureExists();

        var bytes = File.ReadAllBytes(path);
        
        var text = Encoding.UTF8.GetString(bytes);

        var unwrappedJson = BinaryStringHelper.ConvertBinaryToString(text);

        var store = JsonConvert.DeserializeObject<IEnumerable<MediaResource>>(unwrappedJson);

        var list = (store ?? Enumerable.Empty<MediaResource>()).ToList();

        foreach (var mediaResource in list)
        {
            // Overwrites whatever Path was saved, so readers never see the persisted value.
            mediaResource.Path = Path.Combine(GetMediaResourcesDirectoryPath(), mediaResource.Id + mediaResource.Extension);
        }

        return list;
    }

    private static void SaveToDisk(IEnumerable<MediaResource> mediaResources)
    {
        var path = GetMediaResourceFilePath();

        EnsureFolderStructureExists();

        var unWrappedJson = JsonConvert.SerializeObject(mediaResources ?? Enumerable.Empty<MediaResource>());

        var json = BinaryStringHelper.ConvertStringToBinary(unWrappedJson);

        var bytes = Encoding.UTF8.GetBytes(json);

        File.WriteAllBytes(path, bytes);
    }

    private static string GetMediaResourcesDirectoryPath()
    {
        return Path.Combine(
            AppDataPath,
            IxremexDataDirectory,
            ChallengeDataDirectory,
            ResourcesDirectory,
            MediaDirectory);
    }

    private static string GetMediaResourceFilePath()
    {
        return Path.Combine(
            AppDataPath,
            IxremexDataDirectory,
            ChallengeDataDirectory,
            ResourcesDirectory,
            MediaResourcesFile);
    }
    
    private static void EnsureFolderStructureExists()
    {
        var ixremexDataDirectoryPath = Path.Combine(AppDataPath, IxremexDataDirectory);
        var challengeDirectoryPath = Path.Combine(AppDataPath, IxremexDataDirectory, ChallengeDataDirectory);
        var resourcesDirectory = Path.Combine(AppDataPath, IxremexDataDirectory, ChallengeDataDirectory, ResourcesDirectory);
        var mediaResourcesDirectory = Path.Combine(
            AppDataPath,
            IxremexDataDirectory,
            ChallengeDataDirectory,
            ResourcesDirectory,
            MediaDirectory);

        if (!Directory.Exists(ixremexDataDirectoryPath))
        {
            Directory.CreateDirectory(ixremexDataDirectoryPath);
        }

        if (!Directory.Exists(challengeDirectoryPath))
        {
            Directory.CreateDirectory(challengeDirectoryPath);
        }

        if (!Directory.Exists(resourcesDirectory))
        {
            Directory.CreateDirectory(resourcesDirectory);
        }

        if (!Directory.Exists(mediaResourcesDirectory))
        {
            Directory.CreateDirectory(mediaResourcesDirectory);
        }
    }
}
