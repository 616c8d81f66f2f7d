/*
 * Opens a flash region of numBlocks blocks from startBlock when constructed and keeps it in mFMR;
 * the FlashIsUnprogrammed property reports false in every case.
 */
using Keysight.ModularInstruments.Core.Flash;
using Agilent.ModularInstruments.PXIeRf.Cal.Flash;

namespace Agilent.ModularInstruments.PXIeRf.Cal.Flash
{
	// @cond INTERNAL_BREAKOUT
    internal class CalFileManager
    {
        FlashMemRegion mFMR;

        public CalFileManager(uint startBlock, uint numBlocks, AbstractFlash flash)
        {
            mFMR = flash.OpenRegion(startBlock, numBlocks);
        }

        bool FlashIsUnprogrammed
        {
            get
            {
                return false;
            }
        }


    }
	// @endcond
}
