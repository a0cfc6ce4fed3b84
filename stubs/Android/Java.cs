// Stand-in for Mono.Android's Java bindings: Java.Lang.Object, the Java exceptions and Java.Nio.ByteBuffer.
using System;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        /// <summary>
        /// Does nothing, while the Mono.Android Dispose releases the Java peer handle.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class Throwable : System.Exception
    {
        public Throwable(string message = null) : base(message)
        {
        }
    }

    public class Exception : Throwable
    {
        public Exception(string message = null) : base(message)
        {
        }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException(string message = null) : base(message)
        {
        }
    }
}

namespace Java.IO
{
    public class IOException : Java.Lang.Exception
    {
        public IOException(string message = null) : base(message)
        {
        }
    }

    public class FileNotFoundException : IOException
    {
        public FileNotFoundException(string message = null) : base(message)
        {
        }
    }
}

namespace Java.Nio
{
    public class BufferOverflowException : Java.Lang.RuntimeException
    {
    }

    public class BufferUnderflowException : Java.Lang.RuntimeException
    {
    }

    public abstract class Buffer : Java.Lang.Object
    {
        protected int position;

        public abstract int Capacity();

        /// <summary>
        /// No limit is kept, so Remaining is capacity minus position, where Java uses limit minus
        /// position.
        /// </summary>
        public int Remaining() => Capacity() - position;

        public Buffer Rewind()
        {
            position = 0;
            return this;
        }
    }

    public class ByteBuffer : Buffer
    {
        private readonly byte[] data;

        private ByteBuffer(int capacity)
        {
            data = new byte[capacity];
        }

        public static ByteBuffer Allocate(int capacity) => new ByteBuffer(capacity);

        public override int Capacity() => data.Length;

        public ByteBuffer Put(byte[] src)
        {
            if (src.Length > Remaining())
            {
                throw new BufferOverflowException();
            }
            System.Array.Copy(src, 0, data, position, src.Length);
            position += src.Length;
            return this;
        }

        public ByteBuffer Get(byte[] dst)
        {
            if (dst.Length > Remaining())
            {
                throw new BufferUnderflowException();
            }
            System.Array.Copy(data, position, dst, 0, dst.Length);
            position += dst.Length;
            return this;
        }
    }
}
