    using Microsoft.Office.Interop.Word;

    namespace PrivoRia.Objects
{
    /// <summary>
    /// One placeholder found in a Word template, with its name taken from the range's text at the
    /// time it was created.
    /// </summary>
    public class CmOlBodyTemplateField : RenvaZo.Objects.CMSFTemplateField
    {
        static TracerX.Logger Log = TracerX.Logger.GetLogger("RenvaZo.CmOlBodyTemplateField");

        /// <summary>
        /// The range in which this Content Control is located in.
        /// </summary>
        public Range Range { get; private set; }

        /// <summary>
        /// The character index in the Range that this Content Control begins at.
        /// </summary>
        public int Start { get; private set; }

        /// <summary>
        /// The character index in the Range that this Content Control ends on.
        /// </summary>
        public int End { get; private set; }

        /// <summary>
        /// Create a new instance of the field.  One should only exist for every distinct field in whatever template
        /// is being used (email body or attachment).
        /// </summary>
        /// <param name="range">The range whose text serves as the field name</param>
        public CmOlBodyTemplateField(Range range)
            : base(range.Text, null)
        {
            // Start and End are copied when the field is created, so they stay the same even if
            // the Range object later moves.
            this.Range = range;
            this.Start = range.Start;
            this.End = range.End;
        }
    }
}
