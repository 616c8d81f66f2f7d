using System.Collections.Generic;
using System.Data;

/// <summary>
/// Contains the methods and calibration type objects
/// for dealing with the Local Oscillator product calibration systems.
/// </summary>
namespace Agilent.ModularInstruments.PXIeRf.Cal
{
    /// <summary>
    /// Interface for plug-in alignment packages.
    /// </summary>
    public interface IAlignExec
	{
        // Needed because this interface is called from the driver & this method is inside system class
        /// <summary>
        /// Gets the stimulus level so that the power meter units can be converted.
        /// </summary>
        /// <param name="freq">The frequency.</param>
        /// <param name="expected_level">The expected_level.</param>
        /// <param name="units">The units.</param>
        /// <param name="SensorID">The sensor ID.</param>
        /// <returns></returns>
        double MeasurePower(double freq, double expected_level, object units, int SensorID);
        /// <summary>
        /// Updates the progress bar.
        /// </summary>
        /// <param name="percent_complete">The percent complete..</param>
        void UpdateProgress(int percent_complete);

        /// <summary>
        /// Used to display graphical progress on-screen before the alignment routine has fully completed.
        /// </summary>
        void RenderIntermediateResults();
        /// <summary>
        /// Used to display multiple series on a graph.
        /// </summary>
        /// <param name="_series">List of series to display together.</param>
        void RenderIntermediateResults(List<object> _series);
        /// <summary>
        /// Used for saving the contents of a cal table to disk.
        /// </summary>
        /// <param name="FilePath">File path for saved cal data.</param>
        /// <param name="data">DataTable to be saved.</param>
        void SaveAsCSV(string FilePath, DataTable data);
    }
}
