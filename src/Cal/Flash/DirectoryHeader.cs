/*
 * Directory header holding the count of entries, stored after DirectoryItem's common fields.
 * Reading fills the count only when the common block is valid, and writing can first stamp the
 * modification time.
 */
using System;
using Keysight.ModularInstruments.Core.Flash;
using System.IO;

namespace Agilent.ModularInstruments.PXIeRf.Cal.Flash
{
	// @cond INTERNAL_BREAKOUT
    abstract class DirectoryHeader : DirectoryItem
    {
        int mNumDirectoryEntries;

        public DirectoryHeader(Stream reader) : base(reader)
        {
        }

        public DirectoryHeader()
            :base()
        {
        }

        public int NumDirectoryEntries
        {
            get
            {
                return mNumDirectoryEntries;
            }
            set
            {
                this.mNumDirectoryEntries = value;
            }
        }

        public void SerializeToByteArray(byte[] byteArray, int flashRegionOffset, bool bUpdateTimeToNow)
        {
            /* see if we should get the current time and update it */
            if (bUpdateTimeToNow)
            {
                // DateTime.Now gives local time, and ToBinary in the base writer keeps its Kind.
                this.TimeLastModified = DateTime.Now;
            }
            base.SerializeToByteArray(byteArray, ref flashRegionOffset);
            // The header totals 28 common bytes plus 4 for the count, 32 bytes.
            CopyToByteArray_Int32(mNumDirectoryEntries, byteArray, ref flashRegionOffset);
        }

        protected override void ReadFromNVStorage(Stream reader)
        {
            byte[] dirItem;
            int arrayOffset;

            if (true == ReadFromNV_CommonItems(reader, out dirItem, out arrayOffset))
            {
                /* Deserialize the rest */
                mNumDirectoryEntries = this.ParseFromArray_Int32(dirItem, ref arrayOffset);
            }

        }

    }
	// @endcond
}
