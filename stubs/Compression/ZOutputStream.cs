// Stand-in for zlib.net's ZOutputStream: inflates the zlib data written into it when finished, handing on to System.IO.Compression.ZLibStream.
using System;
using System.IO;
using System.IO.Compression;

namespace zlib
{
    public class ZOutputStream : Stream
    {
        private readonly Stream output;
        private readonly MemoryStream input = new MemoryStream();

        public ZOutputStream(Stream output)
        {
            this.output = output;
        }

        public override bool CanRead => false;
        public override bool CanSeek => false;
        public override bool CanWrite => true;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

        public override void Write(byte[] buffer, int offset, int count)
        {
            input.Write(buffer, offset, count);
        }

        /// <summary>
        /// Written bytes are only buffered, and inflating happens all at once here; zlib.net's
        /// stream inflates into the output as data is written.
        /// </summary>
        public virtual void finish()
        {
            input.Position = 0;
            using (var z = new ZLibStream(input, CompressionMode.Decompress))
            {
                z.CopyTo(output);
            }
        }

        public override void Flush()
        {
        }

        public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
    }
}
