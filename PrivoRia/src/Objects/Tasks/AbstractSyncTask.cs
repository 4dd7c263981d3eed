/*
 * Layers a second status, SyncTaskStatus, over the base task lifecycle and turns its changes into
 * events. When the base status becomes Running or Stopped, the OnTaskStatusChange override moves
 * Initialized to Working, and Working to Ready or Failed. Each change runs a before phase that
 * raises BeforeStart or BeforeComplete, then writes the field, then runs an after phase that
 * raises Initialized, Started, Completed or Failed. A handler that throws in either phase asks
 * TaskManager to stop the task and forces the status to Failed through the same property, so the
 * Failed event is raised too.
 */
using System;

namespace PrivoRia.Objects.Tasks {
    /// <summary>
    /// Contains a thread which can be started and stopped.  
    /// A thread is just a set of commands that's executed from beginning to end.  Also see AbstractWaitTimeTask
    /// </summary>
    internal abstract class AbstractSyncTask : AbstractTask {
        private static readonly TracerX.Logger Log = TracerX.Logger.GetLogger("AbstractSyncTask");
        /// <summary>
        /// Every sync task is Background priority, so TaskManager queues it for timed background
        /// batches rather than running it at once as it does Async tasks.
        /// </summary>
        public AbstractSyncTask(string name)
            : base(name, TaskPriority.Background) { }

        #region Public Methods

        public override string ToString()
        {
            // The format indexes do not follow argument order: {5} is TaskStatus and {2} is
            // SyncTaskStatus.
            return String.Format("SyncTask {{ Id={0} Name={1} TaskStatus={5} SyncTaskStatus={2} Priority={3} Result={4} }}", Id, Name, SyncTaskStatus, TaskPriority, TaskResult, TaskStatus);
        }

        /// <summary>
        /// True when it's done the background task and is waiting to be started in the foreground.
        /// </summary>
        public bool IsReady
        {
            // Within this class, Ready is reached only from Working, when the base task stops with
            // a Succeded result.
            get { return SyncTaskStatus == SyncTaskStatus.Ready; }
        }

        #endregion
        #region Properties

        private SyncTaskStatus syncTaskStatus;
        /// <summary>
        /// The Status of this sync task.
        /// </summary>
        public SyncTaskStatus SyncTaskStatus
        {
            get { return syncTaskStatus; }
            // Equal values are filtered here, so assigning the current status raises no events.
            // This also stops the Failed assignments in the catch blocks from recursing once the
            // status is already Failed.
            protected set
            {
                if (value != syncTaskStatus)
                    OnSyncTaskStatusChange(value);
            }
        }

        #endregion
        #region Sync task events

        public event EventHandler<EventArgs> Initialized;
        public event EventHandler<EventArgs> BeforeStart;
        public event EventHandler<EventArgs> Started;
        public event EventHandler<EventArgs> BeforeComplete;
        public event EventHandler<EventArgs> Completed;
        public event EventHandler<EventArgs> Failed;

        /// <summary>
        /// Each raiser invokes its handlers synchronously on the thread that changed the status.
        /// Their exceptions propagate to OnSyncTaskStatusBeforeChange or OnSyncTaskStatusChanged,
        /// which catch them.
        /// </summary>
        protected virtual void OnInitialized()
        {
            if (Initialized != null)
                Initialized(this, EventArgs.Empty);
        }

        protected virtual void OnBeforeStart()
        {
            if (BeforeStart != null)
                BeforeStart(this, EventArgs.Empty);
        }
        protected virtual void OnStarted()
        {
            if (Started != null)
                Started(this, EventArgs.Empty);
        }
        protected virtual void OnBeforeComplete()
        {
            if (BeforeComplete != null)
                BeforeComplete(this, EventArgs.Empty);
        }
        protected virtual void OnCompleted()
        {
            if (Completed != null)
                Completed(this, EventArgs.Empty);
        }
        protected virtual void OnFailed()
        {
            if (Failed != null)
                Failed(this, EventArgs.Empty);
        }

        #endregion

        /// <summary>
        /// Maps only when the base transition reports success, so a vetoed or failed base change
        /// leaves SyncTaskStatus alone. Running moves Initialized to Working, and Stopped moves
        /// Working to Ready or Failed according to TaskResult. Other combinations, such as Paused,
        /// change nothing.
        /// </summary>
        protected override bool OnTaskStatusChange(TaskStatus newTaskStatus)
        {
            if (base.OnTaskStatusChange(newTaskStatus))
            {
                switch (this.TaskStatus)
                {
                    case TaskStatus.Running:
                        if (SyncTaskStatus == SyncTaskStatus.Initialized)
                            SyncTaskStatus = SyncTaskStatus.Working;
                        break;
                    case TaskStatus.Stopped:
                        switch (this.TaskResult)
                        {
                            case TaskResult.Succeded:
                                if (SyncTaskStatus == SyncTaskStatus.Working)
                                    SyncTaskStatus = SyncTaskStatus.Ready;
                                break;
                            case TaskResult.Failed:
                                if (SyncTaskStatus == SyncTaskStatus.Working)
                                    SyncTaskStatus = SyncTaskStatus.Failed;
                                break;
                        }
                        break;
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// The steps run in a fixed order: the before phase may veto, the field is written, and
        /// then the after phase raises its event. The last comparison catches a handler that
        /// changed the status again during the after phase.
        /// </summary>
        private bool OnSyncTaskStatusChange(SyncTaskStatus newSyncTaskStatusStatus)
        {
            bool ret = false;
            using (Log.DebugCall())
            {
                if (syncTaskStatus == newSyncTaskStatusStatus)
                    return true;

                Log.DebugFormat("NewSyncTaskStatus = {0}, Task = {1}", newSyncTaskStatusStatus, this);

                ret = OnSyncTaskStatusBeforeChange(newSyncTaskStatusStatus);
                if (ret)
                {
                    syncTaskStatus = newSyncTaskStatusStatus;
                    if (OnSyncTaskStatusChanged())
                    {
                        if (this.SyncTaskStatus == newSyncTaskStatusStatus)
                            return true;
                        else
                        {
                            Log.WarnFormat("TaskStatus is {0}. {1} is expected", this.TaskStatus, newSyncTaskStatusStatus);
                        }
                    }
                }
            }
            return ret;
        }
        /// <summary>
        /// Only Working and Ready have before-events; Initialized and Failed pass straight through.
        /// A false result stops the caller from writing the requested status.
        /// </summary>
        private bool OnSyncTaskStatusBeforeChange(SyncTaskStatus newSyncTaskStatusStatus)
        {
            bool ret = false;
            using (Log.DebugCall())
            {
                Log.DebugFormat("NewSyncTaskStatus = {0}, Task = {1}", newSyncTaskStatusStatus, this);
                try
                {
                    switch (newSyncTaskStatusStatus)
                    {
                        case SyncTaskStatus.Working:
                            OnBeforeStart();
                            break;
                        case SyncTaskStatus.Ready:
                            OnBeforeComplete();
                            break;
                        default:
                            break;
                    }
                    ret = true;
                }
                catch (Exception ex)
                {
                    ErrorMessage = "AbstractSyncTask. Internal exception";
                    Log.WarnFormat("Exception calling TaskStatusBeforeChange:\n{0}", ex);
                    OnError(ex);
                    // OnStopTask only raises TaskManager's TaskStop event with this task's Id. It
                    // does not change the base TaskStatus itself.
                    TaskManager.Instance.OnStopTask(this);
                    // This is a nested change: the before phase has nothing to raise for Failed
                    // and the after phase raises Failed, so the field is already Failed when this
                    // method returns false.
                    SyncTaskStatus = SyncTaskStatus.Failed;
                    ret = false;
                }
            }
            return ret;
        }
        /// <summary>
        /// Switches on the field just written rather than on a parameter, so the event matches the
        /// status actually stored.
        /// </summary>
        private bool OnSyncTaskStatusChanged()
        {
            bool ret = false;
            using (Log.DebugCall())
            {
                Log.DebugFormat("Task = {0}", this);
                try
                {
                    switch (this.SyncTaskStatus)
                    {
                        case SyncTaskStatus.Initialized:
                            OnInitialized();
                            break;
                        case SyncTaskStatus.Working:
                            OnStarted();
                            break;
                        case SyncTaskStatus.Ready:
                            OnCompleted();
                            break;
                        case SyncTaskStatus.Failed:
                            OnFailed();
                            break;
                    }
                    ret = true;
                }
                catch (Exception ex)
                {
                    ErrorMessage = "AbstractSyncTask. Internal exception";
                    Log.WarnFormat("Exception calling TaskStatusChanged:\n{0}", ex);
                    OnError(ex);
                    TaskManager.Instance.OnStopTask(this);
                    // If a Failed handler threw, the status is already Failed and the setter
                    // ignores this assignment, so the recursion stops after one level.
                    SyncTaskStatus = SyncTaskStatus.Failed;
                    ret = false;
                }
            }
            return ret;
        }
    }
}
