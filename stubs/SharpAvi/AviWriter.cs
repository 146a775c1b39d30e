// Small replacement for SharpAvi, written for this repository: writes an uncompressed AVI 1.0 file
// (RIFF 'AVI ' with hdrl/avih, one video strl with strh and a BITMAPINFOHEADER, the frames as
// '00db' chunks in 'movi', and an optional 'idx1' index). Frames are bottom-up BGR rows.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace SharpAvi.Output
{
    public interface IAviVideoStream
    {
        Task WriteFrameAsync(bool isKeyFrame, byte[] data, int startIndex, int length);
    }

    public class AviWriter : IDisposable
    {
        private const int HeadersLength = 12 + 12 + 64 + 12 + 64 + 48 + 12; // up to and including "LIST size movi"

        private readonly FileStream _file;
        private readonly BinaryWriter _writer;
        private readonly List<(bool keyFrame, long offset, int size)> _index = new();
        private VideoStream _stream;
        private bool _disposed;

        public AviWriter(string fileName)
        {
            _file = new FileStream(fileName, FileMode.Create, FileAccess.Write);
            _writer = new BinaryWriter(_file, Encoding.ASCII);
        }

        public decimal FramesPerSecond { get; set; } = 1;

        /// <summary>
        /// When this is false, the file gets no index at all. SharpAvi always writes OpenDML (AVI
        /// 2.0) indexes and adds the idx1 index only on request.
        /// </summary>
        public bool EmitIndex1 { get; set; }

        public IAviVideoStream AddVideoStream(int width, int height, BitsPerPixel bitsPerPixel)
        {
            // SharpAvi lets one writer hold several streams, but here a second AddVideoStream call
            // throws.
            if (_stream != null)
                throw new InvalidOperationException("This writer holds one video stream.");
            if (FramesPerSecond <= 0)
                throw new InvalidOperationException("FramesPerSecond must be positive.");

            _stream = new VideoStream(this, width, height, (int)bitsPerPixel);
            WriteHeaders();
            return _stream;
        }

        private void WriteFrame(bool isKeyFrame, byte[] data, int startIndex, int length)
        {
            // DIB rows are padded to a multiple of 4 bytes.
            var rowLength = _stream.Width * _stream.BitsPerPixel / 8;
            var paddedRowLength = (rowLength + 3) & ~3;
            var size = paddedRowLength * _stream.Height;
            if (length < rowLength * _stream.Height)
                throw new ArgumentException("The frame is smaller than width x height.", nameof(length));

            lock (_writer)
            {
                _index.Add((isKeyFrame, _file.Position - (HeadersLength - 4), size));
                WriteFourCc("00db");
                _writer.Write(size);
                for (var row = 0; row < _stream.Height; row++)
                {
                    _writer.Write(data, startIndex + row * rowLength, rowLength);
                    _writer.Write(new byte[paddedRowLength - rowLength]);
                }
            }
        }

        private void WriteHeaders()
        {
            var frames = _index.Count;
            var frameSize = ((_stream.Width * _stream.BitsPerPixel / 8 + 3) & ~3) * _stream.Height;
            var (rate, scale) = RateAndScale(FramesPerSecond);
            var moviLength = _file.Length > HeadersLength ? _file.Length - HeadersLength : 0;
            if (_file.Length > HeadersLength && EmitIndex1)
                moviLength -= 8 + 16 * frames;

            _file.Position = 0;
            WriteFourCc("RIFF");
            _writer.Write((int)Math.Max(_file.Length - 8, HeadersLength - 8));
            WriteFourCc("AVI ");

            WriteFourCc("LIST");
            _writer.Write(4 + 64 + 12 + 64 + 48);
            WriteFourCc("hdrl");

            WriteFourCc("avih");
            _writer.Write(56);
            _writer.Write((int)Math.Round(1000000m / FramesPerSecond)); // microseconds per frame
            _writer.Write((int)Math.Ceiling(frameSize * FramesPerSecond)); // max bytes per second
            _writer.Write(0); // padding granularity
            _writer.Write(EmitIndex1 ? 0x10 : 0); // AVIF_HASINDEX
            _writer.Write(frames);
            _writer.Write(0); // initial frames
            _writer.Write(1); // streams
            _writer.Write(frameSize); // suggested buffer size
            _writer.Write(_stream.Width);
            _writer.Write(_stream.Height);
            _writer.Write(new byte[16]); // reserved

            WriteFourCc("LIST");
            _writer.Write(4 + 64 + 48);
            WriteFourCc("strl");

            WriteFourCc("strh");
            _writer.Write(56);
            WriteFourCc("vids");
            WriteFourCc("DIB ");
            _writer.Write(0); // flags
            _writer.Write((short)0); // priority
            _writer.Write((short)0); // language
            _writer.Write(0); // initial frames
            _writer.Write(scale);
            _writer.Write(rate);
            _writer.Write(0); // start
            _writer.Write(frames); // length
            _writer.Write(frameSize); // suggested buffer size
            _writer.Write(-1); // quality
            _writer.Write(0); // sample size
            _writer.Write((short)0);
            _writer.Write((short)0);
            _writer.Write((short)_stream.Width);
            _writer.Write((short)_stream.Height);

            WriteFourCc("strf");
            _writer.Write(40);
            _writer.Write(40); // BITMAPINFOHEADER size
            _writer.Write(_stream.Width);
            _writer.Write(_stream.Height); // positive: rows are bottom-up
            _writer.Write((short)1); // planes
            _writer.Write((short)_stream.BitsPerPixel);
            _writer.Write(0); // BI_RGB, uncompressed
            _writer.Write(frameSize);
            _writer.Write(0);
            _writer.Write(0);
            _writer.Write(0);
            _writer.Write(0);

            WriteFourCc("LIST");
            _writer.Write((int)(4 + moviLength));
            WriteFourCc("movi");
            _file.Seek(0, SeekOrigin.End);
        }

        /// <summary>
        /// The rate as a whole-number fraction, e.g. 0.9 fps gives 9 / 10.
        /// </summary>
        private static (int rate, int scale) RateAndScale(decimal framesPerSecond)
        {
            var scale = 1;
            while (framesPerSecond * scale != decimal.Truncate(framesPerSecond * scale) && scale < 1000000)
                scale *= 10;
            return ((int)Math.Round(framesPerSecond * scale), scale);
        }

        private void WriteFourCc(string fourCc) => _writer.Write(Encoding.ASCII.GetBytes(fourCc));

        /// <summary>
        /// Appends the index and writes the final sizes and frame count into the headers.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
                return;
            _disposed = true;

            if (_stream != null)
            {
                if (EmitIndex1)
                {
                    WriteFourCc("idx1");
                    _writer.Write(16 * _index.Count);
                    foreach (var (keyFrame, offset, size) in _index)
                    {
                        WriteFourCc("00db");
                        _writer.Write(keyFrame ? 0x10 : 0); // AVIIF_KEYFRAME
                        _writer.Write((int)offset);
                        _writer.Write(size);
                    }
                }

                WriteHeaders();
            }

            _writer.Dispose();
        }

        private sealed class VideoStream : IAviVideoStream
        {
            private readonly AviWriter _writer;

            public VideoStream(AviWriter writer, int width, int height, int bitsPerPixel)
            {
                _writer = writer;
                Width = width;
                Height = height;
                BitsPerPixel = bitsPerPixel;
            }

            public int Width { get; }
            public int Height { get; }
            public int BitsPerPixel { get; }

            public Task WriteFrameAsync(bool isKeyFrame, byte[] data, int startIndex, int length)
            {
                _writer.WriteFrame(isKeyFrame, data, startIndex, length);
                return Task.CompletedTask;
            }
        }
    }
}
