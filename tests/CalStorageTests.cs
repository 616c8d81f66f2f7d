/*
 * Checks ExampleCalCollection's storage of the output power model in the module's flash user and
 * factory areas and in a disk file. A new ExampleCalCollection over the same module loads at
 * construction, preferring user data, then factory, then defaults, and the tests read warnings and
 * errors from the module's ErrorLog. Other tests cover a corrupted data byte or directory byte, a
 * user file of another version, the internal-rights flag that factory writes and some loads need,
 * deletes, writes too large for the area, and the CalDataManager and BaseCal entry points.
 */
using System;
using System.IO;
using Agilent.ModularInstruments.PXIeRf.Cal;
using Agilent.PXIeRf.Common;
using Agilent.PXIeRf.Example;
using Keysight.ModularInstruments.Core.Breckenridge.Module;
using Keysight.ModularInstruments.Core.Flash;
using Xunit;

namespace Agilent.PXIeRf.Tests
{
    public class CalStorageTests
    {
        private const CalDataSources User = CalDataSources.User;
        private const CalDataSources Factory = CalDataSources.Factory;

        /// <summary>
        /// Fills the model as an alignment would leave it: corrections correction, correction + 1,
        /// and so on, source Align, selected.
        /// </summary>
        private static void Align(OutputPowerCal cal, double correction)
        {
            for (int i = 0; i < cal.Corrections.Length; i++)
                cal.Corrections[i] = correction + i;
            cal.DataSource = CalDataSources.Align;
            cal.Selected = true;
        }

        /// <summary>
        /// The factory area gets factoryCorrection and up, using the internal-rights flag that
        /// factory writes need; the user area then gets userCorrection and up, which also stay in
        /// the in-memory model afterwards.
        /// </summary>
        private static ExampleModule ModuleWith(double factoryCorrection, double userCorrection)
        {
            var module = new ExampleModule();
            Align(module.Calibration.OutputPower, factoryCorrection);
            module.Calibration.WriteCalModels(Factory, true);
            Align(module.Calibration.OutputPower, userCorrection);
            module.Calibration.WriteCalModels(User);
            return module;
        }

        // Inverts one byte of the user cal area on the module's flash.
        private static void CorruptUserArea(ExampleModule module, int address)
        {
            var flash = module.GetBoard(0).Flash;
            // Opens the second BlocksPerCalArea blocks of the flash, which this helper treats as
            // the user cal area.
            using (var stream = new FlashStream(flash, ExampleModule.BlocksPerCalArea, ExampleModule.BlocksPerCalArea, FileAccess.ReadWrite))
            {
                stream.Seek(address, SeekOrigin.Begin);
                // ReadByte advances the position, so the stream seeks back before writing. Writing
                // the complement always changes the byte.
                int value = stream.ReadByte();
                stream.Seek(address, SeekOrigin.Begin);
                stream.WriteByte((byte)~value);
            }
        }

        /// <summary>
        /// Turns on load monitoring for the output power id and records the list of loaded ids when
        /// the base class calls the notification. Notified stays null until that call.
        /// </summary>
        private class MonitoredCollection : ExampleCalCollection
        {
            public int[] Notified;

            public MonitoredCollection(CommonModule module) : base(module)
            {
                // Set in the constructor body, after the base constructor's power-up load; the
                // test expects Notified still null after construction.
                m_bMonitorCalModelsLoaded = true;
                mCalModelsMonitoredForLoading.Add((int)ExampleCalIds.OutputPower);
            }

            protected override void NotifySubscriberOfCalModelsLoaded()
            {
                Notified = mCalModelsLoaded.ToArray();
            }
        }

        [Fact]
        public void UserCalibrationWrittenToFlashIsLoadedAtPowerUp()
        {
            var module = new ExampleModule();
            Align(module.Calibration.OutputPower, 0.5);

            // A second collection over the same module must read these values back from the user
            // area at construction, with no warnings.
            Assert.True(new CalDataManager(module.Calibration).WriteUserCalibration());

            var loaded = new ExampleCalCollection(module).OutputPower;
            Assert.Equal(User, loaded.DataSource);
            Assert.Equal(new[] { 0.5, 1.5, 2.5, 3.5 }, loaded.Corrections);
            Assert.Empty(module.ErrorLog.Warnings);
        }

        [Fact]
        public void DiskFileWrittenTwiceLoadsTheSecondValues()
        {
            var module = new ExampleModule();
            // A fresh name per run, so an old file cannot affect the result.
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".cal");
            try
            {
                module.Calibration.FileAndPath = path;
                Align(module.Calibration.OutputPower, 1);
                module.Calibration.WriteCalModels(CalDataSources.File);
                // The second file write replaces the first: the load sees 2, 3, 4, 5.
                Align(module.Calibration.OutputPower, 2);
                module.Calibration.WriteCalModels(CalDataSources.File);

                var reader = new ExampleCalCollection(module) { FileAndPath = path };
                // The model is selected before LoadCalModels, as in this document's other explicit
                // loads.
                reader.OutputPower.Selected = true;
                Assert.True(reader.LoadCalModels(CalDataSources.File));

                Assert.Equal(CalDataSources.File, reader.OutputPower.DataSource);
                Assert.Equal(new[] { 2.0, 3, 4, 5 }, reader.OutputPower.Corrections);
                Assert.Empty(module.ErrorLog.Warnings);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void PowerUpPrefersUserThenFactoryThenDefault()
        {
            var module = new ExampleModule();
            // Each new collection reloads from flash, so the source moves from Default to Factory
            // to User as the two areas are written.
            Assert.Equal(CalDataSources.Default, new ExampleCalCollection(module).OutputPower.DataSource);

            Align(module.Calibration.OutputPower, 1);
            module.Calibration.WriteCalModels(Factory, true);
            var factory = new ExampleCalCollection(module).OutputPower;
            Assert.Equal(Factory, factory.DataSource);
            Assert.Equal(1.0, factory.Corrections[0]);

            Align(module.Calibration.OutputPower, 2);
            module.Calibration.WriteCalModels(User);
            var user = new ExampleCalCollection(module).OutputPower;
            Assert.Equal(User, user.DataSource);
            Assert.Equal(2.0, user.Corrections[0]);
            Assert.Empty(module.ErrorLog.Warnings);
        }

        [Fact]
        public void UserFileOfAnotherVersionIsAWarningAtPowerUpAndAnErrorOnLoad()
        {
            var module = new ExampleModule();
            Align(module.Calibration.OutputPower, 1);
            module.Calibration.WriteCalModels(Factory, true);
            Align(module.Calibration.OutputPower, 2);
            // The user copy is written with version 2. At power-up a new collection falls back to
            // Factory and logs a warning; an explicit load from User returns false, keeps the
            // factory data and logs exactly one CalFileVersionException.
            module.Calibration.OutputPower.Version = 2;
            module.Calibration.WriteCalModels(User);

            var collection = new ExampleCalCollection(module);
            Assert.Equal(Factory, collection.OutputPower.DataSource);
            Assert.Contains(module.ErrorLog.Warnings, w => w.Contains("Incompatible cal file version") && w.Contains("Will attempt to load from Factory Cal."));

            collection.OutputPower.Selected = true;
            Assert.False(collection.LoadCalModels(User));
            Assert.Equal(Factory, collection.OutputPower.DataSource);
            Assert.IsType<CalFileVersionException>(Assert.Single(module.ErrorLog.Errors));
        }

        [Fact]
        public void CorruptFileDataIsDroppedWithAWarning()
        {
            var module = ModuleWith(1, 2);
            int start;
            // The directory gives the file's start inside the user area; the file system is
            // disposed before the flash is touched.
            using (var fileSystem = module.Calibration.GetFileSystem(User))
                start = fileSystem[(int)ExampleCalIds.OutputPower].FileStartAddress;

            // A byte flipped inside the file data makes the stored hash mismatch, so the user file
            // counts as absent and power-up falls back to Factory with a warning.
            CorruptUserArea(module, start + 10);

            var collection = new ExampleCalCollection(module);
            Assert.False(collection.FilePresent((int)ExampleCalIds.OutputPower, User));
            Assert.Equal(Factory, collection.OutputPower.DataSource);
            Assert.Contains(module.ErrorLog.Warnings, w => w.Contains("Hash of FileData Read from storage does not match Hash stored in Directory."));
        }

        [Fact]
        public void CorruptDirectoryReadsAsEmpty()
        {
            var module = ModuleWith(1, 2);

            // Flips the byte at this fixed offset in the user area; afterwards the user file
            // counts as absent and factory data loads.
            CorruptUserArea(module, 0x80 + 24);

            var collection = new ExampleCalCollection(module);
            Assert.False(collection.FilePresent((int)ExampleCalIds.OutputPower, User));
            Assert.Equal(Factory, collection.OutputPower.DataSource);
        }

        [Fact]
        public void LoadRefusesAlignAndDefaultWithoutInternalRights()
        {
            var collection = new ExampleModule().Calibration;

            // Align and Default are refused without the flag, and Align is refused even with it.
            Assert.Throws<ArgumentException>(() => collection.LoadCalModels(CalDataSources.Align));
            Assert.Throws<ArgumentException>(() => collection.LoadCalModels(CalDataSources.Default));
            Assert.Throws<ArgumentException>(() => collection.LoadCalModels(CalDataSources.Align, true));
        }

        [Fact]
        public void LoadDefaultWithInternalRightsReplacesTheModel()
        {
            var collection = new ExampleModule().Calibration;
            var aligned = collection.OutputPower;
            Align(aligned, 1);

            // A Default load with internal rights puts a new model object in place, zeroed,
            // Default-sourced and selected; a reference held to the old model no longer matches
            // the collection.
            Assert.True(collection.LoadCalModels(CalDataSources.Default, true));

            Assert.NotSame(aligned, collection.OutputPower);
            Assert.Equal(CalDataSources.Default, collection.OutputPower.DataSource);
            Assert.Equal(new double[4], collection.OutputPower.Corrections);
            Assert.True(collection.OutputPower.Selected);
        }

        [Fact]
        public void LoadNotifiesTheSubscriberOfMonitoredModels()
        {
            var module = ModuleWith(1, 2);
            var collection = new MonitoredCollection(module);
            Assert.Null(collection.Notified);

            collection.OutputPower.Selected = true;
            // The factory load notifies the subscriber with the one monitored id.
            Assert.True(collection.LoadCalModels(Factory));

            Assert.Equal(new[] { (int)ExampleCalIds.OutputPower }, collection.Notified);
        }

        [Fact]
        public void DeleteRemovesTheSelectedModel()
        {
            var module = ModuleWith(1, 2);
            var collection = module.Calibration;
            Assert.True(collection.FilePresent(collection.OutputPower, User));

            // After the delete a new collection falls back to Factory; a second delete, with
            // nothing left to remove, returns false.
            Assert.True(collection.DeleteCalModels(User));

            Assert.False(collection.FilePresent(collection.OutputPower, User));
            Assert.Equal(Factory, new ExampleCalCollection(module).OutputPower.DataSource);
            Assert.False(collection.DeleteCalModels(User));
        }

        [Fact]
        public void WriteThatDoesNotFitTheCalAreaFails()
        {
            var module = new ExampleModule();
            Align(module.Calibration.OutputPower, 1);
            // The corrections' raw bytes alone come to 4096 × BlocksPerCalArea. The write returns
            // false and logs one IOException rather than throwing.
            module.Calibration.OutputPower.Corrections = new double[4096 * ExampleModule.BlocksPerCalArea / sizeof(double)];

            Assert.False(module.Calibration.WriteCalModels(User));
            Assert.IsType<IOException>(Assert.Single(module.ErrorLog.Errors));
        }

        [Fact]
        public void FactoryWritesNeedInternalRights()
        {
            var module = new ExampleModule();
            Align(module.Calibration.OutputPower, 1);

            // Without the flag both factory calls throw and nothing reaches flash, so a new
            // collection counts no factory files until the flagged write.
            Assert.Throws<ArgumentException>(() => module.Calibration.WriteCalModels(Factory));
            Assert.Throws<ArgumentException>(() => module.Calibration.DeleteCalModels(Factory));
            Assert.Equal(0, new ExampleCalCollection(module).NumFactoryCalFilesPresent);

            module.Calibration.WriteCalModels(Factory, true);
            Assert.Equal(1, new ExampleCalCollection(module).NumFactoryCalFilesPresent);
        }

        [Fact]
        public void WriteCalToLocationWritesOneModelWhetherSelectedOrNot()
        {
            var module = new ExampleModule();
            var cal = module.Calibration.OutputPower;
            Align(cal, 3);
            cal.Selected = false;

            // A Default target is refused with false, while User is written even though the model
            // is not selected.
            Assert.False(module.Calibration.WriteCalToLocation(cal, CalDataSources.Default));
            Assert.True(module.Calibration.WriteCalToLocation(cal, User));

            Assert.True(module.Calibration.FilePresent(cal, User));
            var collection = new ExampleCalCollection(module);
            Assert.Equal(3.0, collection.OutputPower.Corrections[0]);
            // The user area's size is twice 0x80 plus the model's DataSize; the unwritten factory
            // area reports 0, and Default has no storage and throws.
            Assert.Equal(2 * 0x80 + collection.OutputPower.DataSize, collection.FileSystemSize(User));
            Assert.Equal(0, collection.FileSystemSize(Factory));
            Assert.Throws<ArgumentException>(() => collection.FileSystemSize(CalDataSources.Default));
        }

        [Fact]
        public void CalDataManagerLoadsTheChosenStorageAndDeselects()
        {
            var collection = new ExampleCalCollection(ModuleWith(1, 2));
            Assert.Equal(User, collection.OutputPower.DataSource);

            // The collection starts with user data. Loading with CalStorage set to Factory
            // replaces it with factory values and leaves the model deselected.
            Assert.True(new CalDataManager(collection) { CalStorage = CalStorageLocations.Factory }.LoadCalibration());

            Assert.Equal(Factory, collection.OutputPower.DataSource);
            Assert.Equal(1.0, collection.OutputPower.Corrections[0]);
            Assert.False(collection.OutputPower.Selected);
        }

        [Fact]
        public void LoadCalFromLocationReadsUserOrMakesTheDefault()
        {
            var module = ModuleWith(1, 2);
            using (var fileSystem = module.Calibration.GetFileSystem(User))
            {
                // Reads file index 0 from the user file system, and the model's DataSize equals
                // that file's stored size.
                var user = (OutputPowerCal)BaseCal.LoadCalFromLocation(User, fileSystem, typeof(OutputPowerCal), 0, "OutputPowerCal");
                Assert.Equal(User, user.DataSource);
                Assert.Equal(2.0, user.Corrections[0]);
                Assert.Equal(fileSystem.GetFileSize(0), user.DataSize);
            }

            // Default needs no file system and returns a zeroed model; GetFileSystem gives null
            // for Default.
            var byDefault = (OutputPowerCal)BaseCal.LoadCalFromLocation(CalDataSources.Default, null, typeof(OutputPowerCal), 0, "OutputPowerCal");
            Assert.Equal(CalDataSources.Default, byDefault.DataSource);
            Assert.Equal(new double[4], byDefault.Corrections);
            Assert.Null(module.Calibration.GetFileSystem(CalDataSources.Default));
        }
    }
}
