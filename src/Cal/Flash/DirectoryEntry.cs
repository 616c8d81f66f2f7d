/*
 * Describes one file in a flash directory: its ID, version, region-relative start address and size
 * in bytes. These fields are layered on top of the common fields that DirectoryItem reads and
 * writes. The stream constructor goes through the base constructor, which calls ReadFromNVStorage
 * before this class's constructor body runs. Serialization writes the common block first and then
 * the four Int32 fields, in the same order they are parsed.
 */
using System;
using System.IO;


namespace Agilent.ModularInstruments.PXIeRf.Cal.Flash
{
	// @cond INTERNAL_BREAKOUT
    abstract class DirectoryEntry : DirectoryItem
    {
        int mFileID;
        int mFileVersion;
        int mFileStartAddress_FlashRegionBased;
        int mFileSize_Bytes;

        public DirectoryEntry(Stream reader)
            : base(reader)
        {
        }

        public DirectoryEntry()
            : base()
        {
        }

        public int FileID
        {
            get
            {
                return mFileID;
            }
            set
            {
                mFileID = value;
            }
        }

        public int FileVersion
        {
            get
            {
                return mFileVersion;
            }
            set
            {
                mFileVersion = value;
            }
        }
        public int FileStartAddress
        {
            get
            {
                return this.mFileStartAddress_FlashRegionBased;
            }
            set
            {
                this.mFileStartAddress_FlashRegionBased = value;
            }
        }

        public int FileSize_Bytes
        {
            get
            {
                return this.mFileSize_Bytes;
            }
            set
            {
                mFileSize_Bytes = value;
            }
        }

        /// <summary>
        /// Alias for TimeLastModified; its setter reaches the base class's protected setter.
        /// </summary>
        public DateTime LastFileModificationTime
        {
            get
            {
                return this.TimeLastModified;
            }
            set
            {
                this.TimeLastModified = value;
            }
        }

        /// <summary>
        /// The four fields are read only when the common block is valid; on unprogrammed flash or a
        /// structure version mismatch they keep their default of 0.
        /// </summary>
        protected override void ReadFromNVStorage(Stream reader)
        {
            byte[] dirItem;
            int arrayOffset;

            if (true == ReadFromNV_CommonItems(reader, out dirItem, out arrayOffset))
            {
                /* Deserialize the rest */
                this.mFileID = this.ParseFromArray_Int32(dirItem, ref arrayOffset);
                this.mFileVersion = this.ParseFromArray_Int32(dirItem, ref arrayOffset);
                this.mFileStartAddress_FlashRegionBased = this.ParseFromArray_Int32(dirItem, ref arrayOffset);
                this.mFileSize_Bytes = this.ParseFromArray_Int32(dirItem, ref arrayOffset);

            }

        }

        /// <summary>
        /// Layout is version (4), MD5 (16), time (8), then four Int32s, 44 bytes in all, which fits
        /// the 0x80-byte slot of DirectoryEntry_V1. flashRegionOffset is taken by value, so the
        /// caller's offset does not advance.
        /// </summary>
        public void SerializeToByteArray(byte[] byteArray, int flashRegionOffset)
        {
            base.SerializeToByteArray(byteArray, ref flashRegionOffset);

            CopyToByteArray_Int32(this.mFileID, byteArray, ref flashRegionOffset);
            CopyToByteArray_Int32(this.mFileVersion, byteArray, ref flashRegionOffset);
            CopyToByteArray_Int32(this.mFileStartAddress_FlashRegionBased, byteArray, ref flashRegionOffset);
            CopyToByteArray_Int32(this.mFileSize_Bytes, byteArray, ref flashRegionOffset);

        }

    }
	// @endcond
}
