using Agilent.ModularInstruments.PXIeRf.Cal;
using Keysight.ModularInstruments.Core.Breckenridge.Module;
using System;

namespace Agilent.PXIeRf.Common
{
    public class CalibrationManager
    {
        #region Events
        /// <summary>
        /// One lock is shared by all four events. Each raiser copies the delegate under the lock
        /// and invokes it outside the lock, so another thread removing the last handler cannot turn
        /// the call into a null invocation.
        /// </summary>
        private readonly object eventLock = new object();

        #region Alignment Completed
        /// <summary>Event is raised when alignment is completed either by successful alignment, cancellation or exception</summary>
        public event EventHandler<AlignDoneStatusEventArgs> AlignmentCompleted;
        /// <summary>
        /// Method raise AlignmentCompleted event with required arguments.
        /// </summary>
        /// <param name="sender">Object of caller</param>
        /// <param name="e">Contains progress and status information</param>
        public void OnAlignmentCompleted(object sender, AlignDoneStatusEventArgs e)
        {
            EventHandler<AlignDoneStatusEventArgs> handler;
            lock (eventLock)
            {
                handler = AlignmentCompleted;
            }
            if (handler != null)
                handler(this, e);
        }
        #endregion

        #region Status Event
        /// <summary>Event is raised when alignment manager has a status update</summary>
        public event EventHandler<StatusEventArgs> AlignmentStatus;

        /// <summary>
        /// Method raise StatusEvent event with required arguments.
        /// </summary>
        /// <param name="sender">Object of caller</param>
        /// <param name="status">Contains status information</param>
        public void OnAlignmentStatus(object sender, object status)
        {
            EventHandler<StatusEventArgs> handler;
            lock (eventLock)
            {
                handler = AlignmentStatus;
            }

            if (handler != null)
                handler(this, (StatusEventArgs)status);
        }
        #endregion

        #region Progress Event
        /// <summary>Event is raised when alignment manager has a progress update</summary>
        public event EventHandler<ProgressEventArgs> AlignmentProgress;
        /// <summary>
        /// Method raise ProgressUpdate event with required arguments.
        /// </summary>
        /// <param name="sender">Object of caller</param>
        /// <param name="e">Contains progress information</param>
        public void OnAlignmentProgress(object sender, ProgressEventArgs e)
        {
            EventHandler<ProgressEventArgs> handler;
            lock (eventLock)
            {
                handler = AlignmentProgress;
            }

            if (handler != null)
                handler(this, e);
        }
        #endregion

        #region Exception Event
        /// <summary>Event is raised when alignment has exception</summary>
        public event EventHandler<AlignExceptionStatusEventArgs> AlignmentException;
        /// <summary>
        /// Method raise AlignmentExceptionOccured event with required arguments.
        /// </summary>
        /// <param name="sender">Object of caller</param>
        /// <param name="e">Contains progress and status information</param>
        public void OnAlignmentException(object sender, AlignExceptionStatusEventArgs e)
        {
            EventHandler<AlignExceptionStatusEventArgs> handler;
            lock (eventLock)
            {
                handler = AlignmentException;
            }
            if (handler != null)
                handler(this, e);
        }
        #endregion

        #endregion
        public void RunAlignment(CommonModule module, int setup)
        {
            // A null module is ignored: nothing runs and no event is raised.
            if (module != null)
                module.RunAlignment(this, setup);
        }

        public void CancelAlignment()
        {
            // Cancels through the static BaseCal.AlignMgr rather than anything held by this
            // instance; does nothing when it is null.
            if (BaseCal.AlignMgr != null)
                BaseCal.AlignMgr.CancelAlignment();
        }

        public PowerMeasDelegate PowerMeasMethod{ get; set; }

        public RcvrPowerMeasDelegate RcvrPowerMeasMethod { get; set; }

        public IQCaptureMeasDelegate IQCaptureMethod { get; set; }

        public CommonModule ResourceSynthesizer { get; set; }

        public CommonModule ResourceRfOutput { get; set; }

        public CommonModule ResourceReference { get; set; }

        public CommonModule ResourceModulator { get; set; }

        public CommonModule ResourceDownConverter { get; set; }

        public CommonModule ResourceDigitizer { get; set; }

        /// <summary>
        /// Source and receiver are typed as object, unlike the CommonModule resources above, so
        /// callers must cast them.
        /// </summary>
        public object ResourceRfSource { get; set; }

        public object ResourceRfReceiver { get; set; }
    }
}
