/*
 * Drives the AlignMgr singleton on its worker thread and records what CalibrationManager's events
 * report. Each alignment method used here blocks on mGate first. RunToTheEnd starts the run,
 * subscribes to ThreadUtil's static WorkerDone event, runs any action that must happen mid-run,
 * then opens the gate and waits for the worker to end. Exec points the singleton's report
 * delegates at the manager's handlers, so the constructor's subscriptions collect statuses,
 * progress, the final status and any exception into the test's fields. Because the singleton
 * outlives each test, every test sets the delegates it needs again.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Agilent.ModularInstruments.PXIeRf.Cal;
using Agilent.PXIeRf.Common;
using Agilent.PXIeRf.Example;
using Xunit;

namespace Agilent.PXIeRf.Tests
{
    // AlignMgr is a singleton and ThreadUtil's events are static: these tests run one at a time in this class,
    // and each waits until the worker thread has finished with the singleton before it returns.
    public class AlignmentTests
    {
        /// <summary>
        /// Bounds every wait on the gate and on the worker's end, so a hung alignment fails its
        /// test after 30 seconds instead of blocking the whole run.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);

        // Held by each alignment until the test has subscribed to the end of the worker thread.
        private readonly ManualResetEvent mGate = new ManualResetEvent(false);
        private readonly CalibrationManager mManager = new CalibrationManager();
        private readonly List<string> mStatus = new List<string>();
        private readonly List<int> mProgress = new List<int>();
        /// <summary>
        /// Starts as NotRunning, so a test whose alignment never raises AlignmentCompleted fails
        /// its status check.
        /// </summary>
        private AlignDoneStatusEnum mDone = AlignDoneStatusEnum.NotRunning;
        /// <summary>
        /// Stays null unless AlignmentException is raised; the success test asserts exactly that.
        /// </summary>
        private AlignExceptionStatusEventArgs mException;

        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own manager, empty
        /// lists and a closed gate.
        /// </summary>
        public AlignmentTests()
        {
            mManager.AlignmentStatus += (s, e) => mStatus.Add(e.StatusMessage);
            mManager.AlignmentProgress += (s, e) => mProgress.Add(e.ProgressPercentage);
            mManager.AlignmentCompleted += (s, e) => mDone = e.Status;
            mManager.AlignmentException += (s, e) => mException = e;
        }

        /// <summary>
        /// The alignment is started before the handler is added, but it cannot end first: the
        /// methods used here wait on mGate, which opens only after the subscription and after
        /// whileRunning has run. This makes whileRunning act while the worker is certainly mid-run.
        /// </summary>
        private void RunToTheEnd(Action start, Action whileRunning = null)
        {
            var finished = new ManualResetEvent(false);
            // Runs on the worker thread; it only signals the waiting test thread.
            ThreadUtil.WorkerDoneEventHandler onFinished = status => finished.Set();
            start();
            // Subscribed after AlignMgr's own handler, so it runs once AlignMgr has reported and cleaned up.
            ThreadUtil.WorkerDone += onFinished;
            try
            {
                whileRunning?.Invoke();
                mGate.Set();
                // If the wait times out the assert throws, and the finally block still removes the
                // handler.
                Assert.True(finished.WaitOne(Timeout), "The alignment did not finish.");
            }
            finally
            {
                // WorkerDone is static, so a handler left behind would stay subscribed into later
                // tests.
                ThreadUtil.WorkerDone -= onFinished;
            }
        }

        /// <summary>
        /// Routes the singleton's four report delegates to the manager's On... methods, which raise
        /// the events subscribed in the constructor. Assigning all four each time replaces whatever
        /// an earlier test left on the shared instance.
        /// </summary>
        private AlignMgr Exec(AlignMgr.AlignmentMethodDelegate method)
        {
            var exec = AlignMgr.GetAlignMgrInstance;
            exec.ReportStatusMethod = mManager.OnAlignmentStatus;
            exec.ReportProgressMethod = mManager.OnAlignmentProgress;
            exec.ReportAlignmentDoneMethod = mManager.OnAlignmentCompleted;
            exec.ReportAlignmentExceptionMethod = mManager.OnAlignmentException;
            exec.AlignmentMethod = method;
            return exec;
        }

        [Fact]
        public void RunAlignmentThroughTheModuleReportsAndStoresTheCorrections()
        {
            var module = new ExampleModule();
            // The module's alignment calls this measurement, so blocking here on mGate is what
            // holds this run until RunToTheEnd opens the gate. It returns the expected value minus
            // the frequency in GHz.
            mManager.PowerMeasMethod = (frequency, expected, precision) =>
            {
                mGate.WaitOne(Timeout);
                return expected - frequency / 1e9;
            };

            RunToTheEnd(() => mManager.RunAlignment(module, (int)RfOutputAlignmentSetups.PowerMeterOnly));

            Assert.Equal(AlignDoneStatusEnum.Complete, mDone);
            // The module's run reports four statuses and progress in quarter steps, ending at 100.
            Assert.Equal(4, mStatus.Count);
            Assert.Equal(new[] { 25, 50, 75, 100 }, mProgress);
            Assert.Null(mException);
            // After a run the stored output power model is marked as aligned data and selected.
            var cal = module.Calibration.OutputPower;
            Assert.Equal(new[] { 1.0, 2.0, 3.0, 4.0 }, cal.Corrections);
            Assert.Equal(CalDataSources.Align, cal.DataSource);
            Assert.True(cal.Selected);
        }

        [Fact]
        public void AlignmentThatThrowsEndsWithTheExceptionEventAndError()
        {
            // Throws after the gate opens; the run must end with status Error, and the exception
            // event must carry both the message and the original exception object.
            var exec = Exec((e, resources, options, args) =>
            {
                mGate.WaitOne(Timeout);
                throw new InvalidOperationException("Power meter not connected.");
            });

            RunToTheEnd(exec.StartAlignment);

            Assert.Equal(AlignDoneStatusEnum.Error, mDone);
            Assert.Equal("Power meter not connected.", mException.Message);
            Assert.IsType<InvalidOperationException>(mException.Exception);
        }

        [Fact]
        public void CancelledAlignmentEndsWithCancel()
        {
            var module = new ExampleModule();
            // CancelAlignment is passed as whileRunning, so it runs while this method waits on the
            // gate; once released, the method sees CancellationPending and sets the Cancel status
            // itself. The one status it reports must reach the manager.
            var exec = Exec((e, resources, options, args) =>
            {
                mGate.WaitOne(Timeout);
                e.ReportStatus("Measuring");
                if (e.CancellationPending)
                    args.Status = AlignDoneStatusEnum.Cancel;
            });
            exec.AlignmentResources = new object[] { module.Calibration.OutputPower };

            RunToTheEnd(exec.StartAlignment, mManager.CancelAlignment);

            Assert.Equal(AlignDoneStatusEnum.Cancel, mDone);
            Assert.Equal(new[] { "Measuring" }, mStatus);
        }

        [Fact]
        public void SecondStartWhileRunningIsRefused()
        {
            // This method only waits, so the second StartAlignment happens while the first run is
            // still active. The refused start must leave the first run to finish as Complete.
            var exec = Exec((e, resources, options, args) => mGate.WaitOne(Timeout));

            RunToTheEnd(exec.StartAlignment, () =>
                Assert.Equal("An alignment method is already running.", Assert.Throws<Exception>(() => exec.StartAlignment()).Message));

            Assert.Equal(AlignDoneStatusEnum.Complete, mDone);
        }

        [Fact]
        public void StartWithoutAnAlignmentMethodIsRefused()
        {
            // With no method set, StartAlignment throws at once, so this test needs no gate or
            // wait.
            var exec = Exec(null);

            Assert.Equal("An alignment method must be set: Property AlignmentMethod.", Assert.Throws<Exception>(() => exec.StartAlignment()).Message);
        }

        [Fact]
        public void ReportAlignmentResultsHandsThemOn()
        {
            object[] reported = null;
            var exec = AlignMgr.GetAlignMgrInstance;
            // ReportAlignmentResults hands its arguments on as one object array, in order.
            exec.ReportAlignmentResultsMethod = results => reported = results;
            try
            {
                exec.ReportAlignmentResults(1.5, "dB");
            }
            finally
            {
                // Reset in finally because the instance is shared with every later test.
                exec.ReportAlignmentResultsMethod = null;
            }

            Assert.Equal(new object[] { 1.5, "dB" }, reported);
        }
    }
}
