using System;

namespace Agilent.ModularInstruments.PXIeRf.Cal
{
    /// <summary>
    /// Delegate that implements a method used by the <see cref="AlignExec.CallSubscriberAlignmentDone"/>
    /// method.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="AlignDoneStatusEventArgs"/> instance containing the event data.</param>
    public delegate void AlignmentDoneEventHandler(object sender, AlignDoneStatusEventArgs e);

	/// <summary>
	/// This enumeration specifies the current known alignment status of the system.
	/// </summary>
	public enum AlignDoneStatusEnum
	{
		/// <summary>
		/// This value specifies that alignment is not running.
		/// </summary>
    	NotRunning = 0,

		/// <summary>
		/// This value specifies that alignment completed without error.
		/// </summary>
    	Complete,

		/// <summary>
		/// This value specifies that the alignment process stepping
		/// was completed with a cancel.
		/// </summary>
		/// <remarks>This indicates that no error occurred, but that
		/// the alignment package did not reach its completion endpoint.</remarks>
    	Cancel,

		/// <summary>
		/// This value specifies that an error occurred during the alignment process.
		/// </summary>
    	Error,
	}
}
