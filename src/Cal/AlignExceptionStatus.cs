using System;

namespace Agilent.ModularInstruments.PXIeRf.Cal
{
    /// <summary>
    /// Delegate that implements a method used by the <see cref="AlignExec"/>
    /// method.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="AlignExceptionStatusEventArgs"/> instance containing the event data.</param>
    public delegate void AlignmentExceptionEventHandler(object sender, AlignExceptionStatusEventArgs e);
}
