/*
 * Checks value rules of the engine's timestamp and connection-id types, and checks that a camera
 * preset comes back from the camera store as it was saved. Timestamps are compared by whole
 * seconds and ids by their wrapped value. The ApplicationData collection groups this class with
 * ApplicationTests, so xUnit runs the two one after the other rather than in parallel.
 */
using System.Linq;
using Ixremex.Application.Stores.Cameras;
using RecEngine.Engine.Abstractions.Camera;
using RecEngine.Engine.Abstractions.Camera.Settings;
using RecEngine.Engine.Abstractions.Camera.Settings.Properties;
using RecEngine.Engine.Abstractions.Time;
using Xunit;

namespace Ixremex.Tests
{
    /// <summary>
    /// The rules of RecEngine.Engine.Abstractions that cameras, buffer and stores rest on.
    /// </summary>
    [Collection("ApplicationData")]
    public class AbstractionsTests
    {
        [Fact]
        public void TimestampCountsWholeSeconds()
        {
            var third = ReTimestamp.FromMilliseconds(1700002);

            Assert.Equal(1700002, third.AsMilliseconds);
            Assert.Equal(1700, third.AsSeconds);
            // DiffInSeconds works on truncated seconds. 1700999 ms and 1700002 ms both fall in
            // second 1700 and give 0. 1701000 ms and 1700999 ms are one millisecond apart but fall
            // in seconds 1701 and 1700, so they give 1.
            Assert.Equal(0, ReTimestamp.FromMilliseconds(1700999).DiffInSeconds(third));
            Assert.Equal(1, ReTimestamp.FromMilliseconds(1701000).DiffInSeconds(ReTimestamp.FromMilliseconds(1700999)));
            Assert.True(third.EqualsBySeconds(ReTimestamp.FromMilliseconds(1700500)));
            Assert.Equal(0, ReTimestamp.Blank.AsMilliseconds);
            // Blank is 0 ms, so any current time differs from it by a nonzero number of seconds.
            Assert.NotEqual(0, ReTimestamp.Now.DiffInSeconds(ReTimestamp.Blank));
        }

        [Fact]
        public void ConnectIdsWithTheSameValueAreEqual()
        {
            // A ConnectId converts implicitly to ConnectId<string>. Equality, hash code, ToString
            // and the string cast are all expected to follow the wrapped value.
            ConnectId<string> id = new ConnectId("40012345");

            Assert.True(id.Equals(new ConnectId("40012345")));
            Assert.False(id.Equals(new ConnectId("40012346")));
            Assert.Equal(new ConnectId("40012345").GetHashCode(), id.GetHashCode());
            Assert.Equal("40012345", id.ToString());
            Assert.Equal("40012345", (string)new ConnectId("40012345"));
        }

        [Fact]
        public void CameraPresetSurvivesTheCameraStore()
        {
            // A new GUID serial keeps this camera's store entry apart from every other test's.
            var serial = "SN" + System.Guid.NewGuid().ToString("N");
            var camera = IxremexAssignedCamera.CreateDefault(serial);
            // The assertions below read FpsProperty's arguments as minimum, value and maximum. A
            // Failed result and a lazily filtered pixel-type list must also come back unchanged.
            camera.Preset = new CameraPreset
            {
                Name = "HD",
                Fps = new FpsProperty(1, 50, 120),
                FrameWidth = new FrameWidthProperty(1920),
                FrameHeight = new FrameHeightProperty(PropertyGetResult.Failed),
                PixelType = new PixelTypeProperty("BayerRG8", new[] { "Mono8", "BayerRG8", "RGB8" }.Where(p => p != "RGB8"))
            };
            IxremexCameraStore.AddOrUpdate(serial, camera);

            var preset = IxremexCameraStore.GetBySerialNumber(serial).Preset;
            Assert.Equal((PropertyGetResult.Success, 1d, 50d, 120d), (preset.Fps.Result, preset.Fps.MinValue, preset.Fps.Value, preset.Fps.MaxValue));
            Assert.Equal(1920, preset.FrameWidth.Value);
            Assert.Equal(PropertyGetResult.Failed, preset.FrameHeight.Result);
            Assert.Equal("BayerRG8", preset.PixelType.Value);
            Assert.Equal(new[] { "Mono8", "BayerRG8" }, preset.PixelType.AvailableValues);
        }
    }
}
