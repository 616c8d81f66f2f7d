using Keysight.ModularInstruments.Core.Utility;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;

namespace Agilent.ModularInstruments.PXIeRf.Cal.Flash
{
    /// <summary>Internal class that adds writing to the CalDirectory object.</summary>
    internal class CalFileSystem : CalDirectory, IDisposable
    {
        private Stream mReadStream;
        private Stream mWriteStream;
        Dictionary<int, byte[]> mSerializedFileArrays;
        private bool _disposed;
        private IErrorLog errorLog;

        /// <summary>Constructor</summary>
        /// <param name="binaryReadStream">Stream the file system is read from.</param>
        /// <param name="binaryWriteStream">Stream the file system is written to.</param>
        /// <param name="CalSystemName">Name used as prefix for error text.</param>
        /// <param name="bCreateNewEmptyDirectory">Start with an empty directory instead of reading the stored one.</param>
        /// <param name="errorLog">Log used for appending error text.</param>
        public CalFileSystem(Stream binaryReadStream, Stream binaryWriteStream, string CalSystemName, bool bCreateNewEmptyDirectory, IErrorLog errorLog)
            : base(CalSystemName)
        {
            // The read and write streams may be the same object; Dispose then closes it only once.
            mReadStream = binaryReadStream;
            mWriteStream = binaryWriteStream;
            _disposed = false;
            this.errorLog = errorLog;

            mSerializedFileArrays = new Dictionary<int, byte[]>();

            // If we don't already have cal data loaded, we don't want to load garbage
            // and exception here, so just return.
            try
            {
                // Read failures are logged, not thrown, so construction always completes. The
                // directory then holds whatever the read left, possibly nothing.
                RefreshFromNvStorage(bCreateNewEmptyDirectory);
            }
            catch (Exception e)
            {
                errorLog.AddError(e);
            }
        }

        internal void Close()
        {
            Dispose();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // Free open CalFile References (not pointing to static memory, all local to the object)
                    // i.e. if it was opened again after it's constructor these are the only resources it
                    // has to free agian.
                    if (mReadStream == mWriteStream)
                    {
                        // A shared stream is closed once, through mReadStream.
                        mReadStream?.Close();
                    }
                    else
                    {
                        if (mReadStream != null)
                            mReadStream.Close();
                        if (mWriteStream != null)
                            mWriteStream.Close();
                    }
                }
                // Once the streams are null, WriteToNvStorage() without an explicit stream throws
                // CalFileSystemException.
                mReadStream = null;
                mWriteStream = null;

                _disposed = true;
            }
        }

        /// <summary>
        /// Loads data in nonvolatile storage to memory.
        /// </summary>
        internal void RefreshFromNvStorage()
        {
            RefreshFromNvStorage(false);
        }

        private void RefreshFromNvStorage(bool bCreateEmptyDirectory)
        {
            mReadStream.Seek(0, SeekOrigin.Begin);
            // Start is an incomplete header of a correct length.
            ReadDirectoryFromNVStorage(bCreateEmptyDirectory, mReadStream);
            // Files must be read after the directory, because their addresses and hashes come from
            // its entries.
            ReadFilesFromNVStorage(mReadStream);
        }

        private void ReadFilesFromNVStorage(Stream stream)
        {
            byte[] localFileArray;

            Dictionary<int, DirectoryEntry>.ValueCollection allEntries = Values;
            mSerializedFileArrays.Clear();
            mSerializedFileArrays = new Dictionary<int, byte[]>(allEntries.Count);

            int fileID;
            int size;
            int sAdd;
            byte[] foundHash;

            MD5 hashGenerator = MD5.Create();

            bool restart;
            do
            {
                // Removing an entry changes the dictionary being enumerated, which breaks the
                // foreach enumerator. The loop therefore stops and starts over, re-reading every
                // file. Each pass removes at most one entry, so there are at most Count + 1
                // passes.
                restart = false;
                foreach (DirectoryEntry entry in allEntries)
                {
                    fileID = entry.FileID;
                    sAdd = entry.FileStartAddress;
                    size = entry.FileSize_Bytes;
                    localFileArray = new byte[size];
                    stream.Seek(sAdd, SeekOrigin.Begin);
                    stream.Read(localFileArray, 0, size);

                    foundHash = hashGenerator.ComputeHash(localFileArray);
                    if (!ByteArraysAreEqual(foundHash, entry.MD5Hash))
                    {
                        // The real reason we can't fix this is because the binary write stream would no longer match the dictionaries, meaning we would need to read the file after write.
                        stream.Seek(sAdd, SeekOrigin.Begin);
                        stream.Read(localFileArray, 0, size);
                        foundHash = hashGenerator.ComputeHash(localFileArray);
                    }
                    if (!ByteArraysAreEqual(foundHash, entry.MD5Hash))
                    {
                        // In reality, this should never happen, except in the software crash case that happens during flash programming.
                        // Should not throw, we would start the program up, see a corruption and exit with no notice of why it did.
                        var corruptionData = string.Format("{0}, FileID:{1}. {2}", Name, fileID.ToString(), "Hash of FileData Read from storage does not match Hash stored in Directory.");
                        // A corrupt file is dropped from both dictionaries and reported as a
                        // warning, so loading continues with the remaining files.
                        Remove(entry.FileID);

                        errorLog.AddWarning(corruptionData + " Cal data will need to be regenerated.");
                        restart = true;
                        break;
                    }
                    mSerializedFileArrays[fileID] = localFileArray;
                }
            }
            while (restart);
            hashGenerator.Dispose();

            // Make sure nothing changed in processing.
            if (Count != mSerializedFileArrays.Count)
                throw new Exception("mismatch between number of elements in file and data dictionaries.");
        }

        /// <summary>Remove an element from the file system, both from the disk dictionary and from the new files dictionary.</summary>
        /// <param name="fileID"></param>
        /// <returns>false if this fileID was not currently serialied on disk. (does not actually write anything to disk.)</returns>
        internal bool Remove(int fileID)
        {
            // This returns true only if the ID was in both the directory and the file-data
            // dictionary.
            bool bWasInDiskYet = base.Remove(fileID);
            bool Removed = mSerializedFileArrays.Remove(fileID);

            return Removed && bWasInDiskYet;
        }
        
        internal bool Add(BaseCal calModel)
        {
            DirectoryEntry dirEntry;
            // If we are changing an existing file, use the existing entry, otherwise make a new one.
            if (ContainsKey(calModel.ID))
                dirEntry = base[calModel.ID];
            else
                dirEntry = new DirectoryEntry_V1(); // if we don't need a new one, it doesn't matter, as we are just mapping memory space, it has no assigned address. 

            dirEntry.FileID = calModel.ID;
            dirEntry.FileVersion = calModel.Version;
            dirEntry.LastFileModificationTime = calModel.TimeStamp;

            // serialize the data into a buffer.
            byte[] fileData = calModel.Serialize();

            // compute the md5 for that buffer.
            dirEntry.FileSize_Bytes = fileData.Length;
            // Size and hash are set here for GetFileData checks, and WriteToNvStorage recomputes
            // both before writing.
            using (var hashGenerator = MD5.Create())
                dirEntry.MD5Hash = hashGenerator.ComputeHash(fileData);
            mSerializedFileArrays[calModel.ID] = fileData;
            // The indexer is used because Add(int, DirectoryEntry) throws.
            this[calModel.ID] = dirEntry;
            return true;
        }

        /// <summary>allow control of the directoy being written.</summary>
        internal void WriteToNvStorage()
        {
            WriteToNvStorage(null);
        }

        /// <summary>Serialize the dictionaries to NV Storage. (models shoud already have their files up to date.)</summary>
        // Expects that data has been modified, or that mFileDictionary has been initially, populated form Start and binfiles.
        internal void WriteToNvStorage(Stream wStream)
        {
            // An explicit stream takes precedence; passing null falls back to the write stream
            // given at construction.
            Stream stream = (wStream != null) ? wStream : mWriteStream;
            if (stream == null)
                throw new CalFileSystemException(string.Format("{0}: Attempt to write a null stream.", Name));

            var hashGenerator = MD5.Create();
            // Write the CalFile out to memory in it's entirety. The Control Structure goes last so that it will either refer to weird
            // (yet still valid, it's a read only memory system) data, if a power loss occurs while writing it. (At least that region
            // will never become inaccessible lost data.) That no longer referenced memory chunk could be collected and reused at some point.
            var dirEntriesColection = Values;
            byte[] fileBytes;

            //1) Dictionary information in ascending fileID order matches directory information in normal order.
            int currentWritePosition = DirectorySize_Bytes;
            foreach (var dirEntry in dirEntriesColection)
            {
                fileBytes = mSerializedFileArrays[dirEntry.FileID];
                if (fileBytes == null)
                    throw new Exception("Data was null on file write.");

                // Prepare Data for writing, create hash, mark location to place it for writing.
                dirEntry.MD5Hash = hashGenerator.ComputeHash(fileBytes);
                dirEntry.FileStartAddress = currentWritePosition;
                dirEntry.FileSize_Bytes = fileBytes.Length;

                // Orient the next file to the next block. (One block per data file.)
                currentWritePosition += fileBytes.Length;
                // The next start is the first multiple of 16 that is at least 16 past this file's
                // end. A file ending at 100 gives 128, and one ending at 96 gives 112.
                int lastAdd = currentWritePosition;
                do
                {
                    currentWritePosition += 16;
                    currentWritePosition &= ~15;
                }
                while (currentWritePosition < lastAdd + 16);
            }
            hashGenerator.Dispose();
            // 2) Write Directory (now it knows where all the data is. and the header was updated for the computed HASH.)
            WriteDirectoryToFlash(stream);

            //3) Write Data (required ordering from 1.)
            foreach (var dirEntry in dirEntriesColection)
            {
                fileBytes = mSerializedFileArrays[dirEntry.FileID];
                if (fileBytes == null)
                    throw new Exception("Data was null on file write.");

                // Write it to the file.
                int nextWriteAddress = dirEntry.FileStartAddress;
                // Each file goes to the address fixed in step 1, in the same order in which the
                // addresses were assigned.
                stream.Seek(nextWriteAddress, SeekOrigin.Begin);
                stream.Write(fileBytes, 0, fileBytes.Length);
            }
            return;
        }


        /// <summary>
        /// On a hash mismatch, fileData still holds the stored bytes while the method returns
        /// false. Callers must check the return value.
        /// </summary>
        public bool GetFileData(int fileID, out byte[] fileData)
        {
            byte[] localBytes = null;
            bool fileExists = false;
            if (mSerializedFileArrays.ContainsKey(fileID))
            {
                fileExists = true;
                localBytes = mSerializedFileArrays[fileID];
            }

            // Data counts as present only if it is loaded, non-null and has a directory entry.
            if (fileExists && localBytes != null && ContainsKey(fileID))
            {
                byte[] foundHash;
                using (var hashGenerator = MD5.Create())
                    foundHash = hashGenerator.ComputeHash(localBytes);
                DirectoryEntry fileEntry = base[fileID];
                // A mismatch is logged as a warning, not thrown.
                if (!ByteArraysAreEqual(foundHash, fileEntry.MD5Hash))
                {
                    var corruptionData = "Failed to read file data. Data Hash does not match directory value.";
                    var strWithPrefix = string.Format("{0} FileID:{1}. {2}", Name, fileID.ToString(), corruptionData);
                    errorLog.AddWarning(strWithPrefix);
                    fileExists = false;
                }
            }
            else
            {
                fileExists = false;
            }
            fileData = localBytes;
            return fileExists;
        }
        
        /// <summary>
        /// An unknown ID gives 0, the same value as an empty file.
        /// </summary>
        public int GetFileSize(int fileID)
        {
            int size = 0;

            if (ContainsKey(fileID))
                size = base[fileID].FileSize_Bytes;

            return size;
        }

        /// <summary>
        /// An unknown ID gives version 0.
        /// </summary>
        public int GetFileVersion(int fileID)
        {
            int version = 0;

            if (ContainsKey(fileID))
                version = base[fileID].FileVersion;
            return version;
        }
    }
}
