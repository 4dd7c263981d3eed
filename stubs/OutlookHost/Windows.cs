// Stands in for Outlook's windows: the explorer (folder list, item list, ribbon, regions) and the inspector (item fields, ribbon, regions, Send), drawn with Windows Forms over the in-memory Outlook.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using AddinExpress.Host;
using AddinExpress.MSO;
using AddinExpress.OL;
using OfficeStandIn;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace OutlookHost
{
    /// <summary>What both windows share: the add-in's ribbon as tool strips at the top and its regions docked around the body.</summary>
    abstract class HostWindow : Form
    {
        readonly Panel ribbon = new Panel { Dock = DockStyle.Top, Height = 0 };
        protected readonly Panel Body = new Panel { Dock = DockStyle.Fill };

        protected HostWindow(string caption)
        {
            Text = caption; Size = new Size(1200, 800); StartPosition = FormStartPosition.WindowsDefaultLocation;
            Controls.Add(Body);
            Controls.Add(ribbon);
            Shown += (s, e) => RefreshRibbon(); // Office asks the ribbon again once the window is on screen
        }

        protected abstract object Context { get; }
        protected abstract HostRibbon? Ribbon { get; }

        // One ToolStrip per tab; every caption, visibility, enabled and pressed state is asked through the host (the add-in's PropertyChanging).
        internal void RefreshRibbon()
        {
            if (Program.Host == null || Ribbon == null) return;
            var strips = new List<ToolStrip>();
            var menus = new Dictionary<ADXRibbonCustomControl, ToolStripItemCollection>();
            ToolStrip strip = null;
            int hiddenBelow = int.MaxValue;
            IList<RibbonControlState> states;
            Program.Asking = true;
            try { states = Program.Host.GetRibbon(Ribbon.Value, Context); }
            finally { Program.Asking = false; }
            foreach (var s in states)
            {
                if (s.Level > hiddenBelow) continue;
                var c = s.Control;
                // a contextual tab (tabSet) shows only in its context: the explorer's inline response
                bool shown = s.Visible && (!(c is ADXRibbonTab t) || t.Context == "" || (Context as Outlook._Explorer)?.ActiveInlineResponse != null);
                hiddenBelow = shown ? int.MaxValue : s.Level;
                if (!shown) continue;
                string caption = string.IsNullOrEmpty(s.Caption) ? (c as ADXRibbonTab)?.IdMso ?? c.Id : s.Caption;
                if (s.Kind == "tab")
                {
                    strip = new ToolStrip { Dock = DockStyle.Top, GripStyle = ToolStripGripStyle.Hidden };
                    strip.Items.Add(new ToolStripLabel(caption) { Font = new Font(strip.Font, FontStyle.Bold) });
                    strips.Add(strip);
                    continue;
                }
                if (strip == null) continue;
                var into = c.Parent != null && menus.TryGetValue(c.Parent, out var m) ? m : strip.Items;
                bool inMenu = into != strip.Items;
                ToolStripItem item;
                switch (s.Kind)
                {
                    case "group":
                        strip.Items.Add(new ToolStripSeparator());
                        item = new ToolStripLabel(caption) { ForeColor = SystemColors.GrayText };
                        break;
                    case "menu":
                        var dd = inMenu ? new ToolStripMenuItem(caption) : (ToolStripDropDownItem)new ToolStripDropDownButton(caption);
                        menus[c] = dd.DropDownItems;
                        item = dd;
                        break;
                    case "labelControl":
                        item = new ToolStripLabel(caption);
                        break;
                    default: // button, toggleButton, dialogBoxLauncher
                        if (s.Kind == "dialogBoxLauncher") caption = "...";
                        item = inMenu ? new ToolStripMenuItem(caption) { Checked = s.Pressed } : (ToolStripItem)new ToolStripButton(caption) { Checked = s.Pressed };
                        item.Click += (o, e) => ClickControl(c);
                        break;
                }
                item.Enabled = s.Enabled;
                if (s.Image != null) { item.Image = s.Image; item.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText; }
                into.Add(item);
            }
            SuspendLayout();
            foreach (var old in ribbon.Controls.Cast<Control>().ToList()) old.Dispose();
            for (int i = strips.Count - 1; i >= 0; i--) ribbon.Controls.Add(strips[i]);
            ribbon.Height = strips.Sum(x => x.PreferredSize.Height);
            ResumeLayout(true);
        }

        void ClickControl(ADXRibbonCustomControl control)
        {
            Program.Host.Click(control, Context);
            Program.FlushErrors();
            // Office asks a ribbon's get-callbacks again only after the add-in invalidates a
            // control. Here every click also queues a refresh that asks the ribbons of all open
            // windows again.
            Program.QueueRibbonRefresh();
        }

        // A region form becomes a child of the window, docked right (sidebars) or, for inspector form regions, at the bottom.
        internal void AddRegion(HostRegion region)
        {
            var f = region.Form;
            f.TopLevel = false;
            f.FormBorderStyle = FormBorderStyle.None;
            // With Add-in Express in Outlook, each region is placed by its layout, such as a
            // subpane above, below or beside the item list or reading pane. Here every explorer
            // region, and every inspector region not laid out as ilForm, is docked right whatever
            // its layout.
            f.Dock = !region.InExplorer && region.Item.InspectorLayout == ADXOlInspectorLayout.ilForm ? DockStyle.Bottom : DockStyle.Right;
            Body.Controls.Add(f);
        }
    }

    sealed class ExplorerWindow : HostWindow
    {
        readonly OutlookExplorer explorer;
        readonly TreeView tree = new TreeView { Dock = DockStyle.Left, Width = 210, HideSelection = false };
        readonly ListView list = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, HideSelection = false };
        /// <summary>
        /// Outlook updates its folder list from its own events. Here the tree is polled every 700
        /// ms and rebuilt only when the joined folder paths and item counts differ from the last
        /// build.
        /// </summary>
        readonly Timer timer = new Timer { Interval = 700 };
        Outlook.Items items;
        string treeShape = "";
        bool filling, selectionQueued;

        public ExplorerWindow(OutlookExplorer explorer) : base(explorer.Caption)
        {
            this.explorer = explorer;
            var bar = new ToolStrip { Dock = DockStyle.Top, GripStyle = ToolStripGripStyle.Hidden };
            bar.Items.Add(new ToolStripButton("New Email", null, (s, e) => { Program.App.Compose(); Program.FlushErrors(); }));
            bar.Items.Add(new ToolStripButton("New Appointment", null, (s, e) => { ((OutlookItem)Program.App.CreateItem(Outlook.OlItemType.olAppointmentItem)).Display(); Program.FlushErrors(); }));
            bar.Items.Add(new ToolStripButton("Delete", null, (s, e) => { foreach (var i in list.SelectedItems.Cast<ListViewItem>().Select(r => r.Tag).OfType<OutlookItem>().ToList()) i.Delete(); Program.FlushErrors(); }));
            list.Columns.Add("Subject", 320); list.Columns.Add("From", 190); list.Columns.Add("Received", 140);
            Body.Controls.Add(list);
            Body.Controls.Add(tree);
            Controls.Add(bar);
            tree.AfterSelect += (s, e) => { if (!filling && e.Node.Tag is Outlook.MAPIFolder f) SwitchTo(f); };
            list.SelectedIndexChanged += (s, e) => QueueSelect();
            list.DoubleClick += (s, e) => { if (list.FocusedItem?.Tag is OutlookItem i) { i.Display(); Program.FlushErrors(); } };
            timer.Tick += (s, e) => { FillTree(); Program.FlushErrors(); };
            Activated += (s, e) => { if (Program.App.ActiveInspector() != null) explorer.Activate(); };
            FormClosing += (s, e) => { timer.Stop(); Program.Exit(explorer); };
            Program.Register(explorer, this);
            FillTree();
            Watch();
            timer.Start();
        }

        protected override object Context => explorer;
        protected override HostRibbon? Ribbon => HostRibbon.Explorer;

        // The folder list; rebuilt when folders or their item counts change.
        void FillTree()
        {
            var stores = Program.App.Profile.Stores.Cast<Outlook.Store>().Select(s => (OutlookFolder)s.GetRootFolder()).ToList();
            string shape = string.Join("|", stores.SelectMany(r => r.AllFolders()).Select(f => f.FolderPath + f.Items.Count));
            if (shape == treeShape) return;
            treeShape = shape;
            filling = true;
            tree.BeginUpdate();
            tree.Nodes.Clear();
            foreach (var root in stores) tree.Nodes.Add(Node(root));
            tree.ExpandAll();
            tree.EndUpdate();
            filling = false;
        }

        TreeNode Node(OutlookFolder f)
        {
            var n = new TreeNode(f.Items.Count > 0 && f.Parent is Outlook.MAPIFolder ? f.Name + " (" + f.Items.Count + ")" : f.Name) { Tag = f };
            foreach (OutlookFolder sub in f.Folders) n.Nodes.Add(Node(sub));
            if (ReferenceEquals(f, explorer.CurrentFolder)) tree.SelectedNode = n;
            return n;
        }

        void SwitchTo(Outlook.MAPIFolder folder)
        {
            explorer.CurrentFolder = folder; // BeforeFolderSwitch may cancel
            treeShape = "";
            FillTree();
            Watch();
            Text = explorer.Caption;
            Program.FlushErrors();
        }

        // The item list follows the current folder's ItemAdd/ItemChange/ItemRemove.
        void Watch()
        {
            if (items != null) { items.ItemAdd -= Changed; items.ItemChange -= Changed; items.ItemRemove -= FillList; }
            items = explorer.CurrentFolder.Items;
            items.ItemAdd += Changed; items.ItemChange += Changed; items.ItemRemove += FillList;
            FillList();
        }

        void Changed(object item) => FillList();

        void FillList()
        {
            if (InvokeRequired) { BeginInvoke((Action)FillList); return; }
            var selected = list.SelectedItems.Cast<ListViewItem>().Select(i => i.Tag).ToList();
            filling = true;
            list.BeginUpdate();
            list.Items.Clear();
            foreach (var o in explorer.CurrentFolder.Items)
            {
                var i = (OutlookItem)o;
                string from = "", when = "";
                if (i is OutlookMailItem m) { from = m.SenderName; when = (m.Sent ? m.ReceivedTime : m.LastModificationTime).ToString("g"); }
                else if (i is OutlookAppointmentItem a) { from = a.Location; when = a.Start.ToString("g"); }
                else if (i is OutlookContactItem c) from = c.Email1Address;
                var row = new ListViewItem(new[] { i.Subject, from, when }) { Tag = i };
                list.Items.Add(row);
                row.Selected = selected.Contains(i);
            }
            list.EndUpdate();
            filling = false;
        }

        // Selecting rows is the user's selection: Explorer.Select raises SelectionChange (once per change).
        void QueueSelect()
        {
            if (filling || selectionQueued) return;
            selectionQueued = true;
            BeginInvoke((Action)(() =>
            {
                selectionQueued = false;
                explorer.Select(list.SelectedItems.Cast<ListViewItem>().Select(i => i.Tag).ToArray());
                Program.FlushErrors();
            }));
        }
    }

    sealed class InspectorWindow : HostWindow
    {
        readonly OutlookInspector inspector;
        readonly OutlookItem item;
        readonly HostRibbon? kind;
        readonly Dictionary<string, TextBox> fields = new Dictionary<string, TextBox>();
        readonly Dictionary<string, string> original = new Dictionary<string, string>();
        readonly Label status = new Label { Dock = DockStyle.Bottom, Height = 22, ForeColor = Color.Firebrick, TextAlign = ContentAlignment.MiddleLeft };
        /// <summary>
        /// Outlook edits a mail's body in Word with its formatting. This window shows and edits the
        /// plain-text Body, and Send writes the edited text back through Body.
        /// </summary>
        readonly TextBox body = new TextBox { Dock = DockStyle.Fill, Multiline = true, ScrollBars = ScrollBars.Vertical };
        string bodyText;
        bool closedByOutlook;

        public InspectorWindow(Outlook.Inspector i) : base(i.Caption)
        {
            inspector = (OutlookInspector)i;
            Size = new Size(1000, 700);
            item = (OutlookItem)i.CurrentItem;
            kind = AddinHost.RibbonOf(i);
            bool compose = kind == HostRibbon.MailCompose || kind == HostRibbon.Appointment;
            var grid = new TableLayoutPanel { Dock = DockStyle.Top, ColumnCount = 2, AutoSize = true, Padding = new Padding(4) };
            grid.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 90));
            grid.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            void Field(string name, string value, bool editable)
            {
                var box = new TextBox { Text = value ?? "", ReadOnly = !editable, Dock = DockStyle.Fill };
                grid.Controls.Add(new Label { Text = name, AutoSize = true, Anchor = AnchorStyles.Left });
                grid.Controls.Add(box);
                fields[name] = box; original[name] = box.Text;
            }
            // Outlook's contact form lets a contact's fields be edited and saved. Here the contact
            // fields are created read-only, and only mail and appointments have a way to write
            // edits back.
            if (item is OutlookMailItem m)
            {
                if (m.Sent) { Field("From", m.SenderName + " <" + m.SenderEmailAddress + ">", false); Field("Received", m.ReceivedTime.ToString("g"), false); }
                Field("To", m.To, compose); Field("Cc", m.CC, compose); Field("Subject", m.Subject, compose);
                bodyText = m.Body;
            }
            else if (item is OutlookAppointmentItem a)
            {
                Field("Subject", a.Subject, true); Field("Location", a.Location, true); Field("Attendees", a.RequiredAttendees, true);
                Field("Start", a.Start.ToString("g"), true); Field("End", a.End.ToString("g"), true);
                bodyText = a.Body;
            }
            else if (item is OutlookContactItem c) { Field("Name", c.FullName, false); Field("E-mail", c.Email1Address, false); Field("Company", c.CompanyName, false); bodyText = c.Body; }
            else { Field("Subject", item.Subject, false); bodyText = item.Body; }
            body.Text = bodyText;
            body.ReadOnly = !compose;
            Body.Controls.Add(body);
            Body.Controls.Add(grid);
            Body.Controls.Add(status);
            if (compose)
            {
                var bar = new ToolStrip { Dock = DockStyle.Top, GripStyle = ToolStripGripStyle.Hidden };
                bar.Items.Add(new ToolStripButton("Send", null, (s, e) => Send()));
                if (item is OutlookAppointmentItem) bar.Items.Add(new ToolStripButton("Save && Close", null, (s, e) => SaveAndClose()));
                Controls.Add(bar);
            }
            var ev = (Outlook.InspectorEvents_10_Event)i;
            ev.Activate += OnOutlookActivate;
            ev.Close += OnOutlookClose;
            Activated += (s, e) => { if (!ReferenceEquals(Program.App.ActiveInspector(), inspector)) inspector.Activate(); };
            FormClosing += OnClosing;
            Program.Register(inspector, this);
        }

        protected override object Context => inspector;
        protected override HostRibbon? Ribbon => kind;

        // Outlook shows the window when the inspector is displayed (an inspector made by GetInspector stays hidden).
        void OnOutlookActivate()
        {
            if (IsDisposed) return;
            if (!Visible) { RefreshRibbon(); Show(); }
            else if (!ContainsFocus) Activate();
            Program.FlushErrors();
        }

        void OnOutlookClose()
        {
            ((Outlook.InspectorEvents_10_Event)inspector).Activate -= OnOutlookActivate;
            ((Outlook.InspectorEvents_10_Event)inspector).Close -= OnOutlookClose;
            Program.Windows.Remove(inspector);
            closedByOutlook = true;
            if (Visible) Close(); else Dispose();
        }

        void OnClosing(object sender, FormClosingEventArgs e)
        {
            if (closedByOutlook) return;
            // Outlook asks whether to save an edited item when its window is closed by the user.
            // Here the close always discards, so edits made in the fields since the last Send or
            // Save & Close are dropped without a prompt.
            inspector.Close(Outlook.OlInspectorClose.olDiscard); // the item's Close event may cancel
            Program.FlushErrors();
            if (!inspector.IsClosed) e.Cancel = true;
        }

        string Changed(string name) => fields.TryGetValue(name, out var b) && b.Text != original[name] ? b.Text : null;

        // Writes the edited fields back to the item and sends it; a refused or cancelled send is shown in the window.
        void Send()
        {
            status.Text = "";
            try
            {
                if (item is OutlookMailItem m)
                {
                    if (Changed("To") is string to) m.To = to;
                    if (Changed("Cc") is string cc) m.CC = cc;
                    if (Changed("Subject") is string subject) m.Subject = subject;
                    if (body.Text != bodyText) m.Body = body.Text;
                    m.Send();
                    if (!m.Sent) status.Text = "The send was cancelled.";
                }
                else if (item is OutlookAppointmentItem a)
                {
                    WriteAppointment(a);
                    a.Send();
                    if (!a.MeetingSent) status.Text = "The send was cancelled.";
                }
            }
            catch (Exception ex) { status.Text = ex.Message; }
            Program.FlushErrors();
        }

        void WriteAppointment(OutlookAppointmentItem a)
        {
            if (Changed("Subject") is string subject) a.Subject = subject;
            if (Changed("Location") is string location) a.Location = location;
            if (Changed("Attendees") is string attendees) a.RequiredAttendees = attendees;
            if (Changed("Start") is string start) a.Start = DateTime.Parse(start);
            if (Changed("End") is string end) a.End = DateTime.Parse(end);
            if (body.Text != bodyText) a.Body = body.Text;
        }

        // The appointment's Save & Close: the edited fields are written back, then the item is saved as its window closes.
        void SaveAndClose()
        {
            status.Text = "";
            try
            {
                WriteAppointment((OutlookAppointmentItem)item);
                inspector.Close(Outlook.OlInspectorClose.olSave);
            }
            catch (Exception ex) { status.Text = ex.Message; }
            Program.FlushErrors();
        }
    }
}
