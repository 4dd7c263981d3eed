// Stands in for Add-in Express's Outlook event components (AddinExpress.MSO.ADXOutlookAppEvents, ADXOutlookItemsEvents) and its solution module/folders, fed by the Outlook stand-in's events.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Forms;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace AddinExpress.MSO
{
    public delegate void ADXOlExplorer_EventHandler(object sender, object explorer);
    public delegate void ADXOlInspector_EventHandler(object sender, object inspector, string folderName);
    public delegate void ADXOlExplorerInlineResponseEx_EventHandler(object sender, object itemObject, object sourceObject);
    public delegate void ADXOlItemSend_EventHandler(object sender, ADXOlItemSendEventArgs e);
    public delegate void ADXOLSolutionModuleParentFolderRequestEx(object sender, ADXOLParentFolderRequestEventArgs e);

    /// <summary>
    /// Only the calendar folder is declared in this stub, while Add-in Express's
    /// ADXOlDefaultFolders also lists Outlook's other default folders; ConnectTo casts the value
    /// through int to Outlook.OlDefaultFolders, so each number here has to equal Outlook's.
    /// </summary>
    public enum ADXOlDefaultFolders { olFolderCalendar = 9 }

    public class ADXOlItemSendEventArgs : ADXCancelEventArgs
    {
        public ADXOlItemSendEventArgs(object item) { Item = item; }
        public object Item { get; }
    }

    public class ADXOLParentFolderRequestEventArgs : EventArgs { }

    internal static class OutlookFacts
    {
        internal static string FolderNameOf(object item)
        {
            object parent = (item as Outlook._MailItem)?.Parent ?? (item as Outlook._AppointmentItem)?.Parent;
            try { return (parent as Outlook.MAPIFolder)?.Name ?? ""; } catch (Exception) { return ""; }
        }
    }

    public class ADXOutlookAppEvents : Component
    {
        readonly List<Action> unhook = new List<Action>();

        public ADXOutlookAppEvents(IContainer container) { container?.Add(this); }

        public HandledOutlookEvents HandleEvents { get; set; }

        public event ADXOlExplorer_EventHandler NewExplorer;
        public event ADXOlExplorer_EventHandler ExplorerActivate;
        public event ADXOlExplorerInlineResponseEx_EventHandler ExplorerInlineResponseEx;
        public event EventHandler ExplorerInlineResponseClose;
        public event ADXOlInspector_EventHandler NewInspector;
        public event ADXOlInspector_EventHandler InspectorClose;
        public event ADXOlItemSend_EventHandler ItemSend;
        public event EventHandler Quit;

        public class HandledOutlookEvents
        {
            public HandledOutlookEvents(bool explorerEvents, bool inspectorEvents, bool itemEvents)
            { ExplorerEvents = explorerEvents; InspectorEvents = inspectorEvents; ItemEvents = itemEvents; }
            public bool ExplorerEvents { get; }
            public bool InspectorEvents { get; }
            public bool ItemEvents { get; }
        }

        internal void Connect(Outlook.Application app)
        {
            Disconnect();
            Outlook.ApplicationEvents_11_ItemSendEventHandler itemSend = (object item, ref bool cancel) =>
            {
                var e = new ADXOlItemSendEventArgs(item) { Cancel = cancel };
                AdxErrors.Run(() => ItemSend?.Invoke(this, e));
                cancel = e.Cancel;
            };
            Outlook.ApplicationEvents_11_QuitEventHandler quit = () => AdxErrors.Run(() => Quit?.Invoke(this, EventArgs.Empty));
            var appEvents = (Outlook.ApplicationEvents_11_Event)app;
            appEvents.ItemSend += itemSend;
            appEvents.Quit += quit;
            unhook.Add(() => { appEvents.ItemSend -= itemSend; appEvents.Quit -= quit; });

            var explorers = app.Explorers;
            foreach (Outlook.Explorer existing in explorers) HookExplorer(existing);
            Outlook.ExplorersEvents_NewExplorerEventHandler newExplorer = x => { HookExplorer(x); AdxErrors.Run(() => NewExplorer?.Invoke(this, x)); };
            explorers.NewExplorer += newExplorer;
            unhook.Add(() => explorers.NewExplorer -= newExplorer);

            var inspectors = app.Inspectors;
            foreach (Outlook.Inspector existing in inspectors) HookInspector(existing);
            Outlook.InspectorsEvents_NewInspectorEventHandler newInspector = i =>
            {
                HookInspector(i);
                AdxErrors.Run(() => NewInspector?.Invoke(this, i, OutlookFacts.FolderNameOf(i.CurrentItem)));
            };
            inspectors.NewInspector += newInspector;
            unhook.Add(() => inspectors.NewInspector -= newInspector);
        }

        void HookExplorer(Outlook.Explorer x)
        {
            var ev = (Outlook.ExplorerEvents_10_Event)x;
            Outlook.ExplorerEvents_10_ActivateEventHandler activate = () => AdxErrors.Run(() => ExplorerActivate?.Invoke(this, x));
            Outlook.ExplorerEvents_10_InlineResponseEventHandler inline = item => AdxErrors.Run(() => ExplorerInlineResponseEx?.Invoke(this, item, x));
            Outlook.ExplorerEvents_10_InlineResponseCloseEventHandler inlineClose = () => AdxErrors.Run(() => ExplorerInlineResponseClose?.Invoke(this, EventArgs.Empty));
            Action remove = null;
            Outlook.ExplorerEvents_10_CloseEventHandler close = () => { remove(); unhook.Remove(remove); };
            remove = () => { ev.Activate -= activate; ev.InlineResponse -= inline; ev.InlineResponseClose -= inlineClose; ev.Close -= close; };
            ev.Activate += activate; ev.InlineResponse += inline; ev.InlineResponseClose += inlineClose; ev.Close += close;
            unhook.Add(remove);
        }

        void HookInspector(Outlook.Inspector i)
        {
            string folderName = OutlookFacts.FolderNameOf(i.CurrentItem);
            Action remove = null;
            Outlook.InspectorEvents_10_CloseEventHandler close = () =>
            {
                remove(); unhook.Remove(remove);
                AdxErrors.Run(() => InspectorClose?.Invoke(this, i, folderName));
            };
            var ev = (Outlook.InspectorEvents_10_Event)i;
            remove = () => ev.Close -= close;
            ev.Close += close;
            unhook.Add(remove);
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

    public abstract class ADXOutlookItemsEvents : IDisposable
    {
        readonly ADXAddinModule module;
        readonly List<Action> unhook = new List<Action>();

        protected ADXOutlookItemsEvents(ADXAddinModule module) { this.module = module; }

        public abstract void ItemAdd(object item, object sourceFolder);
        public abstract void ItemChange(object item, object sourceFolder);
        public abstract void ItemRemove(object sourceFolder);
        public abstract void BeforeItemMove(object item, object moveTo, object sourceFolder, ADXCancelEventArgs e);
        public abstract void BeforeFolderMove(object moveTo, object sourceFolder, ADXCancelEventArgs e);

        public bool ConnectTo(ADXOlDefaultFolders folderType, bool isRecursive, bool releaseComObjects = false)
        {
            var app = module?.HostApplication as Outlook._Application;
            Outlook.MAPIFolder folder = null;
            try { folder = app?.Session?.GetDefaultFolder((Outlook.OlDefaultFolders)(int)folderType); } catch (Exception) { }
            if (folder == null) return false;
            RemoveConnection();
            Hook(folder, isRecursive);
            return true;
        }

        void Hook(Outlook.MAPIFolder folder, bool recursive)
        {
            var items = folder.Items;
            Outlook.ItemsEvents_ItemAddEventHandler add = item => AdxErrors.Run(() => ItemAdd(item, folder));
            Outlook.ItemsEvents_ItemChangeEventHandler change = item => AdxErrors.Run(() => ItemChange(item, folder));
            Outlook.ItemsEvents_ItemRemoveEventHandler remove = () => AdxErrors.Run(() => ItemRemove(folder));
            items.ItemAdd += add; items.ItemChange += change; items.ItemRemove += remove;
            unhook.Add(() => { items.ItemAdd -= add; items.ItemChange -= change; items.ItemRemove -= remove; });
            if (folder is Outlook.MAPIFolderEvents_12_Event events)
            {
                Outlook.MAPIFolderEvents_12_BeforeItemMoveEventHandler itemMove = (object item, Outlook.MAPIFolder moveTo, ref bool cancel) =>
                {
                    var e = new ADXCancelEventArgs { Cancel = cancel };
                    AdxErrors.Run(() => BeforeItemMove(item, moveTo, folder, e));
                    cancel = e.Cancel;
                };
                Outlook.MAPIFolderEvents_12_BeforeFolderMoveEventHandler folderMove = (Outlook.MAPIFolder moveTo, ref bool cancel) =>
                {
                    var e = new ADXCancelEventArgs { Cancel = cancel };
                    AdxErrors.Run(() => BeforeFolderMove(moveTo, folder, e));
                    cancel = e.Cancel;
                };
                events.BeforeItemMove += itemMove; events.BeforeFolderMove += folderMove;
                unhook.Add(() => { events.BeforeItemMove -= itemMove; events.BeforeFolderMove -= folderMove; });
            }
            if (recursive)
                foreach (Outlook.MAPIFolder sub in folder.Folders) Hook(sub, true);
        }

        public void RemoveConnection()
        {
            foreach (var a in unhook) a();
            unhook.Clear();
        }

        public void Dispose()
        {
            RemoveConnection();
            GC.SuppressFinalize(this);
        }
    }

    public class ADXOLSolutionFolders : Collection<ADXOLSolutionFolder>
    {
        readonly ADXOLSolutionModule owner;
        internal ADXOLSolutionFolders(ADXOLSolutionModule owner) { this.owner = owner; }
        protected override void InsertItem(int index, ADXOLSolutionFolder item)
        {
            item.Module = owner;
            base.InsertItem(index, item);
        }
    }

    public class ADXOLSolutionModule : Component
    {
        public ADXOLSolutionModule(IContainer container) { container?.Add(this); Folders = new ADXOLSolutionFolders(this); }
        public ADXOLSolutionFolders Folders { get; }
        public int NavigationPanePosition { get; set; }
        public bool Visible { get; set; } = true;
        public event ADXOLSolutionModuleParentFolderRequestEx ParentFolderRequestEx;
        internal Outlook._Application Application { get; private set; }
        bool parentRequested;

        internal void Connect(Outlook._Application app)
        {
            Application = app;
            foreach (var f in Folders) f.EnsureFolder();
        }

        internal void RequestParent()
        {
            if (parentRequested) return;
            parentRequested = true;
            AdxErrors.Run(() => ParentFolderRequestEx?.Invoke(this, new ADXOLParentFolderRequestEventArgs()));
        }
    }

    public class ADXOLSolutionFolder : Component
    {
        Outlook.MAPIFolder folder;

        public ADXOLSolutionFolder(IContainer container) { container?.Add(this); }
        public string FolderName { get; set; } = "";
        public ImageList ImageList { get; set; }
        public int Image { get; set; } = -1;
        internal ADXOLSolutionModule Module { get; set; }

        public object FolderObj => EnsureFolder();

        // The solution folder lives at the top of the default store, next to the default folders.
        internal Outlook.MAPIFolder EnsureFolder()
        {
            if (folder != null || Module?.Application == null || string.IsNullOrEmpty(FolderName)) return folder;
            Module.RequestParent();
            var session = Module.Application.Session;
            Outlook.MAPIFolder root = null;
            try { root = session.DefaultStore?.GetRootFolder(); } catch (Exception) { }
            if (root == null) root = session.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderInbox)?.Parent as Outlook.MAPIFolder;
            if (root == null) return null;
            foreach (Outlook.MAPIFolder f in root.Folders)
                if (string.Equals(f.Name, FolderName, StringComparison.OrdinalIgnoreCase)) return folder = f;
            return folder = root.Folders.Add(FolderName, Outlook.OlDefaultFolders.olFolderInbox);
        }
    }
}
