using Agilent.ModularInstruments.PXIeRf.Cal;
using Agilent.PXIeRf.Common;
using Agilent.PXIeRf.Example;
using Xunit;

namespace Agilent.PXIeRf.Tests
{
    public class CalStorageTests
    {
        private static void Align(OutputPowerCal cal, double correction)
        {
            for (int i = 0; i < cal.Corrections.Length; i++)
                cal.Corrections[i] = correction + i;
            cal.DataSource = CalDataSources.Align;
            cal.Selected = true;
        }

        [Fact]
        public void UserCalibrationWrittenToFlashIsLoadedAtPowerUp()
        {
            var module = new ExampleModule();
            Align(module.Calibration.OutputPower, 0.5);

            Assert.True(new CalDataManager(module.Calibration).WriteUserCalibration());

            var loaded = new ExampleCalCollection(module).OutputPower;
            Assert.Equal(CalDataSources.User, loaded.DataSource);
            Assert.Equal(new[] { 0.5, 1.5, 2.5, 3.5 }, loaded.Corrections);
            Assert.Empty(module.ErrorLog.Warnings);
        }
    }
}
