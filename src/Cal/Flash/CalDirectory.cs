using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using Keysight.ModularInstruments.Core.Utility;

namespace Agilent.ModularInstruments.PXIeRf.Cal.Flash
{
    /// <summary>Internal class to represent the directory structure for a NonVolatile Memory storage in a module.</summary>
    internal class CalDirectory : Dictionary<int, DirectoryEntry>
    {
        protected string mName;
        private int mTotalFileSystemSize_Bytes;
        public CalDirectory(string name)
        {
            mName = name;
        }

        public string Name
        {
            get { return mName; }
        }

        /// <summary>Hidden to throw an exception, as you must provide the right type of DirectoryIndexClass.</summary>
        public new void Add(int fileID, DirectoryEntry dirEntry)
        {
            // This hides Dictionary.Add only when called through a CalDirectory reference. Entries
            // are added through the indexer or base.Add, and a call through a Dictionary<int,
            // DirectoryEntry> reference still reaches the base Add.
            throw new NotImplementedException("use item instead.");
        }

        /// <summary>A chunk of data that can not be used for an entry into the directory.</summary>
        /// <remarks>It physically resides at the start of the flash with it's control structure. 
        /// The control structure is the last thing written, after all of the blocks it references
        /// are physically written. And the control structure is arranged such that even if
        /// there is a power loss while it is being written, it will not point to the nonexistent data.</remarks>
        private DirectoryHeader mDirHeader;
        public int FileSystemSize
        {
            get
            {
                return mTotalFileSystemSize_Bytes;
            }
        }

        #region CalFlash internal visability

        /// <summary>Used during first creation of a calFile that doesn't contain a directory structure so that no garbage gets read.</summary>
        /// <param name="bIgnoreDataInFlash"></param>
        protected void ReadDirectoryFromNVStorage(bool bIgnoreDataInFlash, Stream stream)
        {
            // Clearing first means an early return or a corrupted read leaves an empty directory,
            // never entries left over from an earlier load.
            Clear();
            // If we are not testing mode and this is newly created, do not bother reading the data, it is garbage.
            if (bIgnoreDataInFlash)
            {
                // This is overriden with the file version if there is a directory in the flash.
                mDirHeader = new DirectoryHeader_V1();
                return;
            }

            mDirHeader = new DirectoryHeader_V1(stream);
            // Erased flash leaves the directory empty but keeps the header just read.
            if (mDirHeader.FlashIsUnProgrammed)
                return; // bail out early.

            try
            {
                if (!mDirHeader.MatchesDirectoryStructureVersionInFlash)
                    throw new CalDirectoryCorruptedException(DirCorruptExceptionString("The directory area is programmed but the DirectoryStructure version is unrecognized."));

                ReadDirectoryEntriesFromNVStorage(stream);
            }
            catch (CalDirectoryCorruptedException)
            {
                // Corruption is swallowed here. Entries added before the throw are discarded, so
                // callers see an empty directory rather than a partial one.
                Clear();  // Bad because the validity of any data read is in the class that calls this.
            }
        }
        
        /// <summary>
        /// Slot 0 holds the header and each entry takes one further slot, all
        /// MaxSizeOfDirectoryItem bytes. For example, 3 entries with 64-byte items need (3 + 1) *
        /// 64 = 256 bytes.
        /// </summary>
        protected int DirectorySize_Bytes
        {
            get
            {
                // The Null end entry is in my representation, so it's inherently part of the new size.
                return (this.Count + 1) * mDirHeader.MaxSizeOfDirectoryItem;
            }
        }

        /// <summary>Normal Serialization, works like this if last written to flash was: [cat][dog][fish]
        /// this will be the same order that they are rewritten into X[cat][dog][fish] (with an x = empty character here.)</summary>
        protected void WriteDirectoryToFlash(Stream flashStreamWriter)
        {
            // Filling with 0xff makes the unused tail of each slot look like erased flash.
            int neededDirectorySizeInBytes = DirectorySize_Bytes;
            Byte[] localCopy = new Byte[neededDirectorySizeInBytes];
            // Most everything has to be 0xff when unprogrammed.
            for (int clearBytes = 0; clearBytes < neededDirectorySizeInBytes; clearBytes++)
                localCopy[clearBytes] = 0xff;

            Dictionary<int, DirectoryEntry>.ValueCollection allEntries = this.Values;
            int maxSizeOfDirectoryEntry = mDirHeader.MaxSizeOfDirectoryItem;
            // Entries start at slot 1 because slot 0 is reserved for the header.
            int stroffset = maxSizeOfDirectoryEntry; // Header is already written.
            foreach (DirectoryEntry entry in allEntries)
            {
                entry.SerializeToByteArray(localCopy, stroffset);
                stroffset += maxSizeOfDirectoryEntry;
            }
            // The count must be set before the header is serialized, so that it falls inside the
            // hashed bytes.
            mDirHeader.NumDirectoryEntries = allEntries.Count;

            // Write the header out twice, first to know how big it is.
            mDirHeader.SerializeToByteArray(localCopy, 0, true);

            // compute the md5 for Start
            Byte[] computedMD5;
            using (var hashGenerator = MD5.Create())
                computedMD5 = hashGenerator.ComputeHash(localCopy, 20, localCopy.Length - 20);

            mDirHeader.MD5Hash = computedMD5;
            mDirHeader.SerializeToByteArray(localCopy, 0, false);
            flashStreamWriter.Seek(0, SeekOrigin.Begin);
            flashStreamWriter.Write(localCopy, 0, localCopy.Length);
            return;
        }

        /// <summary>
        /// A length mismatch returns false before any byte is compared. A null array throws
        /// NullReferenceException.
        /// </summary>
        protected bool ByteArraysAreEqual(byte[] a, byte[] b)
        {
            if (a.Length != b.Length)
                return false;
            for (int i = 0; i < a.Length; i++)
            {
                if (a[i] != b[i])
                    return false;
            }
            return true;
        }

        private void ReadDirectoryEntriesFromNVStorage(Stream reader)
        {
            DirectoryEntry_V1 dirEntry = null;

            // First validate the MD5 Hash that is in the Start File.
            // Can hash the whole directory entry since we had to fill out each entry to make a new List in the first place, sorted by start adddress.
            int directorySize = (mDirHeader.NumDirectoryEntries + 1) * mDirHeader.MaxSizeOfDirectoryItem;

            if (directorySize <= 0)
                return; // Our Start program contains no entries

            reader.Seek(0, SeekOrigin.Begin);
            byte[] directoryInfo = new byte[directorySize];
            reader.Read(directoryInfo, 0, directorySize);
            // now compute the md5 of that size. 
            // Can hash the whole directory entry since we had to fill out each entry to make a new List in the first place, sorted by start adddress.
            Byte[] computedMD5;
            using (var hashGenerator = MD5.Create())
                computedMD5 = hashGenerator.ComputeHash(directoryInfo, 20, directorySize - 20);

            if (!ByteArraysAreEqual(computedMD5, mDirHeader.MD5Hash))
            {
                throw new CalDirectoryCorruptedException(DirCorruptExceptionString("Directory hash stored in flash does not match computed."));
            }

            // Now read all the entries themselves sequentially
            reader.Seek(mDirHeader.MaxSizeOfDirectoryItem, SeekOrigin.Begin); // seek past first element
            for (int i = 0; i < mDirHeader.NumDirectoryEntries; i++)
            {
                dirEntry = new DirectoryEntry_V1(reader);
                if (!dirEntry.MatchesDirectoryStructureVersionInFlash)
                    throw new CalDirectoryCorruptedException(DirCorruptExceptionString("DirectoryEntry/DirectoryStructure version mismatch."));

                base.Add(dirEntry.FileID, dirEntry);
            }
            // The size ends at the last entry's final byte, not counting any alignment padding
            // after it. This holds because WriteToNvStorage gives files increasing addresses in
            // the same order it writes the entries.
            if (dirEntry != null)
                mTotalFileSystemSize_Bytes = dirEntry.FileStartAddress + dirEntry.FileSize_Bytes;
            else
                mTotalFileSystemSize_Bytes = 0;
        }
        
        private string DirCorruptExceptionString(string suffix)
        {
            // The result is "<Name> Directory Corruption." followed by a newline and then the
            // suffix.
            return string.Format("{0} Directory Corruption.\n", Name) + suffix;
        }
        #endregion
    }
}
