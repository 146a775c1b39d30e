/*
 * Video preset holding frame size and rate; the read-only properties below just format those
 * values as display text.
 */
using System;

namespace Ixremex.Infrastructure.DAL.Entities
{
    public class PresetEntity
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public long FrameWidth { get; set; }
        public long FrameHeight { get; set; }
        public ushort Fps { get; set; }
        /// <summary>
        /// E.g. Name HD, 1920x1080, 30 FPS yields "HD (1920x1080px) | (30 FPS)".
        /// </summary>
        public string Label => $"{Name} ({FrameWidth}x{FrameHeight}px) | ({Fps} FPS)";
        public string FpsLabel => $"{Fps} [FPS]";
        public string FrameWidthLabel => $"{FrameWidth} [px]";
        public string FrameHeightLabel => $"{FrameHeight} [px]";

    }
}
