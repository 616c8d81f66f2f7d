/*
 * Fixes directory headers at structure version 1 in a 0x80-byte (128-byte) slot, the same slot
 * size DirectoryEntry_V1 uses.
 */
using System.IO;

namespace Agilent.ModularInstruments.PXIeRf.Cal.Flash
{
	// @cond INTERNAL_BREAKOUT
    class DirectoryHeader_V1 : DirectoryHeader
    {
        const int mDirectoryHeaderStructureVersion = 1;
        const int mBytesAllocatedToEachDirItem = 0x80;

        public DirectoryHeader_V1(Stream reader) : base(reader)
        {
        }

        public DirectoryHeader_V1()
            :base()
        {
        }

        public override int DirectoryStructureVersion
        {
            get
            {
                return mDirectoryHeaderStructureVersion;
            }
        }

        public override int MaxSizeOfDirectoryItem
        {
            get
            {
                return DirectoryHeader_V1.mBytesAllocatedToEachDirItem;
            }
        }
    }
	// @endcond
}
