/*
 * Side-panel user control that turns the user's clicks into events for its host and keeps tracking
 * settings in step with their checkboxes and radio group. Assigning UserInfo2 copies the account's
 * templates and rebuilds the Emails list as one card per template, newest ten first, padded with
 * spacers when there are fewer than five. The TrackEmail, TrackLinks, RecipientCounting and
 * TrackAggregate setters each raise SettingsChanged with all four current values, but only once
 * UserInfo2 is set, so values assigned before then change the UI without raising it. Header
 * buttons swap between the Home and Settings pages and open or close the Tracking Options and
 * Merge Fields groups. Choosing a merge field copies its {{name}} token to the clipboard.
 */
using RenvaZo.Objects;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraLayout;
using DevExpress.XtraLayout.Utils;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace RenvaZo.Controls
{
    public partial class DMMControl : XtraUserControl
    {
        /// <summary>
        /// Shared TracerX logger; VerboseCall wraps method bodies below in a using scope for
        /// verbose tracing, and every caught exception in this class goes to Log.Error instead of
        /// propagating.
        /// </summary>
        private static readonly TracerX.Logger Log = TracerX.Logger.GetLogger("DMMControl");

        #region Fields

        /// <summary>
        /// Written only by the CountRecipients setter; the checkbox handler writes
        /// _recipientCounting through RecipientCounting instead.
        /// </summary>
        private bool _countRecipients;
        private string _csvFileName;
        private bool _isIcUser;
        private List<Objects.CloudMailMergeFields> _mergeFields;
        private List<Template> _mmTemplates;
        private bool _recipientCounting;
        /// <summary>
        /// True means Overall tracking, matching the radio item values set in the designer (true =
        /// Overall, false = Individual).
        /// </summary>
        private bool _trackAggregate;
        private bool _trackEmail;
        private bool _trackLinks;
        /// <summary>
        /// Account data; while it is null the tracking setters still update the UI but raise no
        /// SettingsChanged.
        /// </summary>
        private UserInfo2 _userInfo2;

        #endregion

        /// <summary>
        /// Skins are registered before InitializeComponent, which assigns the default look-and-feel
        /// skin by name; the handlers wired below are ones the designer file does not attach.
        /// </summary>
        public DMMControl()
        {
            DevExpress.UserSkins.BonusSkins.Register();
            InitializeComponent();
            DevExpress.XtraEditors.WindowsFormsSettings.SetDPIAware();

            // custom button events
            this.layoutControlGroupHomeGroup.CustomButtonClick += layoutControlGroupHomeGroup_CustomButtonClick;
            this.layoutControlGroupSettingsGroup.CustomButtonClick += layoutControlGroupSettingsGroup_CustomButtonClick;
            this.layoutControlRoot.GroupExpandChanged += layoutControlRoot_GroupExpandChanged;
            this.layoutControlGroupTrackingOptions.CustomButtonClick += layoutControlGroupTrackingOptions_CustomButtonClick;
            cboMergeFields.EditValueChanged += cboMergeFields_EditValueChanged;
            searchControl1.KeyDown += searchControl1_KeyDown;
        }

        #region Events

        /// <summary>
        /// Raised when a template card is clicked; the args carry only that card's TemplateId.
        /// </summary>
        public event EventHandler<DMMControlMailMergeEventArgs> EditTemplate;

        public event EventHandler<EventArgs> ImportCsv;

        /// <summary>
        /// Raised from a card's insert-HTML action, with the Template taken from the card's own
        /// args.
        /// </summary>
        public event EventHandler<DMMControlMailMergeEventArgs> InsertHtml;

        public event EventHandler<EventArgs> ImportHtml;

        public event EventHandler<EventArgs> LogOut;

        public event EventHandler<DMMControlMailMergeEventArgs> MailMergeFieldSelected;

        public event EventHandler<EventArgs> PreviewEmail;

        /// <summary>
        /// Raised by RunTemplatesSearch with a creator filter ("me", "" or "not_by_me") and the
        /// search text.
        /// </summary>
        public event EventHandler<DMMControlMailMergeEventArgs> SearchFilterChanged;

        public event EventHandler<DMMControlMailMergeEventArgs> SearchQueryChanged;

        /// <summary>
        /// Carries all four settings (counting, opens, clicks, aggregate), not only the one that
        /// changed.
        /// </summary>
        public event EventHandler<DMMControlMailMergeEventArgs> SettingsChanged;

        /// <summary>
        /// Carries only TrackAggregate; the other settings in its args are not set by this control.
        /// </summary>
        public event EventHandler<DMMControlMailMergeEventArgs> TrackingOptionsChanged;

        #endregion

        #region Properties

        /// <summary>
        /// Sets the flag and the checkbox without raising SettingsChanged itself; if the checkbox
        /// value changes, its CheckedChanged handler passes the value on to RecipientCounting,
        /// which may raise it.
        /// </summary>
        public bool CountRecipients
        {
            get { return _countRecipients; }

            set
            {
                _countRecipients = value;
                chkCountRecipients.Checked = value;
            }
        }

        public string CSVFileName
        {
            get { return _csvFileName; }
            set
            {
                _csvFileName = value;
                // The full name goes in the tooltip because the link text is trimmed with an
                // ellipsis when it is too long for the label.
                hyperlinkLabelControlUploadCSV.ToolTip = value;
                // Null or empty leaves the link text as it was; for example "list.csv" gives
                // "Upload CSV (list.csv)".
                if (!String.IsNullOrEmpty(value))
                {
                    hyperlinkLabelControlUploadCSV.Text = $"Upload CSV ({value})";
                }
            }
        }

        public bool IsICUser
        {
            get { return _isIcUser; }

            set
            {
                _isIcUser = value;
                // The Emails group starts hidden in the designer, so template cards are only seen
                // while this is true.
                layoutControlGroupEmails.Visibility = value == true ? LayoutVisibility.Always : LayoutVisibility.Never;
            }
        }

        public List<CloudMailMergeFields> MergeFields
        {
            get { return _mergeFields; }
            set
            {
                _mergeFields = value;
                // Binding errors are logged rather than thrown, so the field keeps the new list
                // even when the combo rejects it.
                try
                {
                    cboMergeFields.Properties.DataSource = value;
                    // DropDownRows equal to the count lets the popup show every field without
                    // scrolling, e.g. 7 fields give 7 rows; a null list keeps the previous row
                    // count.
                    if (value != null)
                        cboMergeFields.Properties.DropDownRows = value.Count;
                }
                catch (Exception err)
                {
                    Log.Error(err);
                }
            }
        }

        public List<Template> MMTemplates
        {
            get { return _mmTemplates; }
            // Only stored; assigning it does not redraw the cards, which LoadTemplates does.
            set
            {
                _mmTemplates = value;
            }
        }

        public bool RecipientCounting
        {
            get { return _recipientCounting; }

            set
            {
                _recipientCounting = value;
                // Settings go out before the checkbox is synced, built from the new value plus the
                // other three current properties.
                if (UserInfo2 != null)
                {
                    var settings = new DMMControlMailMergeSettings();
                    settings.CountRecipients = value;
                    settings.EmailOpens = TrackEmail;
                    settings.LinkClicks = TrackLinks;
                    settings.TrackAggregate = TrackAggregate;
                    OnSettingsChanged(new DMMControlMailMergeEventArgs(settings));
                }
                // The comparison ends the loop: a checkbox click lands here with Checked already
                // equal, so it is not set again; a change from code sets Checked, whose handler
                // calls this setter once more with the same value.
                if (chkCountRecipients.Checked != value)
                    chkCountRecipients.Checked = value;
            }
        }

        public bool TrackAggregate
        {
            get { return _trackAggregate; }

            set
            {
                _trackAggregate = value;
                if (UserInfo2 != null)
                {
                    var settings = new DMMControlMailMergeSettings();
                    settings.TrackAggregate = value;
                    settings.CountRecipients = RecipientCounting;
                    settings.EmailOpens = TrackEmail;
                    settings.LinkClicks = TrackLinks;
                    OnSettingsChanged(new DMMControlMailMergeEventArgs(settings));
                }
                // Assigning the radio value raises SelectedIndexChanged only when the selection
                // changes; that handler sets this property again, and on that second pass the
                // value is unchanged, so the chain stops.
                radioGroupTrackingOptions.EditValue = value;
                var radioGroupHeader = value ? "Overall" : "Individual";
                // The group caption shows the choice, e.g. false gives "Tracking Options
                // (Individual)".
                layoutControlGroupTrackingOptions.Text = $"Tracking Options ({radioGroupHeader})";
            }
        }

        /// <summary>
        /// Same pattern as RecipientCounting: raise SettingsChanged with all four values when
        /// UserInfo2 is set, then sync the Email Opens checkbox only if it differs.
        /// </summary>
        public bool TrackEmail
        {
            get { return _trackEmail; }

            set
            {
                _trackEmail = value;
                if (UserInfo2 != null)
                {
                    var settings = new DMMControlMailMergeSettings();
                    settings.EmailOpens = value;
                    settings.CountRecipients = RecipientCounting;
                    settings.LinkClicks = TrackLinks;
                    settings.TrackAggregate = TrackAggregate;
                    OnSettingsChanged(new DMMControlMailMergeEventArgs(settings));
                }
                if (chkEmailOpens.Checked != value)
                    chkEmailOpens.Checked = value;
            }
        }

        /// <summary>
        /// Mirrors TrackEmail for the Link Clicks checkbox.
        /// </summary>
        public bool TrackLinks
        {
            get { return _trackLinks; }

            set
            {
                _trackLinks = value;
                if (UserInfo2 != null)
                {
                    var settings = new DMMControlMailMergeSettings();
                    settings.LinkClicks = value;
                    settings.CountRecipients = RecipientCounting;
                    settings.EmailOpens = TrackEmail;
                    settings.TrackAggregate = TrackAggregate;
                    OnSettingsChanged(new DMMControlMailMergeEventArgs(settings));
                }
                if (chkLinkClicks.Checked != value)
                    chkLinkClicks.Checked = value;
            }
        }

        public UserInfo2 UserInfo2
        {
            get { return _userInfo2; }

            set
            {
                _userInfo2 = value;
                if (value != null)
                {                    
                    int templateCountMax = 0;
                    List<Template> data = new List<Template>();
                    // Each account template is copied field by field (updated_at, id, name,
                    // username) into a Template, the shape LoadTemplates sorts and shows.
                    foreach (UserInfo2Template ut in value.data.templates)
                    {
                        Template t = new Template();
                        t.updated_at = ut.updated_at;
                        t.id = ut.id;
                        t.name = ut.name;
                        t.username = ut.username;
                        data.Add(t);
                        if (templateCountMax > 0 && data.Count == templateCountMax) break;
                    }
                    // Cards are rebuilt on every non-null assignment; assigning null keeps the
                    // current cards.
                    LoadTemplates(data);
                }
            }
        }

        #endregion

        #region Event Handlers

        private void DMMControl_Load(object sender, EventArgs e)
        {
            // Hiding tab headers leaves the Home and Settings group header buttons as the only way
            // to switch pages; both collapsible groups start closed. SetInitialState repeats these
            // steps for later calls.
            tabbedControlGroup1.ShowTabHeader = DevExpress.Utils.DefaultBoolean.False;
            layoutControlGroupTrackingOptions.Expanded = false;
            layoutControlGroupMergeFields.Expanded = false;
            tabbedControlGroup1.SelectedTabPage = layoutControlGroupHome;
        }

        private void cboCreatedBy_SelectedIndexChanged(object sender, EventArgs e)
        {
            using (Log.VerboseCall())
            {
                // Changing the creator filter runs the search at once, using whatever text is in
                // the search box.
                this.RunTemplatesSearch();
            }
        }

        private void cboMergeFields_EditValueChanged(object sender, EventArgs e)
        {
            using (Log.VerboseCall())
            {
                // Wired in the constructor; each new selection copies that field's token.
                ProcessSelectedMergeField();
            }
        }

        private void chkEmailOpens_CheckedChanged(object sender, EventArgs e)
        {
            using (Log.VerboseCall())
            {
                // Runs both for user clicks and when a setter writes Checked, routing the checkbox
                // value back into the property.
                this.TrackEmail = chkEmailOpens.Checked;
            }
        }

        private void chkLinkClicks_CheckedChanged(object sender, EventArgs e)
        {
            using (Log.VerboseCall())
            {
                this.TrackLinks = chkLinkClicks.Checked;
            }
        }

        private void chkCountRecipients_CheckedChanged(object sender, EventArgs e)
        {
            using (Log.VerboseCall())
            {
                this.RecipientCounting = chkCountRecipients.Checked;
            }
        }

        private void dmmTemplateControl_InsertHTMLClick(object sender, DMMControlMailMergeEventArgs e)
        {
            // Rewraps the card's Template in new args so subscribers see this control as the
            // sender.
            OnInsertHtml(new DMMControlMailMergeEventArgs(e.Template));
        }

        private void dmmTemplateControl_TemplateClick(object sender, DMMControlMailMergeEventArgs e)
        {
            // Only the card's TemplateId is forwarded to EditTemplate.
            OnEditTemplate(new DMMControlMailMergeEventArgs(e.TemplateId));
        }

        private void hyperlinkLabelControlLogOut_HyperlinkClick(object sender, DevExpress.Utils.HyperlinkClickEventArgs e)
        {
            OnLogOut();
        }

        private void hyperlinkLabelControlSendTest_HyperlinkClick(object sender, DevExpress.Utils.HyperlinkClickEventArgs e)
        {
            OnPreviewEmail();
        }

        private void hyperlinkLabelControlUploadCSV_HyperlinkClick(object sender, DevExpress.Utils.HyperlinkClickEventArgs e)
        {
            // Uploaded CSV file name is stored in the ToolTip property.
            ImportCsv?.Invoke(this, new EventArgs());
        }

        private void layoutControlGroupHomeGroup_CustomButtonClick(object sender, DevExpress.XtraBars.Docking2010.BaseButtonEventArgs e)
        {
            // The Home group's only header button opens the Settings page.
            tabbedControlGroup1.SelectedTabPage = layoutControlGroupSettings;
        }

        private void layoutControlGroupMergeFields_CustomButtonClick(object sender, DevExpress.XtraBars.Docking2010.BaseButtonEventArgs e)
        {
            // Toggles the group from its header buttons; Expanded is set last, and
            // layoutControlRoot_GroupExpandChanged reacts to that change to settle button
            // visibility and border colour.
            if (layoutControlGroupMergeFields.Expanded)
            {
                layoutControlGroupMergeFields.CustomHeaderButtons[0].Properties.Visible = false;
                layoutControlGroupMergeFields.CustomHeaderButtons[1].Properties.Visible = true;
                layoutControlGroupMergeFields.Expanded = false;
            }
            else
            {
                layoutControlGroupMergeFields.CustomHeaderButtons[0].Properties.Visible = true;
                layoutControlGroupMergeFields.CustomHeaderButtons[1].Properties.Visible = false;
                layoutControlGroupMergeFields.Expanded = true;
            }
        }

        private void layoutControlGroupSettingsGroup_CustomButtonClick(object sender, DevExpress.XtraBars.Docking2010.BaseButtonEventArgs e)
        {
            // The Settings group's Home header button returns to the Home page.
            tabbedControlGroup1.SelectedTabPage = layoutControlGroupHome;
        }

        private void layoutControlRoot_GroupExpandChanged(object sender, LayoutGroupEventArgs e)
        {
            // Button 0 and button 1 are alternatives: collapsed shows 0, expanded shows 1. The
            // designer also allows expand on double-click, which lands here as well.
            if (e.Group == this.layoutControlGroupMergeFields)
            {
                if (e.Group.Expanded)
                {
                    layoutControlGroupMergeFields.CustomHeaderButtons[0].Properties.Visible = false;
                    layoutControlGroupMergeFields.CustomHeaderButtons[1].Properties.Visible = true;
                    // Border colour encodes state: grey 225 expanded, white collapsed, and
                    // near-white 248 while merge fields are disabled, matching
                    // ToggleMergeFieldsState.
                    if (layoutControlItemMergeFields.Enabled)
                        layoutControlGroupMergeFields.AppearanceGroup.BorderColor = Color.FromArgb(225, 225, 225);
                    else
                        layoutControlGroupMergeFields.AppearanceGroup.BorderColor = Color.FromArgb(248, 248, 248);
                }
                else
                {
                    layoutControlGroupMergeFields.CustomHeaderButtons[0].Properties.Visible = true;
                    layoutControlGroupMergeFields.CustomHeaderButtons[1].Properties.Visible = false;
                    if (layoutControlItemMergeFields.Enabled)
                        layoutControlGroupMergeFields.AppearanceGroup.BorderColor = Color.White;
                    else
                        layoutControlGroupMergeFields.AppearanceGroup.BorderColor = Color.FromArgb(248, 248, 248);
                }
            }
            // Tracking Options has no disabled state here, so only expansion picks its border.
            if (e.Group == this.layoutControlGroupTrackingOptions)
            {
                if (e.Group.Expanded)
                {
                    layoutControlGroupTrackingOptions.CustomHeaderButtons[0].Properties.Visible = false;
                    layoutControlGroupTrackingOptions.CustomHeaderButtons[1].Properties.Visible = true;
                    layoutControlGroupTrackingOptions.AppearanceGroup.BorderColor = Color.FromArgb(225, 225, 225);
                }
                else
                {
                    layoutControlGroupTrackingOptions.CustomHeaderButtons[0].Properties.Visible = true;
                    layoutControlGroupTrackingOptions.CustomHeaderButtons[1].Properties.Visible = false;
                    layoutControlGroupTrackingOptions.AppearanceGroup.BorderColor = Color.White;
                }
            }
        }

        private void layoutControlGroupTrackingOptions_CustomButtonClick(object sender, DevExpress.XtraBars.Docking2010.BaseButtonEventArgs e)
        {
            // Same toggle as the merge fields header buttons, applied to the Tracking Options
            // group.
            if (layoutControlGroupTrackingOptions.Expanded)
            {
                layoutControlGroupTrackingOptions.CustomHeaderButtons[0].Properties.Visible = false;
                layoutControlGroupTrackingOptions.CustomHeaderButtons[1].Properties.Visible = true;
                layoutControlGroupTrackingOptions.Expanded = false;
            }
            else
            {
                layoutControlGroupTrackingOptions.CustomHeaderButtons[0].Properties.Visible = true;
                layoutControlGroupTrackingOptions.CustomHeaderButtons[1].Properties.Visible = false;
                layoutControlGroupTrackingOptions.Expanded = true;
            }
        }


        /// <summary>
        /// Switches between overall and individual tracking and enables merge fields for individual tracking.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void radioGroupTrackingOptions_SelectedIndexChanged(object sender, EventArgs e)
        {
            // EditValue holds the radio item value: true for Overall, false for Individual.
            // Setting TrackAggregate raises SettingsChanged when UserInfo2 is set and updates the
            // caption.
            if (Convert.ToBoolean(radioGroupTrackingOptions.EditValue) == true)
            {
                TrackAggregate = true;
            }
            else
            {
                TrackAggregate = false;
            }
            // A separate TrackingOptionsChanged follows with only TrackAggregate filled in.
            DMMControlMailMergeSettings lSets = new DMMControlMailMergeSettings();
            lSets.TrackAggregate = Convert.ToBoolean(radioGroupTrackingOptions.EditValue);
            OnTrackingOptionsChanged(new DMMControlMailMergeEventArgs(lSets));
            // Merge fields are enabled only for Individual tracking: EditValue false gives enable
            // true.
            this.ToggleMergeFieldsState(!Convert.ToBoolean(radioGroupTrackingOptions.EditValue));
        }

        private void searchControl1_KeyDown(object sender, KeyEventArgs e)
        {
            // Only Enter is marked handled, so the other keys keep their normal editing. Searching
            // runs only through RunTemplatesSearch.
            if (e.KeyCode == Keys.Enter)
            {
                // The designer turns off AllowAutoApply, so typing alone does not filter the list.
                e.Handled = true;
                RunTemplatesSearch();
            }
        }


        private void simpleButtonImportHTML_Click(object sender, EventArgs e)
        {
            // The button and the public ImportHTML both end in OnImportHtml.
            ImportHTML();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Public entry so the host can raise the same ImportHtml event as the import button.
        /// </summary>
        public void ImportHTML()
        {
            using (Log.VerboseCall())
            {
                OnImportHtml();
            }
        }

        public void LoadSettings()
        {
            using (Log.VerboseCall())
            {
                // Only resets tab page and group expansion; no setting values are read or changed.
                this.SetInitialState();
            }
        }

        /// <summary>
        /// Passes in collection of templates to display.
        /// </summary>
        /// <param name="t"></param>
        public void LoadTemplates(List<RenvaZo.Objects.Template> t)
        {
            using (Log.VerboseCall())
            {
                // A null list is logged and ignored, leaving the current cards in place; an empty
                // list clears them and shows the placeholder space.
                if (t == null)
                {
                    Log.Error("Null templates!");
                    return;
                }

                bool useExpirmentalStackMethod = true;
                bool stackingMethodCurrentTest = false;
                bool scrollingTest = true;
                int templateCountMax = 10;
                // Newest ten by updated_at; e.g. 14 templates leave the 10 most recently updated,
                // in descending order.
                List<Template> templates = t.OrderByDescending(x => x.updated_at).Take(templateCountMax).ToList();
                // Both locals are aliases for designer fields: cards live in the Emails group of
                // the root layout control.
                LayoutControlGroup lcgEmailsReplaceWithDynamicPanel = this.layoutControlGroupEmails;
                LayoutControl emailsLayoutControlReplaceWithDynamicPanelMaybe = this.layoutControlRoot;

                try
                {
                    // The designer's placeholder space is shown only when there are no cards.
                    emptySpaceItemTemplates.Visibility = templates.Count > 0 ? LayoutVisibility.Never
                     : LayoutVisibility.Always;
                    #region Remove previous template items
                    // Walks backward because each Remove shifts later indexes; old cards are found
                    // by the "TemplateGroup" tag set when they were added.
                    for (int i = lcgEmailsReplaceWithDynamicPanel.Items.Count; i > 0; i--)
                    {
                        // Remove previous template items before adding new ones.
                        var item = lcgEmailsReplaceWithDynamicPanel.Items[i - 1];
                        if (item.Tag?.ToString() == "TemplateGroup")
                        {
                            LayoutGroup itemAsGroup = (LayoutGroup)item;
                            for (int j = itemAsGroup.Items.Count; j > 0; j--)
                            {
                                var childItem = itemAsGroup.Items[j - 1];
                                // Tagged children, the "TemplateItem" card items, are removed
                                // before their group.
                                if (childItem.Tag != null)
                                {
                                    Log.Verbose("Removing " + childItem.Name);
                                    emailsLayoutControlReplaceWithDynamicPanelMaybe.Remove(childItem, true);
                                }
                            }
                            Log.Verbose("Removing " + item.Name);
                            emailsLayoutControlReplaceWithDynamicPanelMaybe.Remove(item, true);
                        }
                    }



                    // Spacers are cleared in a second pass by their own tag, since they sit beside
                    // the card groups rather than inside them.
                    for (int i = lcgEmailsReplaceWithDynamicPanel.Items.Count; i > 0; i--)
                    {
                        // Remove previous template space items before adding new ones.
                        var item = lcgEmailsReplaceWithDynamicPanel.Items[i - 1];
                        if (item.Tag?.ToString() == "TemplateEmptySpaceItem")
                        {
                            emailsLayoutControlReplaceWithDynamicPanelMaybe.Remove(item, true);
                        }
                    }
                    #endregion //end remove
                    int templateCounter = 0;
                    foreach (var template in templates)
                    {

                        #region Dynamic inner group
                        // BeginUpdate and EndUpdate bracket each card, so the layout recalculates
                        // once per card rather than on every property change.
                        emailsLayoutControlReplaceWithDynamicPanelMaybe.BeginUpdate();
                        var addTimeOrDayMonth = "";
                        // Same calendar day as now shows the time, e.g. "3:15 PM" under an English
                        // culture; any other day shows month and day, e.g. "Mar 7". Day of year
                        // and year must both match, so the same date a year earlier shows month
                        // and day.
                        if ((template.updated_at.DayOfYear == DateTime.Now.DayOfYear)
                            && (template.updated_at.Year == DateTime.Now.Year))
                        {
                            addTimeOrDayMonth = template.updated_at.ToShortTimeString() ?? "";
                        }
                        else
                        {
                            addTimeOrDayMonth = $"{template.updated_at.ToString("MMM")} {template.updated_at.Day}";
                        }
                        // Card subtitle, e.g. "Last opened Mar 7, " followed by the username.
                        var emailsText = $"Last opened {addTimeOrDayMonth}, {template.username}";
                        

                        // One borderless group per card, numbered from 1 and tagged so the next
                        // load can find and remove it.
                        LayoutControlGroup dynamicGroup = lcgEmailsReplaceWithDynamicPanel.AddGroup();
                        dynamicGroup.GroupBordersVisible = false;
                        dynamicGroup.Name = $"layoutControlGroupTemplateCard{templateCounter + 1}";
                        dynamicGroup.Tag = "TemplateGroup";

                        // Card clicks are forwarded through the handlers above; each reload
                        // creates new card controls.
                        DMMTemplateControl dynamicTemplateControl = new DMMTemplateControl();              // create and setup the DMMTemplateControl
                        dynamicTemplateControl.TemplateClick += dmmTemplateControl_TemplateClick;
                        dynamicTemplateControl.InsertHTMLClick += dmmTemplateControl_InsertHTMLClick;
                        dynamicTemplateControl.Name = $"dmmTemplateControl{templateCounter + 1}";
                        dynamicTemplateControl.TemplateDescription = template.name;
                        dynamicTemplateControl.TemplateText = emailsText;
                        dynamicTemplateControl.TemplateId = template.id;
                        // Minimum height and the item's maximum height both use the card's height
                        // plus 20; a 0 width sets no width limit.
                        dynamicTemplateControl.MinimumSize = new Size(0, dynamicTemplateControl.Size.Height + 20);
                        Log.Verbose($"{dynamicTemplateControl.Name} Size = {dynamicTemplateControl.Size}; MinimumSize = {dynamicTemplateControl.MinimumSize}; MaximumSize = {dynamicTemplateControl.MaximumSize}");
                        Log.Verbose($"{dynamicGroup.Name} Size = {dynamicGroup.Size}; MinimumSize = {dynamicGroup.MinSize}; MaximumSize = {dynamicGroup.MaxSize}");

                        LayoutControlItem dynamicItem = dynamicGroup.AddItem();      // add DMMTemplateControl to the LayoutControlItem
                        dynamicItem.Name = $"templateControlLayout{templateCounter + 1}";
                        dynamicItem.TextVisible = false;
                        dynamicItem.Tag = "TemplateItem";
                        dynamicItem.Control = dynamicTemplateControl;
                        if (stackingMethodCurrentTest)
                        {
                            dynamicItem.SizeConstraintsType = SizeConstraintsType.Custom;
                        }
                        dynamicItem.MaxSize = new Size(0, dynamicTemplateControl.Size.Height + 20);
                        Log.Verbose($"{dynamicItem.Name} Size = {dynamicItem.Size}; MinSize = {dynamicItem.MinSize}; MaxSize = {dynamicItem.MaxSize}");

                        templateCounter++;

                        int minimumTemplates = 5;
                        // Padding runs once, after the last card has been added.
                        if ((templateCounter == templates.Count) && useExpirmentalStackMethod)
                        {
                            // With fewer than five cards, spacers the height of the last card item
                            // fill the group and auto-scroll is turned off; e.g. 3 cards add 5 - 3
                            // + 1 = 3 spacers.
                            if (templateCounter < minimumTemplates)
                            {
                                // if there are less than minimum number of templates (currently 5) create a new number to fill the space
                                for (int i = 0; i < (minimumTemplates - templateCounter + 1); i++)
                                {
                                    DevExpress.XtraLayout.EmptySpaceItem spaceItem = emailsLayoutControlReplaceWithDynamicPanelMaybe.CreateEmptySpaceItem(lcgEmailsReplaceWithDynamicPanel);
                                    spaceItem.Tag = "TemplateEmptySpaceItem";
                                    spaceItem.MaxSize = new Size(0, dynamicItem.Height);
                                    spaceItem.MinSize = new Size(1, dynamicItem.Height);
                                    spaceItem.Size = new Size(dynamicItem.Width, dynamicItem.Height);
                                    spaceItem.SizeConstraintsType  = SizeConstraintsType.Custom;
                                    spaceItem.Name = $"emptySpaceItemForTemplates{i}";
                                    Log.Verbose($"ADDING {spaceItem.Name}; Height = {spaceItem.Size.Height} (from {dynamicItem.Name}.Height = {dynamicItem.Height})");
                                    // Each spacer is inserted directly below the last card group;
                                    // all share one height, so their order does not change the
                                    // look.
                                    spaceItem.Move(dynamicGroup, InsertType.Bottom);
                                    Log.Verbose($"ADDED {spaceItem.Name}; Height = {spaceItem.Size.Height} (from {dynamicItem.Name}.Height = {dynamicItem.Height})");
                                }
                                scrollingTest = false;
                            }
                            else
                            {
                                // or else use empty space
                                DevExpress.XtraLayout.EmptySpaceItem spaceItem = emailsLayoutControlReplaceWithDynamicPanelMaybe.CreateEmptySpaceItem(lcgEmailsReplaceWithDynamicPanel);
                                // With five or more cards, a single spacer with default size
                                // limits goes below the last card and auto-scroll stays on.
                                spaceItem.Tag = "TemplateEmptySpaceItem";
                                spaceItem.Name = "emptySpaceItemForBottomOfTemplates";
                                spaceItem.Move(dynamicGroup, InsertType.Bottom);
                                Log.Verbose($"{spaceItem.Name} Size = {spaceItem.Size}; {spaceItem.MinSize} MinSize = {spaceItem.MinSize}; MaxSize = {spaceItem.MaxSize}");
                            }
                        }
                        #endregion                        
                        emailsLayoutControlReplaceWithDynamicPanelMaybe.EndUpdate();
                    }
                }
                catch (Exception err)
                {
                    // A failure while rebuilding is logged; cards added before it stay in the
                    // list.
                    Log.Error(err);
                }
                #region Scrolling Test              
                // AutoScroll is on unless padding spacers were added; an empty list also leaves it
                // on.
                emailsLayoutControlReplaceWithDynamicPanelMaybe.AutoScroll = scrollingTest;
                // Logs each remaining item's height, last to first.
                for (int i = lcgEmailsReplaceWithDynamicPanel.Items.Count; i > 0; i--)
                {
                    var dynamicGroup = lcgEmailsReplaceWithDynamicPanel.Items[i - 1];
                    Log.Verbose($"{dynamicGroup.Name}: Height = {dynamicGroup.Size.Height}");
                }
                #endregion // end scrolling test                
            }
        }

        /// <summary>
        /// Each On method raises its event through a null-conditional call, so nothing happens when
        /// no handler is attached; they are virtual so a subclass can hook in.
        /// </summary>
        protected virtual void OnEditTemplate(DMMControlMailMergeEventArgs e)
        {
            this.EditTemplate?.Invoke(this, e);
        }

        protected virtual void OnImportHtml()
        {
            ImportHtml?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnInsertHtml(DMMControlMailMergeEventArgs e)
        {
            InsertHtml?.Invoke(this, e);
        }

        protected virtual void OnLogOut()
        {
            LogOut?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnMailMergeFieldSelected(DMMControlMailMergeEventArgs e)
        {
            this.MailMergeFieldSelected?.Invoke(this, e);
        }

        protected virtual void OnPreviewEmail()
        {
            PreviewEmail?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnSearchFilterChanged(DMMControlMailMergeEventArgs e)
        {
            this.SearchFilterChanged?.Invoke(this, e);
        }

        protected virtual void OnSearchQueryChanged(DMMControlMailMergeEventArgs e)
        {
            this.SearchQueryChanged?.Invoke(this, e);
        }

        protected virtual void OnSettingsChanged(DMMControlMailMergeEventArgs e)
        {
            this.SettingsChanged?.Invoke(this, e);
        }

        protected virtual void OnTrackingOptionsChanged(DMMControlMailMergeEventArgs e)
        {
            this.TrackingOptionsChanged?.Invoke(this, e);
        }

        private void ProcessSelectedMergeField()
        {
            try
            {
                // Both labels are shown before the work, so they stay visible even when copying
                // fails and the error is logged.
                simpleLabelItemMergeFieldCopied.Visibility = LayoutVisibility.Always;
                simpleLabelItemMergeFieldInstructions.Visibility = LayoutVisibility.Always;
                Objects.CloudMailMergeFields cmMergeFields = (Objects.CloudMailMergeFields)cboMergeFields.GetSelectedDataRow();
                string fieldName = cmMergeFields.FieldName;
                // Braces are added only where missing: "firstname" becomes "{{firstname}}", and
                // "{{firstname" gains only the closing pair.
                if (!fieldName.Contains("{{"))
                {
                    fieldName = "{{" + fieldName;
                }

                if (!fieldName.Contains("}}"))
                {
                    fieldName += "}}";
                }

                // The clipboard gets the wrapped token, while the event below sends the raw
                // FieldName.
                System.Windows.Forms.Clipboard.SetText(fieldName);
                // Replaces the designer placeholder text with the field's label, e.g. "'First
                // Name' copied.".
                simpleLabelItemMergeFieldCopied.Text = "'" + cmMergeFields.FieldLabel + "' copied.";
                OnMailMergeFieldSelected(new DMMControlMailMergeEventArgs(cmMergeFields.FieldName));
            }
            catch (Exception err)
            {
                Log.Error(err);
            }
        }

        private void RunTemplatesSearch()
        {
            using (Log.VerboseCall())
            {
                try
                {
                    // Text equal to the search box's placeholder prompt counts as an empty query;
                    // a null EditValue gives a null query.
                    string query = searchControl1.EditValue?.ToString() == "Search email or creator name" ? "" : searchControl1.EditValue?.ToString();
                    // Matched in lower case against the three designer items; any other text
                    // raises no event.
                    switch (cboCreatedBy.EditValue.ToString().ToLower())
                    {
                        case "created by me":
                            OnSearchFilterChanged(new DMMControlMailMergeEventArgs("me", query));
                            break;

                        case "created by anyone":
                            OnSearchFilterChanged(new DMMControlMailMergeEventArgs("", query));
                            break;

                        case "not created by me":
                            OnSearchFilterChanged(new DMMControlMailMergeEventArgs("not_by_me", query));
                            break;
                    }
                }
                catch (Exception err)
                {
                    Log.Error(err);
                }
            }
        }

        /// <summary>
        /// Sets the control back to it's initial display state.
        /// </summary>
        public void SetInitialState()
        {
            // this should be the initial state
            tabbedControlGroup1.ShowTabHeader = DevExpress.Utils.DefaultBoolean.False;
            // Same steps as DMMControl_Load, callable again after the user has switched pages or
            // opened groups.
            layoutControlGroupTrackingOptions.Expanded = false;
            layoutControlGroupMergeFields.Expanded = false;
            tabbedControlGroup1.SelectedTabPage = layoutControlGroupHome;
                        
        }

        private void ToggleMergeFieldsState(bool enable)
        {
            // Enabled is set before Expanded because the expand change goes through
            // layoutControlRoot_GroupExpandChanged, which reads this item's Enabled to pick the
            // border. Disabling collapses the group with border 248; enabling expands it with
            // border 225.
            this.layoutControlItemMergeFields.Enabled = enable;

            this.layoutControlGroupMergeFields.CustomHeaderButtons[0].Properties.Enabled = enable;
            this.layoutControlGroupMergeFields.CustomHeaderButtons[1].Properties.Enabled = enable;
            if (enable)
            {
                this.layoutControlGroupMergeFields.AppearanceGroup.BorderColor = System.Drawing.Color.FromArgb(225, 225, 225);
                this.layoutControlGroupMergeFields.Expanded = true;
            }

            else
            {
                this.layoutControlGroupMergeFields.AppearanceGroup.BorderColor = System.Drawing.Color.FromArgb(248, 248, 248);
                this.layoutControlGroupMergeFields.Expanded = false;
            }
        }


        public void HideTrackingOptions()
        {
            // HideToCustomization takes the group out of the visible layout into the layout
            // control's hidden items.
            layoutControlGroupTrackingOptions.HideToCustomization();
        }

        public void HideMergeFields()
        {
            // Same for Merge Fields; ToggleMergeFieldsState still changes the hidden group's
            // state.
            layoutControlGroupMergeFields.HideToCustomization();
        }
        #endregion


    }
}
