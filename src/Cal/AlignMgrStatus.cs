using System;
using System.Reflection;

namespace Agilent.ModularInstruments.PXIeRf.Cal
{
    /// <summary>
    /// Provides final alignment status data structure
    /// </summary>
    [System.Reflection.ObfuscationAttribute(Exclude = true, ApplyToMembers = false)]
    public class AlignDoneStatusEventArgs : EventArgs
    {
        /// <summary>
        /// Event handler data event args for the AlignDone event.
        /// </summary>
        /// <param name="status"></param>
        public AlignDoneStatusEventArgs(AlignDoneStatusEnum status, string errorMessage)
        {
            this.Status = status;
            this.Message = errorMessage;
        }
        public AlignDoneStatusEventArgs(AlignDoneStatusEnum status)
        {
            this.Status = status;
            // Empty rather than null when no message is given.
            this.Message = String.Empty;
        }

        /// <summary>
        /// Settable so the alignment method can record Cancel on the shared instance. AlignMgr
        /// replaces it with Error or Complete at the end.
        /// </summary>
        public AlignDoneStatusEnum Status { get; set; }

        public string Message { get; set; }
    }

    public class AlignExceptionStatusEventArgs : EventArgs
    {
        /// <summary>
        /// Event handler data event args for the AlignmentException event.
        /// </summary>
        /// <param name="exceptionMessage"></param>
        public AlignExceptionStatusEventArgs(string exceptionMessage)
        {
            // Null when only a message is known, so handlers must check it before use.
            this.Exception = null;
            this.Message = exceptionMessage;

        }
        public AlignExceptionStatusEventArgs(string exceptionMessage, Exception ex)
        {
            this.Exception = ex;
            this.Message = exceptionMessage;
        }

        /// <summary>
        /// With internal setters, code outside this assembly can only read these values.
        /// </summary>
        public Exception Exception { get; internal set; }
        public string Message { get; internal set; }
    }

    /// <summary>
    /// Provides method for the provider to delegate the progress percent.
    /// </summary>
    public class ProgressEventArgs : EventArgs
    {
        /// <summary>
        /// Event handler data event args for the Progress event.
        /// </summary>
        /// <param name="progressPercentage"></param>
        public ProgressEventArgs(int progressPercentage)
        {
            // Stored as given, with no clamp to 0–100.
            this.ProgressPercentage = progressPercentage;
        }

        /// <summary>
        /// The Progress value to communicate to the UI.
        /// </summary>
        public int ProgressPercentage { get; internal set; }
    }

    /// <summary>
    /// Provides method for the provider to delegate the status message.
    /// </summary>
    public class StatusEventArgs : EventArgs
    {
        /// <summary>
        /// Event handler data event args for the status event.
        /// </summary>
        /// <param name="msg"></param>
        public StatusEventArgs(String msg)
        {
            this.StatusMessage = msg;
        }
        /// <summary>
        /// The status message to communicate to the user interface.
        /// </summary>
        public String StatusMessage { get; internal set; }
    }
}
