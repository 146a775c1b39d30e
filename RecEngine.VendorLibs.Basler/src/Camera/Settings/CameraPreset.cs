/*
 * Holds a named camera preset with an identifier, frame width and height, and frame rate. All of
 * these are fixed at construction, since every property is get-only.
 */
using System;
using Newtonsoft.Json;

namespace RecEngine.VendorLibs.Basler.Camera.Settings
{
    public class CameraPreset
    {
        public Guid Id { get; }
        public string Name { get; }
        public long FrameWidth { get; }
        public long FrameHeight { get; }
        public ushort Fps { get; }

        /// <summary>
        /// Leaves every property at its default: an empty Guid, a null name and zero for the
        /// numbers.
        /// </summary>
        private CameraPreset() { }

        public CameraPreset(Guid id, string name, long frameWidth, long frameHeight, ushort fps)
        {
            Id = id;
            Name = name;
            FrameWidth = frameWidth;
            FrameHeight = frameHeight;
            Fps = fps;
        }
    }
}
