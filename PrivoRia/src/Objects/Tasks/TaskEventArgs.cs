using System;


namespace PrivoRia.Objects.Tasks {
    /// <summary>
    /// Both intervals are fixed at 500 milliseconds and are logged once, when the class is first
    /// used.
    /// </summary>
    internal class TaskSettings {
        private static readonly TracerX.Logger Log;

        static TaskSettings()
        {
            Log = TracerX.Logger.GetLogger(nameof(TaskSettings));
            using (Log.DebugCall())
            {
                Log.DebugFormat("BackgroundTaskActivityInterval='{0}'", TaskInactivityInterval);
                Log.DebugFormat("BackgroundTaskInactivityInterval='{0}'", TaskActivityInterval);
            }
        }

        public static int TaskInactivityInterval
        {
            get
            {
                // enough to lower performance impact but fast enough for user not to notice.
                return 500;
            }
        }

        public static int TaskActivityInterval
        {
            get
            {
                // enough to lower performance impact but fast enough for user not to notice.
                return 500;
            }
        }

    }

    /// <summary>
    /// Event arguments from TaskManager to a particular task
    /// </summary>
    internal class TaskRunArgs : EventArgs {
        /// <summary>
        /// Keeps only the task's Id; every task receives the signal and compares Ids.
        /// </summary>
        public TaskRunArgs(AbstractTask task, int timeAvailable)
        {
            if (task == null)
                throw new ArgumentNullException(nameof(task));

            this.TaskId = task.Id;
            // -1 runs the task to completion, int.MaxValue runs one slice without a timer, and any
            // other value is the slice length in milliseconds.
            this.TimeAvailable = timeAvailable;
        }

        /// <summary>
        /// The number of milliseconds alloted to the task to run
        /// </summary>
        public int TimeAvailable { get; private set;}

        /// <summary>
        /// The Id of the task to whom this signal is being sent
        /// </summary>
        public int TaskId { get; private set; }
    }

    /// <summary>
    /// Event arguments from TaskManager to a particular task
    /// </summary>
    internal class TaskElevateEventArgs : EventArgs {
        public TaskElevateEventArgs(int TaskId, bool Elevate)
        {
            this.TaskId = TaskId;
            this.Elevate = Elevate;
        }

        public int TaskId { get; private set; }
        public bool Elevate { get; private set; }
    }

    internal class TaskStopEventArgs : EventArgs {
        public TaskStopEventArgs(int TaskId)
        {
            this.TaskId = TaskId;
        }

        public int TaskId { get; private set; }
    }
    internal class TaskManagerStoppedEventArgs : EventArgs {
        public string Reason { get; set; }
    }
    /// <summary>
    /// Handlers set CancelTask to refuse the change. Index is the task's current work item index.
    /// </summary>
    internal class TaskBeforeEventEventArgs : TaskEventEventArgs {
        public TaskBeforeEventEventArgs(AbstractTask task, TaskStatus newTaskStatus, int index)
            : base(task)
        {
            this.CancelTask = false;
            this.NewTaskStatus = newTaskStatus;
            this.Index = index;
        }

        public bool CancelTask;

        public TaskStatus NewTaskStatus { get; private set; }

        public int Index { get; private set; }
    }
    /// <summary>
    /// Event arguments from a task to TaskManager
    /// </summary>
    internal class TaskEventEventArgs : EventArgs {
        /// <summary>
        /// Copies the task's values at construction, so handlers see a snapshot. task must not be
        /// null.
        /// </summary>
        public TaskEventEventArgs(AbstractTask task)
        {
            TaskId = task.Id;
            TaskName = task.Name;
            this.TaskResult = task.TaskResult;
            this.TaskStatus = task.TaskStatus;
            ItemsScannedCount = task.ItemsDoneCount;
            ItemsToScanCount = task.ItemsToDoCount;
        }

        public int ItemsScannedCount { get; private set; }
        public int ItemsToScanCount { get; private set; }

        public int TaskId { get; private set; }
        public string TaskName { get; private set; }
        public TaskResult TaskResult { get; private set; }
        public TaskStatus TaskStatus { get; private set; }
        public override string ToString()
        {
            return string.Format("{0} {1} {2} {3}", this.TaskId, this.TaskName, this.ItemsScannedCount, this.ItemsToScanCount);
        }
    }
}
