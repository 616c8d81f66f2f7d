using System;

namespace Agilent.ModularInstruments.PXIeRf.Cal
{
    /// <summary>
    /// Delegate that implements an event handler for alignment cancellations.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
    public delegate void AlignmentCancelledDelegateHandler(object sender, EventArgs e);
}
