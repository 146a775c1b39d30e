/*
 * Holds launch timestamps in a list; Log appends each value as given, duplicates included.
 */
using System.Collections.Generic;

namespace Ixremex.Application.LaunchLogger
{
    public class LaunchLog
    {
        public List<long> AppLaunchTimestamps { get; set; } = new List<long>();

        public void Log(long timestamp)
        {
            AppLaunchTimestamps.Add(timestamp);
        }
    }
}
