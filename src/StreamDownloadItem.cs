using System;
using System.Linq;
using System.IO;
using System.Security.Cryptography;

namespace Agilent.SS.Framework
{
    /// <summary>
    /// Sends data from a stream instead of a PC file; whether it is sent again is decided by
    /// comparing MD5 hashes with the cached item.
    /// </summary>
    public class StreamDownloadItem : DownloadItem
    {
        #region Properties
        protected Stream InputStream { get; set; }
        protected Byte[] Hash { get; set; }  
        #endregion

        public StreamDownloadItem(string instrumentFileName, Stream inputStream)
            : base(string.Empty, string.Empty)
        {
            this.InstrumentFileName = instrumentFileName;
            this.InputStream = inputStream;
        }

        public override void Initialize()
        {
            this.InstrumentFileNameOnly = false;
        }

        public override bool NeedDownload(DownloadItem cachedItem)
        {
            if (cachedItem is StreamDownloadItem == false)
            {
                // download when not a stream download item.
                return true;
            }

            StreamDownloadItem cachedStreamItem = cachedItem as StreamDownloadItem;
            // A hash is set when an item is downloaded from a seekable stream; a cached item
            // without one is always sent again.
            if (cachedStreamItem.Hash == null)
            {
                // download when cached item's hash is null.
                return true;
            }
            if (InputStream.CanSeek == false)
            {
                // download when the stream does not support seek
                return true;
            }

            //to seek the input stream at the beginning 
            //To ensure the stream can compute MD5 
            InputStream.Seek(0, SeekOrigin.Begin);
            MD5 md5 = MD5.Create();
            Hash = md5.ComputeHash(InputStream);
            // Rewinds after hashing so the download reads from the start.
            InputStream.Seek(0, SeekOrigin.Begin);

            if (Hash.Length != cachedStreamItem.Hash.Length)
                return true;
            for (int i = 0; i < Hash.Length; i++)
            {
                if (Hash[i] != cachedStreamItem.Hash[i])
                    return true;
            }
            return false;
        }

        public override bool Download(SignalGenerator signalGenerator, FileDownloader fd)
        {
            try
            {
                if (InputStream.CanSeek)
                {
                    // The hash lets a later item with the same content skip the download; the
                    // stream is sent from its start.
                    InputStream.Seek(0, SeekOrigin.Begin);
                    Hash = MD5.Create().ComputeHash(InputStream);
                    InputStream.Seek(0, SeekOrigin.Begin);
                }
                this.DoDownload(signalGenerator, InputStream, InstrumentFileName, fd);
                
            }
            catch (IOException)
            {
                return false;
            }
            return true;
        }
    }

    /// <summary>
    /// Wraps a byte array in a MemoryStream; disposing it also disposes that stream.
    /// </summary>
    public class BytesDownloadItem : StreamDownloadItem, IDisposable
    {
        public BytesDownloadItem(string instrumentFileName, Byte[] data)
            : base(instrumentFileName, new MemoryStream(data))
        {
        }

        #region IDisposable.Dispose

        /// <summary>  
        /// Implement IDisposable.  
        /// Do not make this method virtual.  
        /// A derived class should not be able to override this method.  
        /// </summary>  
        public void Dispose()
        {
            Dispose(true);

            // This object will be cleaned up by the Dispose method.  
            // Therefore, you should call GC.SupressFinalize to  
            // take this object off the finalization queue  
            // and prevent finalization code for this object  
            // from executing a second time.  
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose(bool disposing) executes in two distinct scenarios.
        /// If disposing equals true, the method has been called directly
        /// or indirectly by a user's code. Managed and unmanaged resources
        /// can be disposed.
        /// If disposing equals false, the method has been called by the 
        /// runtime from inside the finalizer and you should not reference 
        /// other objects. Only unmanaged resources can be disposed (and then only provided
        /// they are instanced and used in the base class).
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Dispose managed resources.
                if (InputStream != null)
                {
                    InputStream.Dispose();
                    InputStream = null;
                }
            }
        }
        #endregion
    }
}
