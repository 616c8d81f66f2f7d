/*
 * Runs a delegate asynchronously on a thread pool thread and reports the result through two static
 * events. RunWorker starts a wrapper delegate with BeginInvoke. The wrapper calls the target with
 * DynamicInvoke, records NormalExit or ExceptionExit, and raises WorkerException on failure. The
 * completion callback then calls EndInvoke, closes the wait handle and raises WorkerDone with the
 * recorded status. That status lives in one static field shared by every call.
 */
using System;

namespace Agilent.ModularInstruments.PXIeRf.Cal
{
    internal class ThreadUtil
    {
        // @cond INTERNAL_BREAKOUT
        internal delegate void WorkerDoneEventHandler(WorkerThreadCompletionStatus status);
        internal static event WorkerDoneEventHandler WorkerDone;

        // Delegate type for exceptions
        internal delegate void WorkerExceptionEventHandler(Exception ex);
        // Event required to communicate with caller
        internal static event WorkerExceptionEventHandler WorkerException;

        private delegate void DelegateWrapper(Delegate d, object[] args);
        private static DelegateWrapper wrapperInstance = new DelegateWrapper(InvokeWrappedDelegate);
        private static AsyncCallback wrapperDoneCallback = new AsyncCallback(WrapperDelegateDone);


        internal enum WorkerThreadCompletionStatus
        {
            NormalExit,
            ExceptionExit
        }

        private static WorkerThreadCompletionStatus mExitStatus =
            WorkerThreadCompletionStatus.NormalExit;

        internal static void RunWorker(Delegate d, params object[] args)
        {
            wrapperInstance.BeginInvoke(d, args,
                wrapperDoneCallback, null);
        }

        private static void InvokeWrappedDelegate(Delegate d, object[] args)
        {
            try
            {
                // Reset at the start of each run so an earlier failure does not carry into this
                // run's status.
                mExitStatus = WorkerThreadCompletionStatus.NormalExit;
                // DynamicInvoke wraps an exception thrown by the target in
                // TargetInvocationException, which is what WorkerException handlers receive.
                d.DynamicInvoke(args);
            }
            catch (Exception ex)
            {
                mExitStatus =
                    WorkerThreadCompletionStatus.ExceptionExit;

                // Synchronize with controlling thread
                if (WorkerException != null)
                {
                    OnWorkerException(ex);
                }
            }
        }

        private static void WrapperDelegateDone(IAsyncResult ar)
        {
            // EndInvoke completes the asynchronous call started by BeginInvoke in RunWorker.
            wrapperInstance.EndInvoke(ar);
            ar.AsyncWaitHandle.Close();
            // Handlers run on the worker's thread pool thread, not on the thread that called
            // RunWorker.
            OnWorkerDone(mExitStatus);
        }

        private static void OnWorkerDone(
            WorkerThreadCompletionStatus exitStatus)
        {
            if (WorkerDone != null)
            {
                WorkerDone(exitStatus);
            }
        }

        // Hook to raise exception event
        private static void OnWorkerException(Exception ex)
        {
            if (WorkerException != null)
            {
                WorkerException(ex);
            }
        }
        // @endcond
    }
}
