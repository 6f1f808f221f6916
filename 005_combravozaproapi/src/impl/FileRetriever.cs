/*
 * Serves a local file to a remote caller in sequential chunks through a skeleton registered with
 * the core. The constructor opens the file read-only and activates this object, GetBytes hands out
 * chunks, and TransferComplete deactivates it, closes the stream and sets the retrieved flag.
 */
using armi4net;
using proarmiapi.Api;
using System;
using System.IO;

namespace com.bravoza.pro.api.impl
{
    class FileRetriever : FileRetrieverSkeleton
    {
        public FileRetriever(ICore iCore, string file)
        {
            this.iCore = iCore;
            fis = new FileStream(@file, FileMode.Open, FileAccess.Read);
            this.iCore.activate(this);
        }

        /// <summary>
        /// Reads from the stream's current position. A full chunk is returned as is, a short read
        /// such as 300 of 1000 bytes is trimmed to 300 bytes, and a zero-byte read at end of file
        /// completes the transfer and returns an empty array.
        /// </summary>
        public override byte[] GetBytes(int offset, int size)
        {
            byte[] buffer = new byte[size];
            int bytesRead = 0;
            try
            {
                bytesRead = fis.Read(buffer, 0, size);
            }
            catch (IOException e)
            {
                // I/O failures reach the remote caller as UserException with code 0.
                throw new UserException(0, e.Message);
            }

            if (bytesRead == size)
            {
                return buffer;
            }
            if (bytesRead < 1 )
            {
                TransferComplete(0);
                return new byte[0]; // bravoza file retrieval loop stops when zero bytes are read.
            }
            
            byte[] partialBuffer = new byte[bytesRead];
            Array.Copy(buffer, partialBuffer, bytesRead);
            return partialBuffer;
        }

        public override string GetLocalFilePath()
        {
            return "";
        }

        public override string GetName()
        {
            return fis.Name;
        }

        public override int GetSize()
        {
            return (int)fis.Length;
        }

        public override int TransferComplete(int status)
        {
            iCore.deactivate(this);
            fis.Close();
            fileRetrieved = true;
            return status;
        }

        public bool isFileRetrieved()
        {
            return fileRetrieved;
        }

        private ICore iCore;
        private FileStream fis;
        private bool fileRetrieved;
    }
}
