/*
 * Base for units of work that TaskManager drives through the statuses NotStarted, Running, Paused
 * and Stopped, with a TaskResult recorded on stopping. Each instance subscribes to TaskManager's
 * TaskRun and TaskElevate events in its constructor and reacts only to signals that carry its own
 * Id. An untimed run loops DoWorkItem while CanRun holds. A timed run loops until the work, the
 * time slice, a cancel or new subtasks end it, and then pauses or stops. Every status change goes
 * through OnTaskStatusChange: TaskStatusBeforeChange handlers may veto, then the status is written
 * and TaskStatusChanged is raised.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace PrivoRia.Objects.Tasks {
    /// <summary>
    /// Contains a thread which can be started and stopped.
    /// </summary>
    internal abstract class AbstractTask : IDisposable {
        /// <summary>
        /// Timer thread of the current timed run. It sets IsTimeout when the slice elapses, then
        /// clears this field.
        /// </summary>
        private Thread timeoutThread;
        private static readonly TracerX.Logger Log = TracerX.Logger.GetLogger("AbstractTask");

        public object Tag;

        #region Unique Id

        /// <summary>
        /// Shared counter that gives each new instance the next Id, starting at 0. TaskManager
        /// registers tasks under this Id and matches its signals against it.
        /// </summary>
        private static int id = 0;

        #endregion
        #region Task Result

        /// <summary>
        /// The result of this task, whether it completed successfully or failed
        /// </summary>
        public TaskResult TaskResult { get; private set; }

        #endregion
        #region Error handling

        /// <summary>
        /// Raised by OnError with empty args; the exception itself is only logged, and only when a
        /// handler throws.
        /// </summary>
        public event EventHandler<EventArgs> Error;

        #endregion
        #region Task events

        public event EventHandler<TaskEventEventArgs> TaskProgress;
        /// <summary>
        /// Handlers receive the pending status and may set CancelTask to veto the change. A handler
        /// that throws stops the task as Failed.
        /// </summary>
        public event EventHandler<TaskBeforeEventEventArgs> TaskStatusBeforeChange;
        public event EventHandler<TaskEventEventArgs> TaskStatusChanged;
        /// <summary>
        /// TaskComplete and TaskFail are raised from OnTaskStopping once the result is stored. A
        /// stop with an Unknown result raises neither.
        /// </summary>
        public event EventHandler<TaskEventEventArgs> TaskComplete;
        public event EventHandler<TaskEventEventArgs> TaskFail;

        #endregion
        #region Properties

        public TaskPriority TaskPriority { get; private set; }
        public TaskStatus TaskStatus { get; private set; }

        /// <summary>
        /// when true, the task hasn't run yet.
        /// </summary>
        public bool IsFirstRun { get; private set; }

        /// <summary>
        /// The message displayed to the user if Error fires
        /// </summary>
        public string ErrorMessage { get; protected set; }

        /// <summary>
        /// The unique id assigned to this task by TaskManager.
        /// </summary>
        public int Id { get; private set; }

        /// <summary>
        /// A display name for this task.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Returns a formatted string for this task's attributes.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return String.Format("Task {{ Id={0} Name={1} Status={2} Priority={3} Result={4} IsDisposed={5} }}",
                    Id, Name, TaskStatus, TaskPriority, TaskResult, IsDisposed);
        }

        /// <summary>
        /// ItemsScannedCount.
        /// </summary>
        public virtual int ItemsDoneCount { get; protected set; }

        /// <summary>
        /// Number of items that need to be scanned.
        /// </summary>
        public virtual int ItemsToDoCount { get; protected set; }

        /// <summary>
        /// True when the task's worker thread is running with elevated privileges.
        /// </summary>
        public bool IsElevated { get; private set; }

        /// <summary>
        /// True when the timeout signal has been sent.
        /// </summary>
        private bool isTimeOut;
        /// <summary>
        /// Written by the timeout thread and read by the run loops between work items, so a slice
        /// ends only after the current DoWorkItem returns.
        /// </summary>
        protected bool IsTimeout
        {
            get { return isTimeOut; }
            private set
            {
                if (value == true)
                    Log.Verbose("Timeout for task " + this.Id);
                isTimeOut = value;
            }
        }

        public List<AbstractTask> Subtasks { get; private set; }
        /// <summary>
        /// Counts list entries whatever their own status. While the count is non-zero, timed runs
        /// pause instead of working, and TaskManager keeps the task out of its batches.
        /// </summary>
        public bool HasSubtasksRunning { get { return Subtasks.Count > 0; } }
        public AbstractTask Parent { get; private set; }

        /// <summary>
        /// Index of the next work item, passed in WorkItemArgs. The untimed loop increments it even
        /// after an item that threw; in the timed loop a throw leaves it unchanged.
        /// </summary>
        protected int currentIndex;

        /// <summary>
        /// prevents any for erroneously opening if the task has already been disposed.
        /// </summary>
        protected bool IsDisposed { get; private set; }

        #endregion

        #region "Public" methods

        /// <summary>
        /// Determines whether this task can run or not.
        /// </summary>
        public bool CanRun(bool isFirstRun, bool print = false)
        {
            // hasWorkToDo stays null, and so reads as false, when the task is disposed, not
            // Running or timed out. HasWorkToDo is therefore consulted only while the task could
            // work; for example, a Paused task returns false without calling it.
            bool? hasWorkToDo = null;
            if (!IsDisposed && TaskStatus == TaskStatus.Running && !IsTimeout)
                hasWorkToDo = _HasWorkToDo(isFirstRun);

            bool val = hasWorkToDo ?? default(bool);

            // The print flag only logs the inputs. Run uses it once after its loop to record why
            // the loop ended.
            if (print)
                Log.VerboseFormat("IsDisposed={0} TaskStatus={1} IsTimeout={2} hasWorkToDo={3} TaskResult={4}", IsDisposed, TaskStatus, IsTimeout, hasWorkToDo, TaskResult);

            return
                !IsDisposed
                && this.TaskStatus == TaskStatus.Running
                && !this.IsTimeout
                && (val);

        }

        // check if the "Work" inside the task needs to be done or not, Task Specific
        abstract protected bool HasWorkToDo(bool isFirstRun = false);

        /// <summary>
        /// Private because abstract class calls something else
        /// </summary>
        private bool _HasWorkToDo(bool isFirstRun = false)
        {
            // A HasWorkToDo that throws is logged and treated as having no more work, so the run
            // loops end as if the work were finished.
            bool hasMoreWork = false;
            try
            {
                hasMoreWork = HasWorkToDo(isFirstRun);
            }
            catch (Exception ex)
            {
                Log.WarnFormat("HasWorkToDo produced exception:\n{0}", ex);
            }
            return hasMoreWork;
        }

        /// <summary>
        /// Called once per loop iteration with the current index. Setting CancelTask on the args
        /// stops a timed run with an Unknown result. An exception fails the untimed run but leaves
        /// the timed run wrapped in a new exception.
        /// </summary>
        abstract protected void DoWorkItem(WorkItemArgs workItemArgs);
        #endregion

        public AbstractTask(string name, TaskPriority priority, AbstractTask parent = null)
        {
            {
                // assign unique id
                Id = id++;
                Name = name;
                this.TaskPriority = priority;

                // Register to receive signals from the task manager
                TaskManager.Instance.TaskRun += TaskRun_EventHandler;
                // Subscribing here means the first task constructed also creates the TaskManager
                // singleton. Every task hears every signal until Dispose unsubscribes it.
                TaskManager.Instance.TaskElevate += TaskElevate_EventHandler;

                IsFirstRun = true; //OK for first run
                this.TaskStatus = TaskStatus.NotStarted;
                this.TaskResult = TaskResult.Unknown;
                this.Subtasks = new List<AbstractTask>();
                this.Parent = parent;
                if (this.Parent != null)
                    IsElevated = this.Parent.IsElevated;    //elevation status is inherited from parent.
                IsDisposed = false;
                Log.VerboseFormat("{0}", this);
            }
        }

        #region Task Elevation

        /// <summary>
        /// TaskManager reads this flag. An elevated task gets an unlimited slice and keeps running
        /// after the batch has timed out.
        /// </summary>
        private void TaskElevate_EventHandler(object sender, TaskElevateEventArgs e)
        {
            if (e.TaskId != this.Id) return;
            Log.VerboseFormat("{0}", new { Task = this, e.TaskId, e.Elevate, IsElevated });
            IsElevated = e.Elevate;
        }

        #endregion

        /// <summary>
        /// TimeAvailable chooses the run mode: -1 selects the untimed Run(), and any other value
        /// selects Run(e). TaskManager passes int.MaxValue or a positive slice, so its calls reach
        /// Run(e). After a timed run, Paused is applied again whenever subtasks exist.
        /// </summary>
        void TaskRun_EventHandler(object sender, TaskRunArgs e)
        {
            {
                if (e.TaskId != this.Id)
                    return;

                if (e.TimeAvailable == Constants.MaximumTimeInterval)
                {
                    Log.VerboseFormat("Starting... {0}", new { Task = this, isElevated = this.IsElevated });
                    Run();
                }
                else
                {
                    Log.InfoFormat("Starting... {0}", new { Task = this, timeAvailable = e.TimeAvailable, isElevated = this.IsElevated, hasSubtasksRunning = this.HasSubtasksRunning });
                    Run(e);
                    if (this.HasSubtasksRunning)
                        OnTaskStatusChange(TaskStatus.Paused);
                }
            }
        }

        //this run must be stoppable
        void Run()
        {
            // first is true only for the first CanRun check, so HasWorkToDo sees isFirstRun once
            // per call.
            bool first = true;
            using (Log.VerboseCall())
            {
                // OnTaskRunning throws unless the task is NotStarted on its first run, or Paused
                // later, with an Unknown result. If a handler vetoes the change, the status is not
                // Running and the method returns without working.
                OnTaskRunning();
                if (this.TaskStatus != TaskStatus.Running)
                {
                    Log.Warn("this.TaskStatus != TaskStatus.Running");
                    return;
                }
                while (CanRun(first))
                {
                    if (first)
                        first = false;

                    WorkItemArgs args = new WorkItemArgs(this, currentIndex);
                    try
                    {
                        DoWorkItem(args);
                    }
                    catch (Exception ex)
                    {
                        ErrorMessage = "AbstractTask. Internal exception";
                        Log.WarnFormat("DoWorkItem threw exception:\n{0}", ex);
                        // After this stop, the status is no longer Running, so the next CanRun is
                        // false and the loop exits after this item.
                        OnTaskStopping(TaskResult.Failed);
                        // do not rethrow for now
                    }
                    currentIndex++;
                }
                CanRun(first, true);
                // Running after the loop means CanRun failed on the work check or on a timeout, so
                // the task succeeds. Stopped means it was stopped during the loop and is disposed.
                // Any other status throws.
                switch (this.TaskStatus)
                {
                    case TaskStatus.Running:
                        // Work is done.
                        OnTaskStopping(TaskResult.Succeded);
                        break;
                    case TaskStatus.Stopped:
                        Dispose();
                        break;
                    default:
                        ErrorMessage = "AbstractTask. Internal exception";
                        throw new Exception(string.Format("Unexpected TaskStatus: {0}", this.TaskStatus));
                }
            }
        }

        //this run must handle timer
        void Run(TaskRunArgs e)
        {
            // A previous slice can leave IsTimeout true, and cancelWork would then end the loop
            // before any work.
            this.IsTimeout = false; // reset the timer upon start
            using (Log.VerboseCall())
            {
                // While subtasks are outstanding, the task does no work this slice and only moves
                // to Paused. This path skips OnTaskPaused's checks.
                if (this.HasSubtasksRunning)
                {
                    Log.Verbose("This task has subtasks running");
                    if (this.TaskStatus != TaskStatus.Paused)
                        OnTaskStatusChange(TaskStatus.Paused);
                    return;
                }
                // A task with nothing to do is stopped as Succeded straight from NotStarted or
                // Paused, without passing through Running.
                if (!this._HasWorkToDo(this.IsFirstRun))
                {
                    Log.Verbose("no work to do");
                    OnTaskStopping(TaskResult.Succeded);
                    return;
                }

                OnTaskRunning(); //!
                if (this.TaskStatus != TaskStatus.Running)
                {
                    Log.WarnFormat("TaskStatus is {0}. TaskStatus.Running is expected", this.TaskStatus);
                    return;
                }
                // int.MaxValue means no time limit, so no timeout thread is started. Example: a 95
                // ms slice starts a thread that sleeps 95 ms and then sets IsTimeout if the task
                // is still Running.
                if (e.TimeAvailable != int.MaxValue)
                {
                    timeoutThread = new Thread(delegate ()
                    {
                        Thread.Sleep(e.TimeAvailable); // time alotted to run this task
                        if (this.TaskStatus == TaskStatus.Running)
                            IsTimeout = true;
                        timeoutThread = null;
                    });
                    timeoutThread.Start();
                }

                bool cancelWork = IsTimeout;
                // Each iteration checks the status, the cancel flag and HasWorkToDo again. A stop
                // from a handler, a timeout, a CancelTask or new subtasks therefore ends the slice
                // after the current item.
                while (this.TaskStatus == TaskStatus.Running && !cancelWork && _HasWorkToDo(this.IsFirstRun))
                {
                    WorkItemArgs args = new WorkItemArgs(this, currentIndex);
                    try
                    {
                        DoWorkItem(args);
                    }
                    catch (Exception ex)
                    {
                        ErrorMessage = "AbstractTask. Internal exception";
                        // The pending timer is aborted so it cannot flag a timeout later. The task
                        // stays Running with an Unknown result, and the wrapped exception reaches
                        // the catch around TaskManager's TaskRun call.
                        var thread = timeoutThread;
                        if (thread != null && thread.IsAlive)
                            thread.Abort(); // stop the time elapse thread
                        ErrorMessage = string.Format("Task {0} (Id={1}) failed", this.Name, this.Id);
                        Log.ErrorFormat(ErrorMessage);
                        throw new Exception(ErrorMessage, ex);
                    }

                    this.IsFirstRun = false; // no longer first run.
                    // Stopping with an Unknown result makes the status Stopped, which ends the
                    // loop, but raises neither TaskComplete nor TaskFail.
                    if (args.CancelTask)
                        OnTaskStopping(TaskResult.Unknown);

                    cancelWork = IsTimeout || args.CancelTask || HasSubtasksRunning;
                    currentIndex++;
                }

                // A task still Running pauses if work remains. Otherwise it stops as Succeded, but
                // pauses instead when subtasks are outstanding or when a handler vetoed the stop.
                if (this.TaskStatus == TaskStatus.Running)
                {
                    if (_HasWorkToDo(this.IsFirstRun))
                        OnTaskPaused();//!Do Pause
                    else
                    {
                        if (!this.HasSubtasksRunning)
                            OnTaskStopping(TaskResult.Succeded);//!
                        if (this.TaskStatus != TaskStatus.Stopped)
                            OnTaskPaused();//!Do Pause
                    }
                }
            }
        }

        /// <summary>
        /// Called when a TaskStatusBeforeChange handler vetoes a change. It only logs, and the
        /// status stays as it was.
        /// </summary>
        void CancelTask()
        {
            Log.InfoFormat("Task cancelled: {0}", this);
        }

        #region TaskStatus

        private delegate void OnTaskEvent(TaskEventEventArgs taskEventEventArgs);

        /// <summary>
        /// Throws on a disposed task, so a status change after Dispose fails loudly. Returns true
        /// only when the new status survived the TaskStatusChanged handlers. A handler that stops
        /// the task, or throws and so triggers a nested stop, leaves a different status and a false
        /// result.
        /// </summary>
        protected virtual bool OnTaskStatusChange(TaskStatus newTaskStatus)
        {
            bool ret = false;
            using (Log.DebugCall())
            {
                if (IsDisposed)
                {
                    ErrorMessage = "AbstractTask. Internal exception";
                    var msg = string.Format("Task {0} (Id={1}) is already disposed", this.Name, this.Id);
                    Log.ErrorFormat(msg);
                    throw new Exception(msg);
                }
                ret = OnTaskStatusBeforeChange(newTaskStatus);
                if (ret)
                {
                    this.TaskStatus = newTaskStatus; // change the status
                    if (OnTaskStatusChanged())
                    {
                        if (this.TaskStatus == newTaskStatus)
                            return true;
                        else
                        {
                            ret = false;
                            Log.WarnFormat("TaskStatus is {0}. {1} is expected", this.TaskStatus, newTaskStatus);
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// With no handlers attached, every change is allowed. The args carry currentIndex so
        /// handlers can see how far the task has got.
        /// </summary>
        protected virtual bool OnTaskStatusBeforeChange(TaskStatus newTaskStatus)
        {
            bool ret = false;
            using (Log.DebugCall())
            {
                if (TaskStatusBeforeChange != null)
                {
                    TaskBeforeEventEventArgs e = new TaskBeforeEventEventArgs(this, newTaskStatus, currentIndex);
                    try
                    {
                        TaskStatusBeforeChange(this, e);
                        ret = true;
                    }
                    catch (Exception ex)
                    {
                        Log.WarnFormat("Exception calling TaskStatusBeforeChange:\n{0}", ex);
                        OnError(ex);
                        OnTaskStopping(TaskResult.Failed);
                        return false;
                    }
                    if (e.CancelTask)
                    {
                        CancelTask();
                        ret = false;
                    }
                    else
                        ret = true;
                }
                else
                {
                    ret = true;
                }
            }
            return ret;
        }

        /// <summary>
        /// A throwing handler stops the task as Failed, which is a nested status change to Stopped,
        /// unless the task is already Stopped.
        /// </summary>
        protected virtual bool OnTaskStatusChanged()
        {
            bool ret = false;
            using (Log.DebugCall())
            {
                if (TaskStatusChanged != null)
                {
                    TaskEventEventArgs e = new TaskEventEventArgs(this);
                    try
                    {
                        TaskStatusChanged(this, e);
                        ret = true;
                    }
                    catch (Exception ex)
                    {
                        Log.WarnFormat("Exception calling TaskStatusChanged:\n{0}", ex);
                        OnError(ex);
                        if (this.TaskStatus != TaskStatus.Stopped)
                            OnTaskStopping(TaskResult.Failed);
                        ret = false;
                    }
                }
                else
                {
                    ret = true;
                }
            }
            return ret;
        }
        #endregion

        /// <summary>
        /// Exceptions from Error handlers are caught and logged together with ex, so reporting an
        /// error does not throw into the caller.
        /// </summary>
        protected virtual void OnError(Exception ex = null)
        {
            using (Log.DebugCall())
            {
                try
                {
                    if (Error != null)
                        Error(this, new EventArgs());
                }
                catch (Exception e)
                {
                    ErrorMessage = "AbstractTask. Internal exception";
                    Log.WarnFormat("Exception calling OnError:\n{0}\nOriginalException:\n{1}", e, ex);
                }
            }
        }

        /// <summary>
        /// Requests Stopped and records the result only if the status really became Stopped; a
        /// vetoed stop leaves TaskResult as it was and raises nothing. The result is written after
        /// the status change, so TaskStatusChanged handlers for the stop still see the previous
        /// result. Returns true in every case.
        /// </summary>
        private bool OnTaskStopping(TaskResult newTaskResult)
        {
            using (Log.DebugCall())
            {
                OnTaskStatusChange(TaskStatus.Stopped);
                if (this.TaskStatus == TaskStatus.Stopped)
                {

                    this.TaskResult = newTaskResult;

                    // Tell task manager the result of this task
                    switch (newTaskResult)
                    {
                        case TaskResult.Succeded:
                            if (TaskComplete != null)
                                TaskComplete(this, new TaskEventEventArgs(this));
                            break;
                        case TaskResult.Failed:
                            if (TaskFail != null)
                                TaskFail(this, new TaskEventEventArgs(this));
                            break;
                        default:
                            break;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// IsFirstRun decides the required prior status: NotStarted until a timed run finishes its
        /// first work item, Paused after that. The result must still be Unknown, so a task that was
        /// stopped cannot run again.
        /// </summary>
        private bool OnTaskRunning()
        {
            using (Log.DebugCall())
            {
                if (this.IsFirstRun)
                {
                    if (this.TaskStatus != TaskStatus.NotStarted)
                        throw new Exception(string.Format("Invalid task status: {0}", this.TaskStatus));

                }
                else
                {
                    if (this.TaskStatus != TaskStatus.Paused)
                        throw new Exception(string.Format("Invalid task status: {0}", this.TaskStatus));
                }
                if (this.TaskResult != TaskResult.Unknown)
                    throw new Exception(string.Format("Invalid task result: {0}", this.TaskResult));

                Log.VerboseFormat("{0} task {1}", (IsFirstRun ? "Starting" : "Resuming"), this);
                return OnTaskStatusChange(TaskStatus.Running);
            }
        }

        /// <summary>
        /// Pausing is allowed only on a live task that is Running with an Unknown result. Anything
        /// else throws after logging, and the exception leaves Run(e) toward TaskManager.
        /// </summary>
        private bool OnTaskPaused()
        {
            using (Log.DebugCall())
            {
                if (IsDisposed)
                {
                    ErrorMessage = "AbstractTask. Internal exception";
                    var msg = string.Format("Task {0} (Id={1}) is already disposed", this.Name, this.Id);
                    Log.ErrorFormat(msg);
                    throw new Exception(msg);
                }
                if (this.TaskStatus != TaskStatus.Running)
                {
                    ErrorMessage = "AbstractTask. Internal exception";
                    var msg = string.Format("Invalid task status {2}: Task {0} (Id={1}) isn't running", this.Name, this.Id, this.TaskStatus);
                    Log.ErrorFormat(msg);
                    throw new Exception(msg);
                }
                if (this.TaskResult != TaskResult.Unknown)
                {
                    ErrorMessage = "AbstractTask. Internal exception";
                    var msg = string.Format("Invalid task result {2}: Task {0} (Id={1})", this.Name, this.Id, this.TaskResult);
                    Log.ErrorFormat(msg);
                    throw new Exception(msg);
                }
                return OnTaskStatusChange(TaskStatus.Paused);
            }
        }

        /// <summary>
        /// Derived tasks can call this to publish ItemsDoneCount and ItemsToDoCount, which
        /// TaskEventEventArgs copies. It is valid only while Running with an Unknown result, and a
        /// handler that throws fails the task.
        /// </summary>
        protected virtual void OnTaskProgress()
        {
            using (Log.DebugCall())
            {
                if (this.TaskStatus != TaskStatus.Running)
                    throw new Exception(string.Format("Invalid task status: {0}", this.TaskStatus));
                if (this.TaskResult != TaskResult.Unknown)
                    throw new Exception(string.Format("Invalid task result: {0}", this.TaskResult));
                TaskEventEventArgs e = new TaskEventEventArgs(this);
                try
                {
                    if (TaskProgress != null)
                        TaskProgress(this, e);

                    Log.InfoFormat("OnTaskProgress succeded. {0}", this);
                }
                catch (Exception ex)
                {
                    ErrorMessage = "AbstractTask. Internal exception";
                    Log.WarnFormat("Exception calling TaskProgress\n{0}", ex);
                    OnTaskStopping(TaskResult.Failed);
                }
            }
        }

        #region Cleanup

        /// <summary>
        /// Unsubscribing stops the task from hearing TaskRun and TaskElevate. IsDisposed is set
        /// even when disposing is false; after that, CanRun is false and status changes throw.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                TaskManager.Instance.TaskRun -= TaskRun_EventHandler;
                TaskManager.Instance.TaskElevate -= TaskElevate_EventHandler;
            }
            IsDisposed = true;
        }

        // Implement IDisposable.
        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
