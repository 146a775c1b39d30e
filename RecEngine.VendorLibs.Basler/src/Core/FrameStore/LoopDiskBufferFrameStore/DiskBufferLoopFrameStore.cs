/*
 * Keeps the last secondsToKeep seconds of one camera's frames. Pixels go into fixed slots of a
 * disk file that wraps around, and a timestamp-sorted index in memory maps each stored frame's
 * millisecond timestamp to its slot and image details. Add claims the next slot under one lock,
 * then writes the block and the index entry under a second lock. Get walks back in time to the
 * nearest indexed frame and reads its block, and GetRange hands the slots for whole seconds to the
 * video exporter. Dispose deletes the backing file.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using RecEngine.Engine.Abstractions.FrameStore;
using RecEngine.Engine.Abstractions.Time;
using RecEngine.VendorLibs.Basler.Core.VideoExport;
using RecEngine.VendorLibs.Basler.Camera;

namespace RecEngine.VendorLibs.Basler.Core.FrameStore.LoopDiskBufferFrameStore
{
    public sealed class DiskBufferLoopFrameStore : IFrameStore
    {
        /// <summary>
        /// This is the next slot to write. It can reach _loopCapacity after the last slot is taken,
        /// and the next Add resets it to 0.
        /// </summary>
        private long _loopWriterOffset;
        private readonly long _loopCapacity;

        private readonly SortedDictionary<long, FpsMetadata> _fpsMetadataLoop;
        /// <summary>
        /// This lock is static, so every store instance shares it for index updates, disk writes
        /// and index reads.
        /// </summary>
        private static readonly object _fpsMetadataLoopLockObject = new object();
        private readonly DiskLoopBuffer _diskLoopBuffer;

        private readonly int _fps;
        private readonly int _frameWidth;
        private readonly int _frameHeight;
        private readonly int _secondsToKeep;

        private long OffsetAccessor
        {
            get
            {
                lock (_loopWriterOffsetLockObject)
                {
                    return _loopWriterOffset;
                }
            }
        }

        private readonly object _loopWriterOffsetLockObject = new object();

        public DiskBufferLoopFrameStore(string bufferUniqueName, int secondsToKeep, int fps, int frameWidth,
            int frameHeight)
        {
            _fps = fps;
            _frameWidth = frameWidth;
            _frameHeight = frameHeight;
            _secondsToKeep = secondsToKeep;

            _loopWriterOffset = 0;
            // There is one slot per frame: 30 fps kept for 10 seconds gives 300 slots, and the
            // 301st frame reuses slot 0.
            _loopCapacity = (long)fps * secondsToKeep;

            _fpsMetadataLoop = new SortedDictionary<long, FpsMetadata>();
            // Each slot holds width times height bytes; 640 x 480 gives 307200 bytes.
            _diskLoopBuffer = new DiskLoopBuffer(frameWidth * frameHeight, _loopCapacity, bufferUniqueName);
        }

        public void Add(IVideoFrame frame)
        {
            long localOffset;

            lock (_loopWriterOffsetLockObject)
            {
                // OffsetAccessor takes this same lock again, which C# allows on the same thread,
                // so the wrap check does not deadlock.
                if (OffsetAccessor >= _loopCapacity)
                {
                    Interlocked.Exchange(ref _loopWriterOffset, 0);
                }

                localOffset = _loopWriterOffset;
                Interlocked.Increment(ref _loopWriterOffset);
            }

            var metadata = new FpsMetadata(localOffset, frame.Timestamp, frame.CameraId, frame.FrameId, frame.Width,
                frame.Height, frame.ImageOrientation, frame.PixelType);

            Console.WriteLine($"{frame.CameraId} - {frame.Timestamp.AsMilliseconds} - Saving on disk strated");

            lock (_fpsMetadataLoopLockObject)
            {
                // Once the index is full, the entry with the smallest timestamp is dropped. When
                // frames arrive in time order, that is the entry whose slot is being reused.
                if (_fpsMetadataLoop.Count == _loopCapacity)
                {
                    var oldestKey = _fpsMetadataLoop.Keys.First();
                    _fpsMetadataLoop.Remove(oldestKey);
                }

                // The slot's old entry is gone, and the block is on disk before its new entry, so a
                // reader never finds an entry ahead of its pixels.
                _diskLoopBuffer.AddBlock(localOffset, frame.Frame);

                // Keys are milliseconds, so two frames in the same millisecond make Add throw.
                _fpsMetadataLoop.Add(metadata.Timestamp.AsMilliseconds, metadata);
            }
            
        }

        public async Task<IVideoFrame> Get(ReTimestamp timestamp, CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return VideoFrame.Blank;
            }

            var closestFpsMetadata = FindClosestFps(timestamp, cancellationToken);

            if (closestFpsMetadata.IsBlank)
            {
                return VideoFrame.Blank;
            }

            var frameBytes = await Task.Run(async () => await _diskLoopBuffer.GetBlock(closestFpsMetadata.Offset),
                cancellationToken);

            return new VideoFrame(closestFpsMetadata.CameraId, closestFpsMetadata.FrameId, frameBytes,
                closestFpsMetadata.Timestamp, closestFpsMetadata.Width, closestFpsMetadata.Height,
                closestFpsMetadata.ImageOrientation, closestFpsMetadata.PixelType, closestFpsMetadata.IsBlank);
        }

        public async Task<bool> GetRange(ReTimestamp[] secondsToExport, Action<double, bool> updateProgress, string path, ushort rotationDegrees)
        {
            var secToExport = secondsToExport.Select(s => s.AsSeconds).ToArray();

            (long Offset, int ImageOrientation, int PixelType)[] metadata;

            lock (_fpsMetadataLoopLockObject)
            {
                // Each key divided by 1000 gives its whole second, so key 12345 falls in second
                // 12. Entries are ordered by time, and repeated tuples are removed.
                metadata = _fpsMetadataLoop.Where(m => secToExport.Contains(m.Key / 1000))
                    .OrderBy(m => m.Key)
                    .Select(m => (m.Value.Offset, m.Value.ImageOrientation, m.Value.PixelType)).Distinct().ToArray();
            }

            var fileVideoExporter = new FileVideoExporter();

            await fileVideoExporter.Export(
                new ReadOnlyCollection<(long Offset, int ImageOrientation, int PixelType)>(metadata), _diskLoopBuffer,
                _fps, _frameWidth, _frameHeight, rotationDegrees, updateProgress, path);

            return true;
        }

        private FpsMetadata FindClosestFps(ReTimestamp timestamp, CancellationToken cancellationToken)
        {
            var localTimestamp = timestamp.AsMilliseconds;
            // Steps back one millisecond per lookup until an indexed timestamp is found: a request
            // for 1005 with a frame at 1000 checks 1005, 1004 and so on, six lookups in all. Each
            // lookup takes the lock on its own, and the search stops before 0 and gives a blank
            // frame.
            while (localTimestamp > 0)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    return FpsMetadata.Blank;
                }

                lock (_fpsMetadataLoopLockObject)
                {
                    if (_fpsMetadataLoop.TryGetValue(localTimestamp, out var metadata))
                    {
                        return metadata;
                    }
                }

                localTimestamp--;
            }

            return FpsMetadata.Blank;
        }

        public void Dispose()
        {
            _diskLoopBuffer.Dispose();
        }
    }
}
