/*
 * Immutable record of one camera placed on the challenge board, with its connect ID, label, and
 * its position and size in the canvas as pairs of doubles.
 */
using System;

namespace Ixremex.Application.DTO.ChallengeBoard
{
    public class ChallengeCamera
    {
        public string ConnectId { get; }
        public string IxremexLabel { get; }
        public Tuple<double, double> PositionInCanvas { get; }
        public Tuple<double, double> Size { get; }

        /// <summary>
        /// Leaves every property null, so the public constructor is the only way to set them.
        /// </summary>
        private ChallengeCamera()
        {

        }

        public ChallengeCamera(string connectId, string ixremexLabel, Tuple<double, double> positionInCanvas, Tuple<double, double> size)
        {
            ConnectId = connectId;
            IxremexLabel = ixremexLabel;
            PositionInCanvas = positionInCanvas;
            Size = size;
        }
    }
}
