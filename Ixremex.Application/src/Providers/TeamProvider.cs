/*
 * Keeps teams in teams.bin under ApplicationData/IXREMEX/Challenge/Resources, stored as a JSON
 * array passed through BinaryStringHelper and encoded as UTF-8. Nothing is cached: each public
 * call loads the full file, and AddOrUpdate and DeleteById save the full modified list back. On
 * first read a missing file is written as an empty array, so the read returns an empty list.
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
    public static class TeamProvider
    {
        private const string IxremexDataDirectory = "IXREMEX";
        private const string ChallengeDataDirectory = "Challenge";
        private const string ResourcesDirectory = "Resources";
        private const string TeamsFileName = "teams.bin";
        private static readonly string AppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

        /// <summary>
        /// Rereads the file on every call, returning new objects. Edits to them are kept only after
        /// they go through AddOrUpdate.
        /// </summary>
        public static IEnumerable<TeamEntity> GetAll() => DecodeFromDisk();

        /// <summary>
        /// First team whose Id matches, or null if there is none.
        /// </summary>
        public static TeamEntity GetById(Guid teamId)
        {
            var teams = GetAll();
            return teams.FirstOrDefault(t => t.Id == teamId);
        }

        /// <summary>
        /// An unseen Id is appended. For a known Id, only Name, Logo and LogoExtension are copied
        /// onto the first stored match, so other properties keep their saved values. The full list
        /// is then written back.
        /// </summary>
        public static void AddOrUpdate(TeamEntity team)
        {
            var teams = GetAll().ToList();
            var existing = teams.FindIndex(c => c.Id == team.Id);

            if (existing == -1)
            {
                teams.Add(team);
            }
            else
            {
                var prev = teams.First(t => t.Id == team.Id);
                prev.Name = team.Name;
                prev.Logo = team.Logo;
                prev.LogoExtension = team.LogoExtension;
                teams[existing] = prev;
            }

            SaveToDisk(teams);
        }

        /// <summary>
        /// Writes an empty array when the file is absent, then reads it. If the stored JSON is the
        /// literal null, the result is an empty sequence.
        /// </summary>
        private static IEnumerable<TeamEntity> DecodeFromDisk()
        {
            string filePath = GetTeamsFilePath();

            if (!File.Exists(filePath))
            {
                SaveToDisk(Enumerable.Empty<TeamEntity>());
            }

            EnsureFolderStructureExists(Path.Combine(AppDataPath, IxremexDataDirectory), Path.Combine(AppDataPath, IxremexDataDirectory, ChallengeDataDirectory), Path.Combine(AppDataPath, IxremexDataDirectory, ChallengeDataDirectory, ResourcesDirectory));

            var jsonBinaryAsBytes = File.ReadAllBytes(filePath);
            string jsonBinary = Encoding.UTF8.GetString(jsonBinaryAsBytes);

            string jsonDecoded = BinaryStringHelper.ConvertBinaryToString(jsonBinary);

            return Newtonsoft.Json.JsonConvert.DeserializeObject<IEnumerable<TeamEntity>>(jsonDecoded) ?? Enumerable.Empty<TeamEntity>();
        }

        /// <summary>
        /// A null list is stored as an empty array. The write replaces the file completely.
        /// </summary>
        private static void SaveToDisk(IEnumerable<TeamEntity> teams)
        {
            string filePath = GetTeamsFilePath();

            EnsureFolderStructureExists(Path.Combine(AppDataPath, IxremexDataDirectory), Path.Combine(AppDataPath, IxremexDataDirectory, ChallengeDataDirectory), Path.Combine(AppDataPath, IxremexDataDirectory, ChallengeDataDirectory, ResourcesDirectory));

            var jsonRaw = Newtonsoft.Json.JsonConvert.SerializeObject(teams ?? Enumerable.Empty<TeamEntity>());
            var jsonBinary = BinaryStringHelper.ConvertStringToBinary(jsonRaw);

            var jsonBinaryAsBytes = Encoding.UTF8.GetBytes(jsonBinary);

            File.WriteAllBytes(filePath, jsonBinaryAsBytes);
        }

        private static string GetTeamsFilePath()
        {
            return Path.Combine(AppDataPath, IxremexDataDirectory, ChallengeDataDirectory, ResourcesDirectory, TeamsFileName);
        }

        /// <summary>
        /// Builds the three folder levels from the outermost in, skipping any that already exist.
        /// </summary>
        private static void EnsureFolderStructureExists(string ixremexDataDirectoryPath, string challengeDirectoryPath, string resourcesDataDirectory)
        {
            if (!Directory.Exists(ixremexDataDirectoryPath))
            {
                Directory.CreateDirectory(ixremexDataDirectoryPath);
            }

            if (!Directory.Exists(challengeDirectoryPath))
            {
                Directory.CreateDirectory(challengeDirectoryPath);
            }

            if (!Directory.Exists(resourcesDataDirectory))
            {
                Directory.CreateDirectory(resourcesDataDirectory);
            }
        }

        /// <summary>
        /// Does nothing and skips the write when no team matches. With duplicate Ids, only the
        /// first one is removed.
        /// </summary>
        public static void DeleteById(Guid teamId)
        {
            var teams = GetAll().ToList();
            var removableIndex = teams.FindIndex(c => c.Id == teamId);

            if (removableIndex == -1)
            {
                return;
            }

            teams.RemoveAt(removableIndex);

            SaveToDisk(teams);
        }
    }
}
