/*
 * Holds fixed-length blocks in one preallocated file, addressed by slot number, for the loop frame
 * store. The constructor sizes the file to hold every slot, and AddBlock and GetBlock write and
 * read whole blocks at their slot. Dispose closes and deletes the file, after which both calls
 * return without touching it.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace RecEngine.VendorLibs.Basler.Core.FrameStore.LoopDiskBufferFrameStore
{
    internal sealed class DiskLoopBuffer : IDisposable
    {
        private readonly int _blockLength;
        private readonly string _bufferFilePath;

        private FileStream _fileStream;
        private bool _fileStreamDisposed = false;

        private DiskLoopBuffer()
        {
        }

        public DiskLoopBuffer(int blockLength, long blocksLoopCapacity, string bufferName,
            string bufferDirectory = "temp")
        {
            _blockLength = blockLength;
            // The default directory is relative, so the file lands under the process's current
            // directory. An existing file with the same name is opened and resized rather than
            // recreated.
            _bufferFilePath = Path.Combine(bufferDirectory, $"{bufferName}.svvb");

            EnsureStoreDirectoryExists(bufferDirectory);
            
            // The multiply widens blockLength to long, so 307200 bytes times 300 slots gives
            // 92160000 bytes without int overflow.
            var fileSize = blockLength * blocksLoopCapacity;
            _fileStream = new FileStream(_bufferFilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite);
            _fileStream.SetLength(fileSize);
        }

        private void EnsureStoreDirectoryExists(string bufferDirectory)
        {
            var storeDirectoryExists = Directory.Exists(bufferDirectory);

            if (storeDirectoryExists)
            {
                return;
            }

            Directory.CreateDirectory(bufferDirectory);
        }

        public void AddBlock(long offset, byte[] data)
        {
            if (_fileStreamDisposed)
                return;
            
            // Slot n starts at byte n * blockLength. Writes and reads go to their own position in
            // the file, so the grab thread and readers do not move one shared stream position.
            // Always writes blockLength bytes, so data must hold at least one full block.
            RandomAccess.Write(_fileStream.SafeFileHandle, new ReadOnlySpan<byte>(data, 0, _blockLength), offset * _blockLength);
        }

        public async Task<byte[]> GetBlock(long offset)
        {
            // After Dispose, readers get an empty array rather than a block.
            if (_fileStreamDisposed)
                return Array.Empty<byte>();
            
            var block = new byte[_blockLength];
            await RandomAccess.ReadAsync(_fileStream.SafeFileHandle, block, offset * _blockLength);
            return block;
        }

        public void Dispose()
        {
            _fileStreamDisposed = true;

            _fileStream.Close();
            _fileStream.Dispose();
            _fileStream = null;
            
            File.Delete(_bufferFilePath);
        }
    }
}
