// Stands in for Add-in Express's ribbon components (AddinExpress.MSO.ADXRibbonTab/Group/Button/Menu/Label/DialogBoxLauncher/Command) and the ribbon XML they produce.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Security;
using System.Text;
using System.Windows.Forms;

namespace AddinExpress.MSO
{
    public delegate void ADXRibbonOnAction_EventHandler(object sender, IRibbonControl control, bool pressed);
    public delegate void ADXRibbonCommand_EventHandler(object sender, IRibbonControl control, bool pressed, ADXCancelEventArgs e);
    public delegate void ADXRibbonPropertyChanging_EventHandler(object sender, ADXRibbonPropertyChangingEventArgs e);

    /// <summary>
    /// Only four Outlook ribbons are declared in this stub, while Add-in Express's ADXRibbons flags
    /// also cover the other Outlook and Office ribbons; RibbonXml.Build keeps a tab, control or
    /// command only when its Ribbons flags share a bit with the ribbon being built.
    /// </summary>
    [Flags]
    public enum ADXRibbons { msrOutlookExplorer = 1, msrOutlookMailRead = 2, msrOutlookMailCompose = 4, msrOutlookAppointment = 8 }

    public enum ADXRibbonXControlSize { Regular = 0, Large = 1 }

    public enum ADXRibbonCommandTarget { ToggleButton = 1 }

    public enum ADXRibbonControlPropertyType
    {
        Visible = 1, ADXRibbonControl_Visible = 1,
        Enabled = 2, ADXRibbonControl_Enabled = 2, ctrlEnabled = 2,
        Caption = 3, ADXRibbonControl_Caption = 3, ctrlLabel = 3, Text = 3,
        ADXRibbonControl_Pressed = 4, ctrlPressed = 4, CheckBoxState = 4,
        ADXRibbonControl_Image = 5, LargeImage = 5,
    }

    public interface IRibbonControl
    {
        object Context { get; }
    }

    internal sealed class RibbonControlCall : IRibbonControl
    {
        public RibbonControlCall(string id, object context) { Id = id; Context = context; }
        public string Id { get; }
        public object Context { get; }
    }

    public class ADXRibbonPropertyChangingEventArgs : EventArgs
    {
        public ADXRibbonPropertyChangingEventArgs(ADXRibbonControlPropertyType propertyType, object value, object context)
        { PropertyType = propertyType; Value = value; Context = context; }
        public ADXRibbonControlPropertyType PropertyType { get; }
        public object Value { get; set; }
        public object Context { get; }
    }

    public class ADXRibbonControls : Collection<ADXRibbonCustomControl>
    {
        readonly ADXRibbonCustomControl owner;
        internal ADXRibbonControls(ADXRibbonCustomControl owner) { this.owner = owner; }
        protected override void InsertItem(int index, ADXRibbonCustomControl item)
        {
            item.Parent = owner;
            base.InsertItem(index, item);
        }
    }

    public abstract class ADXRibbonCustomControl : Component
    {
        bool invalidated;

        protected ADXRibbonCustomControl(IContainer container) { container?.Add(this); }

        public string Id { get; set; } = "";
        public ADXRibbons Ribbons { get; set; }
        public string Caption { get; set; } = "";
        public bool Visible { get; set; } = true;
        public bool Enabled { get; set; } = true;
        public ImageList ImageList { get; set; }
        public int Image { get; set; } = -1;
        public Color ImageTransparentColor { get; set; }
        public int Tag { get; set; }
        public ADXRibbonCustomControl Parent { get; internal set; }

        public event ADXRibbonPropertyChanging_EventHandler PropertyChanging;
        internal event EventHandler Invalidated;

        public void Invalidate()
        {
            invalidated = true;
            Invalidated?.Invoke(this, EventArgs.Empty);
        }

        internal bool IsInvalidated => invalidated;

        internal virtual IEnumerable<ADXRibbonCustomControl> Children => Enumerable.Empty<ADXRibbonCustomControl>();

        internal virtual object GetStored(ADXRibbonControlPropertyType type)
        {
            switch (type)
            {
                case ADXRibbonControlPropertyType.Visible: return Visible;
                case ADXRibbonControlPropertyType.Enabled: return Enabled;
                case ADXRibbonControlPropertyType.Caption: return Caption;
                case ADXRibbonControlPropertyType.ADXRibbonControl_Image:
                    return ImageList != null && Image >= 0 && Image < ImageList.Images.Count ? ImageList.Images[Image] : null;
                default: return null;
            }
        }

        // What Office does when it calls a get… callback: the add-in may change the value it is about to show.
        internal object AskHost(ADXRibbonControlPropertyType type, object context)
        {
            invalidated = false;
            object stored = GetStored(type);
            var e = new ADXRibbonPropertyChangingEventArgs(type, stored, context);
            PropertyChanging?.Invoke(this, e);
            if (!ReferenceEquals(e.Value, stored) && !Equals(e.Value, stored)) return e.Value;
            return type == ADXRibbonControlPropertyType.ADXRibbonControl_Image ? e.Value : GetStored(type);
        }

        internal abstract string XmlElement { get; }

        internal virtual string XmlAttributes()
        {
            var sb = new StringBuilder();
            sb.Append(" id=\"").Append(SecurityElement.Escape(Id)).Append('"');
            sb.Append(" getLabel=\"getLabel_Callback\" getVisible=\"getVisible_Callback\" getEnabled=\"getEnabled_Callback\"");
            if (ImageList != null && Image >= 0) sb.Append(" getImage=\"getImage_Callback\"");
            return sb.ToString();
        }
    }

    public abstract class ADXRibbonContainer : ADXRibbonCustomControl
    {
        protected ADXRibbonContainer(IContainer container) : base(container) { Controls = new ADXRibbonControls(this); }
        public ADXRibbonControls Controls { get; }
        internal override IEnumerable<ADXRibbonCustomControl> Children => Controls;
    }

    public class ADXRibbonTab : ADXRibbonContainer
    {
        public ADXRibbonTab(IContainer container) : base(container) { }
        public string IdMso { get; set; } = "";
        public string Context { get; set; } = "";
        internal override string XmlElement => "tab";
        internal override string XmlAttributes() => string.IsNullOrEmpty(IdMso)
            ? " id=\"" + SecurityElement.Escape(Id) + "\" getLabel=\"getLabel_Callback\" getVisible=\"getVisible_Callback\""
            : " idMso=\"" + SecurityElement.Escape(IdMso) + "\" getVisible=\"getVisible_Callback\"";
    }

    public class ADXRibbonGroup : ADXRibbonContainer
    {
        public ADXRibbonGroup(IContainer container) : base(container) { }
        public string InsertAfterIdMso { get; set; } = "";
        public string InsertBeforeIdMso { get; set; } = "";
        internal override string XmlElement => "group";
        internal override string XmlAttributes() => base.XmlAttributes()
            + (string.IsNullOrEmpty(InsertAfterIdMso) ? "" : " insertAfterMso=\"" + SecurityElement.Escape(InsertAfterIdMso) + "\"")
            + (string.IsNullOrEmpty(InsertBeforeIdMso) ? "" : " insertBeforeMso=\"" + SecurityElement.Escape(InsertBeforeIdMso) + "\"");
    }

    public class ADXRibbonMenu : ADXRibbonContainer
    {
        public ADXRibbonMenu(IContainer container) : base(container) { }
        public ADXRibbonXControlSize Size { get; set; }
        public string ScreenTip { get; set; } = "";
        internal override string XmlElement => "menu";
        internal override string XmlAttributes() => base.XmlAttributes() + (Size == ADXRibbonXControlSize.Large ? " size=\"large\"" : "")
            + (string.IsNullOrEmpty(ScreenTip) ? "" : " screentip=\"" + SecurityElement.Escape(ScreenTip) + "\"");
    }

    public class ADXRibbonButton : ADXRibbonCustomControl
    {
        public ADXRibbonButton(IContainer container) : base(container) { }
        public bool ToggleButton { get; set; }
        public bool Pressed { get; set; }
        public ADXRibbonXControlSize Size { get; set; }
        public string ScreenTip { get; set; } = "";
        public string SuperTip { get; set; } = "";
        public event ADXRibbonOnAction_EventHandler OnClick;

        internal override object GetStored(ADXRibbonControlPropertyType type) =>
            type == ADXRibbonControlPropertyType.CheckBoxState ? Pressed : base.GetStored(type);

        internal void RaiseClick(object context, bool pressed) => OnClick?.Invoke(this, new RibbonControlCall(Id, context), pressed);

        internal override string XmlElement => ToggleButton ? "toggleButton" : "button";
        internal override string XmlAttributes() => base.XmlAttributes()
            + (ToggleButton ? " getPressed=\"getPressed_Callback\"" : "")
            + (Size == ADXRibbonXControlSize.Large && !(Parent is ADXRibbonMenu) ? " size=\"large\"" : "")
            + (string.IsNullOrEmpty(ScreenTip) ? "" : " screentip=\"" + SecurityElement.Escape(ScreenTip) + "\"")
            + (string.IsNullOrEmpty(SuperTip) ? "" : " supertip=\"" + SecurityElement.Escape(SuperTip) + "\"")
            + " onAction=\"" + (ToggleButton ? "onActionPressed_Callback" : "onAction_Callback") + "\"";
    }

    public class ADXRibbonLabel : ADXRibbonCustomControl
    {
        public ADXRibbonLabel(IContainer container) : base(container) { }
        internal override string XmlElement => "labelControl";
    }

    public class ADXRibbonDialogBoxLauncher : ADXRibbonCustomControl
    {
        public ADXRibbonDialogBoxLauncher(IContainer container) : base(container) { }
        public event ADXRibbonOnAction_EventHandler OnAction;
        internal void RaiseAction(object context) => OnAction?.Invoke(this, new RibbonControlCall(Id, context), false);
        internal override string XmlElement => "dialogBoxLauncher";
        internal override string XmlAttributes() => "";
    }

    public class ADXRibbonCommand : Component
    {
        public ADXRibbonCommand(IContainer container) { container?.Add(this); }
        public string Id { get; set; } = "";
        public string IdMso { get; set; } = "";
        public ADXRibbons Ribbons { get; set; }
        public ADXRibbonCommandTarget ActionTarget { get; set; }
        public event ADXRibbonCommand_EventHandler OnAction;

        internal bool RaiseAction(object context, bool pressed)
        {
            var e = new ADXCancelEventArgs();
            OnAction?.Invoke(this, new RibbonControlCall(IdMso, context), pressed, e);
            return !e.Cancel;
        }
    }

    internal static class RibbonXml
    {
        // One element per line, as Add-in Express hands the XML to OnRibbonBeforeLoad.
        internal static string Build(IEnumerable<ADXRibbonTab> tabs, IEnumerable<ADXRibbonCommand> commands, ADXRibbons ribbon)
        {
            var lines = new List<string>
            {
                "<?xml version=\"1.0\" encoding=\"utf-8\"?>",
                "<customUI xmlns=\"http://schemas.microsoft.com/office/2009/07/customui\" onLoad=\"ribbonLoaded_Callback\">",
            };
            var cmds = commands.Where(c => (c.Ribbons & ribbon) != 0 && !string.IsNullOrEmpty(c.IdMso)).ToList();
            if (cmds.Count > 0)
            {
                lines.Add("  <commands>");
                foreach (var c in cmds)
                    lines.Add("    <command idMso=\"" + SecurityElement.Escape(c.IdMso) + "\" onAction=\"onActionCommand_Callback\"/>");
                lines.Add("  </commands>");
            }
            lines.Add("  <ribbon>");
            var mine = tabs.Where(t => (t.Ribbons & ribbon) != 0).ToList();
            lines.Add("    <tabs>");
            foreach (var tab in mine.Where(t => string.IsNullOrEmpty(t.Context))) Append(lines, tab, ribbon, 6);
            lines.Add("    </tabs>");
            var contextual = mine.Where(t => !string.IsNullOrEmpty(t.Context)).GroupBy(t => t.Context).ToList();
            if (contextual.Count > 0)
            {
                lines.Add("    <contextualTabs>");
                foreach (var set in contextual)
                {
                    string idMso = set.Key.StartsWith("Outlook.") ? set.Key.Substring("Outlook.".Length) : set.Key;
                    lines.Add("      <tabSet idMso=\"" + SecurityElement.Escape(idMso) + "\">");
                    foreach (var tab in set) Append(lines, tab, ribbon, 8);
                    lines.Add("      </tabSet>");
                }
                lines.Add("    </contextualTabs>");
            }
            lines.Add("  </ribbon>");
            lines.Add("</customUI>");
            return string.Join(Environment.NewLine, lines) + Environment.NewLine;
        }

        static void Append(List<string> lines, ADXRibbonCustomControl c, ADXRibbons ribbon, int indent)
        {
            if ((c.Ribbons & ribbon) == 0) return;
            string pad = new string(' ', indent);
            if (c is ADXRibbonDialogBoxLauncher)
            {
                lines.Add(pad + "<dialogBoxLauncher>");
                lines.Add(pad + "  <button id=\"" + SecurityElement.Escape(c.Id) + "\" onAction=\"onAction_Callback\"/>");
                lines.Add(pad + "</dialogBoxLauncher>");
                return;
            }
            var children = c.Children.ToList();
            if (children.Count == 0 && !(c is ADXRibbonContainer))
            {
                lines.Add(pad + "<" + c.XmlElement + c.XmlAttributes() + "/>");
                return;
            }
            lines.Add(pad + "<" + c.XmlElement + c.XmlAttributes() + ">");
            // The dialog-box launcher must be the last child of its group.
            foreach (var child in children.OrderBy(x => x is ADXRibbonDialogBoxLauncher ? 1 : 0)) Append(lines, child, ribbon, indent + 2);
            lines.Add(pad + "</" + c.XmlElement + ">");
        }
    }
}
