/*
 * Signals a corrupted calibration directory; it derives from CalFileSystemException, so handlers
 * for that type also catch it.
 */
using System;

namespace Agilent.ModularInstruments.PXIeRf.Cal
{
    internal class CalDirectoryCorruptedException : CalFileSystemException 
    {
        // @cond INTERNAL_BREAKOUT
        public CalDirectoryCorruptedException():base()
        {
        }
        public CalDirectoryCorruptedException(string msg) : base(msg)
        {
        }
        public CalDirectoryCorruptedException(string msg, Exception inner) : base(msg, inner)
        {
        }
        // @endcond
    }
}
