// Stands in for Add-in Express's Outlook regions (AddinExpress.OL.ADXOlFormsManager, ADXOlFormsCollectionItem, ADXOlForm): region forms created per explorer/inspector on the Outlook stand-in.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using AddinExpress.MSO;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace AddinExpress.OL
{
    public enum ADXOlCachingStrategy { csNone = 0, csOneInstancePerFolder = 2 }
    [Flags] public enum ADXOlExplorerAllowedDropRegions { earFolderBannerRight = 1, earFolderBannerBottom = 2, earDetailsRight = 4, earDetailsBottom = 8 }
    [Flags] public enum ADXOlExplorerItemTypes { eitMail = 1 }
    [Flags] public enum ADXOlExplorerLayout { elFolderBannerStart = 1, elCategorizedStart = 2, elDetailsStart = 4 }
    [Flags] public enum ADXOlInspectorAllowedDropRegions { iarRight = 1, iarBottom = 2 }
    [Flags] public enum ADXOlInspectorItemTypes { iitMessage = 1, iitAppointmentItem = 2 }
    public enum ADXOlInspectorLayout { ilNormal = 1, ilEditor = 2, ilForm = 3 }
    [Flags] public enum ADXOlInspectorMode { imCompose = 2 }

    public enum ADXOlSplitterBehavior
    {
        None = 0, losbNoSplitter = 0, adxSplitterFixed = 0,
        Standard = 1, sbPredefined = 1, losbHorizontalFixed = 1,
    }

    public enum ADXRegionState
    {
        Normal = 0, adxrsExpanded = 0, Active = 0,
        Minimized = 1, rsMinimized = 1,
        Hidden = 2, adxrsHidden = 2,
        Maximized = 3,
    }

    public delegate void ADXPostMessageReceived_EventHandler(object sender, ADXPostMessageReceivedEventArgs e);

    public class ADXPostMessageReceivedEventArgs : EventArgs
    {
        public ADXPostMessageReceivedEventArgs(IntPtr wParam, IntPtr lParam) { WParam = wParam; LParam = lParam; }
        public IntPtr WParam { get; }
        public IntPtr LParam { get; }
    }

    public class BeforeFormInstanceCreateEventArgs : EventArgs
    {
        internal BeforeFormInstanceCreateEventArgs(ADXOlFormsCollectionItem item, object explorer, object inspector)
        { Item = item; ExplorerObj = explorer; InspectorObj = inspector; }
        public ADXOlFormsCollectionItem Item { get; }
        public object ExplorerObj { get; }
        public object InspectorObj { get; }
        public bool Cancel { get; set; }
    }

    /// <summary>
    /// This stub shows a region form as a separate top-level window through Form.Show, whereas
    /// Add-in Express embeds the form into a region of the Outlook explorer or inspector window.
    /// </summary>
    public class ADXOlForm : Form
    {
        public delegate void BeforeFormShow_EventHandler();
        public delegate void AfterFormShow_EventHandler();
        public delegate void ADXCloseButtonClick_EventHandler(object sender, ADXCloseButtonClickEventArgs e);
        public delegate void ADXFolderSwitch_EventHandler(object sender, ADXFolderSwitchEventArgs args);
        public delegate void ADXInspectorActivate_EventHandler(object sender, ADXInspectorActivateEventArgs args);

        public class ADXCloseButtonClickEventArgs : EventArgs { }
        public class ADXFolderSwitchEventArgs : EventArgs { }
        public class ADXInspectorActivateEventArgs : EventArgs { }

        readonly SynchronizationContext context = SynchronizationContext.Current;

        public event BeforeFormShow_EventHandler ADXBeforeFormShow;
        public event AfterFormShow_EventHandler ADXAfterFormShow;
        public event ADXCloseButtonClick_EventHandler ADXCloseButtonClick;
        public event ADXFolderSwitch_EventHandler ADXFolderSwitch;
        public event ADXInspectorActivate_EventHandler ADXInspectorActivate;
        public event ADXPostMessageReceived_EventHandler ADXPostMessageReceived;

        public object ExplorerObj { get; private set; }
        public object InspectorObj { get; private set; }
        public ADXRegionState RegionState { get; set; }
        public bool Active { get; internal set; }

        internal ADXOlFormsCollectionItem Item { get; private set; }
        internal object Window => (object)ExplorerObj ?? InspectorObj;
        internal string FolderKey { get; private set; }
        internal bool HiddenByManager { get; set; }

        internal void Attach(ADXOlFormsCollectionItem item, object explorer, object inspector, string folderKey)
        {
            Item = item; ExplorerObj = explorer; InspectorObj = inspector; FolderKey = folderKey;
            RegionState = item.DefaultRegionState;
            ShowInTaskbar = false;
        }

        // Delivered later on the UI thread, as a posted window message would be.
        public void ADXPostMessage(IntPtr wParam, IntPtr lParam)
        {
            Action deliver = () => AdxErrors.Run(() => { if (!IsDisposed) ADXPostMessageReceived?.Invoke(this, new ADXPostMessageReceivedEventArgs(wParam, lParam)); });
            // If the form has no handle yet and was built on a thread without a synchronization
            // context, this stub runs the handler at once, inside this call. A real posted window
            // message would arrive only after the caller returns.
            if (IsHandleCreated) BeginInvoke(deliver);
            else if (context != null) context.Post(_ => deliver(), null);
            else deliver();
        }

        internal void RaiseBeforeShow() => ADXBeforeFormShow?.Invoke();
        internal void RaiseAfterShow() => ADXAfterFormShow?.Invoke();
        internal void RaiseFolderSwitch() => ADXFolderSwitch?.Invoke(this, new ADXFolderSwitchEventArgs());
        internal void RaiseInspectorActivate() => ADXInspectorActivate?.Invoke(this, new ADXInspectorActivateEventArgs());
        internal void RaiseActivated() => OnActivated(EventArgs.Empty); // an embedded region form gets no window activation of its own
        internal void RaiseCloseButtonClick() => ADXCloseButtonClick?.Invoke(this, new ADXCloseButtonClickEventArgs());
    }

    public class ADXOlFormsCollection : Collection<ADXOlFormsCollectionItem>
    {
        readonly ADXOlFormsManager owner;
        internal ADXOlFormsCollection(ADXOlFormsManager owner) { this.owner = owner; }
        protected override void InsertItem(int index, ADXOlFormsCollectionItem item)
        {
            item.Manager = owner;
            base.InsertItem(index, item);
        }
    }

    public class ADXOlFormsCollectionItem : Component
    {
        readonly List<ADXOlForm> instances = new List<ADXOlForm>();

        public ADXOlFormsCollectionItem(IContainer container) { container?.Add(this); }

        public string FormClassName { get; set; } = "";
        public bool Enabled { get; set; } = true;
        public ADXOlCachingStrategy Cached { get; set; }
        public ADXOlExplorerItemTypes ExplorerItemTypes { get; set; }
        public ADXOlExplorerLayout ExplorerLayout { get; set; }
        public ADXOlExplorerAllowedDropRegions ExplorerAllowedDropRegions { get; set; }
        public ADXOlInspectorItemTypes InspectorItemTypes { get; set; }
        public ADXOlInspectorLayout InspectorLayout { get; set; }
        public ADXOlInspectorMode InspectorMode { get; set; } = (ADXOlInspectorMode)3;
        public ADXOlInspectorAllowedDropRegions InspectorAllowedDropRegions { get; set; }
        public ADXOlSplitterBehavior Splitter { get; set; } = ADXOlSplitterBehavior.Standard;
        public ADXRegionState DefaultRegionState { get; set; }
        public bool AlwaysShowHeader { get; set; }
        public bool CloseButton { get; set; }
        public bool IsDragDropAllowed { get; set; }
        public bool IsMinimizedStateAllowed { get; set; } = true;
        public bool UseOfficeThemeForBackground { get; set; } = true;

        internal ADXOlFormsManager Manager { get; set; }

        public int FormInstanceCount => instances.Count;
        public ADXOlForm FormInstances(int index) => instances[index];

        public ADXOlForm GetForm(object window)
        {
            string key = window is Outlook._Explorer x ? FolderKeyOf(x) : null;
            return instances.FirstOrDefault(f => ReferenceEquals(f.Window, window) && f.FolderKey == key)
                ?? instances.FirstOrDefault(f => ReferenceEquals(f.Window, window) && f.Visible);
        }

        public ADXOlForm GetCurrentForm()
        {
            object window = InspectorLayout != 0 ? Manager?.CurrentInspector() : null;
            ADXOlForm form = window != null ? GetForm(window) : null;
            if (form == null && ExplorerLayout != 0 && (window = Manager?.CurrentExplorer()) != null) form = GetForm(window);
            return form;
        }

        public void ApplyTo(object window)
        {
            var form = Apply(window);
            if (form != null && !form.Visible)
            {
                form.HiddenByManager = false;
                if (form.RegionState == ADXRegionState.Hidden) form.RegionState = ADXRegionState.Normal;
                form.Show();
                form.Active = true;
            }
        }

        internal IEnumerable<ADXOlForm> FormsOf(object window) => instances.Where(f => ReferenceEquals(f.Window, window)).ToList();

        string FolderKeyOf(Outlook._Explorer x)
        {
            if (Cached != ADXOlCachingStrategy.csOneInstancePerFolder) return null;
            try { return x.CurrentFolder?.EntryID; } catch (Exception) { return null; }
        }

        bool Matches(object window)
        {
            if (!Enabled || string.IsNullOrEmpty(FormClassName)) return false;
            if (window is Outlook._Explorer x)
            {
                if (ExplorerLayout == 0) return false;
                Outlook.MAPIFolder folder = null;
                try { folder = x.CurrentFolder; } catch (Exception) { }
                return folder != null && folder.DefaultItemType == Outlook.OlItemType.olMailItem && (ExplorerItemTypes & ADXOlExplorerItemTypes.eitMail) != 0;
            }
            if (window is Outlook._Inspector i)
            {
                if (InspectorLayout == 0) return false;
                object item = i.CurrentItem;
                ADXOlInspectorItemTypes kind = item is Outlook._MailItem ? ADXOlInspectorItemTypes.iitMessage
                    : item is Outlook._AppointmentItem ? ADXOlInspectorItemTypes.iitAppointmentItem : 0;
                if ((InspectorItemTypes & kind) == 0) return false;
                bool compose = item is Outlook._MailItem m ? !m.Sent
                    : ((Outlook._AppointmentItem)item).MeetingStatus != Outlook.OlMeetingStatus.olMeetingReceived;
                return ((int)InspectorMode & (compose ? 2 : 1)) != 0;
            }
            return false;
        }

        // Creates (or re-shows) this item's form for a window whose item types, mode and layout match.
        internal ADXOlForm Apply(object window)
        {
            var mine = FormsOf(window).ToList();
            if (!Matches(window))
            {
                foreach (var f in mine.Where(f => f.Visible)) HideForSwitch(f);
                return null;
            }
            var explorer = window as Outlook._Explorer;
            string key = explorer != null ? FolderKeyOf(explorer) : null;
            var form = mine.FirstOrDefault(f => f.FolderKey == key);
            foreach (var other in mine.Where(f => f != form && f.Visible)) HideForSwitch(other);
            if (form != null)
            {
                if (!form.Visible && form.HiddenByManager) { form.HiddenByManager = false; form.Show(); form.Active = true; }
                return form;
            }
            var args = new BeforeFormInstanceCreateEventArgs(this, explorer != null ? window : null, explorer == null ? window : null);
            Manager?.RaiseBeforeFormInstanceCreate(args);
            if (args.Cancel) return null;
            Type type = Manager?.ResolveFormType(FormClassName);
            if (type == null) return null;
            form = (ADXOlForm)Activator.CreateInstance(type);
            form.Attach(this, args.ExplorerObj, args.InspectorObj, key);
            instances.Add(form);
            form.RaiseBeforeShow();
            Manager?.Place(form);
            if (form.RegionState != ADXRegionState.Hidden) form.Show();
            form.Active = true;
            form.RaiseAfterShow();
            return form;
        }

        static void HideForSwitch(ADXOlForm f)
        {
            f.Hide();
            f.Active = false;
            f.HiddenByManager = true;
        }

        internal void Drop(object window)
        {
            foreach (var f in FormsOf(window))
            {
                instances.Remove(f);
                f.Active = false;
                f.Close();
                if (!f.IsDisposed) f.Dispose();
            }
        }
    }

    public class ADXOlFormsManager : Component
    {
        public delegate void BeforeFormInstanceCreate_EventHandler(object sender, BeforeFormInstanceCreateEventArgs e);

        readonly List<Action> unhook = new List<Action>();
        ADXAddinModule owner;
        object lastExplorer, lastInspector;

        public ADXOlFormsManager(IContainer container) { container?.Add(this); Items = new ADXOlFormsCollection(this); }

        public ADXOlFormsCollection Items { get; }
        public event BeforeFormInstanceCreate_EventHandler ADXBeforeFormInstanceCreate;

        public void SetOwner(ADXAddinModule module) { owner = module; }

        internal Action<ADXOlForm> Placing { get; set; }
        internal Outlook._Application Application => owner?.HostApplication as Outlook._Application;

        internal void RaiseBeforeFormInstanceCreate(BeforeFormInstanceCreateEventArgs e) => ADXBeforeFormInstanceCreate?.Invoke(this, e);
        internal void Place(ADXOlForm form) => Placing?.Invoke(form);

        internal Type ResolveFormType(string name)
        {
            var own = (owner?.GetType() ?? GetType()).Assembly.GetType(name, false);
            if (own != null) return own;
            return AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name, false))
                .FirstOrDefault(t => t != null && typeof(ADXOlForm).IsAssignableFrom(t));
        }

        internal object CurrentInspector()
        {
            object active = null;
            try { active = Application?.ActiveInspector(); } catch (Exception) { }
            return active ?? lastInspector;
        }

        internal object CurrentExplorer()
        {
            object active = null;
            try { active = Application?.ActiveExplorer(); } catch (Exception) { }
            return active ?? lastExplorer;
        }

        internal IEnumerable<ADXOlForm> EnsureForms(object window)
        {
            if (window is Outlook._Inspector) lastInspector = window; else lastExplorer = window;
            var made = new List<ADXOlForm>();
            foreach (var item in Items.ToList())
                AdxErrors.Run(() => { var f = item.Apply(window); if (f != null) made.Add(f); });
            return made;
        }

        internal IEnumerable<ADXOlForm> FormsOf(object window) => Items.SelectMany(i => i.FormsOf(window)).ToList();

        internal void Connect(Outlook.Application app)
        {
            Disconnect();
            var explorers = app.Explorers;
            foreach (Outlook.Explorer x in explorers) Hook(x);
            Outlook.ExplorersEvents_NewExplorerEventHandler newExplorer = Hook;
            explorers.NewExplorer += newExplorer;
            var inspectors = app.Inspectors;
            foreach (Outlook.Inspector i in inspectors) Hook(i);
            Outlook.InspectorsEvents_NewInspectorEventHandler newInspector = Hook;
            inspectors.NewInspector += newInspector;
            unhook.Add(() => { explorers.NewExplorer -= newExplorer; inspectors.NewInspector -= newInspector; });
        }

        void Hook(Outlook.Explorer x)
        {
            var ev = (Outlook.ExplorerEvents_10_Event)x;
            Outlook.ExplorerEvents_10_ActivateEventHandler activate = () => AdxErrors.Run(() => EnsureForms(x));
            Outlook.ExplorerEvents_10_FolderSwitchEventHandler folderSwitch = () => AdxErrors.Run(() =>
            {
                EnsureForms(x);
                foreach (var f in FormsOf(x).Where(f => f.Visible)) f.RaiseFolderSwitch();
            });
            Action remove = null;
            Outlook.ExplorerEvents_10_CloseEventHandler close = () => { remove(); unhook.Remove(remove); AdxErrors.Run(() => DropWindow(x)); };
            remove = () => { ev.Activate -= activate; ev.FolderSwitch -= folderSwitch; ev.Close -= close; };
            ev.Activate += activate; ev.FolderSwitch += folderSwitch; ev.Close += close;
            unhook.Add(remove);
        }

        void Hook(Outlook.Inspector i)
        {
            var ev = (Outlook.InspectorEvents_10_Event)i;
            Outlook.InspectorEvents_10_ActivateEventHandler activate = () => AdxErrors.Run(() =>
            {
                EnsureForms(i);
                foreach (var f in FormsOf(i)) { f.RaiseInspectorActivate(); f.RaiseActivated(); }
            });
            Action remove = null;
            Outlook.InspectorEvents_10_CloseEventHandler close = () => { remove(); unhook.Remove(remove); AdxErrors.Run(() => DropWindow(i)); };
            remove = () => { ev.Activate -= activate; ev.Close -= close; };
            ev.Activate += activate; ev.Close += close;
            unhook.Add(remove);
        }

        internal void DropWindow(object window)
        {
            foreach (var item in Items) item.Drop(window);
            if (ReferenceEquals(lastInspector, window)) lastInspector = null;
            if (ReferenceEquals(lastExplorer, window)) lastExplorer = null;
        }

        internal void Disconnect()
        {
            foreach (var a in unhook.ToArray()) a();
            unhook.Clear();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Disconnect();
            base.Dispose(disposing);
        }
    }
}
