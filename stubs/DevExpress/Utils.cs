// Stand-in for DevExpress.Utils, DevExpress.Data, LookAndFeel, Skins/UserSkins and XtraBars.Docking2010 (values are stored only).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace DevExpress.Utils
{
    /// <summary>
    /// Holds DevExpress enums and option classes as plain stored values. Appearance setters also
    /// switch on the matching Use flag and raise Changed. FontOr, ForeOr and BackOr return the
    /// stored value only when its flag is set and the value is non-empty, and otherwise return the
    /// fallback passed in. Nothing here draws, loads skins or shows tooltips.
    /// </summary>
    public enum DefaultBoolean { True, False, Default }
    public enum HorzAlignment { Default, Near, Center, Far }
    public enum VertAlignment { Default, Top, Center, Bottom }
    public enum WordWrap { Default, Wrap, NoWrap }
    public enum Trimming { Default, None, Character, Word, EllipsisCharacter, EllipsisWord, EllipsisPath }
    public enum FormatType { None, Numeric, DateTime, Custom }
    public enum GroupElementLocation { Default, BeforeText, AfterText }
    public enum GroupStyle { Default, Light, Title, Inherited, Card }
    public enum ToolTipAnchor { Default, Cursor, Object }
    public enum ToolTipLocation { Default, TopCenter, TopLeft, TopRight, BottomCenter, BottomLeft, BottomRight }

    public class TextOptions
    {
        public HorzAlignment HAlignment { get; set; }
        public VertAlignment VAlignment { get; set; }
        public WordWrap WordWrap { get; set; }
        public Trimming Trimming { get; set; }
    }

    public class AppearanceOptions
    {
        public bool UseBackColor { get; set; }
        public bool UseBorderColor { get; set; }
        public bool UseFont { get; set; }
        public bool UseForeColor { get; set; }
        public bool UseTextOptions { get; set; }
        public bool UseLinkColor { get; set; }
        public bool UsePressedColor { get; set; }
        public bool UseVisitedColor { get; set; }
    }

    public class AppearanceObject
    {
        internal event EventHandler Changed;
        Color back, fore, border; Font font;
        protected void OnChanged() => Changed?.Invoke(this, EventArgs.Empty);
        public AppearanceOptions Options { get; } = new AppearanceOptions();
        public TextOptions TextOptions { get; } = new TextOptions();
        public Color BackColor { get => back; set { back = value; Options.UseBackColor = true; OnChanged(); } }
        public Color ForeColor { get => fore; set { fore = value; Options.UseForeColor = true; OnChanged(); } }
        public Color BorderColor { get => border; set { border = value; Options.UseBorderColor = true; OnChanged(); } }
        public Font Font { get => font; set { font = value; Options.UseFont = true; OnChanged(); } }
        public LinearGradientMode GradientMode { get; set; }
        internal Font FontOr(Font f) => Options.UseFont && font != null ? font : f;
        internal Color ForeOr(Color c) => Options.UseForeColor && !fore.IsEmpty ? fore : c;
        internal Color BackOr(Color c) => Options.UseBackColor && !back.IsEmpty ? back : c;
        internal bool Wrap => TextOptions.WordWrap == WordWrap.Wrap;
    }

    public class SerializableAppearanceObject : AppearanceObject { }

    public class KeyShortcut
    {
        public KeyShortcut(System.Windows.Forms.Keys key) { Key = key; }
        public System.Windows.Forms.Keys Key { get; }
    }

    public class LocalImageLocator
    {
        public LocalImageLocator(string name) { Name = name; }
        public string Name { get; }
    }

    public class DPIAwareImage
    {
        public DPIAwareImage(LocalImageLocator locator, int dpi) { Locator = locator; Dpi = dpi; }
        public LocalImageLocator Locator { get; }
        public int Dpi { get; }
    }

    public class DefaultImage
    {
        public DefaultImage(LocalImageLocator locator, params DPIAwareImage[] images) { Locator = locator; Images = images; }
        public LocalImageLocator Locator { get; }
        public DPIAwareImage[] Images { get; }
    }

    /// <summary>The images of a DPIAwareImageCollection as kept in resources: a ZIP of PNGs by name.</summary>
    [Serializable]
    public class DPIAwareImageCollectionStreamer
    {
        public DPIAwareImageCollectionStreamer(System.IO.Stream stream)
        {
            using (var zip = new System.IO.Compression.ZipArchive(stream))
                foreach (var entry in zip.Entries)
                    using (var s = entry.Open())
                    {
                        var copy = new System.IO.MemoryStream();
                        s.CopyTo(copy);
                        Images[System.IO.Path.GetFileNameWithoutExtension(entry.Name)] = Image.FromStream(copy);
                    }
        }
        public Dictionary<string, Image> Images { get; } = new Dictionary<string, Image>();
    }

    public class ImageList : List<DefaultImage> { }

    public class DPIAwareImageCollection : Component, ISupportInitialize
    {
        public DPIAwareImageCollection() { }
        public DPIAwareImageCollection(IContainer container) { container?.Add(this); }
        public ImageList Images { get; } = new ImageList();
        public Size ImageSize { get; set; } = new Size(16, 16);
        public DPIAwareImageCollectionStreamer Stream { get; set; }
        public void BeginInit() { }
        public void EndInit() { }
    }

    public class ToolTipController : Component
    {
        public ToolTipController() { }
        public ToolTipController(IContainer container) { container?.Add(this); }
        public bool Rounded { get; set; }
        public bool ShowBeak { get; set; }
        public ToolTipLocation ToolTipLocation { get; set; }
    }

    public class HyperlinkClickEventArgs : EventArgs
    {
        public string Link { get; set; }
        public string Text { get; set; }
        public System.Windows.Forms.MouseEventArgs MouseArgs { get; set; }
    }
    public delegate void HyperlinkClickEventHandler(object sender, HyperlinkClickEventArgs e);
}

namespace DevExpress.Utils.Svg
{
    /// <summary>An SVG document kept as its text.</summary>
    public class SvgImage
    {
        public SvgImage(System.IO.Stream stream) { using (var r = new System.IO.StreamReader(stream)) Text = r.ReadToEnd(); }
        public string Text { get; }
    }
}

namespace DevExpress.Utils.Behaviors
{
    public class BehaviorManager : Component, ISupportInitialize
    {
        public BehaviorManager() { }
        public BehaviorManager(IContainer container) { container?.Add(this); }
        public void BeginInit() { }
        public void EndInit() { }
    }
}

namespace DevExpress.Data
{
    public enum ColumnSortOrder { None, Ascending, Descending }
    public interface IDisplayNameProvider
    {
        string GetDataSourceDisplayName();
        string GetFieldDisplayName(string[] fieldAccessors);
    }
}

namespace DevExpress.LookAndFeel
{
    public class UserLookAndFeel
    {
        public static UserLookAndFeel Default { get; } = new UserLookAndFeel();
        /// <summary>
        /// Setting SkinName only stores the name, whereas in DevExpress it switches the skin of
        /// every control that follows the default look and feel.
        /// </summary>
        public string SkinName { get; set; }
    }

    public class DefaultLookAndFeel : Component
    {
        public DefaultLookAndFeel() { }
        public DefaultLookAndFeel(IContainer container) { container?.Add(this); }
        public UserLookAndFeel LookAndFeel => UserLookAndFeel.Default;
    }
}

namespace DevExpress.Skins
{
    public static class SkinManager
    {
        public static bool BonusSkinsRegistered { get; internal set; }
    }
}

namespace DevExpress.UserSkins
{
    public static class BonusSkins
    {
        /// <summary>
        /// Register only sets BonusSkinsRegistered and adds no skins, unlike DevExpress, where it
        /// registers the bonus skin library.
        /// </summary>
        public static void Register() => DevExpress.Skins.SkinManager.BonusSkinsRegistered = true;
    }
}

namespace DevExpress.XtraBars.Docking2010
{
    public enum ButtonStyle { PushButton, CheckButton }
    public class BaseButtonEventArgs : EventArgs
    {
        public BaseButtonEventArgs(DevExpress.XtraEditors.ButtonPanel.IBaseButton button) { Button = button; }
        public DevExpress.XtraEditors.ButtonPanel.IBaseButton Button { get; }
    }
    public delegate void BaseButtonEventHandler(object sender, BaseButtonEventArgs e);
}
