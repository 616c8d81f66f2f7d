/*
 * Fixes directory entries at structure version 1 in a 0x80-byte (128-byte) slot;
 * ReadFromNV_CommonItems compares this version with the first Int32 of a slot of that size.
 */
using System.IO;

namespace Agilent.ModularInstruments.PXIeRf.Cal.Flash
{
	// @cond INTERNAL_BREAKOUT
    class DirectoryEntry_V1 : DirectoryEntry
    {
        const int mDirectoryEntryStructureVersion = 1;
        const int mBytesAllocatedToEachDirItem = 0x80;

        public override int DirectoryStructureVersion
        {
            get
            {
                return mDirectoryEntryStructureVersion;
            }
        }


        public override int MaxSizeOfDirectoryItem
        {
            get
            {
                return DirectoryEntry_V1.mBytesAllocatedToEachDirItem;
            }
        }

        public DirectoryEntry_V1(Stream reader)
            : base(reader)
        {

        }
        public DirectoryEntry_V1()
            : base()
        {

        }
    }
	// @endcond
}
