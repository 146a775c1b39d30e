/*
 * Drives the camera layer through discovery, settings, recording, replay and export. Each test
 * first writes the serials it needs into the process-wide BASLER_STANDIN_CAMERAS variable, then
 * builds a CameraProvider or CameraService. Recording tests go through Record, which does four
 * things: applies the preset, starts every camera in one WorkspaceContainer, waits past one whole
 * second and stops. It returns the container, which the caller disposes, along with that second's
 * number. Replayed frames are checked byte by byte with AssertCameraBytes, and their timestamps
 * are read as second × 1000 plus the frame's ordinal within that second.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ixremex.Application.Services.VideoDeviceManager;
using Ixremex.Application.Stores.Cameras;
using RecEngine.Engine.Abstractions.Camera;
using RecEngine.Engine.Abstractions.Camera.Settings;
using RecEngine.Engine.Abstractions.Camera.Settings.Properties;
using RecEngine.Engine.Abstractions.Discovery;
using RecEngine.Engine.Abstractions.FrameStore;
using RecEngine.Engine.Abstractions.Time;
using RecEngine.VendorLibs.Basler.Camera;
using RecEngine.VendorLibs.Basler.Core.Containers;
using RecEngine.VendorLibs.Basler.Core.FrameStore.LoopDiskBufferFrameStore;
using RecEngine.VendorLibs.Basler.Core.Providers;
using RecEngine.VendorLibs.Basler.Core.VideoExport;
using RecEngine.VendorLibs.Basler.Discovery;
using RecEngine.VendorLibs.Basler.ImageConverter;
using Xunit;

namespace Ixremex.Tests
{
    /// <summary>
    /// DisableParallelization keeps this collection from running beside any other collection, since
    /// every test here rewrites the same process-wide environment variable.
    /// </summary>
    [CollectionDefinition("Stand-in cameras", DisableParallelization = true)]
    public class StandInCamerasCollection
    {
    }

    /// <summary>
    /// The camera layer as the program joins it (CameraService over CameraProvider and
    /// BaslerDiscoveryService, monitored BaslerCameras in a WorkspaceContainer), with stand-in
    /// cameras plugged through BASLER_STANDIN_CAMERAS. Each test uses its own serial numbers.
    /// </summary>
    [Collection("Stand-in cameras")]
    public class CameraLayerTests
    {
        private const int Fps = 25, Width = 48, Height = 32;

        // As App does at start: each monitored camera keeps a pool thread busy.
        static CameraLayerTests()
        {
            ThreadPool.GetMinThreads(out var minThreads, out var minIo);
            // With minimums of 4 worker and 4 I/O threads this raises them to 40 and 20; I/O
            // threads grow by half the factor of worker threads.
            ThreadPool.SetMinThreads(10 * minThreads, 5 * minIo);
        }

        /// <summary>
        /// Basler discovery always comes first, and any extra services are appended after it, as
        /// StaleDiscovery is in one test.
        /// </summary>
        private static CameraProvider Provider(params IDiscoveryService[] more) =>
            new(new IDiscoveryService[] { new BaslerDiscoveryService() }.Concat(more));

        /// <summary>
        /// Height, rate and the BayerGB8 pixel type are the same each time; only the width varies,
        /// so a test can pick 48, 640 or one past the camera's maximum.
        /// </summary>
        private static CameraSettingsToApply Preset(long width) =>
            new(new FpsProperty(Fps), true, new FrameWidthProperty(width), true, new FrameHeightProperty(Height), true, new PixelTypeProperty("BayerGB8"), true);

        // The stand-in's picture: pixel x,y of frame n is x+y+n.
        private static void AssertCameraBytes(IVideoFrame frame)
        {
            // The frame id is the n of the pattern, so it is parsed as a number and added to every
            // expected byte.
            var id = long.Parse(frame.FrameId);
            Assert.Equal(Width * Height, frame.Frame.Length);
            for (var i = 0; i < frame.Frame.Length; i++)
                Assert.Equal((byte)(i % Width + i / Width + id), frame.Frame[i]);
        }

        /// <summary>
        /// Applies the preset to each camera, builds monitored cameras as the challenge board does,
        /// records until one whole second is covered, and returns that second.
        /// </summary>
        private static async Task<(WorkspaceContainer container, IRecEngineCamera[] cameras, long fullSecond)> Record(
            Action<IRecEngineCamera[]> whileRecording, params (string serial, int secondsToKeep)[] buffers)
        {
            Environment.SetEnvironmentVariable("BASLER_STANDIN_CAMERAS", string.Join(",", buffers.Select(b => b.serial)));
            var provider = Provider();
            var service = new CameraService(provider);
            var recording = false;
            var cameras = new List<IRecEngineCamera>();
            foreach (var (serial, secondsToKeep) in buffers)
            {
                // The preset is applied through the service before the monitored camera for that
                // serial is requested; a failed apply stops the test here.
                Assert.Equal(ApplySettingsToCameraResults.Success, await service.ApplyAndPersistSettingsToCamera(serial, Preset(Width)));
                // The fourth callback reads the local recording flag through its closure, so
                // flipping the flag at start and stop changes its answer without rebuilding the
                // camera; the other callbacks do nothing.
                var (found, camera) = provider.GetMonitoredCamera(new ConnectId(serial), () => { }, () => { }, () => recording, _ => { }, Fps, Width, Height, "BayerGB8");
                Assert.True(found);
                // secondsToKeep sizes this camera's buffer; the recording test passes 1 for REC-B
                // so that its ring wraps.
                camera.SetBuffer(serial, secondsToKeep, Fps, Width, Height);
                Assert.True(SpinWait.SpinUntil(() => camera.IsConnected, 5000));
                cameras.Add(camera);
            }

            var container = new WorkspaceContainer();
            container.AddCaptureSockets(cameras);
            recording = true;
            container.StartRecording();
            // Every camera must be grabbing within 5 seconds before the target second is chosen,
            // so that second begins after all of them have frames coming.
            Assert.True(SpinWait.SpinUntil(() => cameras.All(c => c.IsGrabbing), 5000));
            // The next whole second after now: at 1234.6 s, with AsSeconds at 1234, this is 1235,
            // so the recording covers that second from its start.
            var fullSecond = ReTimestamp.Now.AsSeconds + 1;
            whileRecording(cameras.ToArray());
            // Sleeps in 20 ms steps until 250 ms past the end of that second, for example until
            // 1236250 ms for second 1235, so its last frames are stored before recording stops.
            while (ReTimestamp.Now.AsMilliseconds < (fullSecond + 1) * 1000 + 250)
                Thread.Sleep(20);
            // Recording stops before the flag falls, and the container is returned still holding
            // the cameras.
            container.StopRecording();
            recording = false;
            return (container, cameras.ToArray(), fullSecond);
        }

        [Fact]
        public async Task DiscoveryListsPluggedCamerasWithTheirSettingsAndDropsAssignedOnes()
        {
            Environment.SetEnvironmentVariable("BASLER_STANDIN_CAMERAS", "DISC-1,DISC-2");
            var service = new CameraService(Provider());
            // DISC-2 gets width 640, so its row can be told apart from DISC-1's by its read-back
            // settings.
            Assert.Equal(ApplySettingsToCameraResults.Success, await service.ApplyAndPersistSettingsToCamera("DISC-2", Preset(640)));

            var plugged = (await service.GetPluggedCameras()).OrderBy(c => c.SerialNumber).ToList();

            Assert.Equal(new[] { "DISC-1", "DISC-2" }, plugged.Select(c => c.SerialNumber));
            Assert.All(plugged, c =>
            {
                Assert.Equal(c.SerialNumber, c.ConnectId);
                Assert.Equal("Basler", c.Vendor);
                Assert.False(string.IsNullOrEmpty(c.Model));
                Assert.Equal(PropertyGetResult.Success, c.Fps.Result);
                Assert.Contains(c.PixelType.Value, c.PixelType.AvailableValues);
            });
            Assert.Equal(640, plugged[1].FrameWidth.Value);
            Assert.Equal("BayerGB8", plugged[1].PixelType.Value);

            // Assigning DISC-1 removes it from the unassigned list, which leaves only DISC-2.
            Assert.True(await service.AssignNewCamera(new IxremexAssignedCamera { SerialNumber = "DISC-1" }));
            Assert.Equal(new[] { "DISC-2" }, (await service.GetUnassignedPluggedCameras()).Select(c => c.SerialNumber));
        }

        /// <summary>
        /// Reports a camera, GONE-1, that is not in BASLER_STANDIN_CAMERAS, so it is listed but
        /// cannot be opened.
        /// </summary>
        private sealed class StaleDiscovery : IDiscoveryService
        {
            public IEnumerable<DiscoveredCamera> FindCameras() =>
                new[] { new BaslerDiscoveredCamera("GONE-1", "Gone", "BaslerUsb", "acA", "Basler") };
        }

        [Fact]
        public async Task AListedCameraThatCannotBeOpenedStillGivesARowWithFailedSettings()
        {
            Environment.SetEnvironmentVariable("BASLER_STANDIN_CAMERAS", "DISC-3");
            var service = new CameraService(Provider(new StaleDiscovery()));

            var plugged = (await service.GetPluggedCameras()).ToDictionary(c => c.SerialNumber);

            Assert.Equal(PropertyGetResult.Success, plugged["DISC-3"].FrameWidth.Result);
            // The unopenable camera still gets a row keyed by its serial, with Failed where its
            // settings would be.
            Assert.Equal(PropertyGetResult.Failed, plugged["GONE-1"].FrameWidth.Result);
        }

        [Fact]
        public async Task AnAppliedPresetIsReadBackAndAnOutOfRangeValueFails()
        {
            Environment.SetEnvironmentVariable("BASLER_STANDIN_CAMERAS", "PRESET-1");
            var service = new CameraService(Provider());

            Assert.Equal(ApplySettingsToCameraResults.Success, await service.ApplyAndPersistSettingsToCamera("PRESET-1", Preset(Width)));
            var camera = await service.GetCamera("PRESET-1");
            Assert.Equal((Fps, Width, Height), ((int)camera!.Fps.Value, camera.FrameWidth.Value, camera.FrameHeight.Value));

            // A width one past the maximum the camera reports is refused with Failed rather than
            // with a connection error.
            Assert.Equal(ApplySettingsToCameraResults.Failed, await service.ApplyAndPersistSettingsToCamera("PRESET-1", Preset(camera.FrameWidth.MaxValue + 1)));
            // A serial absent from the variable gives CameraConnectionFailed instead.
            Assert.Equal(ApplySettingsToCameraResults.CameraConnectionFailed, await service.ApplyAndPersistSettingsToCamera("UNPLUGGED", Preset(Width)));
        }

        [Fact]
        public async Task RecordedFramesReplayByTimestampAndTheRingKeepsOnlyTheNewest()
        {
            var settings = new List<PropertySetResult>();
            var (container, cameras, second) = await Record(c =>
            {
                // Gain and exposure change while grabbing; the frame size cannot.
                settings.Add(c[0].SettingsAccessor.SetGain(new GainProperty(0, 12, 0)));
                settings.Add(c[0].SettingsAccessor.SetExposureTime(new ExposureTimeProperty(0, 8000, 0)));
                settings.Add(c[0].SettingsAccessor.SetFrameWidth(new FrameWidthProperty(64)));
            }, ("REC-A", 10), ("REC-B", 1));
            using var _ = container;
            var (camera, ring) = (cameras[0], cameras[1]);
            var start = second * 1000;

            // Results arrive in call order: the gain and exposure changes succeed, and the width
            // change fails while grabbing.
            Assert.Equal(new[] { PropertySetResult.Success, PropertySetResult.Success, PropertySetResult.Failed }, settings);
            Assert.Equal(12, camera.SettingsAccessor.GetGain().Value);
            Assert.Equal(8000, camera.SettingsAccessor.GetExposureTime().Value);

            // Asks every camera for the frame at the middle of the second; index 0 is REC-A, the
            // first camera added.
            var frames = await container.GetCurrentFrames(ReTimestamp.FromMilliseconds(start + 500), CancellationToken.None);
            Assert.Equal("REC-A", frames[0].CameraId);
            Assert.Equal((Width, Height), (frames[0].Width, frames[0].Height));
            AssertCameraBytes(frames[0]);
            // Demosaicing gives three bytes per pixel: 48 × 32 × 3 = 4608.
            Assert.Equal(Width * Height * 3, BaslerImageConverter.DemosaicFrame(frames[0].Frame, Width, Height, frames[0].ImageOrientation, frames[0].PixelType).Length);

            // Keys are second x 1000 + ordinal; the requested millisecond picks proportionally.
            var first = await camera.Get(ReTimestamp.FromMilliseconds(start), CancellationToken.None);
            var last = await camera.Get(ReTimestamp.FromMilliseconds(start + 999), CancellationToken.None);
            // Keys run from start + 1 up to start + count, so the last key minus start is the
            // frame count, about 25 at 25 fps.
            var count = last.Timestamp.AsMilliseconds - start;
            Assert.Equal(start + 1, first.Timestamp.AsMilliseconds);
            Assert.InRange(count, Fps - 3, Fps + 3);
            Assert.Equal(count - 1, long.Parse(last.FrameId) - long.Parse(first.FrameId));
            // Millisecond 500 of 1000 picks ordinal 1 + round((count - 1) × 0.5), which is start +
            // 13 with 25 frames. Math.Round rounds halves to even, so 26 frames also give start +
            // 13.
            Assert.Equal(start + 1 + (long)Math.Round((count - 1) * 0.5), frames[0].Timestamp.AsMilliseconds);

            // Five seconds before recording began there are no frames, and each camera answers
            // with an empty Frame instead of failing.
            var before = await container.GetCurrentFrames(ReTimestamp.FromMilliseconds(start - 5000), CancellationToken.None);
            Assert.All(before, f => Assert.Empty(f.Frame));

            // REC-B keeps one second (25 frames) and has wrapped: the first frames of that second
            // are gone, the oldest and newest kept frames read back intact.
            var oldest = await ring.Get(ReTimestamp.FromMilliseconds(start), CancellationToken.None);
            // Asking for the second's start returns the oldest frame still kept, whose key lies
            // past start + 1.
            Assert.True(oldest.Timestamp.AsMilliseconds > start + 1);
            AssertCameraBytes(oldest);
            var newest = await ring.Get(ReTimestamp.FromMilliseconds(start + 1999), CancellationToken.None);
            // Millisecond 1999 reaches into the following second, and a frame id above 26 shows
            // that more frames were written than the ring holds.
            Assert.True(long.Parse(newest.FrameId) > Fps + 1);
            AssertCameraBytes(newest);
        }

        [Fact]
        public async Task ConnectOpensACameraAndAnAlreadyAddedCameraDoesNotStopTheRestOfItsBatch()
        {
            Environment.SetEnvironmentVariable("BASLER_STANDIN_CAMERAS", "BATCH-1,BATCH-2");
            var (first, second) = (BaslerCamera.CreateInstance(new ConnectId("BATCH-1")), BaslerCamera.CreateInstance(new ConnectId("BATCH-2")));
            using var container = new WorkspaceContainer();
            ((BaslerCamera)first).Connect();
            Assert.True(first.IsConnected);
            first.SetBuffer("BATCH-1", 1, Fps, Width, Height);
            second.SetBuffer("BATCH-2", 1, Fps, Width, Height);

            container.AddCaptureSockets(new[] { first });
            // The repeated first camera must not stop the second from being added, which the count
            // of two frames below confirms.
            container.AddCaptureSockets(new[] { first, second });

            Assert.Equal(2, (await container.GetCurrentFrames(ReTimestamp.Now, CancellationToken.None)).Length);
            second.Dispose();
        }

        [Fact]
        public async Task TheFrameStoreReadsAnAddedFrameBackAndReportsItsExport()
        {
            // The arguments follow SetBuffer's order: a unique name, one second, 25 fps, and a 4 ×
            // 2 frame that the eight bytes below fill.
            var store = new DiskBufferLoopFrameStore("STORE-" + Guid.NewGuid().ToString("N"), 1, Fps, 4, 2);
            var pixels = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 };
            store.Add(new VideoFrame("STORE", "1", pixels, ReTimestamp.FromMilliseconds(5000), 4, 2, 0, 0));
            var path = Path.Combine(Path.GetTempPath(), "ixremex-store-" + Guid.NewGuid().ToString("N"));

            // The store holds only the frame at 5000 ms, and a request at 5400 ms returns it.
            Assert.Equal(pixels, (await store.Get(ReTimestamp.FromMilliseconds(5400), CancellationToken.None)).Frame);
            Assert.True(await store.GetRange(new[] { ReTimestamp.FromMilliseconds(5000) }, (_, _) => { }, path, 0));
            Assert.Equal(pixels, File.ReadAllBytes(path + ".svvf"));
            store.Dispose();
        }

        [Fact]
        public void ARedOnlyBayerFrameComesOutAsBgrWithRedInTheThirdByte()
        {
            // BayerRG8 has its red sites on even rows and even columns.
            var frame = new byte[16];
            foreach (var site in new[] { 0, 2, 8, 10 })
                frame[site] = 200;

            var pixels = BaslerImageConverter.DemosaicFrame(frame, 4, 4, (int)Basler.Pylon.ImageOrientation.TopDown, (int)Basler.Pylon.PixelType.BayerRG8);

            // The first output pixel is blue, green, red: the red site at index 0 appears only in
            // the third byte.
            Assert.Equal(new byte[] { 0, 0, 200 }, pixels.Take(3));
        }

        [Fact]
        public async Task ExportingRecordedSecondsWritesTheFramesAndTheirMetadata()
        {
            var (container, cameras, second) = await Record(_ => { }, ("EXPORT-1", 10));
            using var _ = container;
            // A match folder whose name holds the recording's extension.
            var path = Path.Combine(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ixremex-export-" + Guid.NewGuid().ToString("N") + ".svvf")).FullName, "clip");
            var first = await cameras[0].Get(ReTimestamp.FromMilliseconds(second * 1000), CancellationToken.None);
            // The last key of the second is second × 1000 + count, so its remainder modulo 1000 is
            // the number of frames in that second.
            var count = (await cameras[0].Get(ReTimestamp.FromMilliseconds(second * 1000 + 999), CancellationToken.None)).Timestamp.AsMilliseconds % 1000;

            // Only one timestamp, at 300 ms, is passed, yet the checks below expect every frame of
            // that second in the file.
            Assert.True(await container.SaveFramesToFile("EXPORT-1", new[] { ReTimestamp.FromMilliseconds(second * 1000 + 300) }, (_, _) => { }, path, 0));

            Assert.True(File.Exists(path + ".svvfm"));
            var metadata = VideoMetadata.Read(path + ".svvf");
            Assert.Equal((count, Width, Height, Fps), (metadata.FramesInBuffer, metadata.Width, metadata.Height, metadata.Fps));
            var bytes = File.ReadAllBytes(path + ".svvf");
            // Frames are stored back to back with nothing else in the file: count × 1536 bytes.
            Assert.Equal(count * Width * Height, bytes.Length);
            Assert.Equal(first.Frame, bytes.Take(Width * Height));
        }
    }
}
