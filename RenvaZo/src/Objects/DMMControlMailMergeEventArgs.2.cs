using System;

namespace RenvaZo.Objects
{
    /// <summary>
    /// No constructor fills Subject, Body or template; they stay null unless a handler sets them.
    /// </summary>
    public partial class DMMControlMailMergeEventArgs : EventArgs
    {
        #region Accessors and Mutators

        public string Subject { get; set; }

        public string Body { get; set; }

        public Template template { get; set; }

        #endregion Accessors and Mutators
    }
}
