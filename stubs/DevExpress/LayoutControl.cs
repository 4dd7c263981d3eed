// Stand-in for DevExpress.XtraLayout.LayoutControl: a Panel that places each visible item's control at the item's bounds and paints groups, tabs, labels and separators.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors.ButtonsPanelControl;
using DevExpress.XtraLayout.Utils;

namespace DevExpress.XtraLayout
{
    /// <summary>
    /// Places a tree of layout items on a plain WinForms panel. Each layout pass scales every
    /// group's design rectangles to the current width and stacks each visible item below the
    /// visible items above it that overlap it. It then moves each item's control to its bounds and
    /// hides any item's control that was left unplaced. Borders, headers, tabs and captions become
    /// paint delegates and click rectangles, which are rebuilt on every pass and replayed by
    /// OnPaint and the mouse handlers. Unlike DevExpress, nothing is skinned, and
    /// AllowCustomization is never read, so users get no runtime customization of the layout.
    /// </summary>
    public class LayoutControl : Panel, ISupportInitialize
    {
        LayoutControlGroup root;
        int updates, init; bool inLayout;
        readonly List<Action<Graphics>> paint = new List<Action<Graphics>>();
        readonly List<KeyValuePair<Rectangle, Action>> clicks = new List<KeyValuePair<Rectangle, Action>>();
        readonly List<KeyValuePair<Rectangle, LayoutControlGroup>> headers = new List<KeyValuePair<Rectangle, LayoutControlGroup>>();
        readonly HashSet<Control> placed = new HashSet<Control>();
        readonly List<LayoutControlItem> shownNow = new List<LayoutControlItem>();

        public LayoutControl() { DoubleBuffered = true; SetStyle(ControlStyles.ResizeRedraw, true); }

        public LayoutControlGroup Root { get => root; set { if (root != null) root.rootOf = null; root = value; if (value != null) value.rootOf = this; RequestLayout(); } }
        public DPIAwareImageCollection Images { get; set; }
        public bool AllowCustomization { get; set; } = true;
        public LayoutAppearanceCollection Appearance { get; } = new LayoutAppearanceCollection();
        public OptionsCustomizationForm OptionsCustomizationForm { get; } = new OptionsCustomizationForm();
        public OptionsView OptionsView { get; } = new OptionsView();
        public HiddenItemsCollection HiddenItems { get; } = new HiddenItemsCollection();
        public event LayoutGroupEventHandler GroupExpandChanged;

        public void BeginInit() => init++;
        public void EndInit() { if (--init <= 0) { init = 0; RequestLayout(); } }
        public void BeginUpdate() => updates++;
        public void EndUpdate() { if (--updates <= 0) { updates = 0; RequestLayout(); } }

        internal void OnGroupExpandChanged(LayoutGroup g) => GroupExpandChanged?.Invoke(this, new LayoutGroupEventArgs(g));

        internal void RequestLayout()
        {
            if (updates > 0 || init > 0 || inLayout) return;
            PerformLayout(); Invalidate();
        }

        public EmptySpaceItem CreateEmptySpaceItem(LayoutGroup parent)
        {
            var e = new EmptySpaceItem();
            if (parent != null) parent.AddAtBottom(e); else { e.rootOf = this; HiddenItems.Add(e); }
            return e;
        }

        public void Remove(BaseLayoutItem item, bool disposeItemAndControl)
        {
            if (item == null) return;
            if (item.parent?.Children != null) item.parent.Children.Remove(item); else HiddenItems.Remove(item);
            foreach (var li in Walk(item).OfType<LayoutControlItem>())
                if (li.Control != null) { Controls.Remove(li.Control); if (disposeItemAndControl) li.Control.Dispose(); }
            if (disposeItemAndControl) item.Dispose();
            RequestLayout();
        }

        static IEnumerable<BaseLayoutItem> Walk(BaseLayoutItem i)
        {
            yield return i;
            if (i.Children != null) foreach (var c in i.Children.ToList()) foreach (var d in Walk(c)) yield return d;
        }

        protected override void OnLayout(LayoutEventArgs e) { base.OnLayout(e); DoLayout(); }
        protected override void OnScroll(ScrollEventArgs se) { base.OnScroll(se); DoLayout(); Invalidate(); }
        protected override void OnFontChanged(EventArgs e) { base.OnFontChanged(e); RequestLayout(); }

        void DoLayout()
        {
            if (root == null || inLayout || updates > 0 || init > 0) return;
            inLayout = true; SuspendLayout();
            try
            {
                paint.Clear(); clicks.Clear(); headers.Clear(); placed.Clear(); shownNow.Clear();
                foreach (var i in Walk(root).Concat(HiddenItems.SelectMany(Walk))) i.laidOut = false;
                int w = ClientSize.Width;
                int nat = NaturalHeightOf(root, w);
                if (AutoScroll)
                {
                    var need = new Size(0, nat > ClientSize.Height ? nat : 0);
                    if (AutoScrollMinSize != need) AutoScrollMinSize = need;
                    if (need.Height > 0) { w = ClientSize.Width; nat = NaturalHeightOf(root, w); }
                }
                var off = AutoScrollPosition;
                Place(root, new Rectangle(off.X, off.Y, w, Math.Max(ClientSize.Height, nat)));
                foreach (var li in Walk(root).Concat(HiddenItems.SelectMany(Walk)).OfType<LayoutControlItem>())
                    if (li.Control != null && !placed.Contains(li.Control)) { li.Control.Visible = false; li.shown = false; }
            }
            finally { ResumeLayout(false); inLayout = false; }
            foreach (var li in shownNow) li.RaiseShown();
            Invalidate();
        }

        // ---- measuring ----

        bool IsRootLike(BaseLayoutItem g) => g == root || g.parent is TabbedControlGroup;
        bool Bordered(BaseLayoutItem i) => i is LayoutControlGroup g && g.GroupBordersVisible && !IsRootLike(g);

        /// <summary>
        /// Header height comes from the group font's text height plus 10, with a 24-pixel floor,
        /// whereas DevExpress takes it from the active skin.
        /// </summary>
        int HeaderHeight(LayoutControlGroup g) =>
            !Bordered(g) || !g.TextVisible ? 0 : Math.Max(24, TextRenderer.MeasureText("Ag", g.AppearanceGroup.FontOr(Font)).Height + 10);

        static int DesignExtentW(IEnumerable<BaseLayoutItem> items) => items.Select(i => i.Design.Right).DefaultIfEmpty(0).Max();
        static int DesignExtentH(IEnumerable<BaseLayoutItem> items) => items.Select(i => i.Design.Bottom).DefaultIfEmpty(0).Max();

        // insets of a group's content: left, top, right, bottom
        int[] Insets(BaseLayoutItem item)
        {
            if (item is TabbedControlGroup t)
            {
                bool header = t.ShowTabHeader != DefaultBoolean.False;
                int ew = DesignExtentW(t.TabPages), eh = DesignExtentH(t.TabPages);
                int side = t.sizeSet && ew > 0 && t.DesignSize.Width > ew ? (t.DesignSize.Width - ew) / 2 : 2;
                if (!header) return new[] { 0, 0, 0, 0 };
                int top = t.sizeSet && eh > 0 && t.DesignSize.Height - eh - side > 20 ? t.DesignSize.Height - eh - side : 28;
                return new[] { side, top, side, side };
            }
            var g = (LayoutGroup)item;
            int hh = g is LayoutControlGroup cg ? HeaderHeight(cg) : 0;
            int w0 = DesignExtentW(g.Items), h0 = DesignExtentH(g.Items);
            var p = g.Padding; bool b = Bordered(g);
            int l, r, tp, bt;
            var ds = g.DesignSize;
            if (g.sizeSet && w0 > 0 && ds.Width >= w0) { l = (ds.Width - w0) / 2; r = ds.Width - w0 - l; }
            else { l = p.Left + (b ? 2 : 0); r = p.Right + (b ? 2 : 0); }
            if (g.sizeSet && !g.collapsedWhenSized && h0 > 0 && ds.Height >= h0 + hh) { int rest = ds.Height - h0 - hh; bt = rest / 2; tp = hh + rest - bt; }
            else { tp = hh + p.Top + (b ? 2 : 0); bt = p.Bottom + (b ? 2 : 0); }
            return new[] { l, tp, r, bt };
        }

        internal int NaturalHeightOf(BaseLayoutItem item, int width)
        {
            if (item is TabbedControlGroup t)
            {
                var ins = Insets(t); var page = t.SelectedTabPage;
                return ins[1] + ins[3] + (page == null ? 0 : NaturalHeightOf(page, width - ins[0] - ins[2]));
            }
            if (item is LayoutGroup g)
            {
                var ins = Insets(g);
                if (!g.Expanded && Bordered(g)) return HeaderHeight((LayoutControlGroup)g) + 2;
                Arrange(g.Items, width - ins[0] - ins[2], -1, out int h);
                return ins[1] + ins[3] + h;
            }
            return item.sizeSet ? item.ClampHeight(item.Design.Height) : item.NaturalHeight();
        }

        // Items keep their designed order: each item goes below the visible items that were above it and overlap it horizontally,
        // so hidden items leave no gap. Widths scale with the group; spare height goes to the bottom row.
        Dictionary<BaseLayoutItem, Rectangle> Arrange(IList<BaseLayoutItem> items, int width, int availH, out int height)
        {
            var res = new Dictionary<BaseLayoutItem, Rectangle>();
            int w0 = DesignExtentW(items); if (w0 <= 0) w0 = Math.Max(1, width);
            var vis = items.Where(i => i.IsVisible).OrderBy(i => i.Design.Y).ThenBy(i => i.Design.X).ToList();
            height = 0;
            foreach (var c in vis)
            {
                var d = c.Design;
                int x = d.X * width / w0, r = d.Right >= w0 ? width : d.Right * width / w0, y = 0;
                foreach (var kv in res)
                {
                    var a = kv.Key.Design;
                    if (a.Bottom <= d.Y && a.X < d.Right && d.X < a.Right) y = Math.Max(y, kv.Value.Bottom);
                }
                var rect = new Rectangle(x, y, Math.Max(0, r - x), NaturalHeightOf(c, Math.Max(0, r - x)));
                res[c] = rect; height = Math.Max(height, rect.Bottom);
            }
            if (availH > height && vis.Count > 0)
            {
                int extra = availH - height;
                int hNow = height;
                foreach (var c in vis.Where(c => res[c].Bottom == hNow).ToList())
                {
                    var rc = res[c]; int add = extra;
                    if (!(c is LayoutGroup || c is TabbedControlGroup) && c.MaxSize.Height > 0) add = Math.Max(0, Math.Min(add, c.MaxSize.Height - rc.Height));
                    rc.Height += add; res[c] = rc;
                }
                height = availH;
            }
            return res;
        }

        // ---- placing and painting ----

        static string Plain(BaseLayoutItem i, string s) => s == null ? "" : i.AllowHtmlStringInCaption ? Regex.Replace(s, "<[^>]*>", "") : s;

        static TextFormatFlags Flags(AppearanceObject a, bool vcenter)
        {
            var f = TextFormatFlags.NoPrefix;
            if (a.Wrap) f |= TextFormatFlags.WordBreak; else f |= TextFormatFlags.SingleLine;
            if (a.TextOptions.Trimming == Trimming.EllipsisCharacter || a.TextOptions.Trimming == Trimming.EllipsisWord) f |= TextFormatFlags.EndEllipsis;
            if (a.TextOptions.HAlignment == HorzAlignment.Center) f |= TextFormatFlags.HorizontalCenter;
            else if (a.TextOptions.HAlignment == HorzAlignment.Far) f |= TextFormatFlags.Right;
            if (a.TextOptions.VAlignment == VertAlignment.Top) { }
            else if (a.TextOptions.VAlignment == VertAlignment.Bottom) f |= TextFormatFlags.Bottom;
            else if (vcenter) f |= TextFormatFlags.VerticalCenter;
            return f;
        }

        static Rectangle Deflate(Rectangle r, Utils.Padding p) =>
            new Rectangle(r.X + p.Left, r.Y + p.Top, Math.Max(0, r.Width - p.Left - p.Right), Math.Max(0, r.Height - p.Top - p.Bottom));

        void Place(BaseLayoutItem item, Rectangle rect)
        {
            item.bounds = new Rectangle(rect.X - AutoScrollPosition.X, rect.Y - AutoScrollPosition.Y, rect.Width, rect.Height); item.laidOut = true;
            switch (item)
            {
                case TabbedControlGroup t: PlaceTabs(t, rect); break;
                case LayoutGroup g: PlaceGroup(g, rect); break;
                case LayoutControlItem li: PlaceItem(li, rect); break;
                case SimpleLabelItem sl: PlaceLabel(sl, rect); break;
                case SimpleSeparator _: paint.Add(gr => { using (var p = new Pen(Color.FromArgb(225, 225, 225))) gr.DrawLine(p, rect.Left, rect.Top, rect.Right - 1, rect.Top); }); break;
                case EmptySpaceItem es:
                    if (es.AppearanceItemCaption.Options.UseBackColor) paint.Add(gr => { using (var b = new SolidBrush(es.AppearanceItemCaption.BackColor)) gr.FillRectangle(b, rect); });
                    break;
            }
        }

        void PlaceGroup(LayoutGroup g, Rectangle rect)
        {
            var cg = g as LayoutControlGroup;
            if (Bordered(g))
            {
                int hh = HeaderHeight(cg);
                var head = new Rectangle(rect.X, rect.Y, rect.Width, hh);
                Color border = cg.AppearanceGroup.Options.UseBorderColor && !cg.AppearanceGroup.BorderColor.IsEmpty ? cg.AppearanceGroup.BorderColor : Color.FromArgb(200, 200, 200);
                Color back = cg.AppearanceGroup.BackOr(Color.Empty);
                int x = head.X + 6;
                // The caption image is never drawn here; only a 16-pixel gap plus its padding is
                // left, whereas DevExpress paints the group's caption image.
                if (cg.CaptionImageOptions.ImageIndex >= 0) x += 16 + cg.CaptionImageOptions.Padding.Left + cg.CaptionImageOptions.Padding.Right;
                foreach (var b in cg.CustomHeaderButtons.OfType<GroupBoxButton>())
                {
                    b.Changed -= ButtonChanged; b.Changed += ButtonChanged;
                    if (!b.Visible || hh == 0) continue;
                    // Custom header buttons appear as a generic 18-pixel square with a filled
                    // centre instead of their own images or captions as in DevExpress, and only
                    // enabled ones get a click rectangle.
                    var br = new Rectangle(x, head.Y + (hh - 18) / 2, 18, 18); x += 22;
                    var btn = b; bool en = b.Enabled;
                    paint.Add(gr => DrawHeaderButton(gr, br, en));
                    if (en) clicks.Add(new KeyValuePair<Rectangle, Action>(br, () => cg.RaiseCustomButtonClick(btn)));
                }
                var capRect = new Rectangle(x, head.Y, Math.Max(0, head.Right - x - 4), hh);
                string cap = cg.Text; var font = cg.AppearanceGroup.FontOr(Font); var fore = cg.AppearanceGroup.ForeOr(ForeColor);
                bool expanded = g.Expanded;
                paint.Add(gr =>
                {
                    if (!back.IsEmpty) using (var bb = new SolidBrush(back)) gr.FillRectangle(bb, rect);
                    using (var p = new Pen(border)) gr.DrawRectangle(p, rect.X, rect.Y, rect.Width - 1, (expanded ? rect.Height : hh) - 1);
                    if (hh > 0) TextRenderer.DrawText(gr, cap ?? "", font, capRect, fore, TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
                });
                if (hh > 0) headers.Add(new KeyValuePair<Rectangle, LayoutControlGroup>(head, cg));
                if (!g.Expanded) return;
            }
            var ins = Insets(g);
            var content = new Rectangle(rect.X + ins[0], rect.Y + ins[1], Math.Max(0, rect.Width - ins[0] - ins[2]), Math.Max(0, rect.Height - ins[1] - ins[3]));
            foreach (var kv in Arrange(g.Items, content.Width, content.Height, out _))
                Place(kv.Key, new Rectangle(content.X + kv.Value.X, content.Y + kv.Value.Y, kv.Value.Width, kv.Value.Height));
        }

        void ButtonChanged(object sender, EventArgs e) => RequestLayout();

        static void DrawHeaderButton(Graphics gr, Rectangle r, bool enabled)
        {
            var c = enabled ? Color.FromArgb(90, 90, 90) : Color.FromArgb(190, 190, 190);
            using (var p = new Pen(c)) gr.DrawRectangle(p, r.X, r.Y, r.Width - 1, r.Height - 1);
            using (var br = new SolidBrush(c)) gr.FillRectangle(br, r.X + 6, r.Y + 6, r.Width - 12, r.Height - 12);
        }

        void PlaceTabs(TabbedControlGroup t, Rectangle rect)
        {
            var ins = Insets(t);
            var page = t.SelectedTabPage;
            if (t.ShowTabHeader != DefaultBoolean.False)
            {
                int x = rect.X + 2, th = Math.Min(ins[1], 26);
                foreach (var p in t.TabPages.OfType<LayoutControlGroup>().Where(p => p.IsVisible))
                {
                    var pg = p; string cap = p.Text ?? p.Name ?? "";
                    int w = TextRenderer.MeasureText(cap, Font).Width + 16;
                    var tr = new Rectangle(x, rect.Y, w, th); x += w;
                    bool sel = p == page;
                    paint.Add(gr =>
                    {
                        using (var b = new SolidBrush(sel ? BackColor : Color.FromArgb(235, 235, 235))) gr.FillRectangle(b, tr);
                        gr.DrawRectangle(SystemPens.ControlDark, tr.X, tr.Y, tr.Width - 1, tr.Height - 1);
                        TextRenderer.DrawText(gr, cap, Font, tr, ForeColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine);
                    });
                    clicks.Add(new KeyValuePair<Rectangle, Action>(tr, () => t.SelectedTabPage = pg));
                }
                var body = new Rectangle(rect.X, rect.Y + th, rect.Width, rect.Height - th);
                paint.Add(gr => gr.DrawRectangle(SystemPens.ControlDark, body.X, body.Y, body.Width - 1, body.Height - 1));
            }
            if (page != null)
                Place(page, new Rectangle(rect.X + ins[0], rect.Y + ins[1], Math.Max(0, rect.Width - ins[0] - ins[2]), Math.Max(0, rect.Height - ins[1] - ins[3])));
        }

        void PlaceItem(LayoutControlItem li, Rectangle rect)
        {
            var inner = Deflate(Deflate(rect, li.Spacing), li.Padding);
            if (li.TextVisible)
            {
                string text = Plain(li, li.Text);
                int tw = li.TextAlignMode == TextAlignModeItem.CustomSize || li.TextSize.Width > 0 ? li.TextSize.Width : TextRenderer.MeasureText(text, li.AppearanceItemCaption.FontOr(Font)).Width;
                if (tw > 0 || text.Trim().Length > 0)
                {
                    int dist = li.TextDistanceSet ? li.TextToControlDistance : (li.parent as LayoutControlGroup)?.OptionsItemText.TextToControlDistance ?? 5;
                    var tr = new Rectangle(inner.X, inner.Y, Math.Min(tw, inner.Width), inner.Height);
                    var font = li.AppearanceItemCaption.FontOr(Font); var fore = li.AppearanceItemCaption.ForeOr(ForeColor); var flags = Flags(li.AppearanceItemCaption, true);
                    if (text.Length > 0) paint.Add(gr => TextRenderer.DrawText(gr, text, font, tr, fore, flags));
                    inner = new Rectangle(inner.X + tr.Width + dist, inner.Y, Math.Max(0, inner.Width - tr.Width - dist), inner.Height);
                }
            }
            var c = li.Control;
            if (c == null) return;
            if (c.Parent != this) Controls.Add(c);
            int cw = inner.Width, ch = inner.Height, cx = inner.X, cy = inner.Y;
            if (li.ContentHorzAlignment == HorzAlignment.Near || li.ContentHorzAlignment == HorzAlignment.Center || li.ContentHorzAlignment == HorzAlignment.Far)
            {
                cw = Math.Min(inner.Width, Math.Max(c.PreferredSize.Width, c.MinimumSize.Width));
                if (li.ContentHorzAlignment == HorzAlignment.Center) cx += (inner.Width - cw) / 2; else if (li.ContentHorzAlignment == HorzAlignment.Far) cx = inner.Right - cw;
            }
            bool fixedH = c is TextBoxBase tb && !tb.Multiline || c is ComboBox || c is UpDownBase || c is CheckBox;
            if (li.ContentVertAlignment == VertAlignment.Center || li.ContentVertAlignment == VertAlignment.Bottom || fixedH)
            {
                int ph = c is UpDownBase ? Math.Max(c.Height, c.Font.Height + 7) : c is CheckBox ? Math.Max(c.Height, c.PreferredSize.Height) : fixedH ? c.PreferredSize.Height : Math.Min(inner.Height, c.Height);
                ch = Math.Min(inner.Height, ph);
                if (li.ContentVertAlignment == VertAlignment.Center) cy += (inner.Height - ch) / 2; else if (li.ContentVertAlignment == VertAlignment.Bottom) cy = inner.Bottom - ch;
            }
            c.SetBounds(cx, cy, cw, ch);
            c.Enabled = li.Enabled;
            placed.Add(c);
            if (!c.Visible) c.Visible = true;
            if (!li.shown) { li.shown = true; shownNow.Add(li); }
        }

        void PlaceLabel(SimpleLabelItem sl, Rectangle rect)
        {
            var a = sl.AppearanceItemCaption;
            var inner = Deflate(rect, sl.Padding);
            // The label image only reserves space: 16 pixels plus ImageToTextDistance, on the left
            // unless aligned right. No image is drawn, unlike DevExpress.
            if (sl.ImageOptions.ImageIndex >= 0 && Images != null)
            {
                int iw = 16 + sl.ImageOptions.ImageToTextDistance;
                bool right = sl.ImageOptions.Alignment == ContentAlignment.MiddleRight || sl.ImageOptions.Alignment == ContentAlignment.TopRight || sl.ImageOptions.Alignment == ContentAlignment.BottomRight;
                inner = new Rectangle(right ? inner.X : inner.X + iw, inner.Y, Math.Max(0, inner.Width - iw), inner.Height);
            }
            string text = Plain(sl, sl.Text);
            var font = a.FontOr(Font); var fore = a.ForeOr(ForeColor); var back = a.BackOr(Color.Empty); var flags = Flags(a, true);
            paint.Add(gr =>
            {
                if (!back.IsEmpty) using (var b = new SolidBrush(back)) gr.FillRectangle(b, rect);
                TextRenderer.DrawText(gr, text, font, inner, fore, flags);
            });
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            foreach (var p in paint) p(e.Graphics);
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            if (e.Button != MouseButtons.Left) return;
            var hit = clicks.FirstOrDefault(kv => kv.Key.Contains(e.Location));
            hit.Value?.Invoke();
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            if (clicks.Any(kv => kv.Key.Contains(e.Location))) return;
            var g = headers.FirstOrDefault(kv => kv.Key.Contains(e.Location)).Value;
            if (g != null && g.ExpandOnDoubleClick) g.Expanded = !g.Expanded;
        }
    }
}
