/*
 * Loads or writes calibration data for a shared collection of cal models and sets each model's
 * Selected flag around the call. LoadCalibration reads from the source chosen by CalStorage, while
 * WriteUserCalibration always writes to the User source.
 */
namespace Agilent.PXIeRf.Common
{
    public class CalDataManager
    {
        public CalDataManager(Agilent.PXIeRf.Common.CalFileSystem.CalModelCollection collection)
        {
            mCalModelCollection = collection;
        }

        CalFileSystem.CalModelCollection mCalModelCollection;

        public CalStorageLocations CalStorage { get; set; }

        public bool LoadCalibration()
        {
            bool rval = false;

            SelectAllModels();

            // Any CalStorage value other than User or Factory matches no case. Nothing is loaded
            // and the method returns false, though every model is still selected and then
            // deselected.
            switch (CalStorage)
            {
                case CalStorageLocations.User:
                    rval = mCalModelCollection.LoadCalModels(Agilent.ModularInstruments.PXIeRf.Cal.CalDataSources.User);
                    break;
                case CalStorageLocations.Factory:
                    rval = mCalModelCollection.LoadCalModels(Agilent.ModularInstruments.PXIeRf.Cal.CalDataSources.Factory);
                    break;
            }

            DeselectAllModels();

            return rval;
        }

        public bool WriteUserCalibration()
        {
            // Models are not selected here, so the write sees whatever selection the caller left.
            // Every flag is cleared afterwards.
            bool rval = mCalModelCollection.WriteCalModels(Agilent.ModularInstruments.PXIeRf.Cal.CalDataSources.User);

            DeselectAllModels();

            return rval;
        }

        private void SelectAllModels()
        {
            foreach (Agilent.ModularInstruments.PXIeRf.Cal.BaseCal cal in mCalModelCollection)
            {
                cal.Selected = true;
            }
        }

        private void DeselectAllModels()
        {
            foreach (Agilent.ModularInstruments.PXIeRf.Cal.BaseCal cal in mCalModelCollection)
            {
                cal.Selected = false;
            }
        }
    }
}
