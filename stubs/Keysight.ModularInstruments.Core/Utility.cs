// Stand-in for Keysight's core library (Keysight.ModularInstruments.Core.Utility and .Utility.Log): only what the
// cal support library uses, and the module's error log, which keeps what it is told so the driver can read it back.
using System;
using System.Collections.Generic;

namespace Keysight.ModularInstruments.Core.Utility
{
    public interface IErrorLog
    {
        void AddError(Exception e);
        void AddWarning(string warning);
    }

    /// <summary>The module's error log.</summary>
    public class ErrorLog : IErrorLog
    {
        public List<Exception> Errors { get; } = new List<Exception>();
        public List<string> Warnings { get; } = new List<string>();

        public void AddError(Exception e)
        {
            Errors.Add(e);
        }

        public void AddWarning(string warning)
        {
            Warnings.Add(warning);
        }
    }
}

namespace Keysight.ModularInstruments.Core.Utility.Log
{
    public interface ILogger
    {
    }

    public static class LogManager
    {
        private class Logger : ILogger
        {
        }

        public static ILogger RootLogger { get; } = new Logger();
    }
}
