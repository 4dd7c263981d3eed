namespace PrivoRia.Objects.Tasks {
    /// <summary>
    /// Where a task is in its life: created, running its work items, paused between runs, or
    /// stopped for good.
    /// </summary>
    internal enum TaskStatus { NotStarted, Running, Paused, Stopped }

    /// <summary>
    /// How a task ended. Unknown until it stops.
    /// </summary>
    internal enum TaskResult { Unknown, Succeded, Failed }

    /// <summary>
    /// Async tasks run on their own thread; background tasks run in slices on the UI thread
    /// when Outlook is idle.
    /// </summary>
    internal enum TaskPriority { Async, Background }

    internal enum SyncTaskStatus { Initialized, Ready, Working, Failed }

    internal enum TaskManagerStatus { Initial, On, Off }
}
