/*
 * Abstract random-access byte store with 64-bit indexing, single-byte and block reads and writes
 * from byte arrays or SpannedArray, and a Changed flag. It follows the standard dispose pattern.
 */
using System;
using System.Reflection;

namespace Agilent.SS.Framework.Engine
{
    [Obfuscation(Exclude = true)]
    public abstract class ByteBuffer : IDisposable
    {
        public abstract long Length { get; }
        public abstract byte this[long index] { get; set; }
        public abstract bool Changed { get; }

        public abstract void Read(long index, byte[] data);
        public abstract void Write(long index, byte[] data);
        public abstract void Read(long index, SpannedArray<byte> data);
        public abstract void Write(long index, SpannedArray<byte> data);

        protected ByteBuffer()
        {
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
            }
        }

        #region IDisposable 成员

        public void Dispose()
        {
            this.Dispose(true);
            // The finalizer calls Dispose(false), so overrides must release managed objects only
            // when disposing is true.
            System.GC.SuppressFinalize(this);
        }

        #endregion

        ~ByteBuffer()
        {
            this.Dispose(false);
        }
    }
}
