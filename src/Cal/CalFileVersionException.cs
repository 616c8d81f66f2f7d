/*
 * Exception for calibration file version problems; its constructors only forward message and inner
 * exception to Exception.
 */
using System;

namespace Agilent.ModularInstruments.PXIeRf.Cal
{
    internal class CalFileVersionException : Exception 
    {
        // @cond INTERNAL_BREAKOUT
        public CalFileVersionException():base()
        {
        }
        public CalFileVersionException(string msg) : base(msg)
        {
        }
        public CalFileVersionException(string msg, Exception inner) : base(msg, inner)
        {
        }
        // @endcond
    }
}
