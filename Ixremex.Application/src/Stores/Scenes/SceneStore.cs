/*
 * Stores all scenes in one scenes.bin file under the IXREMEX, Challenge, Resources folders of
 * roaming application data. Each public method reads the whole list, changes it in memory and
 * rewrites the file as JSON converted with BinaryStringHelper and saved as UTF-8 bytes. Nested
 * media resources are saved inside each scene record.
 */
using Newtonsoft.Json;
using Ixremex.Application.Helpers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Ixremex.Application.Stores.Scenes;

public class SceneStore
{
    private static readonly string AppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

    private const string IxremexDataDirectory = "IXREMEX";
    private const string ChallengeDataDirectory = "Challenge";
    private const string ResourcesDirectory = "Resources";

    private const string ScenesFile = "scenes.bin";

    public static IEnumerable<Scene> GetAllScenes() => DecodeFromDisk();

    /// <summary>
    /// Returns null when no scene has the id.
    /// </summary>
    public static Scene GetSceneById(Guid sceneId) => GetAllScenes().FirstOrDefault(t => t.Id == sceneId);

    /// <summary>
    /// Inserts by Id, or replaces the whole stored scene with the argument; the result is always
    /// success with an empty string.
    /// </summary>
    public static (bool success, string messageOrPath) AddOrUpdateScene(Scene scene)
    {
        var allScenes = GetAllScenes().ToList();

        // Ids are compared exactly, so a scene whose Id is Guid.Empty, such as one built from
        // Scene.Empty, is stored under that id like any other.
        var index = allScenes.FindIndex(c => c.Id == scene.Id);

        if (index == -1)
        {
            allScenes.Add(scene);
        }
        else
        {
            allScenes[index] = scene;
        }

        SaveToDisk(allScenes);
        
        return (true, string.Empty);
    }

    /// <summary>
    /// An unknown id returns without rewriting the file.
    /// </summary>
    public static void DeleteSceneById(Guid sceneId)
    {
        var allScenes = GetAllScenes().ToList();

        var index = allScenes.FindIndex(c => c.Id == sceneId);

        if (index == -1)
        {
            return;
        }

        allScenes.RemoveAt(index);

        SaveToDisk(allScenes);
    }

    private static IEnumerable<Scene> DecodeFromDisk()
    {
        var path = GetSceneFilePath();
        
        // Creates an empty file first so the read below finds one; SaveToDisk makes the folders
        // itself.
        if (!File.Exists(path))
        {
            SaveToDisk(Enumerable.Empty<Scene>());
        }

        EnsureFolderStructureExists();

        var bytes = File.ReadAllBytes(path);

        var text = Encoding.UTF8.GetString(bytes);
        
        var unwrappedJson = BinaryStringHelper.ConvertBinaryToString(text);

        var store = JsonConvert.DeserializeObject<IEnumerable<Scene>>(unwrappedJson);

        // A file holding JSON null yields an empty sequence instead of null.
        return store ?? Enumerable.Empty<Scene>();
    }

    private static void SaveToDisk(IEnumerable<Scene> scenes)
    {
        var path = GetSceneFilePath();

        EnsureFolderStructureExists();

        // A null argument is written as an empty array.
        var unWrappedJson = JsonConvert.SerializeObject(scenes ?? Enumerable.Empty<Scene>());

        var json = BinaryStringHelper.ConvertStringToBinary(unWrappedJson);

        var bytes = Encoding.UTF8.GetBytes(json);

        File.WriteAllBytes(path, bytes);
    }

    private static string GetSceneFilePath()
    {
        return Path.Combine(
            AppDataPath,
            IxremexDataDirectory,
            ChallengeDataDirectory,
            ResourcesDirectory,
            ScenesFile);
    }
    
    private static void EnsureFolderStructureExists()
    {
        var ixremexDataDirectoryPath = Path.Combine(AppDataPath, IxremexDataDirectory);
        var challengeDirectoryPath = Path.Combine(AppDataPath, IxremexDataDirectory, ChallengeDataDirectory);
        var resourcesDirectory = Path.Combine(AppDataPath, IxremexDataDirectory, ChallengeDataDirectory, ResourcesDirectory);
        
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
    }
}
