/*
 * Keeps translation sets in translations.bin under ApplicationData/IXREMEX/Challenge/Translations,
 * as a JSON array passed through BinaryStringHelper and stored as UTF-8 bytes. There is no
 * in-memory copy: every public call deserializes the whole file, and AddOrUpdate and DeleteById
 * serialize the whole changed list back over it. If the file is missing on first read, an empty
 * array is saved first, so that read yields an empty list.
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
    public static class TranslationsProvider
    {
        private const string IxremexDataDirectory = "IXREMEX";
        private const string ChallengeDataDirectory = "Challenge";
        private const string TranslationsDirectory = "Translations";
        private const string TranslationsFileName = "translations.bin";
        private static readonly string AppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

        /// <summary>
        /// Every call reads the file again and returns freshly deserialized objects. Changing them
        /// does not touch the file until AddOrUpdate is called.
        /// </summary>
        public static IEnumerable<TranslationsEntity> GetAll() => DecodeFromDisk();

        /// <summary>
        /// Returns the first translation set with the given Id, or null when nothing matches,
        /// including when the file holds an empty array.
        /// </summary>
        public static TranslationsEntity GetById(Guid translationsId)
        {
            var translations = GetAll();
            return translations.FirstOrDefault(t => t.Id == translationsId);
        }

        /// <summary>
        /// An Id not yet stored is appended. For a stored Id, only Name, Language,
        /// PlaceholderChallengeInProgress, ChallengeOutcomeSuccessful and
        /// ChallengeOutcomeUnsuccessful are copied onto the first match, so any other property
        /// keeps its stored value. The whole list is then saved.
        /// </summary>
        public static void AddOrUpdate(TranslationsEntity translations)
        {
            var allTranslations = GetAll().ToList();
            var existing = allTranslations.FindIndex(c => c.Id == translations.Id);

            if (existing == -1)
            {
                allTranslations.Add(translations);
            }
            else
            {
                var prev = allTranslations.First(t => t.Id == translations.Id);
                prev.Name = translations.Name;
                prev.Language = translations.Language;
                prev.PlaceholderChallengeInProgress = translations.PlaceholderChallengeInProgress;
                prev.ChallengeOutcomeSuccessful = translations.ChallengeOutcomeSuccessful;
                prev.ChallengeOutcomeUnsuccessful = translations.ChallengeOutcomeUnsuccessful;
                allTranslations[existing] = prev;
            }

            SaveToDisk(allTranslations);
        }

        /// <summary>
        /// Creates the file as an empty array when it is absent, then reads and decodes it. A
        /// stored JSON null is turned into an empty sequence, so callers get a sequence rather than
        /// null.
        /// </summary>
        private static IEnumerable<TranslationsEntity> DecodeFromDisk()
        {
            string filePath = GetTranslationsFilePath();

            if (!File.Exists(filePath))
            {
                SaveToDisk(Enumerable.Empty<TranslationsEntity>());
            }

            EnsureFolderStructureExists(Path.Combine(AppDataPath, IxremexDataDirectory), Path.Combine(AppDataPath, IxremexDataDirectory, ChallengeDataDirectory), Path.Combine(AppDataPath, IxremexDataDirectory, ChallengeDataDirectory, TranslationsDirectory));

            var jsonBinaryAsBytes = File.ReadAllBytes(filePath);
            string jsonBinary = Encoding.UTF8.GetString(jsonBinaryAsBytes);

            string jsonDecoded = BinaryStringHelper.ConvertBinaryToString(jsonBinary);

            return Newtonsoft.Json.JsonConvert.DeserializeObject<IEnumerable<TranslationsEntity>>(jsonDecoded) ?? Enumerable.Empty<TranslationsEntity>();
        }

        /// <summary>
        /// Null is saved as an empty array. The file is replaced whole, so the list given becomes
        /// the complete stored set.
        /// </summary>
        private static void SaveToDisk(IEnumerable<TranslationsEntity> translations)
        {
            string filePath = GetTranslationsFilePath();

            EnsureFolderStructureExists(Path.Combine(AppDataPath, IxremexDataDirectory), Path.Combine(AppDataPath, IxremexDataDirectory, ChallengeDataDirectory), Path.Combine(AppDataPath, IxremexDataDirectory, ChallengeDataDirectory, TranslationsDirectory));

            var jsonRaw = Newtonsoft.Json.JsonConvert.SerializeObject(translations ?? Enumerable.Empty<TranslationsEntity>());
            var jsonBinary = BinaryStringHelper.ConvertStringToBinary(jsonRaw);

            var jsonBinaryAsBytes = Encoding.UTF8.GetBytes(jsonBinary);

            File.WriteAllBytes(filePath, jsonBinaryAsBytes);
        }

        private static string GetTranslationsFilePath()
        {
            return Path.Combine(AppDataPath, IxremexDataDirectory, ChallengeDataDirectory, TranslationsDirectory, TranslationsFileName);
        }

        /// <summary>
        /// Creates the outer, middle and inner folders in that order, leaving any that exist
        /// untouched.
        /// </summary>
        private static void EnsureFolderStructureExists(string ixremexDataDirectoryPath, string challengeDirectoryPath, string translationsDirectory)
        {
            if (!Directory.Exists(ixremexDataDirectoryPath))
            {
                Directory.CreateDirectory(ixremexDataDirectoryPath);
            }

            if (!Directory.Exists(challengeDirectoryPath))
            {
                Directory.CreateDirectory(challengeDirectoryPath);
            }

            if (!Directory.Exists(translationsDirectory))
            {
                Directory.CreateDirectory(translationsDirectory);
            }
        }

        /// <summary>
        /// An Id not in the file ends the call without rewriting it. When Ids repeat, only the
        /// first matching entry is removed before saving.
        /// </summary>
        public static void DeleteById(Guid translationsId)
        {
            var translations = GetAll().ToList();
            var removableIndex = translations.FindIndex(c => c.Id == translationsId);

            if (removableIndex == -1)
            {
                return;
            }

            translations.RemoveAt(removableIndex);

            SaveToDisk(translations);
        }
    }
}
