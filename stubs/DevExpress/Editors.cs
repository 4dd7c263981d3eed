// Stand-in for DevExpress.XtraEditors (editors, repository items, editor buttons) on Windows Forms controls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.Utils
{
    public class SuperToolTip { }
}

namespace DevExpress.XtraEditors.Controls
{
    public enum ButtonPredefines { Glyph, Combo, Ellipsis, Delete, Close, Right, Left, Up, Down, OK, Plus, Minus, Redo, Undo, Search, Clear, SpinUp, SpinDown }
    public enum BorderStyles { Default, NoBorder, Simple, Flat, HotFlat, UltraFlat, Style3D, Office2003 }
    public enum PaintStyles { Default, Light }
    public enum TextEditStyles { Standard, DisableTextEditor, HideTextEditor }

    public class EditorButtonImageOptions
    {
        public Image Image { get; set; }
        public DPIAwareImageCollection ImageList { get; set; }
        public int ImageIndex { get; set; } = -1;
    }

    public class EditorButton
    {
        public EditorButton() { }
        public EditorButton(ButtonPredefines kind) { Kind = kind; }
        /// <summary>
        /// Appearance objects, superTip and toolTipAnchor are ignored here, whereas the real
        /// EditorButton keeps and uses them.
        /// </summary>
        public EditorButton(ButtonPredefines kind, string caption, int width, bool enabled, bool visible, bool isLeft,
            EditorButtonImageOptions imageOptions, KeyShortcut shortcut, SerializableAppearanceObject appearance,
            SerializableAppearanceObject appearanceHovered, SerializableAppearanceObject appearancePressed,
            SerializableAppearanceObject appearanceDisabled, string toolTip, object tag, SuperToolTip superTip, ToolTipAnchor toolTipAnchor)
        {
            Kind = kind; Caption = caption; Width = width; Enabled = enabled; Visible = visible; IsLeft = isLeft;
            ImageOptions = imageOptions; Shortcut = shortcut; ToolTip = toolTip; Tag = tag;
        }
        public ButtonPredefines Kind { get; set; }
        public string Caption { get; set; }
        public int Width { get; set; } = -1;
        public bool Enabled { get; set; } = true;
        public bool Visible { get; set; } = true;
        public bool IsLeft { get; set; }
        public EditorButtonImageOptions ImageOptions { get; set; } = new EditorButtonImageOptions();
        public KeyShortcut Shortcut { get; set; }
        public string ToolTip { get; set; }
        public object Tag { get; set; }
    }

    public class EditorButtonCollection : List<EditorButton> { }

    public class LookUpColumnInfo
    {
        /// <summary>
        /// formatType, formatString, alignment and allowSort are ignored here, whereas the real
        /// LookUpColumnInfo keeps them.
        /// </summary>
        public LookUpColumnInfo(string fieldName, string caption, int width, FormatType formatType, string formatString,
            bool visible, HorzAlignment alignment, DevExpress.Data.ColumnSortOrder sortOrder, DefaultBoolean allowSort)
        {
            FieldName = fieldName; Caption = caption; Width = width; Visible = visible; SortOrder = sortOrder;
        }
        public string FieldName { get; set; }
        public string Caption { get; set; }
        public int Width { get; set; }
        public bool Visible { get; set; }
        public DevExpress.Data.ColumnSortOrder SortOrder { get; set; }
    }

    public class LookUpColumnInfoCollection : List<LookUpColumnInfo> { }

    public class NotifyList<T> : Collection<T>
    {
        internal event EventHandler Changed;
        public void AddRange(IEnumerable<T> items) { foreach (var i in items) Items.Add(i); Changed?.Invoke(this, EventArgs.Empty); }
        protected override void InsertItem(int index, T item) { base.InsertItem(index, item); Changed?.Invoke(this, EventArgs.Empty); }
        protected override void SetItem(int index, T item) { base.SetItem(index, item); Changed?.Invoke(this, EventArgs.Empty); }
        protected override void RemoveItem(int index) { base.RemoveItem(index); Changed?.Invoke(this, EventArgs.Empty); }
        protected override void ClearItems() { base.ClearItems(); Changed?.Invoke(this, EventArgs.Empty); }
    }

    public class ComboBoxItemCollection : NotifyList<object> { }

    public class RadioGroupItem
    {
        public RadioGroupItem() { }
        public RadioGroupItem(object value, string description) { Value = value; Description = description; }
        public object Value { get; set; }
        public string Description { get; set; }
        public bool Enabled { get; set; } = true;
    }

    public class RadioGroupItemCollection : NotifyList<RadioGroupItem> { }
}

namespace DevExpress.XtraEditors.Repository
{
    public class RepositoryItem : Component, ISupportInitialize
    {
        internal event EventHandler Changed;
        int init;
        public RepositoryItem() { Appearance.Changed += (s, e) => OnChanged(); }
        public AppearanceObject Appearance { get; } = new AppearanceObject();
        public string Name { get; set; }
        protected void OnChanged() { if (init == 0) Changed?.Invoke(this, EventArgs.Empty); }
        public void BeginInit() => init++;
        public void EndInit() { if (--init <= 0) { init = 0; OnChanged(); } }
    }

    public class RepositoryItemCollection : List<RepositoryItem> { }

    public class ContextImageOptions { public Image Image { get; set; } }

    public class RepositoryItemTextEdit : RepositoryItem
    {
        string prompt;
        /// <summary>
        /// Stored only: the editor keeps its size, whereas the real AutoHeight sizes the editor to
        /// its font.
        /// </summary>
        public bool AutoHeight { get; set; } = true;
        public ContextImageOptions ContextImageOptions { get; } = new ContextImageOptions();
        /// <summary>
        /// The prompt is stored and raises Changed, but no editor here draws it, whereas the real
        /// editor shows it while the value is empty.
        /// </summary>
        public string NullValuePrompt { get => prompt; set { prompt = value; OnChanged(); } }
    }

    public class RepositoryItemButtonEdit : RepositoryItemTextEdit
    {
        TextEditStyles style;
        /// <summary>
        /// No editor here draws these buttons or their images, since the editors are plain TextBox
        /// or ComboBox controls, whereas the real ButtonEdit shows them beside the text.
        /// </summary>
        public EditorButtonCollection Buttons { get; } = new EditorButtonCollection();
        public TextEditStyles TextEditStyle { get => style; set { style = value; OnChanged(); } }
    }

    public class RepositoryItemComboBox : RepositoryItemButtonEdit
    {
        public RepositoryItemComboBox() { Items.Changed += (s, e) => OnChanged(); }
        public ComboBoxItemCollection Items { get; } = new ComboBoxItemCollection();
        public bool AllowMouseWheel { get; set; } = true;
    }

    public class RepositoryItemLookUpEdit : RepositoryItemButtonEdit
    {
        object dataSource; string display, value; int rows = 7;
        /// <summary>
        /// Columns are not shown: LookUpEdit here is a plain ComboBox listing DisplayMember,
        /// whereas the real drop-down shows a grid with one column per entry.
        /// </summary>
        public LookUpColumnInfoCollection Columns { get; } = new LookUpColumnInfoCollection();
        public object DataSource { get => dataSource; set { dataSource = value; OnChanged(); } }
        public string DisplayMember { get => display; set { display = value; OnChanged(); } }
        public string ValueMember { get => this.value; set { this.value = value; OnChanged(); } }
        /// <summary>
        /// Stored only: an empty selection shows blank, not this text as in the real LookUpEdit.
        /// </summary>
        public string NullText { get; set; }
        public int DropDownRows { get => rows; set { rows = value; OnChanged(); } }
        public bool AllowMouseWheel { get; set; } = true;
        public bool PopupSizeable { get; set; } = true;
    }

    public class RepositoryItemSpinEdit : RepositoryItemButtonEdit
    {
        decimal min, max;
        public decimal MinValue { get => min; set { min = value; OnChanged(); } }
        public decimal MaxValue { get => max; set { max = value; OnChanged(); } }
    }

    public class RepositoryItemSearchControl : RepositoryItemButtonEdit
    {
        public bool AllowAutoApply { get; set; } = true;
        public bool ShowClearButton { get; set; } = true;
        public bool ShowSearchButton { get; set; } = true;
    }

    public class RepositoryItemCheckEdit : RepositoryItem
    {
        string caption;
        public string Caption { get => caption; set { caption = value; OnChanged(); } }
    }

    public class RepositoryItemRadioGroup : RepositoryItem
    {
        BorderStyles border; RadioGroupItemsLayout layout;
        public RepositoryItemRadioGroup() { Items.Changed += (s, e) => OnChanged(); }
        public RadioGroupItemCollection Items { get; } = new RadioGroupItemCollection();
        public BorderStyles BorderStyle { get => border; set { border = value; OnChanged(); } }
        public RadioGroupItemsLayout ItemsLayout { get => layout; set { layout = value; OnChanged(); } }
    }
}

namespace DevExpress.XtraEditors
{
    public enum LabelAutoSizeMode { Default, None, Horizontal, Vertical }
    public enum ImageAlignToText { None, LeftTop, LeftCenter, LeftBottom, RightTop, RightCenter, RightBottom, TopLeft, TopCenter, TopRight, BottomLeft, BottomCenter, BottomRight }
    public enum RadioGroupItemsLayout { Default, Column, Flow }

    public static class WindowsFormsSettings
    {
        public static bool DPIAware { get; private set; }
        /// <summary>
        /// Only the flag is set here, whereas the real method makes the process DPI-aware.
        /// </summary>
        public static void SetDPIAware() => DPIAware = true;
    }

    static class EditHelp
    {
        internal static bool Same(object a, object b) =>
            Equals(a, b) || (a != null && b != null && Convert.ToString(a, CultureInfo.InvariantCulture) == Convert.ToString(b, CultureInfo.InvariantCulture));
        internal static void ApplyFont(Control c, AppearanceObject a) { if (a.Options.UseFont && a.Font != null) c.Font = a.Font; if (a.Options.UseForeColor && !a.ForeColor.IsEmpty) c.ForeColor = a.ForeColor; }
    }

    public class XtraUserControl : UserControl
    {
        /// <summary>
        /// This appearance is never applied to the control, whereas in the real XtraUserControl it
        /// sets colors and font.
        /// </summary>
        public AppearanceObject Appearance { get; } = new AppearanceObject();
    }

    public class TextEdit : TextBox
    {
        public TextEdit() { Properties.Changed += (s, e) => EditHelp.ApplyFont(this, Properties.Appearance); }
        public RepositoryItemTextEdit Properties { get; } = new RepositoryItemTextEdit();
        /// <summary>
        /// The value is kept as Text, so reading it always gives a string and null gives "",
        /// whereas the real TextEdit returns the object that was assigned, such as null or a
        /// number.
        /// </summary>
        public object EditValue { get => Text; set => Text = value == null ? "" : Convert.ToString(value, CultureInfo.CurrentCulture); }
        public event EventHandler EditValueChanged;
        protected override void OnTextChanged(EventArgs e) { base.OnTextChanged(e); EditValueChanged?.Invoke(this, e); }
        /// <summary>
        /// StyleController and ToolTip are stored only: no style is applied and no tip is shown,
        /// unlike the real editors.
        /// </summary>
        public object StyleController { get; set; }
        public string ToolTip { get; set; }
    }

    public class SearchControl : TextBox
    {
        public SearchControl() { Properties.Changed += (s, e) => EditHelp.ApplyFont(this, Properties.Appearance); }
        public RepositoryItemSearchControl Properties { get; } = new RepositoryItemSearchControl();
        public object EditValue { get => Text; set => Text = value == null ? "" : Convert.ToString(value, CultureInfo.CurrentCulture); }
        public event EventHandler EditValueChanged;
        protected override void OnTextChanged(EventArgs e) { base.OnTextChanged(e); EditValueChanged?.Invoke(this, e); }
        public object StyleController { get; set; }
    }

    public class CheckEdit : CheckBox
    {
        public CheckEdit() { Properties.Changed += (s, e) => { if (Properties.Caption != null) Text = Properties.Caption; EditHelp.ApplyFont(this, Properties.Appearance); }; }
        public RepositoryItemCheckEdit Properties { get; } = new RepositoryItemCheckEdit();
        public object EditValue { get => Checked; set => Checked = value != null && Convert.ToBoolean(value, CultureInfo.InvariantCulture); }
        public object StyleController { get; set; }
        public string ToolTip { get; set; }
    }

    public class SimpleButtonImageOptions
    {
        readonly Button owner;
        internal SimpleButtonImageOptions(Button owner) { this.owner = owner; }
        public Image Image { get => owner.Image; set => owner.Image = value; }
        /// <summary>
        /// ImageList and ImageIndex are stored only, so only Image reaches the button, whereas the
        /// real button shows the indexed image from the list.
        /// </summary>
        public DPIAwareImageCollection ImageList { get; set; }
        public int ImageIndex { get; set; } = -1;
    }

    public class SimpleButton : Button
    {
        public SimpleButton() { ImageOptions = new SimpleButtonImageOptions(this); }
        public SimpleButtonImageOptions ImageOptions { get; }
        /// <summary>
        /// PaintStyle is stored only and the button always draws as a standard Button, while Light
        /// in the real control hides the border until hovered.
        /// </summary>
        public PaintStyles PaintStyle { get; set; }
        public bool AutoWidthInLayoutControl { get; set; }
        public object StyleController { get; set; }
        public string ToolTip { get; set; }
    }

    public class LabelControl : Label
    {
        LabelAutoSizeMode mode;
        public LabelControl() { appearance = CreateAppearance(); appearance.Changed += (s, e) => ApplyAppearance(); }
        readonly AppearanceObject appearance;
        protected virtual AppearanceObject CreateAppearance() => new AppearanceObject();
        public AppearanceObject Appearance => appearance;
        public object StyleController { get; set; }
        public LabelAutoSizeMode AutoSizeMode { get => mode; set { mode = value; AutoSize = value == LabelAutoSizeMode.Horizontal || value == LabelAutoSizeMode.Default && AutoSize; } }
        protected virtual void ApplyAppearance()
        {
            EditHelp.ApplyFont(this, appearance);
            if (appearance.Options.UseBackColor && !appearance.BackColor.IsEmpty) BackColor = appearance.BackColor;
            TextAlign = appearance.TextOptions.HAlignment == HorzAlignment.Center ? ContentAlignment.TopCenter
                : appearance.TextOptions.HAlignment == HorzAlignment.Far ? ContentAlignment.TopRight : ContentAlignment.TopLeft;
            AutoEllipsis = AutoEllipsis || appearance.TextOptions.Trimming == Trimming.EllipsisCharacter || appearance.TextOptions.Trimming == Trimming.EllipsisWord;
        }
    }

    public class HyperlinkLabelAppearanceObject : AppearanceObject
    {
        Color link, pressed, visited;
        public Color LinkColor { get => link; set { link = value; Options.UseLinkColor = true; OnChanged(); } }
        /// <summary>
        /// Only LinkColor is applied in ApplyAppearance, so pressed and visited colors never show,
        /// unlike the real hyperlink label.
        /// </summary>
        public Color PressedColor { get => pressed; set { pressed = value; Options.UsePressedColor = true; OnChanged(); } }
        public Color VisitedColor { get => visited; set { visited = value; Options.UseVisitedColor = true; OnChanged(); } }
    }

    public class LabelImageOptions
    {
        public DPIAwareImageCollection Images { get; set; }
        public int ImageIndex { get; set; } = -1;
    }

    public class HyperlinkLabelControl : LabelControl
    {
        public HyperlinkLabelControl() { Cursor = Cursors.Hand; ForeColor = Color.FromArgb(0, 102, 204); }
        protected override AppearanceObject CreateAppearance() => new HyperlinkLabelAppearanceObject();
        public new HyperlinkLabelAppearanceObject Appearance => (HyperlinkLabelAppearanceObject)base.Appearance;
        /// <summary>
        /// The image options are stored but no image is drawn next to the text, whereas the real
        /// control draws it.
        /// </summary>
        public LabelImageOptions ImageOptions { get; } = new LabelImageOptions();
        public ImageAlignToText ImageAlignToText { get; set; }
        public int IndentBetweenImageAndText { get; set; }
        public string ToolTip { get; set; }
        public ToolTipController ToolTipController { get; set; }
        public event HyperlinkClickEventHandler HyperlinkClick;
        protected override void ApplyAppearance()
        {
            base.ApplyAppearance();
            if (Appearance.Options.UseLinkColor && !Appearance.LinkColor.IsEmpty) ForeColor = Appearance.LinkColor;
        }
        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            var m = e as MouseEventArgs;
            HyperlinkClick?.Invoke(this, new HyperlinkClickEventArgs { Link = Text, Text = Text, MouseArgs = m ?? new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0) });
        }
    }

    public class ComboBoxEdit : ComboBox
    {
        object editValue; bool syncing;
        public ComboBoxEdit() { Properties.Changed += (s, e) => Sync(); }
        public RepositoryItemComboBox Properties { get; } = new RepositoryItemComboBox();
        public object StyleController { get; set; }
        public event EventHandler EditValueChanged;
        public object EditValue
        {
            // With any TextEditStyle other than Standard, setting a value absent from Items leaves
            // the previous selection, and this getter keeps returning that item; the real
            // ComboBoxEdit holds and shows any assigned value.
            get => DropDownStyle == ComboBoxStyle.DropDownList ? (SelectedIndex >= 0 ? SelectedItem : editValue) : Text;
            set { editValue = value; Select(value); }
        }
        void Select(object value)
        {
            int i = -1;
            for (int k = 0; k < Items.Count; k++) if (EditHelp.Same(Items[k], value)) { i = k; break; }
            if (i >= 0) SelectedIndex = i;
            else if (DropDownStyle != ComboBoxStyle.DropDownList) Text = value?.ToString() ?? "";
        }
        void Sync()
        {
            if (syncing) return;
            syncing = true;
            try
            {
                DropDownStyle = Properties.TextEditStyle == TextEditStyles.Standard ? ComboBoxStyle.DropDown : ComboBoxStyle.DropDownList;
                EditHelp.ApplyFont(this, Properties.Appearance);
                var keep = editValue;
                BeginUpdate(); Items.Clear(); foreach (var o in Properties.Items) Items.Add(o); EndUpdate();
                if (keep != null) Select(keep);
            }
            finally { syncing = false; }
        }
        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            if (SelectedIndex >= 0) editValue = SelectedItem;
            if (syncing) return;
            base.OnSelectedIndexChanged(e);
            EditValueChanged?.Invoke(this, e);
        }
        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            if (!syncing && DropDownStyle != ComboBoxStyle.DropDownList && SelectedIndex < 0) { editValue = Text; EditValueChanged?.Invoke(this, e); }
        }
        protected override void OnMouseWheel(MouseEventArgs e) { if (Properties.AllowMouseWheel) base.OnMouseWheel(e); else if (e is HandledMouseEventArgs h) h.Handled = true; }
    }

    public class LookUpEdit : ComboBox
    {
        object editValue; bool binding;
        public LookUpEdit() { DropDownStyle = ComboBoxStyle.DropDownList; Properties.Changed += (s, e) => Bind(); }
        public RepositoryItemLookUpEdit Properties { get; } = new RepositoryItemLookUpEdit();
        public object StyleController { get; set; }
        public event EventHandler EditValueChanged;
        public object EditValue
        {
            get => SelectedIndex >= 0 ? (string.IsNullOrEmpty(Properties.ValueMember) ? SelectedItem : SelectedValue) : editValue;
            set { editValue = value; Select(value); }
        }
        public object GetSelectedDataRow() => SelectedIndex >= 0 ? SelectedItem : null;
        void Select(object value)
        {
            binding = true;
            try
            {
                int i = -1;
                for (int k = 0; k < Items.Count; k++)
                {
                    object v = string.IsNullOrEmpty(Properties.ValueMember) ? Items[k] : FilterItemOnProperty(Items[k], Properties.ValueMember);
                    if (EditHelp.Same(v, value)) { i = k; break; }
                }
                SelectedIndex = i;
            }
            finally { binding = false; }
        }
        void Bind()
        {
            binding = true;
            try
            {
                EditHelp.ApplyFont(this, Properties.Appearance);
                MaxDropDownItems = Math.Max(1, Properties.DropDownRows);
                if (!ReferenceEquals(DataSource, Properties.DataSource) || Properties.DataSource == null)
                {
                    DataSource = null;
                    DisplayMember = Properties.DisplayMember ?? "";
                    if (Properties.DataSource != null) { DataSource = Properties.DataSource; ValueMember = Properties.ValueMember ?? ""; }
                }
                else { DisplayMember = Properties.DisplayMember ?? ""; ValueMember = Properties.ValueMember ?? ""; }
            }
            finally { binding = false; }
            Select(editValue);
        }
        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            base.OnSelectedIndexChanged(e);
            if (binding) return;
            editValue = EditValue;
            EditValueChanged?.Invoke(this, e);
        }
        protected override void OnMouseWheel(MouseEventArgs e) { if (Properties.AllowMouseWheel) base.OnMouseWheel(e); else if (e is HandledMouseEventArgs h) h.Handled = true; }
    }

    public class SpinEdit : NumericUpDown
    {
        public SpinEdit() { Maximum = decimal.MaxValue; Minimum = decimal.MinValue; Properties.Changed += (s, e) => Sync(); }
        public RepositoryItemSpinEdit Properties { get; } = new RepositoryItemSpinEdit();
        public object StyleController { get; set; }
        public object EditValue { get => Value; set => Value = Clamp(value == null ? 0m : Convert.ToDecimal(value, CultureInfo.InvariantCulture)); }
        public event EventHandler EditValueChanged;
        protected override void OnValueChanged(EventArgs e) { base.OnValueChanged(e); EditValueChanged?.Invoke(this, e); }
        decimal Clamp(decimal v) => Math.Max(Minimum, Math.Min(Maximum, v));
        void Sync()
        {
            EditHelp.ApplyFont(this, Properties.Appearance);
            bool limits = Properties.MinValue != 0 || Properties.MaxValue != 0;
            decimal min = limits ? Properties.MinValue : decimal.MinValue, max = limits ? Properties.MaxValue : decimal.MaxValue;
            if (max < min) max = min;
            Maximum = decimal.MaxValue; Minimum = min; Maximum = max;
        }
    }

    public class RadioGroup : Panel
    {
        int selected = -1; bool building;
        readonly List<RadioButton> buttons = new List<RadioButton>();
        public RadioGroup() { Properties.Changed += (s, e) => Build(); BorderStyle = BorderStyle.FixedSingle; }
        public RepositoryItemRadioGroup Properties { get; } = new RepositoryItemRadioGroup();
        public object StyleController { get; set; }
        public event EventHandler SelectedIndexChanged;
        public event EventHandler EditValueChanged;
        object pending;
        public int SelectedIndex
        {
            get => selected;
            set
            {
                if (value < -1 || value >= Properties.Items.Count) value = -1;
                if (value == selected) return;
                selected = value;
                building = true;
                for (int i = 0; i < buttons.Count; i++) buttons[i].Checked = i == selected;
                building = false;
                SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
                EditValueChanged?.Invoke(this, EventArgs.Empty);
            }
        }
        public object EditValue
        {
            get => selected >= 0 && selected < Properties.Items.Count ? Properties.Items[selected].Value : pending;
            set { pending = value; SelectedIndex = IndexOf(value); }
        }
        int IndexOf(object v) { for (int i = 0; i < Properties.Items.Count; i++) if (EditHelp.Same(Properties.Items[i].Value, v)) return i; return -1; }
        void Build()
        {
            building = true;
            SuspendLayout();
            foreach (var b in buttons) { Controls.Remove(b); b.Dispose(); }
            buttons.Clear();
            BorderStyle = Properties.BorderStyle == BorderStyles.NoBorder ? BorderStyle.None : BorderStyle.FixedSingle;
            EditHelp.ApplyFont(this, Properties.Appearance);
            for (int i = 0; i < Properties.Items.Count; i++)
            {
                int idx = i;
                var rb = new RadioButton { Text = Properties.Items[i].Description, AutoSize = Properties.ItemsLayout == RadioGroupItemsLayout.Flow, Enabled = Properties.Items[i].Enabled };
                rb.CheckedChanged += (s, e) => { if (!building && rb.Checked) SelectedIndex = idx; };
                buttons.Add(rb); Controls.Add(rb);
            }
            if (pending != null && IndexOf(pending) >= 0) selected = IndexOf(pending);
            for (int i = 0; i < buttons.Count; i++) buttons[i].Checked = i == selected;
            building = false;
            ResumeLayout(true);
        }
        protected override void OnLayout(LayoutEventArgs e)
        {
            base.OnLayout(e);
            var r = DisplayRectangle; int n = buttons.Count; if (n == 0) return;
            int x = r.X + 2;
            for (int i = 0; i < n; i++)
            {
                var b = buttons[i];
                if (Properties.ItemsLayout == RadioGroupItemsLayout.Column)
                {
                    int h = r.Height / n; b.SetBounds(r.X + 2, r.Y + i * h, r.Width - 4, h);
                }
                else if (Properties.ItemsLayout == RadioGroupItemsLayout.Flow)
                {
                    var ps = b.GetPreferredSize(Size.Empty); b.SetBounds(x, r.Y + Math.Max(0, (r.Height - ps.Height) / 2), ps.Width, ps.Height); x += ps.Width + 12;
                }
                else
                {
                    int w = (r.Width - 4) / n; b.SetBounds(r.X + 2 + i * w, r.Y, w, r.Height);
                }
            }
        }
    }
}

namespace DevExpress.XtraEditors.ButtonPanel
{
    public interface IButtonProperties
    {
        bool Visible { get; set; }
        bool Enabled { get; set; }
        string Caption { get; set; }
    }
    public interface IBaseButton
    {
        IButtonProperties Properties { get; }
    }
    public class BaseButtonCollection : List<IBaseButton>
    {
        internal event EventHandler Changed;
        internal void Raise() => Changed?.Invoke(this, EventArgs.Empty);
    }
}

namespace DevExpress.XtraEditors.ButtonsPanelControl
{
    using DevExpress.XtraEditors.ButtonPanel;
    using DevExpress.XtraBars.Docking2010;

    public class ButtonImageOptions
    {
        public int ImageIndex { get; set; } = -1;
        public Size SvgImageSize { get; set; }
    }

    public class GroupBoxButton : IBaseButton, IButtonProperties
    {
        bool visible, enabled;
        internal event EventHandler Changed;
        /// <summary>
        /// width, superTip and groupIndex are ignored here, whereas the real GroupBoxButton keeps
        /// them.
        /// </summary>
        public GroupBoxButton(string caption, bool isLeft, ButtonImageOptions imageOptions, ButtonStyle style, string toolTip,
            int width, bool enabled, SuperToolTip superTip, bool useCaption, bool isChecked, bool visible, object tag, int groupIndex)
        {
            Caption = caption; ImageOptions = imageOptions; Style = style; ToolTip = toolTip; this.enabled = enabled;
            UseCaption = useCaption; Checked = isChecked; this.visible = visible; Tag = tag;
        }
        public IButtonProperties Properties => this;
        public string Caption { get; set; }
        public ButtonImageOptions ImageOptions { get; }
        public ButtonStyle Style { get; }
        public string ToolTip { get; set; }
        public bool UseCaption { get; set; }
        public bool Checked { get; set; }
        public object Tag { get; set; }
        public bool Visible { get => visible; set { visible = value; Changed?.Invoke(this, EventArgs.Empty); } }
        public bool Enabled { get => enabled; set { enabled = value; Changed?.Invoke(this, EventArgs.Empty); } }
    }
}

namespace DevExpress.XtraWaitForm
{
    public class WaitForm : Form
    {
        readonly Label caption = new Label { Dock = DockStyle.Top, Height = 28, Font = new Font(SystemFonts.DefaultFont.FontFamily, 11f, FontStyle.Bold), TextAlign = ContentAlignment.MiddleLeft };
        readonly Label description = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.TopLeft };
        public WaitForm()
        {
            FormBorderStyle = FormBorderStyle.FixedSingle; ControlBox = false; ShowInTaskbar = false; StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(260, 70); Padding = new Padding(10); Text = "";
            caption.Text = "Please Wait"; description.Text = "Loading ...";
            Controls.Add(description); Controls.Add(caption);
        }
        public virtual void SetCaption(string caption) => this.caption.Text = caption;
        public virtual void SetDescription(string description) => this.description.Text = description;
        public virtual void ProcessCommand(Enum cmd, object arg) { }
    }
}
