// Stands in for Outlook's windows: Explorers/Explorer (current folder, selection, inline response) and Inspectors/Inspector (current item, Word editor), with their events, and the command bars.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;

namespace OfficeStandIn
{
    public class OutlookCommandBars : CommandBars, IStandInObject
    {
        public readonly HashSet<string> Pressed = new HashSet<string>();
        /// <summary>
        /// GetPressedMso here only reports whether the host has put the idMso into Pressed, with no
        /// ribbon state behind it; in Office the answer reflects the pressed state of the built-in
        /// control itself.
        /// </summary>
        public bool GetPressedMso(string idMso) => Pressed.Contains(idMso);
    }

    public class OutlookSelection : Selection, IStandInObject
    {
        internal readonly List<object> list;
        internal OutlookSelection(IEnumerable<object> items) { list = items.ToList(); }
        public int Count => list.Count;
        public object this[object Index] => list[Convert.ToInt32(Index) - 1];
        public IEnumerator GetEnumerator() => list.GetEnumerator();
    }

    public class OutlookExplorer : Explorer, IStandInObject
    {
        readonly OutlookApplication app;
        OutlookFolder folder;
        List<object> selected = new List<object>();
        OutlookMailItem inline;
        ExplorerEvents_10_ActivateEventHandler activate; ExplorerEvents_10_DeactivateEventHandler deactivate; ExplorerEvents_10_FolderSwitchEventHandler folderSwitch; ExplorerEvents_10_BeforeFolderSwitchEventHandler beforeFolderSwitch;
        ExplorerEvents_10_SelectionChangeEventHandler selectionChange; ExplorerEvents_10_CloseEventHandler close;
        ExplorerEvents_10_InlineResponseEventHandler inlineResponse; ExplorerEvents_10_InlineResponseCloseEventHandler inlineResponseClose;
        internal OutlookExplorer(OutlookApplication app, OutlookFolder folder) { this.app = app; this.folder = folder; }

        // ---- host / test API ----
        /// <summary>Selects these items (as the user's clicks do) and raises SelectionChange.</summary>
        public void Select(params object[] items) { selected = items.ToList(); selectionChange?.Invoke(); }
        /// <summary>Starts an inline response (reply in the reading pane) with this mail and raises InlineResponse.</summary>
        public void StartInlineResponse(OutlookMailItem mail) { inline = mail; inlineResponse?.Invoke(mail); }
        public void EndInlineResponse() { if (inline == null) return; inline = null; inlineResponseClose?.Invoke(); }
        public OutlookCommandBars Bars { get; } = new OutlookCommandBars();
        public bool IsClosed { get; private set; }

        // ---- Explorer ----
        public Application Application => app;
        public MAPIFolder CurrentFolder
        {
            get => folder;
            set
            {
                bool cancel = false;
                beforeFolderSwitch?.Invoke(value, ref cancel);
                if (cancel) return;
                folder = (OutlookFolder)value;
                selected.Clear();
                folderSwitch?.Invoke();
                selectionChange?.Invoke();
            }
        }
        public Selection Selection => new OutlookSelection(selected.Where(i => !(i is OutlookItem it) || !it.Removed));
        public CommandBars CommandBars => Bars;
        public string Caption => folder.Name + " - " + app.Profile.User.PrimarySmtpAddress + " - Outlook";
        public object ActiveInlineResponse => inline;
        public object ActiveInlineResponseWordEditor => inline == null ? null : new WordDocument(inline);
        public void Activate() { app.Deactivate(this); app.active = this; activate?.Invoke(); }
        internal void RaiseDeactivate() => deactivate?.Invoke();
        public void Close()
        {
            if (IsClosed) return;
            EndInlineResponse();
            IsClosed = true;
            close?.Invoke();
            app.explorers.Remove(this);
            if (app.active == this) app.active = null;
        }
        public void Display() => Activate();
        public void ClearSelection() => Select();
        public void AddToSelection(object Item) => Select(selected.Concat(new[] { Item }).ToArray());
        event ExplorerEvents_10_ActivateEventHandler ExplorerEvents_10_Event.Activate { add => activate += value; remove => activate -= value; }
        event ExplorerEvents_10_DeactivateEventHandler ExplorerEvents_10_Event.Deactivate { add => deactivate += value; remove => deactivate -= value; }
        event ExplorerEvents_10_FolderSwitchEventHandler ExplorerEvents_10_Event.FolderSwitch { add => folderSwitch += value; remove => folderSwitch -= value; }
        event ExplorerEvents_10_BeforeFolderSwitchEventHandler ExplorerEvents_10_Event.BeforeFolderSwitch { add => beforeFolderSwitch += value; remove => beforeFolderSwitch -= value; }
        event ExplorerEvents_10_SelectionChangeEventHandler ExplorerEvents_10_Event.SelectionChange { add => selectionChange += value; remove => selectionChange -= value; }
        event ExplorerEvents_10_CloseEventHandler ExplorerEvents_10_Event.Close { add => close += value; remove => close -= value; }
        event ExplorerEvents_10_InlineResponseEventHandler ExplorerEvents_10_Event.InlineResponse { add => inlineResponse += value; remove => inlineResponse -= value; }
        event ExplorerEvents_10_InlineResponseCloseEventHandler ExplorerEvents_10_Event.InlineResponseClose { add => inlineResponseClose += value; remove => inlineResponseClose -= value; }
    }

    public class OutlookExplorers : Explorers, IStandInObject
    {
        readonly OutlookApplication app;
        ExplorersEvents_NewExplorerEventHandler newExplorer;
        internal OutlookExplorers(OutlookApplication app) { this.app = app; }
        public int Count => app.explorers.Count;
        public Explorer this[object Index] => app.explorers[Convert.ToInt32(Index) - 1];
        /// <summary>Opens a new explorer on the folder: NewExplorer is raised, then the window is activated.</summary>
        public Explorer Add(object Folder, object DisplayMode = null)
        {
            var e = new OutlookExplorer(app, (OutlookFolder)Folder);
            app.explorers.Add(e);
            newExplorer?.Invoke(e);
            // Unlike Outlook, where an explorer made by Explorers.Add stays hidden until Display
            // is called on it, this stub activates the new explorer at once, so Activate handlers
            // run during Add.
            e.Activate();
            return e;
        }
        public IEnumerator GetEnumerator() => app.explorers.ToList().GetEnumerator();
        event ExplorersEvents_NewExplorerEventHandler ExplorersEvents_Event.NewExplorer { add => newExplorer += value; remove => newExplorer -= value; }
    }

    public class OutlookInspector : Inspector, IStandInObject
    {
        readonly OutlookApplication app;
        readonly OutlookItem item;
        WordDocument doc;
        InspectorEvents_10_ActivateEventHandler activate; InspectorEvents_10_CloseEventHandler close;
        internal OutlookInspector(OutlookApplication app, OutlookItem item) { this.app = app; this.item = item; }
        public bool IsClosed { get; private set; }
        public bool Visible { get; private set; }
        internal void CloseWindow()
        {
            if (IsClosed) return;
            IsClosed = true;
            close?.Invoke();
            app.inspectors.Remove(this);
            if (app.active == this) app.active = app.explorers.LastOrDefault();
        }

        public Application Application => app;
        public object CurrentItem => item;
        public object WordEditor => item is OutlookMailItem m ? doc ?? (doc = new WordDocument(m)) : null;
        public CommandBars CommandBars { get; } = new OutlookCommandBars();
        public string Caption => (item.Subject.Length == 0 ? "Untitled" : item.Subject) + (item is OutlookMailItem ? " - Message" : item is OutlookAppointmentItem ? " - Appointment" : " - Contact");
        public void Activate() { Visible = true; app.Deactivate(this); app.active = this; activate?.Invoke(); }
        /// <summary>Closes the item's window (the item's Close event first, which may cancel).</summary>
        public void Close(OlInspectorClose SaveMode) => item.Close(SaveMode);
        /// <summary>The first display raises the item's Open (Outlook: the inspector exists but is not shown yet); a cancelled Open closes it.</summary>
        public void Display(object Modal = null)
        {
            // The Modal argument is ignored, so a modal Display returns straight away here,
            // whereas Outlook keeps a modal inspector's Display call waiting until that window
            // closes.
            if (!opened) { opened = true; if (!item.RaiseOpen()) { CloseWindow(); return; } }
            Activate();
        }
        bool opened;
        event InspectorEvents_10_ActivateEventHandler InspectorEvents_10_Event.Activate { add => activate += value; remove => activate -= value; }
        event InspectorEvents_10_CloseEventHandler InspectorEvents_10_Event.Close { add => close += value; remove => close -= value; }
    }

    public class OutlookInspectors : Inspectors, IStandInObject
    {
        readonly OutlookApplication app;
        internal InspectorsEvents_NewInspectorEventHandler newInspector;
        internal OutlookInspectors(OutlookApplication app) { this.app = app; }
        public int Count => app.inspectors.Count;
        public Inspector this[object Index] => app.inspectors[Convert.ToInt32(Index) - 1];
        public Inspector Add(object Item) => app.AddInspector((OutlookItem)Item, show: false);
        public IEnumerator GetEnumerator() => app.inspectors.ToList().GetEnumerator();
        event InspectorsEvents_NewInspectorEventHandler InspectorsEvents_Event.NewInspector { add => newInspector += value; remove => newInspector -= value; }
    }

    public partial class OutlookApplication
    {
        /// <summary>Creates the inspector of an item (NewInspector is raised before it shows, as in Outlook); Display() of the item calls this.</summary>
        internal OutlookInspector AddInspector(OutlookItem item, bool show = true)
        {
            var i = new OutlookInspector(app: this, item: item);
            inspectors.Add(i);
            ((OutlookInspectors)Inspectors).newInspector?.Invoke(i);
            if (show) i.Display();
            return i;
        }
    }
}
