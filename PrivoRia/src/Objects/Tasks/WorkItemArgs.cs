using System;

namespace PrivoRia.Objects.Tasks {
    /// <summary>
    /// Event arguments for telling a task to DoWork
    /// </summary>
    internal class WorkItemArgs {
        /// <summary>
        /// A new instance is made for every work item; index is the task's currentIndex at that
        /// moment.
        /// </summary>
        public WorkItemArgs(AbstractTask task, int index)
        {
            if (task == null)
                throw new ArgumentNullException(nameof(task));
            this.task = task;

            this.WorkItemIndex = index;
        }

        /// <summary>
        /// The identifier of the work item to process
        /// </summary>
        public int WorkItemIndex { get; private set; }

        /// <summary>
        /// Passed from the task to stop itself.
        /// </summary>
        public bool CancelTask;

        private AbstractTask task;
    }


    public class ErrorEventArgs : EventArgs {
        public bool Handled { get; set; }
        public Exception Exception { get; private set; }

        public ErrorEventArgs(Exception e)
        {
            // Starts false until a handler sets it.
            this.Handled = false;
            this.Exception = e;
        }
    }
}
