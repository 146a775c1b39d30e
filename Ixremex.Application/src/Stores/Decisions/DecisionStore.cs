/*
 * Keeps every decision group in one decisions.bin file under the IXREMEX, Challenge, Resources
 * folders of roaming application data. Each public method loads the whole list, changes it in
 * memory and writes the whole list back, so nothing is cached and each call does full file I/O.
 * Writes go to JSON, then through BinaryStringHelper conversion, then to UTF-8 bytes; reads undo
 * those steps. A missing file is created as an empty list on the first read.
 */
using Newtonsoft.Json;
using Ixremex.Application.Helpers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Ixremex.Application.Stores.Decisions;

public static class DecisionStore
{
    private static readonly string AppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

    private const string IxremexDataDirectory = "IXREMEX";
    private const string ChallengeDataDirectory = "Challenge";
    private const string ResourcesDirectory = "Resources";
    
    private const string DecisionsFileName = "decisions.bin";

    /// <summary>
    /// Reads the file afresh on each call; an absent file is created empty, so this returns an
    /// empty sequence rather than failing.
    /// </summary>
    public static IEnumerable<DecisionGroup> GetAllDecisionGroups() => DecodeFromDisk();

    /// <summary>
    /// Returns null when no group has the id.
    /// </summary>
    public static DecisionGroup GetDecisionGroupById(Guid decisionGroupId) => GetAllDecisionGroups().FirstOrDefault(t => t.Id == decisionGroupId);

    public static void AddOrUpdateDecisionGroup(DecisionGroup decisionGroup)
    {
        var allDecisionGroups = GetAllDecisionGroups().ToList();

        var index = allDecisionGroups.FindIndex(c => c.Id == decisionGroup.Id);

        if (index == -1)
        {
            allDecisionGroups.Add(decisionGroup);
        }
        else
        {
            // Copies Name and Decisions onto the stored instance and leaves its Id as it is; the
            // incoming Decisions list replaces the stored one wholesale rather than being merged.
            var existing = allDecisionGroups.First(t => t.Id == decisionGroup.Id);

            existing.Name = decisionGroup.Name;
            existing.Decisions = decisionGroup.Decisions;

            allDecisionGroups[index] = existing;
        }

        SaveToDisk(allDecisionGroups);
    }

    /// <summary>
    /// Adds the decision to the group or replaces the one with the same Id; an unknown group id
    /// returns without writing anything.
    /// </summary>
    public static void AddOrUpdateDecisionInGroup(Guid decisionGroupId, Decision decision)
    {
        var allDecisionGroups = GetAllDecisionGroups().ToList();

        var groupIndex = allDecisionGroups.FindIndex(d => d.Id == decisionGroupId);
        if (groupIndex == -1)
            return;

        var decisionIndex = allDecisionGroups[groupIndex].Decisions.FindIndex(d => d.Id == decision.Id);
        if (decisionIndex == -1)
        {
            allDecisionGroups[groupIndex].Decisions.Add(decision);
        }
        else
        {
            allDecisionGroups[groupIndex].Decisions[decisionIndex] = decision;
        }

        SaveToDisk(allDecisionGroups);
    }

    /// <summary>
    /// Does nothing and skips the write when either the group or the decision is not found.
    /// </summary>
    public static void DeleteDecisionInGroup(Guid decisionGroupId, Guid decisionId)
    {
        var allDecisionGroups = GetAllDecisionGroups().ToList();
        var groupIndex = allDecisionGroups.FindIndex(d => d.Id == decisionGroupId);
        if (groupIndex == -1)
            return;

        var decisionIndex = allDecisionGroups[groupIndex].Decisions.FindIndex(d => d.Id == decisionId);
        if (decisionIndex == -1)
            return;

        allDecisionGroups[groupIndex].Decisions.RemoveAt(decisionIndex);
        SaveToDisk(allDecisionGroups);
    }

    private static IEnumerable<DecisionGroup> DecodeFromDisk()
    {
        var path = GetDecisionsFilePath();

        // Writes an empty list first so the read below always finds a file; SaveToDisk creates the
        // folders itself.
        if (!File.Exists(path))
        {
            SaveToDisk(Enumerable.Empty<DecisionGroup>());
        }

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
                ResourcesDirectory));

        var bytes = File.ReadAllBytes(path);

        var text = Encoding.UTF8.GetString(bytes);
        
        var unwrappedJson = BinaryStringHelper.ConvertBinaryToString(text);

        var store = JsonConvert.DeserializeObject<IEnumerable<DecisionGroup>>(unwrappedJson);

        // A file whose JSON is null deserializes to null, which becomes an empty sequence here.
        return store ?? Enumerable.Empty<DecisionGroup>();
    }

    private static void SaveToDisk(IEnumerable<DecisionGroup> decisionGroups)
    {
        var path = GetDecisionsFilePath();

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
                ResourcesDirectory));

        // A null argument is saved as an empty JSON array.
        var unWrappedJson = JsonConvert.SerializeObject(decisionGroups ?? Enumerable.Empty<DecisionGroup>());

        var json = BinaryStringHelper.ConvertStringToBinary(unWrappedJson);

        var bytes = Encoding.UTF8.GetBytes(json);

        File.WriteAllBytes(path, bytes);
    }

    private static string GetDecisionsFilePath()
    {
        return Path.Combine(
            AppDataPath,
            IxremexDataDirectory,
            ChallengeDataDirectory,
            ResourcesDirectory,
            DecisionsFileName);
    }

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
    /// Removes the first group with the id and rewrites the file; an unknown id leaves the file
    /// untouched.
    /// </summary>
    public static void DeleteDecisionGroupById(Guid decisionGroupId)
    {
        var allDecisionGroups = GetAllDecisionGroups().ToList();

        var index = allDecisionGroups.FindIndex(c => c.Id == decisionGroupId);

        if (index == -1)
        {
            return;
        }

        allDecisionGroups.RemoveAt(index);

        SaveToDisk(allDecisionGroups);
    }
}
