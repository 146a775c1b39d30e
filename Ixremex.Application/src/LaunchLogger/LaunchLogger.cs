/*
 * Records each application launch as a UTC tick count in a file inside the IXREMEX/Challenge
 * folder under the user's application-data folder. Both public methods read the whole file through
 * LoadLogFile. LogCurrentLaunch then appends one timestamp and writes the whole log back through
 * SaveLogFile. On disk, the log is Newtonsoft.Json JSON, encoded as UTF-8 and then as Base64, and
 * loading undoes these steps in reverse order.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Ixremex.Application.LaunchLogger
{
    public static class LaunchLogger
    {
        private const string LaunchLogFileName = "lr.bin";
        private const string IxremexDataDirectory = "IXREMEX";
        private const string ChallengeDataDirectory = "Challenge";
        private static readonly string AppDataPath
            = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

        private static readonly string LaunchLogPath
            = Path.Combine(AppDataPath, IxremexDataDirectory, ChallengeDataDirectory, LaunchLogFileName);

        public static void LogCurrentLaunch()
        {
            // Ticks count 100-nanosecond units, so the stored values are 64-bit integers, not
            // formatted dates.
            Int64 currentTimestamp = DateTime.UtcNow.Ticks;

            var log = LoadLogFile();
            log.AppLaunchTimestamps.Add(currentTimestamp);
            SaveLogFile(log);
        }

        private static void EnsureFolderStructureExists(
            string ixremexDataDirectoryPath, string challengeDirectoryPath)
        {
            if (!Directory.Exists(ixremexDataDirectoryPath))
                Directory.CreateDirectory(ixremexDataDirectoryPath);
            if (!Directory.Exists(challengeDirectoryPath))
                Directory.CreateDirectory(challengeDirectoryPath);
        }

        public static IReadOnlyList<Int64> GetAppLaunchTimestamps()
        {
            var log = LoadLogFile();
            return log.AppLaunchTimestamps;
        }

        private static LaunchLog LoadLogFile()
        {
            EnsureFolderStructureExists(
                Path.Combine(AppDataPath, IxremexDataDirectory), 
                Path.Combine(AppDataPath, IxremexDataDirectory, ChallengeDataDirectory));

            // Writing an empty log first ensures that the read below always finds a file, so a
            // first launch starts with a fresh log instead of throwing.
            if(!File.Exists(LaunchLogPath))
            {
                SaveLogFile(new LaunchLog());
            }

            string fileContent = File.ReadAllText(LaunchLogPath);
            // Undoes SaveLogFile by turning Base64 into UTF-8 bytes and then into JSON text.
            // Content that is not valid Base64 makes Convert.FromBase64String throw a
            // FormatException.
            string jsonStr = Encoding.UTF8.GetString(Convert.FromBase64String(fileContent));
            var result = JsonConvert.DeserializeObject<LaunchLog>(jsonStr);
            return result;
        }

        private static void SaveLogFile(LaunchLog log)
        {
            EnsureFolderStructureExists(
                Path.Combine(AppDataPath, IxremexDataDirectory),
                Path.Combine(AppDataPath, IxremexDataDirectory, ChallengeDataDirectory));

            string jsonString = JsonConvert.SerializeObject(log);
            string encryptedJsonString = Convert.ToBase64String(
                Encoding.UTF8.GetBytes(jsonString));
            File.WriteAllText(LaunchLogPath, encryptedJsonString);
        }
    }
}
