using System;

namespace RenvaZo.Objects
{
    /// <summary>
    /// Each constructor fills only one of TemplateId or template; the other stays 0 or null.
    /// Subject and Body are never set here.
    /// </summary>
    public class DMMControlMailMergeEventArgs : EventArgs
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="DMMControlMailMergeEventArgs"/> class.
        /// </summary>
        /// <param name="templateId">Template id.</param>
        public DMMControlMailMergeEventArgs(int templateId)
        {
            this.TemplateId = templateId;
        }

        /// <summary>
        /// TemplateId stays 0 with this constructor; read the id from t instead.
        /// </summary>
        public DMMControlMailMergeEventArgs(Template t)
        {
            this.template = t;
        }

        #endregion

        #region Accessors and Mutators

        public int TemplateId { get; set; }

        public string Subject { get; set; }

        public string Body { get; set; }

        public Template template { get; set; }

        #endregion Accessors and Mutators
    }
}
