// Stands in for what Outlook and the Add-in Express loader do to a module: load it, build and show its ribbons, click its controls, open windows with their regions, shut it down.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using AddinExpress.MSO;
using AddinExpress.OL;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace AddinExpress.Host
{
    public enum HostRibbon { Explorer, MailRead, MailCompose, Appointment }

    public sealed class RibbonControlState
    {
        internal RibbonControlState(ADXRibbonCustomControl control, int level) { Control = control; Level = level; }
        public ADXRibbonCustomControl Control { get; }
        public int Level { get; }
        public string Kind => Control.XmlElement;
        public bool Visible { get; internal set; }
        public bool Enabled { get; internal set; }
        public bool Pressed { get; internal set; }
        public string Caption { get; internal set; }
        public Image Image { get; internal set; }
        public override string ToString() => new string(' ', Level * 2) + Kind + " \"" + Caption + "\"" + (Visible ? "" : " hidden") + (Enabled ? "" : " disabled") + (Pressed ? " pressed" : "");
    }

    public sealed class HostRegion
    {
        internal HostRegion(ADXOlForm form) { Form = form; }
        public ADXOlForm Form { get; }
        public ADXOlFormsCollectionItem Item => Form.Item;
        public object Window => Form.Window;
        public bool InExplorer => Form.ExplorerObj != null;
        public string Layout => InExplorer ? Item.ExplorerLayout.ToString() : Item.InspectorLayout.ToString();
    }

    public sealed class AddinHost : IDisposable
    {
        readonly Dictionary<HostRibbon, string> ribbonXml = new Dictionary<HostRibbon, string>();
        readonly List<Action> unhook = new List<Action>();
        readonly Action<HostRegion> placeRegion;
        bool shutDown;

        AddinHost(ADXAddinModule module, Outlook.Application app, Action<HostRegion> placeRegion)
        {
            Module = module; Application = app; this.placeRegion = placeRegion;
        }

        public ADXAddinModule Module { get; }
        public Outlook.Application Application { get; }
        public List<Exception> Errors { get; } = new List<Exception>();
        public event Action<ADXRibbonCustomControl> ControlInvalidated;

        public static string RibbonId(HostRibbon ribbon) =>
            ribbon == HostRibbon.Explorer ? "Microsoft.Outlook.Explorer" : ribbon == HostRibbon.MailRead ? "Microsoft.Outlook.Mail.Read"
            : ribbon == HostRibbon.MailCompose ? "Microsoft.Outlook.Mail.Compose" : "Microsoft.Outlook.Appointment";

        static ADXRibbons Flag(HostRibbon ribbon) =>
            ribbon == HostRibbon.Explorer ? ADXRibbons.msrOutlookExplorer : ribbon == HostRibbon.MailRead ? ADXRibbons.msrOutlookMailRead
            : ribbon == HostRibbon.MailCompose ? ADXRibbons.msrOutlookMailCompose : ADXRibbons.msrOutlookAppointment;

        // Outlook's startup: construct, connect, AddinInitialize, explorer ribbon XML, AddinStartupComplete; then regions for open explorers.
        public static AddinHost Load(Type moduleType, Outlook.Application application, Action<HostRegion> placeRegion = null, string profileName = "Outlook")
        {
            ADXAddinModule module;
            try { module = (ADXAddinModule)Activator.CreateInstance(moduleType); }
            catch (System.Reflection.TargetInvocationException ex) when (ex.InnerException != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }
            var host = new AddinHost(module, application, placeRegion);
            AdxErrors.Sink = host.Errors.Add;
            bool firstStart;
            using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(module.RegistryKey)) firstStart = key == null;
            module.Connect(application, profileName, firstStart);
            foreach (var events in module.Components<ADXOutlookAppEvents>()) events.Connect(application);
            foreach (var c in module.Components<ADXRibbonCustomControl>())
            {
                EventHandler h = (s, e) => host.ControlInvalidated?.Invoke((ADXRibbonCustomControl)s);
                c.Invalidated += h;
                host.unhook.Add(() => c.Invalidated -= h);
            }
            host.Guard(module.RaiseAddinInitialize);
            host.GetRibbonXml(HostRibbon.Explorer);
            host.Guard(module.RaiseAddinStartupComplete);
            foreach (var bar in module.Components<ADXCommandBar>()) bar.Installed = true;
            foreach (var solution in module.Components<ADXOLSolutionModule>()) host.Guard(() => solution.Connect(application));
            Outlook.InspectorsEvents_NewInspectorEventHandler newInspector = i => host.LoadRibbonFor(i);
            var inspectors = application.Inspectors;
            inspectors.NewInspector += newInspector;
            host.unhook.Add(() => inspectors.NewInspector -= newInspector);
            foreach (var manager in module.Components<ADXOlFormsManager>())
            {
                manager.Placing = form => host.placeRegion?.Invoke(new HostRegion(form));
                manager.Connect(application);
            }
            foreach (Outlook.Explorer x in application.Explorers) host.GetRegions(x);
            return host;
        }

        void Guard(Action action) => AdxErrors.Run(action);

        void LoadRibbonFor(Outlook.Inspector inspector)
        {
            var ribbon = RibbonOf(inspector);
            if (ribbon != null) GetRibbonXml(ribbon.Value);
        }

        /// <summary>
        /// Only these four ribbon IDs are mapped here. An inspector that shows a contact, task or
        /// any other item type returns null and gets no ribbon XML, although Outlook also loads a
        /// ribbon for each of those inspector types.
        /// </summary>
        public static HostRibbon? RibbonOf(object window)
        {
            if (window is Outlook._Explorer) return HostRibbon.Explorer;
            object item = (window as Outlook._Inspector)?.CurrentItem;
            if (item is Outlook._MailItem m) return m.Sent ? HostRibbon.MailRead : HostRibbon.MailCompose;
            if (item is Outlook._AppointmentItem) return HostRibbon.Appointment;
            return null;
        }

        // The XML the add-in gave Outlook for this ribbon; OnRibbonBeforeLoad runs the first time it is asked for.
        public string GetRibbonXml(HostRibbon ribbon)
        {
            if (ribbonXml.TryGetValue(ribbon, out var xml)) return xml;
            xml = RibbonXml.Build(Module.Components<ADXRibbonTab>(), Module.Components<ADXRibbonCommand>(), Flag(ribbon));
            string built = xml;
            Guard(() => xml = Module.RaiseRibbonBeforeLoad(RibbonId(ribbon), built));
            return ribbonXml[ribbon] = xml;
        }

        // visible="…" written into the XML replaces the getVisible callback for that tab.
        bool? StaticVisible(HostRibbon ribbon, ADXRibbonTab tab)
        {
            try
            {
                var doc = XDocument.Parse(GetRibbonXml(ribbon));
                var el = doc.Descendants().FirstOrDefault(e => e.Name.LocalName == "tab" &&
                    ((string)e.Attribute("idMso") == tab.IdMso && tab.IdMso != "" || (string)e.Attribute("id") == tab.Id));
                var v = (string)el?.Attribute("visible");
                return v == null ? (bool?)null : v == "true";
            }
            catch (Exception) { return null; }
        }

        public IList<RibbonControlState> GetRibbon(HostRibbon ribbon, object context)
        {
            GetRibbonXml(ribbon);
            var list = new List<RibbonControlState>();
            foreach (var tab in Module.Components<ADXRibbonTab>().Where(t => (t.Ribbons & Flag(ribbon)) != 0))
                Walk(tab, ribbon, context, list);
            return list;
        }

        void Walk(ADXRibbonCustomControl c, HostRibbon ribbon, object context, List<RibbonControlState> list)
        {
            if ((c.Ribbons & Flag(ribbon)) == 0) return;
            var state = Query(c, context);
            if (c is ADXRibbonTab tab && StaticVisible(ribbon, tab) is bool v) state.Visible = v;
            list.Add(state);
            foreach (var child in c.Children) Walk(child, ribbon, context, list);
        }

        // Asks each property the way Office's get… callbacks do, so the add-in's PropertyChanging handlers decide them.
        public RibbonControlState Query(ADXRibbonCustomControl control, object context)
        {
            var s = new RibbonControlState(control, Depth(control));
            Guard(() =>
            {
                s.Visible = control.AskHost(ADXRibbonControlPropertyType.Visible, context) as bool? ?? true;
                s.Enabled = control.AskHost(ADXRibbonControlPropertyType.Enabled, context) as bool? ?? true;
                s.Caption = control.AskHost(ADXRibbonControlPropertyType.Caption, context) as string;
                if (control is ADXRibbonButton b && b.ToggleButton)
                    s.Pressed = control.AskHost(ADXRibbonControlPropertyType.CheckBoxState, context) as bool? ?? false;
                if (control.ImageList != null && control.Image >= 0)
                    s.Image = control.AskHost(ADXRibbonControlPropertyType.LargeImage, context) as Image;
            });
            return s;
        }

        static int Depth(ADXRibbonCustomControl c)
        {
            int d = 0;
            for (var p = c.Parent; p != null; p = p.Parent) d++;
            return d;
        }

        public ADXRibbonCustomControl FindControl(HostRibbon ribbon, string idOrCaption) =>
            Module.Components<ADXRibbonCustomControl>().FirstOrDefault(c => (c.Ribbons & Flag(ribbon)) != 0 && (c.Id == idOrCaption || c.Caption == idOrCaption));

        // A click as Office delivers it: only on a visible, enabled control; a toggle button flips its pressed state first.
        public bool Click(ADXRibbonCustomControl control, object context)
        {
            var state = Query(control, context);
            for (var p = control.Parent; p != null; p = p.Parent)
                if (!(Query(p, context).Visible)) return false;
            if (!state.Visible || !state.Enabled) return false;
            Guard(() =>
            {
                if (control is ADXRibbonButton b)
                {
                    bool pressed = b.ToggleButton && !state.Pressed;
                    if (b.ToggleButton) b.Pressed = pressed;
                    b.RaiseClick(context, pressed);
                }
                else if (control is ADXRibbonDialogBoxLauncher d) d.RaiseAction(context);
            });
            return true;
        }

        // A built-in command (idMso) the add-in repurposes; returns false when the add-in cancelled Office's own action.
        public bool ExecuteBuiltIn(HostRibbon ribbon, string idMso, object context, bool pressed)
        {
            bool run = true;
            foreach (var cmd in Module.Components<ADXRibbonCommand>().Where(c => c.IdMso == idMso && (c.Ribbons & Flag(ribbon)) != 0))
                Guard(() => run &= cmd.RaiseAction(context, pressed));
            return run;
        }

        public IList<ADXCommandBar> CommandBars => Module.Components<ADXCommandBar>().Where(b => b.Installed).ToList();

        public bool Click(ADXCommandBarButton button)
        {
            bool clicked = false;
            Guard(() => clicked = button.RaiseClick());
            return clicked;
        }

        public Outlook.Explorer OpenExplorer(Outlook.MAPIFolder folder)
        {
            var x = Application.Explorers.Add(folder);
            if (!ReferenceEquals(Application.ActiveExplorer(), x)) x.Display();
            GetRegions(x);
            return x;
        }

        public Outlook.Inspector OpenInspector(object item)
        {
            Outlook.Inspector inspector = Application.Inspectors.Cast<Outlook.Inspector>().FirstOrDefault(i => ReferenceEquals(i.CurrentItem, item))
                ?? Application.Inspectors.Add(item);
            inspector.Display();
            LoadRibbonFor(inspector);
            GetRegions(inspector);
            return inspector;
        }

        // The regions of an explorer or inspector; missing ones are created as Add-in Express would on activation.
        public IList<HostRegion> GetRegions(object window)
        {
            var forms = new List<ADXOlForm>();
            foreach (var manager in Module.Components<ADXOlFormsManager>())
                Guard(() => { manager.EnsureForms(window); forms.AddRange(manager.FormsOf(window)); });
            return forms.Select(f => new HostRegion(f)).ToList();
        }

        public void ClickRegionCloseButton(ADXOlForm form)
        {
            Guard(form.RaiseCloseButtonClick);
            form.Hide();
            form.RegionState = ADXRegionState.Hidden;
            form.Active = false;
        }

        // Runs what SendMessage/ADXPostMessage queued for the UI thread.
        public int DeliverPendingMessages()
        {
            int before = Module.DeliveredMessages;
            // Only up to ten rounds run, and they stop as soon as a round delivers nothing new.
            // Messages that keep posting further messages can therefore stay queued after this
            // returns. Outlook's own message loop keeps delivering them for as long as it runs.
            for (int round = 0, last = -1; round < 10 && last != Module.DeliveredMessages; round++)
            {
                last = Module.DeliveredMessages;
                System.Windows.Forms.Application.DoEvents();
                Guard(Module.DeliverPendingMessages);
            }
            return Module.DeliveredMessages - before;
        }

        // Outlook's exit: AddinBeginShutdown, regions closed, events released, the module disposed, its timers stopped.
        public void Shutdown()
        {
            if (shutDown) return;
            shutDown = true;
            Guard(Module.RaiseAddinBeginShutdown);
            foreach (var manager in Module.Components<ADXOlFormsManager>())
            {
                foreach (Outlook.Inspector i in Application.Inspectors) manager.DropWindow(i);
                foreach (Outlook.Explorer x in Application.Explorers) manager.DropWindow(x);
                manager.Disconnect();
            }
            Guard(Module.UninstallControls);
            foreach (var events in Module.Components<ADXOutlookAppEvents>()) events.Disconnect();
            foreach (var a in unhook) a();
            unhook.Clear();
            Guard(Module.Dispose);
            // The loader unloads the add-in's AppDomain at exit, which ends the module's timers too.
            foreach (var f in Module.GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
                if (f.GetValue(Module) is Timer timer) timer.Dispose();
        }

        public void Dispose() => Shutdown();
    }
}
