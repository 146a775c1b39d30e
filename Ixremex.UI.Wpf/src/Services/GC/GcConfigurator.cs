/*
 * Sets the large object heap to be compacted once, at the next blocking collection. It then
 * switches the GC latency mode to low latency and restores the previous mode in a finally block,
 * so the earlier mode is back in place when the method returns.
 */
using System.Runtime;
using System.Runtime.CompilerServices;

namespace Ixremex.UI.Wpf.Services.GC
{
    internal static class GcConfigurator
    {
        public static void Configure()
        {
            RuntimeHelpers.PrepareConstrainedRegions();
            GCSettings.LargeObjectHeapCompactionMode = GCLargeObjectHeapCompactionMode.CompactOnce;
            var latencyMode = GCSettings.LatencyMode;
            try
            {
                GCSettings.LatencyMode = GCLatencyMode.LowLatency;
            }
            finally
            {
                GCSettings.LatencyMode = latencyMode;
            }
        }
    }
}
