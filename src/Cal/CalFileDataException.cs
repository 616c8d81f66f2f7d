/*
 * Exception for bad calibration file data; its constructors pass message and inner exception
 * straight to Exception.
 */
using System;

namespace Agilent.ModularInstruments.PXIeRf.Cal
{
    internal class CalFileDataException : Exception
    {
        // @cond INTERNAL_BREAKOUT
        public CalFileDataException():base()
        {
        }
        public CalFileDataException(string msg) : base(msg)
        {
        }
        public CalFileDataException(string msg, Exception inner) : base(msg, inner)
        {
        }
        // @endcond
    }
}
