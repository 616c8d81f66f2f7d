/*
 * Runs the example end to end. It builds the module, aligns output power using PowerMeter as the
 * meter, and writes the user cal to flash. It then loads a fresh collection from the same module
 * and prints its corrections.
 */
using System;
using System.Threading;
using Agilent.PXIeRf.Common;

namespace Agilent.PXIeRf.Example
{
    /// <summary>Plays a module driver's part: power up, align, write the user cal, power up again.</summary>
    public static class Program
    {
        // The power meter is a device: this stand-in reads a level that falls with frequency.
        public static double PowerMeter(double frequency, double expectedLevel, double precision)
        {
            // At 2 GHz with an expected level of 0, this returns 0 - 0.5 - 0.5 = -1.0, which the
            // alignment turns into a +1.0 dB correction.
            return expectedLevel - 0.5 - 0.25 * frequency / 1e9;
        }

        public static int Main()
        {
            var module = new ExampleModule();
            Console.WriteLine("Power-up: OutputPowerCal from {0}", module.Calibration.OutputPower.DataSource);

            var manager = new CalibrationManager { PowerMeasMethod = PowerMeter };
            var done = new ManualResetEvent(false);
            manager.AlignmentStatus += (s, e) => Console.WriteLine("Status: {0}", e.StatusMessage);
            manager.AlignmentProgress += (s, e) => Console.WriteLine("Progress: {0}%", e.ProgressPercentage);
            manager.AlignmentException += (s, e) => Console.WriteLine("Exception: {0}", e.Message);
            // Completion is signalled through the event so that Main can block until the alignment
            // reports done.
            manager.AlignmentCompleted += (s, e) => { Console.WriteLine("Done: {0}", e.Status); done.Set(); };
            manager.RunAlignment(module, (int)RfOutputAlignmentSetups.PowerMeterOnly);
            // Returns 1 if no completion arrives within 30 seconds, before anything is written to
            // flash.
            if (!done.WaitOne(TimeSpan.FromSeconds(30)))
                return 1;

            new CalDataManager(module.Calibration).WriteUserCalibration();

            // A new collection reads the module's flash again, so the printed values show what the
            // user cal write stored.
            var loaded = new ExampleCalCollection(module).OutputPower;
            Console.WriteLine("Power-up: OutputPowerCal from {0}", loaded.DataSource);
            for (int i = 0; i < loaded.Frequencies.Length; i++)
                Console.WriteLine("  {0,6:0.0} GHz: {1:0.00} dB", loaded.Frequencies[i] / 1e9, loaded.Corrections[i]);
            return 0;
        }
    }
}
