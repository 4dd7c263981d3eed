/*
 * Shows one mail-merge template as a clickable link with a grey caption beneath it and an
 * insert-HTML button, and turns clicks into events for the host. The property setters push text
 * straight into the controls built by InitializeComponent, while TemplateId is read only when a
 * click happens. A link click raises TemplateClick with the id. A button click wraps the id and
 * description into a Template, switches the button image and raises InsertHTMLClick.
 */
using RenvaZo.Objects;
using System;
using System.Windows.Forms;

namespace RenvaZo.Controls
{
    public partial class DMMTemplateControl : UserControl
    {
        #region Variables

        private string _templateDescription;
        private string _templateText;

        #endregion

        #region Events

        /// <summary>
        /// The InsertHTMLClick event
        /// </summary>
        public event EventHandler<DMMControlMailMergeEventArgs> InsertHTMLClick;

        /// <summary>
        /// The TemplateClick event
        /// </summary>
        public event EventHandler<DMMControlMailMergeEventArgs> TemplateClick;

        #endregion

        #region Constructor

        public DMMTemplateControl()
        {
            InitializeComponent();

            // InitializeComponent must run first, because it creates the hyperlink and layout item
            // that these subscriptions attach to.
            hyperlinkLabelControl1.HyperlinkClick += new DevExpress.Utils.HyperlinkClickEventHandler(hyperlinkLabelControl1_HyperlinkClick);
            this.AutoSizeChanged += DMMTemplateControl_AutoSizeChanged;
            this.Load += DMMTemplateControl_Load;
            this.PaddingChanged += DMMTemplateControl_PaddingChanged;
            this.layoutControlItemTemplateHyperlink.Shown += layoutControlItemTemplateHyperlink_Shown;
        }

        #endregion

        #region Methods

        #region Event Handlers for the Template Click Events

        /// <summary>
        /// Raises the <see cref="TemplateClick"/> event.
        /// </summary>
        protected virtual void OnTemplateClick()
        {
            // TemplateId is read at click time, so a value set after construction is the one sent,
            // and an id that was never set arrives as 0. With no subscribers nothing is raised.
            TemplateClick?.Invoke(this, new DMMControlMailMergeEventArgs(this.TemplateId));
        }

        #endregion Event Handlers for the Template Click Events

        #region Event Handlers for the Insert HTML Button

        /// <summary>
        /// Raises the <see cref="InsertHTMLClick"/> event.
        /// </summary>
        /// <param name="e">A <see cref="DMMControlMailMergeEventArgs"/> that contains the event data.</param>
        protected virtual void OnInsertHtmlClick(DMMControlMailMergeEventArgs e)
        {
            // Index 1 selects the second image in the shared collection. The button starts at
            // index 0 and nothing in this class sets it back, so the new image stays after the
            // first click.
            this.simpleButtonInsertHTML.ImageOptions.ImageIndex = 1;
            InsertHTMLClick?.Invoke(this, e);
        }

        #endregion Event Handlers for the Insert HTML Button

        private void hyperlinkLabelControl1_HyperlinkClick(object sender, DevExpress.Utils.HyperlinkClickEventArgs e)
        {
            OnTemplateClick();
        }

        private void layoutControlItemTemplateHyperlink_Shown(object sender, System.EventArgs e)
        {

        }

        private void simpleButtonInsertHTML_Click(object sender, EventArgs e)
        {
            // Only id and name are filled, so handlers receive the link text as the template name.
            Template t = new Template();
            t.id = this.TemplateId;
            t.name = this.TemplateDescription;
            this.OnInsertHtmlClick(new DMMControlMailMergeEventArgs(t));
        }

        private void DMMTemplateControl_PaddingChanged(object sender, EventArgs e)
        {

        }

        private void DMMTemplateControl_Load(object sender, EventArgs e)
        {

        }

        private void DMMTemplateControl_AutoSizeChanged(object sender, EventArgs e)
        {

        }

        #endregion Methods

        #region Accessors and Mutators

        public string TemplateDescription
        {
            get { return _templateDescription; }
            set
            {
                _templateDescription = value;
                this.hyperlinkLabelControl1.Text = value;
                // The same text is used as the tooltip, so text that the label cuts short with an
                // ellipsis can still be read in full.
                this.hyperlinkLabelControl1.ToolTip = value;
            }
        }

        public int TemplateId { get; set; }

        public string TemplateText
        {
            get { return _templateText; }
            set
            {
                _templateText = value;
                // This text goes to the grey caption under the link, not to the link itself.
                this.simpleLabelItemTemplateDescription.Text = value;
            }
        }

        #endregion Accessors and Mutators
    }
}
