/*
 * Exception for calibration file system errors and base of CalDirectoryCorruptedException;
 * constructors only forward to Exception.
 */
using System;

namespace Agilent.ModularInstruments.PXIeRf.Cal
{
    internal class CalFileSystemException : Exception
    {
        // @cond INTERNAL_BREAKOUT
        public CalFileSystemException():base()
        {
        }
        public CalFileSystemException(string msg):base(msg)
        {
        }
        public CalFileSystemException(string msg, Exception inner):base(msg,inner)
        {
        }
        // @endcond
    }
}
