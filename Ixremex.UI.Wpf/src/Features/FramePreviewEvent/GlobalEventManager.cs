/*
 * Relays a static, process-wide notice that a broadcast started for preview. Subscribers get a
 * null sender and a NewBroadcastStarted built from the connect id and the split target.
 */
using Ixremex.UI.Wpf.Features.SplitScreen;
using System;

namespace Ixremex.UI.Wpf.Features.FramePreviewEvent
{
    public sealed class GlobalEventManager
    {
        public static event EventHandler<NewBroadcastStarted> BroadcastStartedForPreview;

        public static void EmitBroadcastStartedForPreview(string broadcastStartedFromConnectId, SplitPlayerTarget target)
        {
            // With no subscribers, the null-conditional invoke does nothing.
            BroadcastStartedForPreview?.Invoke(null, new NewBroadcastStarted(broadcastStartedFromConnectId, target));
        }
    }
}
