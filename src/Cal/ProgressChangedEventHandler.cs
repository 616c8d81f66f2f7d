using System;

namespace Agilent.ModularInstruments.PXIeRf.Cal
{
    /// <summary>
    /// Delegate that implements a method used by the <see cref="AlignExec.CallSubscriberProgress"/>
    /// method.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="ProgressEventArgs"/> instance containing the event data.</param>
    public delegate void ProgressChangedEventHandler(object sender, ProgressEventArgs e);
}
