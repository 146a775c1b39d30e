/*
 * Stores presets in one file, presets.bin under ApplicationData/IXREMEX/Challenge/Presets. The
 * file holds a JSON array passed through BinaryStringHelper and written as UTF-8. There is no
 * cache: every public call reads and deserializes the whole file, and AddOrUpdate and DeleteById
 * rewrite it completely. A missing file is created empty on first read, so the first read finds an
 * empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using Ixremex.Application.Helpers;
using Ixremex.Infrastructure.DAL.Entities;

namespace Ixremex.Application.Providers
{
    public static class PresetProvider
    {
        private const string IxremexDataDirectory = "IXREMEX";
        private const string ChallengeDataDirectory = "Challenge";
        private const string PresetsDirectory = "Presets";
        private const string PresetsFileName = "presets.bin";
        private static readonly string AppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

        /// <summary>
        /// Each call rereads the file and returns newly deserialized objects. Changes made to them
        /// stay in memory until they are passed to AddOrUpdate.
        /// </summary>
        public static IEnumerable<PresetEntity> GetAll() => DecodeFromDisk();

        /// <summary>
        /// Returns the first preset with a matching Id, or null when none matches or the list is
        /// empty.
        /// </summary>
        public static PresetEntity GetById(Guid presetId)
        {
            var presets = GetAll();
            return presets.FirstOrDefault(t => t.Id == presetId);
        }

        /// <summary>
        /// A new Id is appended. Otherwise only Name, FrameWidth, FrameHeight and Fps are copied
        /// onto the first stored match, so any other property keeps its stored value. The full list
        /// is then saved.
        /// </summary>
        public static void AddOrUpdate(PresetEntity preset)
        {
            var presets = GetAll().ToList();
            var existing = presets.FindIndex(c => c.Id == preset.Id);

            if (existing == -1)
            {
                presets.Add(preset);
            }
            else
            {
                var prev = presets.First(t => t.Id == preset.Id);
                prev.Name = preset.Name;
                prev.FrameWidth = preset.FrameWidth;
                prev.FrameHeight = preset.FrameHeight;
                prev.Fps = preset.Fps;
                presets[existing] = prev;
            }

            SaveToDisk(presets);
        }

        /// <summary>
        /// A missing file is first written as an empty array so ReadAllBytes has something to read.
        /// JSON null deserializes to null and is mapped to an empty sequence.
        /// </summary>
        private static IEnumerable<PresetEntity> DecodeFromDisk()
        {
            string filePath = GetPresetsFilePath();

            if (!File.Exists(filePath))
            {
                SaveToDisk(Enumerable.Empty<PresetEntity>());
            }

            EnsureFolderStructureExists(Path.Combine(AppDataPath, IxremexDataDirectory), Path.Combine(AppDataPath, IxremexDataDirectory, ChallengeDataDirectory), Path.Combine(AppDataPath, IxremexDataDirectory, ChallengeDataDirectory, PresetsDirectory));

            var jsonBinaryAsBytes = File.ReadAllBytes(filePath);
            string jsonBinary = Encoding.UTF8.GetString(jsonBinaryAsBytes);

            string jsonDecoded = BinaryStringHelper.ConvertBinaryToString(jsonBinary);

            return Newtonsoft.Json.JsonConvert.DeserializeObject<IEnumerable<PresetEntity>>(jsonDecoded) ?? Enumerable.Empty<PresetEntity>();
        }

        /// <summary>
        /// A null argument is saved as an empty array. The file is replaced whole, so the given
        /// list becomes the entire stored set.
        /// </summary>
        private static void SaveToDisk(IEnumerable<PresetEntity> presets)
        {
            string filePath = GetPresetsFilePath();

            EnsureFolderStructureExists(Path.Combine(AppDataPath, IxremexDataDirectory), Path.Combine(AppDataPath, IxremexDataDirectory, ChallengeDataDirectory), Path.Combine(AppDataPath, IxremexDataDirectory, ChallengeDataDirectory, PresetsDirectory));

            var jsonRaw = Newtonsoft.Json.JsonConvert.SerializeObject(presets ?? Enumerable.Empty<PresetEntity>());
            var jsonBinary = BinaryStringHelper.ConvertStringToBinary(jsonRaw);

            var jsonBinaryAsBytes = Encoding.UTF8.GetBytes(jsonBinary);

            File.WriteAllBytes(filePath, jsonBinaryAsBytes);
        }

        private static string GetPresetsFilePath()
        {
            return Path.Combine(AppDataPath, IxremexDataDirectory, ChallengeDataDirectory, PresetsDirectory, PresetsFileName);
        }

        /// <summary>
        /// Creates each level in order and leaves existing folders as they are.
        /// </summary>
        private static void EnsureFolderStructureExists(string ixremexDataDirectoryPath, string challengeDirectoryPath, string presetsDirectory)
        {
            if (!Directory.Exists(ixremexDataDirectoryPath))
            {
                Directory.CreateDirectory(ixremexDataDirectoryPath);
            }

            if (!Directory.Exists(challengeDirectoryPath))
            {
                Directory.CreateDirectory(challengeDirectoryPath);
            }

            if (!Directory.Exists(presetsDirectory))
            {
                Directory.CreateDirectory(presetsDirectory);
            }
        }

        /// <summary>
        /// An unknown Id returns without writing. With duplicate Ids, only the first match is
        /// removed.
        /// </summary>
        public static void DeleteById(Guid presetId)
        {
            var presets = GetAll().ToList();
            var removableIndex = presets.FindIndex(c => c.Id == presetId);

            if (removableIndex == -1)
            {
                return;
            }

            presets.RemoveAt(removableIndex);

            SaveToDisk(presets);
        }
    }
}
