// Stands in for Add-in Express's Outlook command bars (AddinExpress.MSO.ADXOlExplorerCommandBar/MainMenu, ADXCommandBarButton/Popup) used by Outlook 2007.
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace AddinExpress.MSO
{
    public delegate void ADXClick_EventHandler(object sender);

    public enum ADXMsoButtonState { adxMsoButtonUp = 0, adxMsoButtonDown = -1 }
    public enum ADXMsoButtonStyle { adxMsoButtonIconAndCaption = 3 }
    public enum ADXOlInspectorItemTypes { eitNone = 0 }
    public enum ADXOLItemTypeAction { OLITA_CurrentOrBlank = 0 }

    public class ADXCommandBarControlCollection : Collection<ADXCommandBarControl>
    {
        readonly object owner;
        internal ADXCommandBarControlCollection(object owner) { this.owner = owner; }
        protected override void InsertItem(int index, ADXCommandBarControl item)
        {
            item.Owner = owner;
            base.InsertItem(index, item);
        }
    }

    public abstract class ADXCommandBarControl : Component
    {
        protected ADXCommandBarControl(IContainer container) { container?.Add(this); }
        public string Caption { get; set; } = "";
        public string ControlTag { get; set; } = "";
        public bool Visible { get; set; } = true;
        public bool Enabled { get; set; } = true;
        public bool Temporary { get; set; }
        public bool BeginGroup { get; set; }
        public int UpdateCounter { get; set; }
        public ADXOlInspectorItemTypes OlInspectorItemTypes { get; set; }
        public object Owner { get; internal set; }
    }

    public class ADXCommandBarButton : ADXCommandBarControl
    {
        public ADXCommandBarButton(IContainer container) : base(container) { }
        public ADXMsoButtonState State { get; set; }
        public ADXMsoButtonStyle Style { get; set; }
        public ADXOLItemTypeAction OlItemTypeAction { get; set; }
        public ImageList ImageList { get; set; }
        public int Image { get; set; } = -1;
        public Color ImageTransparentColor { get; set; }
        public event ADXClick_EventHandler Click;

        internal bool RaiseClick()
        {
            if (!Visible || !Enabled) return false;
            Click?.Invoke(this);
            return true;
        }
    }

    public class ADXCommandBarPopup : ADXCommandBarControl
    {
        public ADXCommandBarPopup(IContainer container) : base(container) { Controls = new ADXCommandBarControlCollection(this); }
        public ADXCommandBarControlCollection Controls { get; }
    }

    /// <summary>
    /// A command bar in this stub only keeps its settings and its controls, and nothing is built in
    /// Outlook, whereas Add-in Express creates the matching Office command bar or menu in the host
    /// application.
    /// </summary>
    public abstract class ADXCommandBar : Component
    {
        protected ADXCommandBar(IContainer container) { container?.Add(this); Controls = new ADXCommandBarControlCollection(this); }
        public ADXCommandBarControlCollection Controls { get; }
        public string CommandBarName { get; set; } = "";
        public string CommandBarTag { get; set; } = "";
        public bool Visible { get; set; } = true;
        public bool Temporary { get; set; }
        public bool UseForRibbon { get; set; }
        public int RowIndex { get; set; }
        public int UpdateCounter { get; set; }
        internal bool Installed { get; set; }
    }

    public class ADXOlExplorerCommandBar : ADXCommandBar
    {
        public ADXOlExplorerCommandBar(IContainer container) : base(container) { }
    }

    public class ADXOlExplorerMainMenu : ADXCommandBar
    {
        public ADXOlExplorerMainMenu(IContainer container) : base(container) { }
    }
}
