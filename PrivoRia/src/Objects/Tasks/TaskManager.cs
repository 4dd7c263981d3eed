/*
 * Singleton coordinator that registers tasks by Id and drives them by raising TaskRun, which each
 * AbstractTask handles synchronously for its own Id. Async tasks run to completion inside NewTask.
 * Other tasks are queued and worked in batches of about TaskActivityInterval milliseconds, each
 * started by the WM_RESUME_BACKGROUND_TASKS message arriving through the add-in module. A batch
 * divides its remaining time among queued tasks, defers paused ones and disposes finished ones; if
 * work remains, a helper thread waits TaskInactivityInterval and sends the message again. Errors
 * can switch the manager Off, after which it ignores new work and tells queued tasks to stop.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using System.Threading;

namespace PrivoRia.Objects.Tasks
{
    /// <summary>
    /// Handles tasks during an Outlook session.
    /// 
    /// Usage:
    /// 1. The client app adds TaskRun event handler so that the TaskManager can call the app, when needed.
    /// 2. Each time the client app spawns a new task, the app calls TaskManager.NewTask(task),
    ///    where task is a new AbstractTask descendant instance.
    /// </summary>
    class TaskManager
    {
        private static readonly TracerX.Logger Log = TracerX.Logger.GetLogger("TaskManager");

        /// <summary>
        /// Created on first access to Instance, which includes the first AbstractTask constructor.
        /// </summary>
        private static TaskManager instance = null;

        #region New stuff without monitor to support reentrance in new threads

        /// <summary>
        /// Registry of accepted tasks by Id, used to reject duplicates. Tasks that end Succeded or
        /// Failed are removed; other tasks stay.
        /// </summary>
        private Dictionary<int, AbstractTask> tasks;
        /// <summary>
        /// Background work in FIFO order. A batch dequeues from the front and appends deferred
        /// tasks at the back.
        /// </summary>
        private Queue<AbstractTask> backgroundTasks = new Queue<AbstractTask>();
        /// <summary>
        /// Holds the task being run while TaskRun is raised, and is cleared afterwards.
        /// </summary>
        private AbstractTask currentTask;
        /// <summary>
        /// Helper thread that sends the resume message again after a pause. While it is alive,
        /// NewTask relies on it and sends no message of its own.
        /// </summary>
        private Thread waitThread;
        /// <summary>
        /// True while RunBackgroundTasks is looping, so that NewTask sends no extra resume message
        /// for a task queued from inside a batch.
        /// </summary>
        private bool areBackgroundTasksProcessed;
        /// <summary>
        /// Times the current batch; IsTimeout compares its elapsed time with TaskActivityInterval.
        /// </summary>
        private Stopwatch backgroundJobStopWatch = new Stopwatch();

        public TaskManagerStatus TaskManagerStatus { get; private set; }

        // This event exists so that the client app can perform tasks:
        public event EventHandler<TaskRunArgs> TaskRun;

        // This for thread elevation
        public event EventHandler<TaskElevateEventArgs> TaskElevate;

        // This event exists so that the client app can stop tasks running in another thread:
        public event EventHandler<TaskStopEventArgs> TaskStop;

        // This event to let the app inform the user that background tasks exist
        public event EventHandler<EventArgs> TaskManagerStarted;

        // When TaskManager stops watching, it can raise this event to tell the app:
        public event EventHandler<TaskManagerStoppedEventArgs> TaskManagerStopped;

        // if TaskRun throws an exception, can raise this event to tell the app
        public event EventHandler<ErrorEventArgs> UnhandledException;

        /// <summary>
        /// Singleton access to the TaskManager.
        /// </summary>
        public static TaskManager Instance
        {
            // Creates the singleton lazily. The constructor subscribes to
            // AddinModule.CurrentInstance, so that instance must exist before the first access.
            get
            {
                if (instance != null) return instance;

                instance = new TaskManager();
                return instance;
            }
        }

        /// <summary>
        /// TaskManager constructor, called internally.
        /// </summary>
        private TaskManager()
        {
            using (Log.DebugCall())
            {
                // A non-positive interval is only logged, and construction continues.
                if (TaskSettings.TaskInactivityInterval <= 0)
                {
                    Log.ErrorFormat("TaskInactivityInterval is {0}: must be a positive integer", TaskSettings.TaskInactivityInterval);
                }

                if (instance != null)
                {
                    throw new Exception("Only one instance of TaskManager is allowed!");
                }

                TaskManagerStatus = TaskManagerStatus.Initial;
                tasks = new Dictionary<int, AbstractTask>();

                // HandleTaskMessages receives the resume message sent by NewTask and by the batch
                // helper thread.
                AddinModule.CurrentInstance.OnSendMessage += HandleTaskMessages;
            }
        }

        /// <summary>
        /// Rejects a task, with only a log entry, when the manager is Off, the task is null, or its
        /// Id is already registered. The first accepted task switches the status from Initial to On
        /// and raises TaskManagerStarted.
        /// </summary>
        public void NewTask(AbstractTask task)
        {
            using (Log.DebugCall())
            {
                if (TaskManagerStatus == TaskManagerStatus.Off)
                {
                    Log.Warn("TaskManager is Off");
                    return;
                }

                if (task == null)
                {
                    Log.WarnFormat("Argument {0} is null", "task");
                    return;
                }

                if (tasks.ContainsKey(task.Id))
                {
                    Log.WarnFormat("Task '{0}' already registered", task);
                    return;
                }

                // Is this the first task?
                if (TaskManagerStatus == TaskManagerStatus.Initial)
                {
                    TaskManagerStatus = TaskManagerStatus.On;

                    try
                    {
                        if (TaskManagerStarted != null) TaskManagerStarted(this, new EventArgs());
                    }
                    catch (Exception e)
                    {
                        DoError(this, e);
                    }
                }

                // Checked again because a failing TaskManagerStarted handler can lead DoError to
                // switch the manager Off.
                if (TaskManagerStatus == TaskManagerStatus.Off)
                {
                    Log.WarnFormat("TaskManager is stopped. The task '{0}' isn't handled", task);
                    return;
                }

                tasks.Add(task.Id, task);

                Log.InfoFormat("Task is registered: '{0}' {1}", task, task.TaskPriority);

                // priority tasks are processed immediately. There is no need to sort it
                if (task.TaskPriority == TaskPriority.Async)
                {
                    // Runs on the caller's thread, so NewTask returns only after the task's
                    // TaskRun handling has finished.
                    RunPriorityTask(task);
                    return;
                }
                else
                {
                    // Other tasks are queued and processed later in time-limited batches.

                    backgroundTasks.Enqueue(task);

                    // The background task process is not run. Let's resume the background processing
                    if (!areBackgroundTasksProcessed)
                    {
                        // A live helper thread will send the message itself, so none is sent now.
                        // Otherwise the message starts a new batch.
                        if (waitThread != null && waitThread.IsAlive) return;
                        Log.Verbose("Sending WM_RESUME_BACKGROUND_TASKS");
                        AddinModule.CurrentInstance.SendMessage(Constants.WM_RESUME_BACKGROUND_TASKS);
                    }
                }
            }
        }
        /// <summary>
        /// UnhandledException handlers can set Handled to suppress the dialog. Otherwise the user
        /// is asked whether to stop further messages, with No as the default button, and Yes stops
        /// the whole manager. If showing the dialog throws, result keeps its initial Yes, so the
        /// manager stops.
        /// </summary>
        private void DoError(Object sender, Exception e)
        {
            using (Log.DebugCall())
            {
                Log.ErrorFormat("The method passed this exception:\n{0}", e);

                ErrorEventArgs errArgs = new ErrorEventArgs(e);

                if (UnhandledException != null)
                {
                    try
                    {
                        UnhandledException(this, errArgs);
                    }
                    catch (Exception e1)
                    {
                        Log.WarnFormat("UnhandledException produced exception:\n{0}", e1);
                    }
                }

                if (!errArgs.Handled)
                {
                    DialogResult result = DialogResult.Yes;
                    try
                    {
                        result = MessageBox.Show(string.Format("Unhandled exception in {0}.\n{1}: \n {2} \n\nStop further messages?", "PrivoRia", sender, e), "PrivoRia", MessageBoxButtons.YesNo, MessageBoxIcon.Error, MessageBoxDefaultButton.Button2);
                    }
                    catch (Exception e1)
                    {
                        Log.ErrorFormat("Exception when formattinig the message box string:\n{0}", e1);
                    }

                    if (result == DialogResult.Yes)
                    {
                        StopTaskManager("User stopped TaskManager after exception:\n{0}", e);
                    }
                }
                Log.InfoFormat("TaskManagerStatus={0}", TaskManagerStatus);
            }
        }

        /// <summary>
        /// Only raises TaskStop with the task's Id and returns the args. The task's own status is
        /// not changed here, so the stop depends on the event's handlers. A null task switches the
        /// whole manager Off and returns null.
        /// </summary>
        public TaskStopEventArgs OnStopTask(AbstractTask task)
        {
            using (Log.DebugCall())
            {
                if (task == null)
                {
                    StopTaskManager("TaskManager is turned off! task is null.");
                    return null;
                }

                TaskStopEventArgs e = new TaskStopEventArgs(task.Id);

                try
                {
                    if (TaskStop != null) TaskStop(this, e);
                }
                catch (Exception e1)
                {
                    Log.WarnFormat("Task '{0}' generated exception\n{1}", task, e1);
                }
                Log.VerboseFormat("args={0}", e);

                return e;
            }
        }

        /// <summary>
        /// Switching to Off is one-way: no member here sets the status back, and the entry points
        /// all refuse to work while Off. The format string is applied three times with the same
        /// args, so its placeholders must match them.
        /// </summary>
        private void StopTaskManager(string format, params object[] args)
        {
            using (Log.DebugCall())
            {
                Log.FatalFormat(format, args);
                TaskManagerStatus = TaskManagerStatus.Off;
                Log.WarnFormat("TaskManager is stopped. Reason: {0}", string.Format(format, args));

                try
                {
                    if (TaskManagerStopped != null) TaskManagerStopped(this, new TaskManagerStoppedEventArgs { Reason = string.Format(format, args) });
                }
                catch (Exception e)
                {
                    Log.FatalFormat("Exception while handling TaskManagerStopped event:\n{0}", e);
                }

                try
                {
                    // Every queued task is dequeued and signalled with TaskStop. The queue ends
                    // empty, but the tasks stay registered in tasks.
                    if (backgroundTasks.Count > 0)
                    {
                        Log.Verbose("Stopping background tasks");
                        AbstractTask task = backgroundTasks.Dequeue();
                        while (task != null)
                        {
                            OnStopTask(task);
                            task = backgroundTasks.Count > 0 ? backgroundTasks.Dequeue() : null;
                        }
                        Log.Verbose("Bbackground tasks are stopped");
                    }
                }
                catch (Exception e)
                {
                    Log.FatalFormat("Exception while stopping bacground tasks:\n{0}", e);
                }
            }
        }

        /// <summary>
        /// Other messages share this channel, so only the resume id is handled. In Initial no task
        /// exists yet, and Off ignores the message.
        /// </summary>
        private void HandleTaskMessages(object sender, AddinExpress.MSO.ADXSendMessageEventArgs e)
        {
            if (e.Message == Constants.WM_RESUME_BACKGROUND_TASKS)
            {
                using (Log.DebugCall())
                {
                    Log.Verbose("Received WM_RESUME_BACKGROUND_TASKS");

                    // well, actually, this still may not need to be here.  It just needs to not be Off.
                    if (TaskManagerStatus != TaskManagerStatus.On) return;

                    RunBackgroundTasks();
                }
            }
        }

        private void RunPriorityTask(AbstractTask task)
        {
            using (Log.DebugCall())
            {
                if (TaskManagerStatus == TaskManagerStatus.Off)
                {
                    Log.Verbose("TaskManager is off");
                    return;
                }

                if (task == null)
                {
                    StopTaskManager("TaskManager is turned off! task is null.");
                    return;
                }

                currentTask = task;
                // int.MaxValue sends the task down its timed run path without starting a timeout
                // thread. The task works until it finishes, pauses or is cancelled.
                TaskRunArgs args = new TaskRunArgs(task, int.MaxValue);

                // Only a task still in the NotStarted state is run. Its TaskResult is judged either
                // way.
                if (task.TaskStatus == TaskStatus.NotStarted)
                {
                    try
                    {
                        if (TaskRun != null) TaskRun(this, args);
                    }
                    catch (Exception e)
                    {
                        // A task whose DoWorkItem threw arrives here Running with an Unknown
                        // result. OnStopTask leaves both unchanged, so the switch below stops the
                        // manager.
                        DoError(this, e);

                        try
                        {
                            OnStopTask(task);
                        }
                        // ReSharper disable once EmptyGeneralCatchClause
                        catch
                        {
                            // Stop it somehow!!
                        }
                    }
                }

                currentTask = null;
                Log.InfoFormat("Task '{0}' is processed in foreground. Result={1}", task, task.TaskResult);

                // Any result other than Succeded or Failed, Unknown included, stops the whole manager.
                switch (task.TaskResult)
                {
                    case TaskResult.Succeded:
                    case TaskResult.Failed:
                        tasks.Remove(task.Id);
                        break;
                    default:
                        StopTaskManager("TaskManager is turned off!");
                        break;
                }
            }
        }

        /// <summary>
        /// Example: with TaskActivityInterval at 500, the batch is timed out once its stopwatch
        /// passes 500 ms; exactly 500 ms is not yet a timeout.
        /// </summary>
        public bool IsTimeout
        {
            get { return (int)backgroundJobStopWatch.ElapsedMilliseconds > TaskSettings.TaskActivityInterval; }
        }

        private void RunBackgroundTasks()
        {
            using (Log.DebugCall())
            {
                if (TaskManagerStatus == TaskManagerStatus.Off)
                {
                    Log.Verbose("TaskManager is off");
                    return;
                }

                if (backgroundTasks == null)
                {
                    StopTaskManager("TaskManager is turned off! backgroundTasks is not set!");
                    return;
                }

                AbstractTask task = null;

                // A new stopwatch for each batch gives each batch the full TaskActivityInterval.
                backgroundJobStopWatch = new Stopwatch();
                backgroundJobStopWatch.Start();

                int jobInterval;
                Queue<AbstractTask> waitingQueue = new Queue<AbstractTask>();
                // Rotates the queue once over its starting count. Tasks with subtasks are set
                // aside in waitingQueue, and the rest return in their original order. Example: A,
                // B with subtasks, C becomes A, C, with B waiting.
                for(int i=0,c=backgroundTasks.Count;i<c;i++)
                {
                    AbstractTask t = backgroundTasks.Dequeue();
                    if (t.HasSubtasksRunning)
                    {
                        waitingQueue.Enqueue(t);
                    }
                    else
                    {
                        backgroundTasks.Enqueue(t);
                    }
                }
                try
                {
                    // Set before the loop. The loop reads the queue count again on each pass, so a
                    // task queued during a TaskRun joins this batch instead of triggering another
                    // message.
                    areBackgroundTasksProcessed = true;
                    while (backgroundTasks.Count > 0)
                    {
                        task = backgroundTasks.Dequeue();
                        if (task == null)
                        {
                            areBackgroundTasksProcessed = false;
                            StopTaskManager("TaskManager is turned off! A null task is encountered in backgroundTasks!");
                            return;
                        }
                        bool isElevated = task.IsElevated;
                        // An elevated task is run even after the batch has timed out.
                        if (!IsTimeout || isElevated)
                        {
                            // Only NotStarted or Paused tasks are run. A dequeued task in any
                            // other status is not put back into the queue.
                            if (task.TaskStatus == TaskStatus.Paused || task.TaskStatus==TaskStatus.NotStarted)
                            {
                                if (IsTimeout)
                                {
                                    Log.Verbose("IsTimeout");
                                    waitingQueue.Enqueue(task);
                                    break;
                                }
                                // Divides the time left evenly between this task and those still
                                // queued. Example: 120 ms elapsed with 3 tasks queued behind this
                                // one gives (500 - 120) / 4 = 95 ms.
                                jobInterval = (TaskSettings.TaskActivityInterval - (int)backgroundJobStopWatch.ElapsedMilliseconds) / (backgroundTasks.Count + 1);

                                if (isElevated)
                                {
                                    // int.MaxValue starts no timeout thread in the task, so an
                                    // elevated task runs without a time limit.
                                    jobInterval = int.MaxValue;
                                }

                                // Integer division can give zero: 498 ms elapsed with 2 tasks
                                // queued gives 2 / 3 = 0, so this task is deferred and the batch
                                // ends.
                                if (jobInterval <= 0)
                                {
                                    Log.VerboseFormat("jobInterval = {0}", jobInterval);
                                    waitingQueue.Enqueue(task);
                                    break;
                                }

                                currentTask = task;
                                TaskRunArgs args = new TaskRunArgs(task, jobInterval);
                                try
                                {
                                    // Raised synchronously: the task's handler does its whole
                                    // slice before this returns, and its exceptions land in the
                                    // catch below.
                                    if (TaskRun != null) TaskRun(this, args);
                                }
                                catch (Exception e)
                                {
                                    DoError(this, e);
                                    try
                                    {
                                        OnStopTask(task);
                                    }
                                    // ReSharper disable once EmptyGeneralCatchClause
                                    catch
                                    {

                                    }
                                }
                                currentTask = null;

                                Log.VerboseFormat("{0} {1}", task, task.TaskResult);
                                switch (task.TaskResult)
                                {
                                    // Unknown means the handler gave back control without
                                    // finishing. Only a Paused task is kept for the next batch.
                                    // Any other status with Unknown drops out of the queue but
                                    // stays in tasks.
                                    case TaskResult.Unknown:
                                        if (task.TaskStatus == TaskStatus.Paused)
                                        {
                                            waitingQueue.Enqueue(task);
                                        }
                                        break;
                                    case TaskResult.Succeded:
                                    case TaskResult.Failed:
                                        Log.InfoFormat("Task '{0}' is processed in background IsElevated={2}. Result={1}", task, task.TaskResult, task.IsElevated);
                                        // A finished elevated task, together with its elevated
                                        // subtasks, is signalled back to not elevated before it is
                                        // disposed.
                                        if (task.IsElevated)
                                        {
                                            OnElevateTask(task, false);
                                        }
                                        tasks.Remove(task.Id);
                                        // Dispose unsubscribes the task from TaskRun and
                                        // TaskElevate, so it receives no further signals.
                                        task.Dispose();
                                        break;
                                    default:
                                        areBackgroundTasksProcessed = false;
                                        StopTaskManager("TaskManager is turned off! Invalid task result is encountered! TaskResult = {0}", task.TaskResult);
                                        break;
                                }
                            }
                        }
                        // The timeout is checked only between tasks, so a batch can run past the
                        // interval by however long its last task took.
                        if (IsTimeout)
                        {
                            break;
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.ErrorFormat("Exception when executing background task '{0}':\n{1}", task, e);
                }
                areBackgroundTasksProcessed = false;
                Log.VerboseFormat("waitingTasks.Count={0}", waitingQueue.Count);
                // Deferred tasks go behind any tasks the loop never reached, so those come first
                // in the next batch.
                foreach(var item in waitingQueue)
                {
                    backgroundTasks.Enqueue(item);
                }
                waitingQueue.Clear();
                if (backgroundTasks.Count > 0)
                {
                    Log.Verbose("There are background tasks to process");

                    Log.Verbose("Timeout");

                    // A pending helper thread is aborted and replaced, so this batch schedules a
                    // single follow-up message.
                    if (waitThread != null && waitThread.IsAlive) waitThread.Abort();

                    waitThread = new Thread(
                        new ThreadStart(() =>
                            {
                                // Waits TaskInactivityInterval, 500 ms, before waking the next
                                // batch. The message is sent from this helper thread.
                                Thread.Sleep(TaskSettings.TaskInactivityInterval);

                                Log.Verbose("Sending WM_RESUME_BACKGROUND_TASKS");
                                AddinModule.CurrentInstance.SendMessage(Constants.WM_RESUME_BACKGROUND_TASKS);
                                waitThread = null;
                            }));
                    waitThread.Start();
                }
                else
                {
                    Log.Verbose("No background tasks to process");
                }
            }
        }
        #endregion

        /// <summary>
        /// Refuses Async tasks, which RunPriorityTask already runs without a time limit. A task
        /// that is already elevated is left as it is, and its subtasks are not visited.
        /// </summary>
        internal void ElevateTask(AbstractTask task)
        {
            using(Log.DebugCall())
            {
                if (task.TaskPriority == TaskPriority.Async)
                {
                    Log.Warn("task is already elevated");
                    return;
                }

                if (!task.IsElevated)
                {
                    OnElevateTask(task, true);
                }
            }
        }

        /// <summary>
        /// Recurses through subtasks, by way of ElevateTask when elevating. Async subtasks and
        /// subtasks already elevated are skipped when elevating. When de-elevating, a subtask not
        /// elevated with IsElevated false is skipped as well.
        /// </summary>
        private void OnElevateTask(AbstractTask task,bool elevate)
        {
            // TaskElevate is raised before the recursion, so the parent's IsElevated flag changes
            // first. AbstractTask's handler applies the flag only to the task with the matching
            // Id.
            TaskElevateEventArgs e = new TaskElevateEventArgs(task.Id, elevate);

            if (TaskElevate != null) TaskElevate(this, e);

            foreach (var subtask in task.Subtasks)
            {
                if (elevate)
                {
                    ElevateTask(subtask);
                }
                else if (subtask.IsElevated)
                {
                    OnElevateTask(subtask, false);
                }
            }
        }
    }
}
