using Ixremex.UI.Wpf.Features.SplitScreen;
using System;

namespace Ixremex.UI.Wpf.Features.FramePreviewEvent
{
    /// <summary>
    /// Raised when the camera with this connect id starts broadcasting to a split target.
    /// </summary>
    public sealed class NewBroadcastStarted(string broadcastFromConnectId, SplitPlayerTarget target) : EventArgs
    {
        public string BroadcastFromConnectId { get; } = broadcastFromConnectId;
        public SplitPlayerTarget SplitPlayerTarget { get; } = target;
    }
}
