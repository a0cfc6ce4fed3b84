// Stand-in for zlib.net's ZOutputStream: inflates the zlib data written into it, handing on to System.IO.Compression.ZLibStream.
using System;
using System.IO;
using System.IO.Compression;

namespace zlib
{
    public class ZOutputStream : Stream
    {
        private readonly Stream output;
        private readonly MemoryStream input = new MemoryStream();
        private bool finished;

        public ZOutputStream(Stream output)
        {
            this.output = output;
        }

        public override bool CanRead => false;
        public override bool CanSeek => false;
        public override bool CanWrite => !finished;
        public override long Length => input.Length;
        public override long Position { get => input.Length; set => throw new NotSupportedException(); }

        public override void Write(byte[] buffer, int offset, int count)
        {
            input.Write(buffer, offset, count);
        }

        public virtual void finish()
        {
            if (finished)
            {
                return;
            }
            finished = true;
            input.Position = 0;
            using (var z = new ZLibStream(input, CompressionMode.Decompress, true))
            {
                z.CopyTo(output);
            }
            output.Flush();
        }

        public override void Close()
        {
            finish();
            base.Close();
        }

        public override void Flush()
        {
        }

        public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
    }
}
