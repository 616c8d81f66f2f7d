using System;
using Keysight.ModularInstruments.Core.Utility;
using Keysight.ModularInstruments.Core.Flash;
using Keysight.ModularInstruments.Core.DspLib;
using System.IO;

// Contains the methods and calibration type objects
// for dealing with the calibration system.
namespace Agilent.ModularInstruments.PXIeRf.Cal
{
	/// <summary>
	/// Each source has its own bit (1, 2, 4, 8, 16), so several sources can be combined with | and
	/// tested with &amp;. A new source must take the next free shift and not reuse one.
	/// </summary>
	public enum CalDataSources
	{
		Default = 1 << 0,
		Factory = 1 << 1,
		User    = 1 << 2,
		Align   = 1 << 3,
		/// <summary>
		/// File is the highest bit, value 16. Combining all five sources gives 31.
		/// </summary>
		File    = 1 << 4
	}

    // precision callback needs to come from the Hardware level so that
    // the alignment can control that precision method
    /// <summary>
    /// Delegate that returns the power in dBm.
    /// </summary>
    /// <param name="frequency">The frequency in Hz.</param>
    /// <param name="expectedLevel">The expected power level in dBm.</param>
    /// <param name="precision">The level of precision.</param>
    /// <returns></returns>
    public delegate double PowerMeasDelegate(double frequency, double expectedLevel, double precision);

    /// <summary>
    /// Delegate to return the complex power vectors from the modulator.
    /// </summary>
    /// <param name="frequency">The frequency in Hz.</param>
    /// <param name="expectedLevel">The expected power level in dBm.</param>
    /// <param name="sampleRate">The desired sample rate.</param>
    /// <param name="blockSize">The size of the data to return.</param>
    /// <param name="averages">The number of averages to perform.</param>
    /// <param name="triggerDelay">The trigger delay in seconds.</param>
    /// <returns>The captured complex waveform.</returns>
    public delegate Complex[] IQCaptureMeasDelegate(double frequency, double expectedLevel, double sampleRate,
        int blockSize, int averages, double triggerDelay);

    /// <summary>
    /// Delegate that returns the receiver power in dBm.
    /// </summary>
    public delegate double RcvrPowerMeasDelegate(double frequency, double expectedLevel, int precision);

    /// <summary>
    /// Delegate that returns the maximum sample rate.
    /// </summary>
    public delegate double MaxSampleRateDelegate();
}
