/*
 * Holds a module driver whose flash carries cal models, plus the collection that loads those
 * models at power-up. RunAlignment wires a CalibrationManager's power meter and report callbacks
 * into the shared BaseCal.AlignMgr. It passes the OutputPowerCal as the only resource and starts
 * AlignOutputPower, which fills one correction per frequency and marks the model as aligned data.
 */
using Agilent.ModularInstruments.PXIeRf.Cal;
using Agilent.PXIeRf.Common;
using Agilent.PXIeRf.Common.CalFileSystem;
using Keysight.ModularInstruments.Core.Breckenridge.Module;
using Keysight.ModularInstruments.Core.Flash;

namespace Agilent.PXIeRf.Example
{
    /// <summary>The example module's cal models, loaded at power-up.</summary>
    public class ExampleCalCollection : CalModelCollection<ExampleCalIds>
    {
        public ExampleCalCollection(CommonModule module)
            : base(module, (FlashBlocks)0, (FlashBlocks)ExampleModule.BlocksPerCalArea, (FlashBlocks)ExampleModule.BlocksPerCalArea)
        {
            // The model is registered first so it is in the collection when PowerUpInitCalModels
            // runs.
            AddCalModel(new OutputPowerCal());
            PowerUpInitCalModels(typeof(OutputPowerCal).Assembly);
        }

        public OutputPowerCal OutputPower
        {
            // The lookup is by id, which works because OutputPowerCal's constructor sets ID to
            // this same value.
            get { return (OutputPowerCal)this[(int)ExampleCalIds.OutputPower]; }
        }
    }

    /// <summary>A module driver: its flash holds the factory cal area, then the user cal area.</summary>
    public class ExampleModule : CommonModule
    {
        public const int BlocksPerCalArea = 4;
        public const double NominalLevel = 0.0;

        /// <summary>
        /// The flash gets 2 * BlocksPerCalArea = 8 blocks: one area of 4 for factory cal and one
        /// for user cal.
        /// </summary>
        public ExampleModule()
            : base("M9381A1", new Board(new MemoryFlash(4096, 2 * BlocksPerCalArea), "MY00000001"))
        {
            Calibration = new ExampleCalCollection(this);
        }

        public ExampleCalCollection Calibration { get; }

        public override void RunAlignment(object calibrationManager, int setup)
        {
            var manager = (CalibrationManager)calibrationManager;
            AlignMgr exec = BaseCal.AlignMgr;
            exec.PowerMeasMethod = manager.PowerMeasMethod;
            // AlignOutputPower reads the cal model back as resources[0], so the order of this
            // array is part of that contract.
            exec.AlignmentResources = new object[] { Calibration.OutputPower };
            exec.ReportStatusMethod = manager.OnAlignmentStatus;
            exec.ReportProgressMethod = manager.OnAlignmentProgress;
            exec.ReportAlignmentDoneMethod = manager.OnAlignmentCompleted;
            exec.ReportAlignmentExceptionMethod = manager.OnAlignmentException;
            exec.AlignmentMethod = AlignOutputPower;
            exec.StartAlignment();
        }

        [AlignmentMethod("Output power alignment")]
        private static void AlignOutputPower(AlignMgr exec, object[] resources, AlignmentOptionsBase options, AlignDoneStatusEventArgs e)
        {
            var cal = (OutputPowerCal)resources[0];
            for (int i = 0; i < cal.Frequencies.Length; i++)
            {
                exec.ReportStatus(string.Format("Measuring output power at {0} Hz", cal.Frequencies[i]));
                // The correction is nominal minus measured, so a reading of -0.75 dB at 1 GHz
                // gives +0.75 dB. Corrections must be at least as long as Frequencies.
                cal.Corrections[i] = NominalLevel - exec.PowerMeasMethod(cal.Frequencies[i], NominalLevel, 0.01);
                // The percent is computed in integer arithmetic after each point, so four
                // frequencies report 25, 50, 75 and 100.
                exec.ReportProgress(100 * (i + 1) / cal.Frequencies.Length);
            }
            cal.DataSource = CalDataSources.Align;
            cal.TimeStamp = System.DateTime.Now;
            cal.Selected = true;
        }
    }
}
