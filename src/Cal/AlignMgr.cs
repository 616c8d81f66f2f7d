using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Reflection;
using Common = Agilent.PXIeRf.Common;

namespace Agilent.ModularInstruments.PXIeRf.Cal
{
    /// <summary>
    /// Singleton class for managing alignments.
    /// </summary>
    /// <remarks>
    /// This class facilitates external and internal alignments and supports a provider/consumer model,
    /// where the alignment is the provider and the UI is the consumer.  This class does not reference
    /// any UI framework per se; the UI-specific access methods are generic delegates.
    /// The alignment is running when the singleton class, AlignMgr.GetAlignMgrInstance gets a call to StartAlignment().
    /// The alignment method is then executed.  In the alignment method, a call to ReportStatus(); ReportProgress()
    /// or ReportMeasurement will result in the corresponding event handler; ProgressChanged, StatusChanged, etc.
    /// The provider side subscribes to the event handler to provide status updates, etc. to the consumer.
    /// From the application side, the calling side, only has to set the proper Events handlers to manage
    /// the status, progress, completion, etc. of the alignment.
    /// </remarks>
    [System.Reflection.ObfuscationAttribute(Exclude=true, ApplyToMembers=false)]
    public class AlignMgr
    {
        public delegate void RunAlignmentDelegate(object sender, AlignDoneStatusEventArgs e);
        public delegate void AlignmentResultsDelegate(object[] results);
        public delegate void GraphBoxDelegate(Object parameter);
        public delegate void DataTabDelegate(Object parameter);

        /// <summary>
        ///  Alignment method prototype declaration.  This delegate must implemented as an public
        ///  method in the PNA FW assembly.  This method should be static, but it can be an instance member
        ///  also, if you need access to multiple CalsSets (resources).
        /// </summary>
        /// <param name="exec"></param>
        ///  The AlignMgr
        /// <param name="resources">
        ///  The resource array allows for more than one CalSet to be involved in the alignment.
        ///  For example, an AttenLinearityAlignment might need the UPC and MDS calsets
        ///  </param>
        /// <param name="options">
        ///  Alignment options that will be processed by the alignment code.
        ///  </param>
        /// <param name="e">
        ///  This argument provides the caller with the alignment status when the alignment
        ///  thread completes ie. AlignDoneStatusMethod.
        /// </param>
        public delegate void AlignmentMethodDelegate(AlignMgr exec, object[] resources, Common.AlignmentOptionsBase options,
                                                        AlignDoneStatusEventArgs e);

        /// <summary>
        ///  Alignment method prototype declaration.  This delegate must implemented as an public
        ///  method in the PNA FW assembly.  This method should be static, but it can be an instance member
        ///  also, if you need access to multiple CalsSets (resources).
        /// </summary>
        /// <param name="exec"></param>
        /// <param name="resources">The resource array allows for more than one CalSet to be involved in the alignment.
        ///    For example, an AttenLinearityAlignment might need the UPC and MDS calsets</param>
        /// <param name="options">Alignment options that will be processed by the alignment code.</param>
        /// <param name="e">This argument provides the caller with the alignment status when the alignment
        ///    thread completes ie. AlignDoneStatusMethod.</param>
        public AlignmentMethodDelegate AlignmentMethod { get; set; }

        /// <summary>
        /// The argument containing the list of CalSets that are touched by the current alignment method 
        /// </summary>
        public object[] AlignmentResources { get; set; }

        /// <summary>
        /// Alignment options contains the channel/partition number of the alignment, as well as the type of alignment: Machine, Emulated, etc.
        /// </summary>
        public Common.AlignmentOptionsBase AlignmentOptions { get; set; }

        /// <summary>
        ///  Each module type will be use a power measurement function as to the mode
        ///  that is used to measure output power: IQ, LO, External, etc.
        ///  </summary>
        public PowerMeasDelegate PowerMeasMethod { get; set; }

        /// <summary>
        ///  Each module type will document an appropriate power measurement function as to the mode
        ///  that is used to measure input power.
        ///  </summary>
        public RcvrPowerMeasDelegate RcvrPowerMeasMethod { get; set; }

        /// <summary>
        ///  Module types that contain an input will document an IQ Capture method.
        /// </summary>
        public IQCaptureMeasDelegate IQCaptureMeasMethod { get; set; }

        public MaxSampleRateDelegate MaxSampleRateMethod { get; set; }

        /// <summary>
        /// Set these before StartAlignment. ReportProgress and ReportStatus call the properties
        /// directly, and StartAlignment also subscribes them to the matching events. Keep them
        /// unchanged while an alignment runs, because the handlers are unsubscribed by their
        /// current values at completion.
        /// </summary>
        public ProgressChangedEventHandler ReportProgressMethod { get; set; }

        public StatusChangedEventHandler ReportStatusMethod { get; set; }

        public AlignmentCancelledDelegateHandler ReportAlignmentCancelledMethod { get; set; }

        public AlignmentDoneEventHandler ReportAlignmentDoneMethod { get; set; }

        public AlignmentExceptionEventHandler ReportAlignmentExceptionMethod { get; set; }

        /// <summary>
        /// Use CancellationPending to poll for the cancellation pending action.
        /// UI clients call CancelAlignment to set this property.
        /// </summary>
        public bool CancellationPending { get; private set; }

        /// <summary>
        /// Receives the array passed to ReportAlignmentResults unchanged. A call with no arguments
        /// passes an empty array.
        /// </summary>
        public AlignmentResultsDelegate ReportAlignmentResultsMethod { get; set; }

        public object GraphBox { get; set; }

        public GraphBoxDelegate GraphBoxSetupMethod { get; set; }

        public GraphBoxDelegate GraphBoxAddSeriesMethod  { get; set; }

        public GraphBoxDelegate GraphBoxRenderMethod { get; set; }

        public object DataTab { get; set; }

        public DataTabDelegate DataTabUpdateMethod { get; set; }

        #region Protected methods

        private bool m_bAlignmentRunning;

        // Exception security
        private Exception m_WorkerException;

        /// <summary>
        /// Done alignment status variable.
        /// Use this set the connection between Alignment Worker Exit Status, and AlignDoneStatus :: AlignDoneStatusMethod.
        /// Alignment method set s this status correctly after WorkerThreadCompletion.
        /// </summary>
        private AlignDoneStatusEventArgs m_DoneStatusEventArgs;

        #endregion

        #region Runtime properties

        #endregion

        #region Singleton interface

        /// <summary>
        /// Created the first time GetAlignMgrInstance is read, and shared by every caller,
        /// including BaseCal. Alignment state therefore belongs to one instance, so only one
        /// alignment runs at a time.
        /// </summary>
        private static AlignMgr mInstance;
        private AlignMgr()
        {
        }

        public static AlignMgr GetAlignMgrInstance
        {
            get
            {
                if (mInstance == null)
                {
                    mInstance = new AlignMgr();
                }
                return mInstance;
            }
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Runs AlignmentMethod through ThreadUtil.RunWorker with this manager, AlignmentResources,
        /// AlignmentOptions and a fresh done-status object. Throws if AlignmentMethod is null or an
        /// alignment is already running.
        /// </summary>
        public void StartAlignment()
        {
            // Cleared on every call, before the checks below, so a new run never starts with an
            // earlier cancel request.
            CancellationPending = false;

            if (AlignmentMethod != null)
            {
                if (!m_bAlignmentRunning)
                {
                    // Set before any wiring so that a second StartAlignment call throws. Only
                    // AlignmentWorkerDoneMethod clears it.
                    m_bAlignmentRunning = true;

                    // Clears an exception left from the previous run, which AlignmentDoneMethod
                    // would otherwise report as an Error.
                    m_WorkerException = null;

                    if (ReportStatusMethod != null)
                    {
                        this.StatusChanged += ReportStatusMethod;
                    }
                    if (ReportProgressMethod != null)
                    {
                        this.ProgressChanged += ReportProgressMethod;
                    }
                    if (ReportAlignmentCancelledMethod != null)
                    {
                        this.AlignmentCancelled += ReportAlignmentCancelledMethod;
                    }
                    if (ReportAlignmentExceptionMethod != null)
                    {
                        this.AlignmentException += ReportAlignmentExceptionMethod;
                    }
                    if (ReportAlignmentDoneMethod != null)
                    {
                        this.AlignmentDone += ReportAlignmentDoneMethod;
                    }

                    // Both handlers are attached before RunWorker so a worker that finishes or
                    // fails at once is still seen. Removing them later with new delegate instances
                    // works because delegates compare equal by target and method.
                    ThreadUtil.WorkerDone += new ThreadUtil.WorkerDoneEventHandler(AlignmentWorkerDoneMethod);
                    ThreadUtil.WorkerException += new ThreadUtil.WorkerExceptionEventHandler(AlignmentWorkerExceptionMethod);

                    AlignDoneStatusEnum dsEnum = AlignDoneStatusEnum.NotRunning;

                    // The alignment method receives this same object and may set Status on it, for
                    // example to Cancel. AlignmentDoneMethod reads it and passes the same object
                    // to AlignmentDone.
                    m_DoneStatusEventArgs = new AlignDoneStatusEventArgs(dsEnum);

                    ThreadUtil.RunWorker(AlignmentMethod,
                                            new object[] { this,
                                                            AlignmentResources,
                                                            AlignmentOptions,
                                                            m_DoneStatusEventArgs });

                }
                else
                {
                    throw new System.Exception("An alignment method is already running.");
                }
            }
            else
            {
                m_bAlignmentRunning = false;
                throw new System.Exception("An alignment method must be set: Property AlignmentMethod.");
            }
        }

        /// <summary>
        /// Cancel the currently running alignment
        /// </summary>
        public void CancelAlignment()
        {
            // Only requests cancellation. The alignment method has to poll CancellationPending and
            // set its done status to Cancel itself. Calls while no alignment runs are ignored.
            if (m_bAlignmentRunning)
            {
                this.CancellationPending = true;
            }
        }

        /// <summary>
        /// Provider/Consumer model implementation event and methods.
        /// This is the provider side: Use this method to invoke the event for status to the UI/consumer.
        /// </summary>
        /// <remarks>
        /// For each status entered, the UI will receive an event, which it can choose to process.
        /// </remarks>
        /// <param name="status"></param>
        public void ReportStatus(string status)
        {
            // Invokes the property directly rather than the StatusChanged event, so the handler
            // runs on whichever thread calls ReportStatus. With no handler set, the status is
            // dropped.
            if (ReportStatusMethod != null)
            {
                StatusEventArgs args = new StatusEventArgs(status);
                ReportStatusMethod(this, args);
            }
        }

        /// <summary>
        /// Provider/Consumer model implementation event and methods.
        /// This is the provider side: Use this method to invoke the event for progress to the UI/consumer.
        /// </summary>
        /// <remarks>
        /// For each progress update entered, the UI will receive an event, which it can choose to process.
        /// </remarks>
        /// <param name="percentProgress"></param>
        public void ReportProgress(int percentProgress)
        {
            // Works like ReportStatus. The value is passed through without any range check.
            if (ReportProgressMethod != null)
            {
                ProgressEventArgs args = new ProgressEventArgs(percentProgress);
                ReportProgressMethod(this, args);
            }
        }


        public void SetupGraphBox(Object parameter)
        {
            // Does nothing unless both the delegate and GraphBox are set, in which case it throws
            // NotSupportedException. The three methods below follow the same rule with their own
            // delegate and target.
            if (null != GraphBoxSetupMethod && null != GraphBox)
            {
                throw new NotSupportedException("GraphBox is not supported");
            }                        
        }
        public void AddSeriesToGraphBox(Object parameter)
        {
            if (null != GraphBoxAddSeriesMethod && null != GraphBox)
            {
                throw new NotSupportedException("GraphBox is not supported");
            }                        
        }

        public void RenderGraphics(Object parameter)
        {
            if (null != GraphBoxRenderMethod && null != GraphBox)
            {
                throw new NotSupportedException("GraphBox is not supported");
            }                        
        }

        public void UpdateDataTab(string[] rowStrings)
        {
            if (null != DataTabUpdateMethod && null != DataTab)
            {
                throw new NotSupportedException("GraphBox is not supported");
            }            
        }

        public void ReportAlignmentResults(params object[] results)
        {
            //Pass the results to PNA FW
            if (this.ReportAlignmentResultsMethod != null)
            {
                this.ReportAlignmentResultsMethod(results);
            }

        }

        #endregion

        #region Alignment Done - Event Review

        /// <summary>
        /// Final step before providing alignment done, status to the ReportAlignmentDoneMethod.
        /// </summary>
        private void AlignmentDoneMethod()
        {
            bool bCanceled = false;
            bool bException = false;

            // Only the alignment method sets Cancel, through the shared status object.
            if (m_DoneStatusEventArgs.Status == AlignDoneStatusEnum.Cancel)
            {
                bCanceled = true;
                if (this.AlignmentCancelled != null)
                {
                    this.AlignmentCancelled(this, new EventArgs());
                }
            }
            // An exception overrides a cancel: Status becomes Error even after AlignmentCancelled
            // has been raised.
            if (m_WorkerException != null)
            {
                bException = true;
                m_DoneStatusEventArgs.Status = AlignDoneStatusEnum.Error;

                //Exception is not going to provide a cancel

                if (this.AlignmentException != null)
                {
                    // The stored exception is expected to wrap the alignment's own exception. Its
                    // inner exception supplies both the message and the reported exception.
                    AlignExceptionStatusEventArgs ex = new AlignExceptionStatusEventArgs(
                                                            m_WorkerException.InnerException.Message,
                                                            m_WorkerException.InnerException);

                    this.AlignmentException(this, ex);
                }

            }

            // Complete is assigned only when there was neither a cancel nor an exception,
            // replacing whatever other status the alignment method left.
            if ((bCanceled == false) && (bException == false))
            {
                m_DoneStatusEventArgs.Status = AlignDoneStatusEnum.Complete;
            }

            //UI also may have it's own alignment done event method
            if (this.AlignmentDone != null)
            {
                // Raised before the handlers are removed below, so the consumer's done handler
                // still receives it.
                this.AlignmentDone(this, m_DoneStatusEventArgs);
            }

            //Remove event handlers
            ThreadUtil.WorkerDone -= new ThreadUtil.WorkerDoneEventHandler(AlignmentWorkerDoneMethod);

            if (ReportStatusMethod != null)
            {
                this.StatusChanged -= ReportStatusMethod;
            }
            if (ReportProgressMethod != null)
            {
                this.ProgressChanged -= ReportProgressMethod;
            }
            if (ReportAlignmentCancelledMethod != null)
            {
                this.AlignmentCancelled -= ReportAlignmentCancelledMethod;
            }
            if (ReportAlignmentExceptionMethod != null)
            {
                this.AlignmentException -= ReportAlignmentExceptionMethod;
            }
            if (ReportAlignmentDoneMethod != null)
            {
                this.AlignmentDone -= ReportAlignmentDoneMethod;
            }
        }

        #endregion

        #region External Handler to the alignment manager

        #region Provider Events and delegates

        /// <summary>
        /// Defines a status event (occurs when any status message is entered) where
        /// the data in the event is a string containing the particular status.
        /// </summary>
        public event ProgressChangedEventHandler ProgressChanged;
        public event StatusChangedEventHandler StatusChanged;
        public event AlignmentCancelledDelegateHandler AlignmentCancelled;
        public event AlignmentDoneEventHandler AlignmentDone;
        public event AlignmentExceptionEventHandler AlignmentException;

        #endregion

        /// <summary>
        /// Alignment Worker Thread complete event handler.
        /// This event responds to the Worker Thread Done Event.
        /// </summary>
        /// <param name="exitStatus"></param>
        private void AlignmentWorkerDoneMethod(ThreadUtil.WorkerThreadCompletionStatus exitStatus)
        {
            //reset alignment running flag,
            //unregister from the worker thread done event, as this instance has completed
            //determine if there was an exception, etc.

            m_bAlignmentRunning = false;

            //Remove event handlers
            ThreadUtil.WorkerDone -= new ThreadUtil.WorkerDoneEventHandler(AlignmentWorkerDoneMethod);
            // WorkerException is detached as well, so an exception raised after completion no
            // longer changes m_WorkerException.
            ThreadUtil.WorkerException -= new ThreadUtil.WorkerExceptionEventHandler(AlignmentWorkerExceptionMethod);

            //Call private methods
            AlignmentDoneMethod();
        }

        /// <summary>
        /// Alignment Worker Thread Exception event handler.
        /// </summary>
        /// <param name="ex"></param>
        private void AlignmentWorkerExceptionMethod(Exception ex)
        {
            //Store the exception in the member variable m_WorkerException
            m_WorkerException = ex;
        }

        #endregion
    };
}
