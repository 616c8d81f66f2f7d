using System;

namespace Agilent.PXIeRf.Common.CalFileSystem
{
    /// <summary>As many calibration layers that need to be captured and read at a time. class is used because no more than one
    /// needs to be in existance at a time for a module, there is one whole class for each thing that is calibrated? is that right?</summary>
    // 09/27/11 Calibration system no longer bayonne dependent. [two classes merged to create one system to allow for better discoverability.]
    // 05/12/11 I still don't like doing it this way, because the Start program controls the version of the file, so Common is less versatile.
    public abstract class CalModelCollection<T> : CalModelCollection where T : struct
    {
        /// <summary>
        /// T is the enum of cal model IDs. Each value is used as a slot in the per-model arrays, so
        /// the values must run 0, 1, 2 and so on with no gaps.
        /// </summary>
        public CalModelCollection(Keysight.ModularInstruments.Core.Breckenridge.Module.CommonModule pmb, Keysight.ModularInstruments.Core.Flash.FlashBlocks FactoryCal_StartBlock, Keysight.ModularInstruments.Core.Flash.FlashBlocks UserCal_StartBlock, Keysight.ModularInstruments.Core.Flash.FlashBlocks numBlocks)
            : base(pmb, (int)FactoryCal_StartBlock, (int)UserCal_StartBlock, (int)numBlocks)
        {
            Array allStructValues = Enum.GetValues(typeof(T));
            int numEnums = allStructValues.Length;
            int expect = 0;
            // Enum.GetValues returns values in ascending order. For example, {0,1,3} throws at 3
            // and {1,2} throws at 1. An empty enum passes and gives zero-length arrays. The
            // unboxing (int) cast needs T's underlying type to be int; any other underlying type
            // throws InvalidCastException.
            foreach (var val in allStructValues)
            {
                if ((int)val != expect)
                    throw new Exception("Cal Model IDs for a module must start at 0 and be sequential.");
                ++expect;
            }
            // All four arrays hold one slot per model ID.
            mCalModelCollection = new Agilent.ModularInstruments.PXIeRf.Cal.BaseCal[numEnums];
            mCalFilesPresent_Disk = new bool[numEnums];
            mCalFilesPresent_Factory = new bool[numEnums];
            mCalFilesPresent_User = new bool[numEnums];
            for (int i = 0; i < mCalFilesPresent_Disk.Length; i++)
                mCalFilesPresent_Disk[i] = false;
        }
    }
}
