// Stands in for Outlook's folders: Folder/MAPIFolder with subfolders, the Items collection (ItemAdd/ItemChange/ItemRemove) and folder-level user-defined fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Outlook;

namespace OfficeStandIn
{
    public class OutlookFolder : Folder, IStandInObject
    {
        internal readonly OutlookNameSpace ns;
        internal readonly OutlookFolders folders;
        internal readonly OutlookItems items;
        internal OutlookFolder parent;
        internal bool Removed;
        MAPIFolderEvents_12_BeforeItemMoveEventHandler beforeItemMove;
        MAPIFolderEvents_12_BeforeFolderMoveEventHandler beforeFolderMove;

        internal OutlookFolder(OutlookNameSpace ns, OutlookStore store, OutlookFolder parent, string name, OlItemType type)
        {
            this.ns = ns; OwnerStore = store; this.parent = parent; Name = name; DefaultItemType = type;
            EntryID = ns.NewId(this);
            folders = new OutlookFolders(this);
            items = new OutlookItems(this);
        }

        // ---- host / test API ----
        public OutlookStore OwnerStore { get; }
        public OutlookFolder AddFolder(string name, OlItemType type = OlItemType.olMailItem)
        {
            var f = new OutlookFolder(ns, OwnerStore, this, name, type);
            folders.list.Add(f);
            return f;
        }
        public IEnumerable<OutlookFolder> AllFolders() => new[] { this }.Concat(folders.list.SelectMany(f => f.AllFolders()));
        public IReadOnlyList<object> Contents => items.list;
        /// <summary>Moves this folder under another one (BeforeFolderMove is raised, cancellable).</summary>
        public bool MoveTo(OutlookFolder dest)
        {
            bool cancel = false;
            beforeFolderMove?.Invoke(dest, ref cancel);
            if (cancel) return false;
            parent.folders.list.Remove(this); parent = dest; dest.folders.list.Add(this);
            return true;
        }
        internal bool RaiseBeforeItemMove(object item, MAPIFolder dest)
        {
            bool cancel = false;
            beforeItemMove?.Invoke(item, dest, ref cancel);
            return !cancel;
        }

        // ---- MAPIFolder ----
        public string Name { get; set; }
        public string EntryID { get; }
        public string StoreID => OwnerStore.StoreID;
        public string FolderPath => parent == null ? "\\\\" + Name : parent.FolderPath + "\\" + Name;
        public string FullFolderPath => FolderPath;
        public OlItemType DefaultItemType { get; }
        public object Parent => (object)parent ?? ns;
        public Store Store => OwnerStore;
        public Folders Folders => folders;
        public Items Items => items;
        public UserDefinedProperties UserDefinedProperties { get; } = new OutlookUserDefinedProperties();
        /// <summary>Moves the folder to Deleted Items; a folder already there is removed for good.</summary>
        public void Delete()
        {
            var deleted = OwnerStore.Folder(OlDefaultFolders.olFolderDeletedItems);
            if (parent == null || deleted == this) throw new System.Runtime.InteropServices.COMException("Cannot delete this folder.");
            if (AllFolders().Contains(deleted)) throw new System.Runtime.InteropServices.COMException("Cannot delete this folder.");
            if (parent.AllFolders().Contains(deleted) || parent == deleted)
            {
                parent.folders.list.Remove(this);
                foreach (var f in AllFolders()) { f.Removed = true; foreach (OutlookItem i in f.items.list) i.Removed = true; }
            }
            else { parent.folders.list.Remove(this); parent = deleted; deleted.folders.list.Add(this); }
        }
        event MAPIFolderEvents_12_BeforeItemMoveEventHandler MAPIFolderEvents_12_Event.BeforeItemMove { add => beforeItemMove += value; remove => beforeItemMove -= value; }
        event MAPIFolderEvents_12_BeforeFolderMoveEventHandler MAPIFolderEvents_12_Event.BeforeFolderMove { add => beforeFolderMove += value; remove => beforeFolderMove -= value; }
        public override string ToString() => FolderPath;
    }

    public class OutlookFolders : Folders, IStandInObject
    {
        readonly OutlookFolder owner;
        internal readonly List<OutlookFolder> list = new List<OutlookFolder>();
        internal OutlookFolders(OutlookFolder owner) { this.owner = owner; }
        public int Count => list.Count;
        public MAPIFolder this[object Index] => Index is string s
            ? list.FirstOrDefault(f => string.Equals(f.Name, s, StringComparison.OrdinalIgnoreCase)) ?? throw new System.Runtime.InteropServices.COMException("The attempted operation failed. An object could not be found.")
            : list[Convert.ToInt32(Index) - 1];
        public MAPIFolder Add(string Name, object Type)
        {
            if (list.Any(f => string.Equals(f.Name, Name, StringComparison.OrdinalIgnoreCase))) throw new System.Runtime.InteropServices.COMException("Cannot create the folder.");
            // Only calendar and contacts map to their own item types in this stub; any other
            // OlDefaultFolders value, such as tasks or notes, gives a mail folder. Outlook instead
            // makes a folder of the matching kind.
            var t = Type is OlDefaultFolders d ? (d == OlDefaultFolders.olFolderCalendar ? OlItemType.olAppointmentItem : d == OlDefaultFolders.olFolderContacts ? OlItemType.olContactItem : OlItemType.olMailItem)
                : Type is OlItemType it ? it : owner.DefaultItemType;
            return owner.AddFolder(Name, t);
        }
        public IEnumerator GetEnumerator() => list.ToList().GetEnumerator();
    }

    public class OutlookItems : Items, IStandInObject
    {
        readonly OutlookFolder folder;
        internal readonly List<object> list = new List<object>();
        ItemsEvents_ItemAddEventHandler itemAdd;
        ItemsEvents_ItemChangeEventHandler itemChange;
        ItemsEvents_ItemRemoveEventHandler itemRemove;
        internal OutlookItems(OutlookFolder f) { folder = f; }

        internal void Insert(OutlookItem item)
        {
            item.folder = folder;
            item.Removed = false;
            list.Add(item);
            folder.ns.App.Notify(() => itemAdd?.Invoke(item));
        }
        internal void Remove(OutlookItem item) { if (list.Remove(item)) folder.ns.App.Notify(() => itemRemove?.Invoke()); }
        internal void Changed(OutlookItem item) => folder.ns.App.Notify(() => itemChange?.Invoke(item));

        public int Count => list.Count;
        public object this[object Index] => Index is string s
            ? list.Cast<OutlookItem>().FirstOrDefault(i => string.Equals(i.Subject, s, StringComparison.OrdinalIgnoreCase))
            : list[Convert.ToInt32(Index) - 1];
        /// <summary>Creates a new unsaved item of the type (OlItemType or a message class) that Save files into this folder.</summary>
        public object Add(object Type)
        {
            var app = folder.ns.App;
            var t = Type is OlItemType it ? it : Type is string mc ? (mc.StartsWith("IPM.Appointment") ? OlItemType.olAppointmentItem : mc.StartsWith("IPM.Contact") ? OlItemType.olContactItem : mc.StartsWith("IPM.DistList") ? OlItemType.olDistributionListItem : OlItemType.olMailItem)
                : folder.DefaultItemType;
            OutlookItem item;
            switch (t)
            {
                case OlItemType.olAppointmentItem: item = new OutlookAppointmentItem(app, folder); break;
                case OlItemType.olContactItem: item = new OutlookContactItem(app, folder); break;
                case OlItemType.olDistributionListItem: item = new OutlookDistListItem(app, folder); break;
                default: item = new OutlookMailItem(app, folder); if (Type is string cls) ((OutlookMailItem)item).MessageClass = cls; break;
            }
            return item;
        }
        public IEnumerator GetEnumerator() => list.ToList().GetEnumerator();
        event ItemsEvents_ItemAddEventHandler ItemsEvents_Event.ItemAdd { add => itemAdd += value; remove => itemAdd -= value; }
        event ItemsEvents_ItemChangeEventHandler ItemsEvents_Event.ItemChange { add => itemChange += value; remove => itemChange -= value; }
        event ItemsEvents_ItemRemoveEventHandler ItemsEvents_Event.ItemRemove { add => itemRemove += value; remove => itemRemove -= value; }
    }

    public class OutlookUserDefinedProperty : UserDefinedProperty, IStandInObject
    {
        internal OutlookUserDefinedProperties owner;
        public string Name { get; set; }
        public OlUserPropertyType Type { get; set; }
        public void Delete() => owner.list.Remove(this);
    }
    public class OutlookUserDefinedProperties : UserDefinedProperties, IStandInObject
    {
        internal readonly List<OutlookUserDefinedProperty> list = new List<OutlookUserDefinedProperty>();
        public int Count => list.Count;
        /// <summary>
        /// DisplayFormat and Formula are ignored in this stub. In Outlook, Formula sets the
        /// expression that a formula or combination field is computed from.
        /// </summary>
        public UserDefinedProperty Add(string Name, OlUserPropertyType Type, object DisplayFormat = null, object Formula = null)
        {
            if (Find(Name) != null) throw new System.Runtime.InteropServices.COMException("A field with this name already exists.");
            var p = new OutlookUserDefinedProperty { owner = this, Name = Name, Type = Type };
            list.Add(p);
            return p;
        }
        public UserDefinedProperty Find(string Name) => list.FirstOrDefault(p => string.Equals(p.Name, Name, StringComparison.OrdinalIgnoreCase));
        public IEnumerator GetEnumerator() => list.ToList().GetEnumerator();
    }

    /// <summary>
    /// Outlook raises a folder's ItemAdd/ItemChange/ItemRemove from MAPI store notifications, which
    /// reach it after the change and one at a time: one that arises while a handler runs (or while
    /// an inspector saves and closes) is delivered when that has finished, never inside it.
    /// </summary>
    public partial class OutlookApplication
    {
        readonly Queue<Action> notifications = new Queue<Action>();
        int notificationHold;
        internal void Notify(Action raise) { notifications.Enqueue(raise); if (notificationHold == 0) HoldNotifications(null); }
        internal void HoldNotifications(Action body)
        {
            notificationHold++;
            try { body?.Invoke(); while (notificationHold == 1 && notifications.Count > 0) notifications.Dequeue()(); }
            finally { notificationHold--; }
        }
    }
}
