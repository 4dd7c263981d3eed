// Stand-in for DevExpress.XtraLayout: layout items, groups and tabbed groups kept as a tree; LayoutControl places them (see LayoutControl.cs).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraBars.Docking2010;
using DevExpress.XtraEditors.ButtonPanel;
using DevExpress.XtraLayout.Utils;

namespace DevExpress.XtraLayout.Utils
{
    public enum LayoutVisibility { Always, Never, OnlyInCustomization, OnlyInRuntime }
    public enum InsertType { Left, Right, Top, Bottom }

    public struct Padding
    {
        public Padding(int all) : this(all, all, all, all) { }
        public Padding(int left, int right, int top, int bottom) { Left = left; Right = right; Top = top; Bottom = bottom; }
        public int Left { get; set; }
        public int Right { get; set; }
        public int Top { get; set; }
        public int Bottom { get; set; }
    }
}

namespace DevExpress.XtraLayout
{
    public enum SizeConstraintsType { Default, SupportHorzAlignment, Custom }
    public enum TextAlignModeItem { UseParentOptions, AutoSize, CustomSize, AutoSizeInLayoutControl }

    public class OptionsCustomizationForm { public Rectangle DesignTimeCustomizationFormPositionAndSize { get; set; } }
    public class OptionsView { public bool UseParentAutoScaleFactor { get; set; } }
    public class OptionsItemText { public int TextToControlDistance { get; set; } = 5; }

    public class LayoutAppearanceCollection
    {
        public AppearanceObject Control { get; } = new AppearanceObject();
        public AppearanceObject ControlFocused { get; } = new AppearanceObject();
        public AppearanceObject ControlReadOnly { get; } = new AppearanceObject();
    }

    public class ItemImageOptions
    {
        public ContentAlignment Alignment { get; set; } = ContentAlignment.MiddleLeft;
        public int ImageIndex { get; set; } = -1;
        public int ImageToTextDistance { get; set; } = 5;
    }

    public class GroupCaptionImageOptions
    {
        public DefaultBoolean AllowGlyphSkinning { get; set; }
        public int ImageIndex { get; set; } = -1;
        public Utils.Padding Padding { get; set; }
    }

    public class LayoutGroupEventArgs : EventArgs
    {
        public LayoutGroupEventArgs(LayoutGroup group) { Group = group; }
        public LayoutGroup Group { get; }
    }
    public delegate void LayoutGroupEventHandler(object sender, LayoutGroupEventArgs e);

    public class HiddenItemsCollection : List<BaseLayoutItem> { }

    public class LayoutGroupItemCollection : Collection<BaseLayoutItem>
    {
        readonly BaseLayoutItem owner;
        internal LayoutGroupItemCollection(BaseLayoutItem owner) { this.owner = owner; }
        public void AddRange(BaseLayoutItem[] items) { foreach (var i in items) Add(i); }
        protected override void InsertItem(int index, BaseLayoutItem item)
        {
            item.parent?.Children?.Remove(item);
            base.InsertItem(index, item); item.parent = owner; owner.Changed();
        }
        protected override void RemoveItem(int index) { var i = this[index]; base.RemoveItem(index); i.parent = null; owner.Changed(); }
        protected override void ClearItems() { foreach (var i in this) i.parent = null; base.ClearItems(); owner.Changed(); }
    }

    public class BaseLayoutItem : Component, ISupportInitialize
    {
        internal BaseLayoutItem parent;
        internal LayoutControl rootOf;
        internal Rectangle bounds; internal bool laidOut;
        internal int designWidth;
        Point location; Size size; internal bool sizeSet;
        string text; LayoutVisibility visibility; bool textVisible = true;
        Size minSize, maxSize, textSize; int textToControl = -1;
        Utils.Padding? padding, spacing;
        int init;

        public BaseLayoutItem() { AppearanceItemCaption.Changed += (s, e) => Changed(); }
        internal virtual LayoutGroupItemCollection Children => null;
        internal LayoutControl Owner => parent != null ? parent.Owner : rootOf;
        internal void Changed() { if (init == 0) Owner?.RequestLayout(); }
        public void BeginInit() => init++;
        public void EndInit() { if (--init <= 0) { init = 0; Changed(); } }

        public string Name { get; set; }
        public object Tag { get; set; }
        public string CustomizationFormText { get; set; }
        public string Text { get => text; set { text = value; Changed(); } }
        public bool TextVisible { get => textVisible; set { textVisible = value; Changed(); } }
        public Size TextSize { get => textSize; set { textSize = value; Changed(); } }
        public TextAlignModeItem TextAlignMode { get; set; }
        public int TextToControlDistance { get => textToControl < 0 ? 5 : textToControl; set { textToControl = value; Changed(); } }
        internal bool TextDistanceSet => textToControl >= 0;
        public bool AllowHotTrack { get; set; } = true;
        public bool AllowHtmlStringInCaption { get; set; }
        public AppearanceObject AppearanceItemCaption { get; } = new AppearanceObject();
        public LayoutVisibility Visibility { get => visibility; set { visibility = value; Changed(); } }
        public SizeConstraintsType SizeConstraintsType { get; set; }
        public Size MinSize { get => minSize; set { minSize = value; Changed(); } }
        public Size MaxSize { get => maxSize; set { maxSize = value; Changed(); } }
        public Utils.Padding Padding { get => padding ?? DefaultPadding; set { padding = value; Changed(); } }
        public Utils.Padding Spacing { get => spacing ?? new Utils.Padding(0); set { spacing = value; Changed(); } }
        internal bool PaddingSet => padding.HasValue;
        protected virtual Utils.Padding DefaultPadding => new Utils.Padding(2);
        public Point Location { get => location; set { location = value; Changed(); } }
        public Size Size
        {
            get => laidOut ? bounds.Size : sizeSet ? size : new Size(designWidth > 0 ? designWidth : 100, NaturalHeight());
            set { size = value; sizeSet = true; OnSized(); Changed(); }
        }
        public int Width => Size.Width;
        public int Height => Size.Height;
        internal virtual void OnSized() { }
        internal bool IsVisible => visibility == LayoutVisibility.Always || visibility == LayoutVisibility.OnlyInRuntime;
        internal Rectangle Design => new Rectangle(location, sizeSet ? size : new Size(designWidth > 0 ? designWidth : 100, Math.Max(1, NaturalHeight())));
        internal Point DesignLocation { get => location; set => location = value; }
        internal Size DesignSize => size;

        internal virtual int NaturalHeight() => 20;
        internal int ClampHeight(int h)
        {
            if (maxSize.Height > 0) h = Math.Min(h, maxSize.Height);
            if (SizeConstraintsType == SizeConstraintsType.Custom && minSize.Height > 0) h = Math.Max(h, minSize.Height);
            return h;
        }

        /// <summary>
        /// Left and Right are handled like Bottom in this stub: the item goes to the target's X,
        /// directly below the target (or at its top edge for Top), and the siblings from that Y
        /// down are pushed lower by the item's height. DevExpress instead places the item beside
        /// the target for Left and Right.
        /// </summary>
        public void Move(BaseLayoutItem target, InsertType insertType)
        {
            var coll = target.parent?.Children;
            if (coll == null) return;
            if (parent != target.parent) { parent?.Children?.Remove(this); coll.Add(this); }
            if (!sizeSet) designWidth = target.Design.Width;
            var t = target.DesignLocation;
            int h = Design.Height, y = insertType == InsertType.Top ? t.Y : t.Y + target.Design.Height;
            foreach (var s in coll) if (s != this && s.DesignLocation.Y >= y) s.DesignLocation = new Point(s.DesignLocation.X, s.DesignLocation.Y + h);
            location = new Point(t.X, y);
            Changed();
        }

        public void HideToCustomization()
        {
            var owner = Owner;
            parent?.Children?.Remove(this);
            if (owner != null) { owner.HiddenItems.Add(this); rootOf = owner; owner.RequestLayout(); }
        }
    }

    public class LayoutControlItem : BaseLayoutItem
    {
        Control control; bool enabled = true;
        internal bool shown;
        public Control Control
        {
            get => control;
            set { control = value; var o = Owner; if (o != null && value != null && value.Parent != o) o.Controls.Add(value); Changed(); }
        }
        public ContentAlignment ControlAlignment { get; set; }
        public HorzAlignment ContentHorzAlignment { get; set; }
        public VertAlignment ContentVertAlignment { get; set; }
        public DefaultBoolean HighlightFocusedItem { get; set; }
        public bool TrimClientAreaToControl { get; set; }
        public ItemImageOptions ImageOptions { get; } = new ItemImageOptions();
        public bool Enabled { get => enabled; set { enabled = value; if (control != null) control.Enabled = value; Changed(); } }
        public event EventHandler Shown;
        internal void RaiseShown() => Shown?.Invoke(this, EventArgs.Empty);
        internal override int NaturalHeight()
        {
            var p = Padding; var s = Spacing;
            int h = (control?.Height ?? 20) + p.Top + p.Bottom + s.Top + s.Bottom;
            return ClampHeight(h);
        }
    }

    public class EmptySpaceItem : BaseLayoutItem
    {
        public EmptySpaceItem() { TextVisible = false; }
        internal override int NaturalHeight() => ClampHeight(10);
    }

    public class SimpleLabelItem : BaseLayoutItem
    {
        public ItemImageOptions ImageOptions { get; } = new ItemImageOptions();
        internal override int NaturalHeight() => ClampHeight(TextSize.Height > 0 ? TextSize.Height + Padding.Top + Padding.Bottom : 24);
    }

    public class SimpleSeparator : BaseLayoutItem
    {
        internal override int NaturalHeight() => 1;
    }

    public class LayoutGroup : BaseLayoutItem
    {
        bool expanded = true;
        internal bool collapsedWhenSized;
        public LayoutGroup() { Items = new LayoutGroupItemCollection(this); }
        public LayoutGroupItemCollection Items { get; }
        internal override LayoutGroupItemCollection Children => Items;
        public bool Expanded
        {
            get => expanded;
            set { if (expanded == value) return; expanded = value; Owner?.OnGroupExpandChanged(this); Changed(); }
        }
        internal override void OnSized() => collapsedWhenSized = !expanded;
        internal override int NaturalHeight() => Owner?.NaturalHeightOf(this, Design0Width()) ?? 20;
        internal int Design0Width() => sizeSet ? DesignSize.Width : designWidth > 0 ? designWidth : 100;
        internal T AddAtBottom<T>(T item) where T : BaseLayoutItem
        {
            int y = Items.Count == 0 ? 0 : Items.Max(i => i.Design.Bottom);
            int w = Items.Count == 0 ? Design0Width() : Items.Max(i => i.Design.Right);
            item.DesignLocation = new Point(0, y); item.designWidth = w;
            Items.Add(item);
            return item;
        }
    }

    public class LayoutControlGroup : LayoutGroup
    {
        bool borders = true;
        public LayoutControlGroup() { AppearanceGroup.Changed += (s, e) => Changed(); }
        protected override Utils.Padding DefaultPadding => new Utils.Padding(0);
        public AppearanceObject AppearanceGroup { get; } = new AppearanceObject();
        public GroupCaptionImageOptions CaptionImageOptions { get; } = new GroupCaptionImageOptions();
        public BaseButtonCollection CustomHeaderButtons { get; } = new BaseButtonCollection();
        public bool ExpandOnDoubleClick { get; set; }
        public bool GroupBordersVisible { get => borders; set { borders = value; Changed(); } }
        public DefaultBoolean EnableIndentsWithoutBorders { get; set; }
        public GroupElementLocation HeaderButtonsLocation { get; set; }
        public GroupStyle GroupStyle { get; set; }
        public OptionsItemText OptionsItemText { get; } = new OptionsItemText();
        public event BaseButtonEventHandler CustomButtonClick;
        internal void RaiseCustomButtonClick(IBaseButton b) => CustomButtonClick?.Invoke(this, new BaseButtonEventArgs(b));
        public LayoutControlGroup AddGroup() => AddAtBottom(new LayoutControlGroup());
        public LayoutControlItem AddItem() => AddAtBottom(new LayoutControlItem());
    }

    public class TabbedControlGroup : BaseLayoutItem
    {
        LayoutControlGroup selected; DefaultBoolean showHeader = DefaultBoolean.Default;
        public TabbedControlGroup() { TabPages = new LayoutGroupItemCollection(this); }
        public LayoutGroupItemCollection TabPages { get; }
        internal override LayoutGroupItemCollection Children => TabPages;
        protected override Utils.Padding DefaultPadding => new Utils.Padding(0);
        public LayoutControlGroup SelectedTabPage
        {
            get => selected != null && TabPages.Contains(selected) ? selected : TabPages.OfType<LayoutControlGroup>().FirstOrDefault(p => p.IsVisible);
            set { selected = value; Changed(); }
        }
        public DefaultBoolean ShowTabHeader { get => showHeader; set { showHeader = value; Changed(); } }
        internal override int NaturalHeight() => Owner?.NaturalHeightOf(this, sizeSet ? DesignSize.Width : 100) ?? 20;
    }
}
