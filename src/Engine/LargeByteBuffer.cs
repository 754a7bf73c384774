/*
 * File-backed ByteBuffer that creates a file of fixed length and serves access through one
 * in-memory window of up to 0x80000 bytes. cacheIndex is the file offset of cache[0], and a
 * negative value marks the window as invalid. The indexer reloads the window at the requested
 * index on a miss and marks it dirty on set; WriteBackCache flushes those bytes before any window
 * move, block read or block write. Block reads reuse whatever part of the window overlaps and then
 * refill it at the read position, while block writes go straight to the file. Dispose closes the
 * stream and deletes the file and its folder.
 */
using System;
using System.IO;

namespace Agilent.SS.Framework.Engine
{
    public class LargeByteBuffer : ByteBuffer
    {
        /// <summary>
        /// 0x80000 is 524288 bytes; smaller files get a window equal to the file size.
        /// </summary>
        const int ReadCache = 0x80000;
        string fileName;
        FileStream stream;
        byte[] cache;
        long cacheIndex;
        long length;
        bool changed;
        bool cacheDirty;

        public override long Length
        {
            get { return this.length; }
        }

        public override byte this[long index]
        {
            get 
            {
                long cacheEnd = this.cacheIndex + this.cache.Length;
                // On a miss the window is flushed and reloaded to start exactly at index; e.g.
                // reading byte 1,000,000 sets cacheIndex to 1,000,000 and the window then covers
                // up to 1,524,287.
                if (index < this.cacheIndex || index >= cacheEnd)
                {
                    this.WriteBackCache();
                    this.stream.Position = index;
                    this.cacheIndex = index;
                    this.stream.Read(this.cache, 0, this.cache.Length);
                }
                return this.cache[index-this.cacheIndex];
            }
            set 
            {
                // Set before any range check and never cleared, so Changed reports any write since
                // construction.
                this.changed = true;
                long cacheEnd = this.cacheIndex + this.cache.Length;
                if (index < this.cacheIndex || index >= cacheEnd)
                {
                    this.WriteBackCache();
                    this.stream.Position = index;
                    this.cacheIndex = index;
                    this.stream.Read(this.cache, 0, this.cache.Length);
                }
                this.cache[index-this.cacheIndex] = value;
                this.cacheDirty = true;
            }
        }

        public override bool Changed
        {
            get { return changed; }
        }

        /// <summary>
        /// Writes bytes set through the indexer back to the file before the window moves.
        /// </summary>
        private void WriteBackCache()
        {
            // The cacheIndex >= 0 test skips the invalid-window marker, whose offsets are
            // negative.
            if (this.cacheDirty && this.cacheIndex >= 0)
            {
                this.stream.Position = this.cacheIndex;
                // The count is clipped to the file length so a window running past the end does
                // not grow the file; e.g. length 600000 and cacheIndex 300000 writes 300000 bytes,
                // not 524288.
                int count = (int)Math.Min(this.length-this.cacheIndex, this.cache.Length);
                this.stream.Write(this.cache, 0, count);
            }
            this.cacheDirty = false;
        }

        public LargeByteBuffer(string fileName, long numberOfBytes)
        {
            // Files shorter than 60 bytes are rejected.
            if (numberOfBytes < 60) throw new ArgumentOutOfRangeException("numberOfBytes");
            this.fileName = fileName;
            // FileMode.Create replaces any existing file of that name.
            this.stream = File.Open(fileName, FileMode.Create, FileAccess.ReadWrite);
            this.stream.SetLength(numberOfBytes);
            this.length = numberOfBytes;
            // The window size is the smaller of the file size and ReadCache; e.g. a 100000-byte
            // file gets a 100000-byte cache.
            this.cache = new byte[(int)Math.Min(numberOfBytes, ReadCache)];
            //-this.cache.Length作为初始值，保证调用read/write函数时fileStream的读写位置能正确移动
            this.cacheIndex = -this.cache.Length;
        }

        public override void Read(long index, byte[] data)
        {
            // Flushing first makes the stream reads below see bytes set through the indexer.
            this.WriteBackCache();
            if (this.cacheIndex <= index)//目标区域头部可能和cache相交
            {
                long cacheEnd = this.cacheIndex + this.cache.Length;
                // The number of window bytes from index to the window end; e.g. cacheIndex 0, a
                // 524288-byte cache and index 500000 give 24288.
                int cacheLength = (int)(cacheEnd - index);//在cache里能匹配的部分的长度
                if (cacheLength <= 0)
                {
                    this.ReadNoHit(index, data);
                }
                else if (index + data.Length <= cacheEnd)//目标区域被包含在cache之中
                {
                    // The source offset cache.Length - cacheLength equals index - cacheIndex.
                    Buffer.BlockCopy(this.cache, cache.Length-cacheLength, data, 0, data.Length);
                }
                else//cache与目标区域只有一部分头部匹配
                {
                    // The overlapping head is already in memory, so the file is read from the old
                    // window end and the window is moved to start at index.
                    this.stream.Position = cacheEnd;
                    this.cacheIndex = index;
                    if (data.Length < this.cache.Length)//目标区域长度小于cache长度
                    {
                        //cache做shift后，从cache填充目标链表，再从cache末尾继续填充shift走的一段
                        Buffer.BlockCopy(this.cache, this.cache.Length-cacheLength, this.cache, 0, cacheLength);
                        // Continuing the example, the 24288 kept bytes sit at cache[0], then
                        // 500000 bytes are read after them, leaving the window covering index to
                        // index+524287.
                        this.stream.Read(this.cache, cacheLength, this.cache.Length - cacheLength);
                        Buffer.BlockCopy(this.cache, 0, data, 0, data.Length);
                    }
                    else//目标区域长度大于cache长度
                    {
                        //从cache填充目标链表，再从目标链表末尾继续填充
                        Buffer.BlockCopy(this.cache, this.cache.Length - cacheLength, data, 0, cacheLength);
                        // Data at least as long as the window is filled directly; its first
                        // cache.Length bytes then become the new window at index.
                        this.stream.Read(data, cacheLength, data.Length - cacheLength);
                        //目标链表头部cache.length长度的数据记入cache
                        Buffer.BlockCopy(data, 0, this.cache, 0, this.cache.Length);
                    }
                }
            }
            else//目标区域尾部可能和cache相交
            {
                // Here index lies before the window; targetEnd is where a window starting at index
                // would end, and cahcheLength is how much of the old window that new window would
                // overlap.
                long targetEnd = index + this.cache.Length;
                int cahcheLength = (int)(targetEnd - this.cacheIndex);
                if (cahcheLength <= 0)
                {
                    this.ReadNoHit(index, data);
                }
                else
                {
                    this.stream.Position = index;
                    this.cacheIndex = index;
                    if (data.Length < this.cache.Length)
                    {
                        //目标区域长度小于cache长度，cache后移，cache的 0到targetend-cacheIndex部分和目标区域头部cacheLength长度的区域匹配
                        Buffer.BlockCopy(this.cache, 0, this.cache, this.cache.Length - cahcheLength, cahcheLength);
                        // E.g. cacheIndex 600000, index 300000 and a 524288-byte cache give an
                        // overlap of 224288 bytes, moved to cache[300000], after which 300000
                        // bytes are read from the file into cache[0].
                        this.stream.Read(this.cache, 0, this.cache.Length - cahcheLength);
                        Buffer.BlockCopy(this.cache, 0, data, 0, data.Length);
                    }
                    else
                    {
                        //目标区域长度大于cache长度，先读取整个目标区域，再用其头部填充cache
                        this.stream.Read(data, 0, data.Length);
                        Buffer.BlockCopy(data, 0, this.cache, 0, this.cache.Length);  
                    }
                }
            }

        }

        /// <summary>
        /// Used when nothing of the window can be reused: the window is moved to index and loaded
        /// from the file, either through the cache for short reads or via the data array for long
        /// ones.
        /// </summary>
        private void ReadNoHit(long index, byte[] data)
        {
            this.stream.Position = index;
            this.cacheIndex = index;
            if (data.Length < this.cache.Length)//目标区域长度小于cache长度
            {
                this.stream.Read(this.cache, 0, this.cache.Length);
                Buffer.BlockCopy(this.cache, 0, data, 0, data.Length);
            }
            else//目标区域长度大于cache长度
            {
                // Data is at least the window size here, so its head fills the whole window.
                this.stream.Read(data, 0, data.Length);
                Buffer.BlockCopy(data, 0, this.cache, 0, this.cache.Length);
            }
        }

        public override void Write(long index, byte[] data)
        {
            this.changed = true;
            // Flushing the old window and then replacing or invalidating it prevents stale indexer
            // bytes from later being written over this new data.
            this.WriteBackCache();
            this.stream.Position = index;
            // Writes are clipped so the file never grows; e.g. length 1000, index 900 and 200
            // bytes of data write only 100.
            int count = (int)Math.Min(this.length-index, data.Length);
            this.stream.Write(data, 0, count);
            // Data covering a full window reloads the window from it; shorter data invalidates the
            // window, because its bytes might overlap the range just written.
            if (this.cache.Length <= data.Length)
            {
                //新的cache范围落在data之中
                this.cacheIndex = index;
                Buffer.BlockCopy(data, 0, this.cache, 0, this.cache.Length);
            }
            else
            {
                //cache不需要更新，改成无效的cacheIndex以保证下一次read/wirte函数能正常跳变
                this.cacheIndex = -this.cache.Length;
            }
        }

        public override void Read(long index, SpannedArray<byte> data)
        {
            // Each segment is read in turn at consecutive file offsets, as if the SpannedArray
            // were one contiguous array.
            byte[][] buf = data.ToArray();
            for (int i = 0; i < buf.Length; ++i)
            {
                this.Read(index, buf[i]);
                index += buf[i].Length;
            }
        }

        public override void Write(long index, SpannedArray<byte> data)
        {
            byte[][] buf = data.ToArray();
            for (int i = 0; i < buf.Length; ++i)
            {
                this.Write(index, buf[i]);
                index += buf[i].Length;
            }
        }

        /// <summary>
        /// Only explicit disposal releases the file; the finalizer path does nothing here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.stream != null)
                {
                    this.stream.Close();
                    try
                    {
                        // The folder is deleted non-recursively; an IOException, as when the
                        // folder is not empty, is ignored, while other exception types propagate.
                        File.Delete(this.fileName);
                        string diretoryName = Path.GetDirectoryName(this.fileName);
                        System.IO.Directory.Delete(diretoryName);
                    }
                    catch (IOException)
                    {}
                    // Clearing the stream makes a second Dispose a no-op.
                    this.stream = null;
                }
            }
        }
    }
}
