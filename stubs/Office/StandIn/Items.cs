// Stands in for Outlook's items: mail, appointment, contact and distribution-list items with user properties, attachments, a MAPI property accessor, recurrence, and the item events.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using Microsoft.Office.Interop.Outlook;

namespace OfficeStandIn
{
    /// <summary>The MAPI property tags (DASL names) the project reads and writes.</summary>
    public static class PropTags
    {
        const string P = "http://schemas.microsoft.com/mapi/proptag/";
        public const string SearchKey = P + "0x300B0102", SenderAddrType = P + "0x0C1E001F", SecurityFlags = P + "0x10960003",
            AttachmentHidden = P + "0x7FFE000B", AttachContentId = P + "0x3712001F", ChangeKey = P + "0x65E20102", IpmOutboxEntryId = P + "0x35E20102";
        public static byte[] HexToBytes(string hex) => Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();
    }

    /// <summary>Values set through SetProperty, over values the owner computes (null = not computed).</summary>
    public class OutlookPropertyAccessor : PropertyAccessor, IStandInObject
    {
        internal readonly Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        readonly Func<string, object> computed;
        public OutlookPropertyAccessor(Func<string, object> computed = null) { this.computed = computed; }
        public object GetProperty(string SchemaName) =>
            values.TryGetValue(SchemaName, out var v) ? v : computed?.Invoke(SchemaName) ?? throw new COMException("The property \"" + SchemaName + "\" is unknown or cannot be found.");
        public void SetProperty(string SchemaName, object Value) => values[SchemaName] = Value;
        public void DeleteProperty(string SchemaName) => values.Remove(SchemaName);
        public string BinaryToString(object Value) => Value is byte[] b ? BitConverter.ToString(b).Replace("-", "") : throw new COMException("Type mismatch.");
    }

    public class OutlookUserProperty : UserProperty, IStandInObject
    {
        internal OutlookUserProperties owner;
        internal object value;
        public string Name { get; internal set; }
        public OlUserPropertyType Type { get; internal set; }
        public object Value
        {
            get => value;
            set
            {
                switch (Type)
                {
                    case OlUserPropertyType.olText: this.value = value?.ToString() ?? ""; break;
                    case OlUserPropertyType.olYesNo: this.value = Convert.ToBoolean(value); break;
                    case OlUserPropertyType.olInteger: this.value = Convert.ToInt32(value); break;
                    case OlUserPropertyType.olNumber: this.value = Convert.ToDouble(value); break;
                    case OlUserPropertyType.olDateTime: this.value = Convert.ToDateTime(value); break;
                    default: this.value = value; break;
                }
                owner.item.Changed(Name);
            }
        }
        public void Delete() { owner.list.Remove(this); owner.item.Changed(Name); }
    }
    public class OutlookUserProperties : UserProperties, IStandInObject
    {
        internal readonly OutlookItem item;
        internal readonly List<OutlookUserProperty> list = new List<OutlookUserProperty>();
        internal OutlookUserProperties(OutlookItem item) { this.item = item; }
        public int Count => list.Count;
        public UserProperty this[object Index] => Index is string s ? Find(s) : list[Convert.ToInt32(Index) - 1];
        public UserProperty Add(string Name, OlUserPropertyType Type, object AddToFolderFields = null, object DisplayFormat = null)
        {
            if (Find(Name) is OutlookUserProperty old) { if (old.Type != Type) throw new COMException("A field with this name already exists with another type."); return old; }
            var p = new OutlookUserProperty { owner = this, Name = Name, Type = Type };
            p.Value = Type == OlUserPropertyType.olText ? "" : Type == OlUserPropertyType.olYesNo ? false : Type == OlUserPropertyType.olDateTime ? new DateTime(4501, 1, 1) : (object)0;
            list.Add(p);
            // In this stub, a folder field is added only when AddToFolderFields is explicitly
            // true. In Outlook the argument defaults to true, so leaving it out also adds the
            // field to the folder.
            if (AddToFolderFields is bool b && b && item.folder?.UserDefinedProperties.Find(Name) == null) item.folder?.UserDefinedProperties.Add(Name, Type);
            return p;
        }
        /// <summary>
        /// Custom is ignored, so only the item's user properties are searched. In Outlook, passing
        /// false also searches the item's built-in properties.
        /// </summary>
        public UserProperty Find(string Name, object Custom = null) => list.FirstOrDefault(p => string.Equals(p.Name, Name, StringComparison.OrdinalIgnoreCase));
        public void Remove(int Index) => list[Index - 1].Delete();
        public IEnumerator GetEnumerator() => list.ToList().GetEnumerator();
    }

    public class OutlookAttachment : Attachment, IStandInObject
    {
        internal OutlookAttachments owner;
        public OutlookAttachment(string fileName, byte[] data, OlAttachmentType type = OlAttachmentType.olByValue, string pathName = null)
        {
            FileName = fileName; DisplayName = fileName; Data = data; Type = type; PathName = pathName ?? "";
            PropertyAccessor = new OutlookPropertyAccessor(tag => tag == PropTags.AttachmentHidden ? (object)false : null);
        }
        public byte[] Data { get; internal set; }
        public int Index => owner.list.IndexOf(this) + 1;
        public string FileName { get; }
        public string DisplayName { get; set; }
        public string PathName { get; }
        public int Size => Data.Length;
        /// <summary>
        /// This stub always gives 0 (olAttachmentBlockLevelNone). Outlook gives
        /// olAttachmentBlockLevelOpen for file types it blocks, such as executables.
        /// </summary>
        public int BlockLevel => 0;
        public OlAttachmentType Type { get; }
        public PropertyAccessor PropertyAccessor { get; }
        public void SaveAsFile(string Path) => File.WriteAllBytes(Path, Data);
        public void Delete() { owner.list.Remove(this); owner.item.Changed("Attachments"); }
    }
    public class OutlookAttachments : Attachments, IStandInObject
    {
        internal readonly OutlookItem item;
        internal readonly List<OutlookAttachment> list = new List<OutlookAttachment>();
        internal OutlookAttachments(OutlookItem item) { this.item = item; }
        public int Count => list.Count;
        /// <summary>By number (from 1) or, as Outlook's Item does, by file name.</summary>
        public Attachment this[object Index] => Index is string s ? list.FirstOrDefault(a => a.FileName == s) : list[Convert.ToInt32(Index) - 1];
        /// <summary>Source is a file path (read now, or linked when Type is olByReference) or another item (attached as .msg-like copy).</summary>
        public Attachment Add(object Source, object Type = null, object Position = null, object DisplayName = null)
        {
            OutlookAttachment a;
            var type = Type is OlAttachmentType t ? t : Type is int i ? (OlAttachmentType)i : OlAttachmentType.olByValue;
            if (Source is string path)
                a = new OutlookAttachment(Path.GetFileName(path), type == OlAttachmentType.olByReference ? new byte[0] : File.ReadAllBytes(path), type, path);
            else if (Source is OutlookItem it)
                a = new OutlookAttachment((it.Subject ?? "Untitled") + ".msg", System.Text.Encoding.UTF8.GetBytes(it.Subject + "\r\n" + it.Body), OlAttachmentType.olEmbeddeditem);
            else throw new COMException("Cannot add the attachment; no data source was provided.");
            if (DisplayName is string dn && dn.Length > 0) a.DisplayName = dn;
            a.owner = this;
            list.Add(a);
            item.Changed("Attachments");
            item.RaiseAttachmentAdd(a);
            return a;
        }
        public void Remove(int Index) => list[Index - 1].Delete();
        public IEnumerator GetEnumerator() => list.ToList().GetEnumerator();
    }

    public class OutlookRecurrencePattern : RecurrencePattern, IStandInObject
    {
        public OlRecurrenceType RecurrenceType { get; set; }
        public OlDaysOfWeek DayOfWeekMask { get; set; }
        public DateTime PatternStartDate { get; set; }
        public DateTime PatternEndDate { get; set; } = new DateTime(4501, 1, 1);
        public int DayOfMonth { get; set; }
        public int Instance { get; set; }
        public int Interval { get; set; } = 1;
        public int MonthOfYear { get; set; }
        public int Occurrences { get; set; }
        public bool NoEndDate { get; set; } = true;
        internal OutlookRecurrencePattern Clone() => (OutlookRecurrencePattern)MemberwiseClone();
    }

    /// <summary>What all items share: entry id, folder, subject/body, user properties, property accessor, Save/Display/Close/Delete/Move/Copy and the item events.</summary>
    public abstract class OutlookItem : IStandInObject, ItemEvents_10_Event
    {
        internal readonly OutlookApplication app;
        internal OutlookFolder folder;
        internal bool Removed;
        internal static readonly DateTime None = new DateTime(4501, 1, 1);
        string subject = "", body = "", categories = "";
        byte[] changeKey;
        ItemEvents_10_SendEventHandler send; ItemEvents_10_WriteEventHandler write; ItemEvents_10_CloseEventHandler close;
        ItemEvents_10_OpenEventHandler open; ItemEvents_10_PropertyChangeEventHandler propertyChange; ItemEvents_10_BeforeDeleteEventHandler beforeDelete;
        ItemEvents_10_AttachmentAddEventHandler attachmentAdd;
        internal void RaiseAttachmentAdd(Attachment a) => attachmentAdd?.Invoke(a);

        protected OutlookItem(OutlookApplication app, OutlookFolder folder)
        {
            this.app = app; this.folder = folder;
            UserProperties = new OutlookUserProperties(this);
            Attachments = new OutlookAttachments(this);
            Recipients = new OutlookRecipients(this);
            SearchKey = Guid.NewGuid().ToByteArray();
            PropertyAccessor = new OutlookPropertyAccessor(Computed);
        }
        protected virtual object Computed(string tag) =>
            tag == PropTags.SearchKey ? SearchKey : tag == PropTags.ChangeKey ? (object)changeKey : tag == PropTags.SecurityFlags ? (object)0 : null;

        internal void Changed(string name) { Saved = false; propertyChange?.Invoke(name); }
        internal bool InFolder => folder != null && folder.items.list.Contains(this);
        internal bool RaiseSend() { bool c = false; send?.Invoke(ref c); return !c; }

        public Application Application => app;
        public string EntryID { get; internal set; } = "";
        public object Parent => folder;
        public bool Saved { get; protected set; }
        public DateTime CreationTime { get; } = DateTime.Now;
        public DateTime LastModificationTime { get; private set; } = DateTime.Now;
        public string Subject { get => subject; set { subject = value ?? ""; Changed("Subject"); } }
        public virtual string Body { get => body; set { body = value ?? ""; Changed("Body"); } }
        public string Categories { get => categories; set { categories = value ?? ""; Changed("Categories"); } }
        public Recipients Recipients { get; private set; }
        public Attachments Attachments { get; private set; }
        public UserProperties UserProperties { get; private set; }
        public PropertyAccessor PropertyAccessor { get; private set; }
        public byte[] SearchKey { get; private set; }
        public OutlookInspector Inspector => app.inspectors.FirstOrDefault(i => i.CurrentItem == this);

        public void Save()
        {
            bool cancel = false;
            write?.Invoke(ref cancel);
            if (cancel) return;
            if (EntryID == "") EntryID = app.Profile.NewId(this);
            LastModificationTime = DateTime.Now;
            changeKey = Guid.NewGuid().ToByteArray();
            Saved = true;
            if (!InFolder) folder.items.Insert(this); else folder.items.Changed(this);
        }
        /// <summary>As in Outlook: the new inspector is announced (NewInspector) first, then the item's Open (on the inspector's first Display).</summary>
        public void Display(object Modal = null) => (Inspector ?? app.AddInspector(this, show: false)).Display();
        internal bool RaiseOpen() { bool c = false; open?.Invoke(ref c); return !c; }
        public void Close(OlInspectorClose SaveMode)
        {
            bool cancel = false;
            close?.Invoke(ref cancel);
            if (cancel) return;
            // The folder hears of the save (ItemAdd/ItemChange) after the window has closed.
            app.HoldNotifications(() =>
            {
                if (SaveMode == OlInspectorClose.olSave || (SaveMode == OlInspectorClose.olPromptForSave && !Saved)) Save();
                Inspector?.CloseWindow();
            });
        }
        /// <summary>Moves the item to Deleted Items; an item already there (or never saved) is gone for good.</summary>
        public void Delete()
        {
            bool cancel = false;
            beforeDelete?.Invoke(this, ref cancel);
            if (cancel) return;
            Inspector?.CloseWindow();
            if (!InFolder) { Removed = true; return; }
            var deleted = folder.OwnerStore.Folder(OlDefaultFolders.olFolderDeletedItems);
            if (folder == deleted || folder.AllFolders().Contains(deleted) == false && deleted.AllFolders().Contains(folder))
            {
                if (!folder.RaiseBeforeItemMove(this, null)) return;
                folder.items.Remove(this);
                Removed = true;
            }
            else MoveCore(deleted);
        }
        public object Move(MAPIFolder DestFldr)
        {
            var dest = (OutlookFolder)DestFldr;
            if (!InFolder) { Save(); }
            return MoveCore(dest);
        }
        object MoveCore(OutlookFolder dest)
        {
            if (!folder.RaiseBeforeItemMove(this, dest)) throw new COMException("The operation was cancelled.");
            folder.items.Remove(this);
            if (dest.OwnerStore != folder.OwnerStore) { app.Profile.ids.Remove(EntryID); EntryID = app.Profile.NewId(this); }
            dest.items.Insert(this);
            return this;
        }
        /// <summary>Copies the item into the same folder (saved, with a new entry id).</summary>
        public object Copy()
        {
            var c = (OutlookItem)MemberwiseClone();
            c.EntryID = ""; c.SearchKey = Guid.NewGuid().ToByteArray();
            c.send = null; c.write = null; c.close = null; c.open = null; c.propertyChange = null; c.beforeDelete = null;
            CopyInto(c);
            c.Save();
            return c;
        }
        void CopyInto(OutlookItem c)
        {
            var ups = new OutlookUserProperties(c);
            foreach (var p in ((OutlookUserProperties)UserProperties).list) ups.list.Add(new OutlookUserProperty { owner = ups, Name = p.Name, Type = p.Type, value = p.value });
            var atts = new OutlookAttachments(c);
            foreach (var a in ((OutlookAttachments)Attachments).list) atts.list.Add(new OutlookAttachment(a.FileName, a.Data, a.Type, a.PathName) { owner = atts, DisplayName = a.DisplayName });
            var recs = new OutlookRecipients(c);
            foreach (var r in ((OutlookRecipients)Recipients).list) recs.list.Add(new OutlookRecipient(app.Profile, r.Name) { owner = recs, entry = r.entry, Type = r.Type });
            var pa = new OutlookPropertyAccessor(c.Computed);
            foreach (var kv in ((OutlookPropertyAccessor)PropertyAccessor).values) pa.values[kv.Key] = kv.Value;
            c.UserProperties = ups; c.Attachments = atts; c.Recipients = recs; c.PropertyAccessor = pa;
            CopyExtra(c);
        }
        protected virtual void CopyExtra(OutlookItem c) { }

        event ItemEvents_10_SendEventHandler ItemEvents_10_Event.Send { add => send += value; remove => send -= value; }
        event ItemEvents_10_WriteEventHandler ItemEvents_10_Event.Write { add => write += value; remove => write -= value; }
        event ItemEvents_10_CloseEventHandler ItemEvents_10_Event.Close { add => close += value; remove => close -= value; }
        event ItemEvents_10_OpenEventHandler ItemEvents_10_Event.Open { add => open += value; remove => open -= value; }
        event ItemEvents_10_PropertyChangeEventHandler ItemEvents_10_Event.PropertyChange { add => propertyChange += value; remove => propertyChange -= value; }
        event ItemEvents_10_BeforeDeleteEventHandler ItemEvents_10_Event.BeforeDelete { add => beforeDelete += value; remove => beforeDelete -= value; }
        event ItemEvents_10_AttachmentAddEventHandler ItemEvents_10_Event.AttachmentAdd { add => attachmentAdd += value; remove => attachmentAdd -= value; }
        public override string ToString() => GetType().Name + ": " + Subject;
    }

    public class OutlookMailItem : OutlookItem, MailItem
    {
        string html, billing = "";
        OlBodyFormat format = OlBodyFormat.olFormatHTML;
        public OutlookMailItem(OutlookApplication app, OutlookFolder folder) : base(app, folder) { html = HtmlText.FromText(""); }
        protected override object Computed(string tag) => tag == PropTags.SenderAddrType ? SenderEmailType : base.Computed(tag);

        public string MessageClass { get; set; } = "IPM.Note";
        public override string Body
        {
            get => format == OlBodyFormat.olFormatHTML ? HtmlText.ToText(html) : base.Body;
            set { if (format == OlBodyFormat.olFormatHTML) html = HtmlText.FromText(value ?? ""); base.Body = value; }
        }
        public string HTMLBody
        {
            get => format == OlBodyFormat.olFormatHTML ? html : HtmlText.FromText(base.Body);
            set { html = value ?? ""; format = OlBodyFormat.olFormatHTML; Changed("HTMLBody"); }
        }
        public OlBodyFormat BodyFormat
        {
            get => format;
            set
            {
                if (value == format) return;
                if (value == OlBodyFormat.olFormatHTML) { html = HtmlText.FromText(base.Body); format = value; }
                else { var text = Body; format = value; base.Body = text; }
                Changed("BodyFormat");
            }
        }
        public string To { get => ((OutlookRecipients)Recipients).Line(OlMailRecipientType.olTo); set => ((OutlookRecipients)Recipients).SetLine(OlMailRecipientType.olTo, value); }
        public string CC { get => ((OutlookRecipients)Recipients).Line(OlMailRecipientType.olCC); set => ((OutlookRecipients)Recipients).SetLine(OlMailRecipientType.olCC, value); }
        public string BCC { get => ((OutlookRecipients)Recipients).Line(OlMailRecipientType.olBCC); set => ((OutlookRecipients)Recipients).SetLine(OlMailRecipientType.olBCC, value); }
        public string BillingInformation { get => billing; set { billing = value ?? ""; Changed("BillingInformation"); } }
        public string SenderName { get; private set; } = "";
        public string SenderEmailAddress { get; private set; } = "";
        public string SenderEmailType { get; private set; } = "";
        public string SentOnBehalfOfName { get; set; } = "";
        public Account SendUsingAccount { get; set; }
        public bool Sent { get; private set; }
        public bool Submitted { get; private set; }
        public DateTime ReceivedTime { get; private set; } = None;
        public DateTime SentOn { get; private set; } = None;
        /// <summary>
        /// This is an estimate, not the size the store reports as Outlook's is. Subject "Hello"
        /// (5), an HTML body of 100 characters, a plain body of 20 and no attachments give 200 + 5
        /// + 100 + 20 = 325.
        /// </summary>
        public int Size => 200 + Subject.Length + (html?.Length ?? 0) + base.Body.Length + ((OutlookAttachments)Attachments).list.Sum(a => a.Size);
        public Inspector GetInspector => Inspector ?? app.AddInspector(this, show: false);

        public void SetSender(string name, string address, string type) { SenderName = name; SenderEmailAddress = address; SenderEmailType = type; }
        internal void MarkSent(DateTime when) { Sent = true; SentOn = when; ReceivedTime = when; Saved = true; }

        /// <summary>The item's Send event, then Application.ItemSend (both cancellable); then the mail is filed, sent, in Sent Items.</summary>
        public void Send()
        {
            if (Sent) throw new COMException("This item has already been sent.");
            if (Recipients.Count == 0) throw new COMException("There must be at least one name or contact group in the To, Cc, or Bcc box.");
            if (!Recipients.ResolveAll()) throw new COMException("Outlook does not recognize one or more names.");
            if (!RaiseSend() || !app.RaiseItemSend(this)) return;
            // Outlook submits the mail through the Outbox and its transport and delivers it later.
            // This stub finishes at once: the mail goes straight to the Sent Items of the
            // account's delivery store, with SentOn and ReceivedTime set to now.
            Submitted = true;
            var acc = (OutlookAccount)SendUsingAccount ?? app.Profile.accounts[0];
            var me = acc.CurrentUser.AddressEntry;
            SetSender(acc.DisplayName, me.Type == "EX" ? me.Address : acc.SmtpAddress, me.Type);
            Inspector?.CloseWindow();
            MarkSent(DateTime.Now);
            if (EntryID == "") Save();
            var sent = ((OutlookStore)acc.DeliveryStore).Folder(OlDefaultFolders.olFolderSentMail);
            if (InFolder) folder.items.Remove(this);
            sent.items.Insert(this);
        }

        /// <summary>Saves the mail as a stand-in template file (XML: subject, HTML body, recipients, attachments), the format CreateItemFromTemplate reads.</summary>
        public void SaveAsTemplate(string path) =>
            new XElement("OutlookTemplate", new XElement("Subject", Subject), new XElement("HTMLBody", HTMLBody),
                ((OutlookRecipients)Recipients).list.Select(r => new XElement("Recipient", new XAttribute("Type", r.Type), r.Address.Length > 0 ? r.Address : r.Name)),
                ((OutlookAttachments)Attachments).list.Select(a => new XElement("Attachment", new XAttribute("FileName", a.FileName), Convert.ToBase64String(a.Data)))).Save(path);
        public static OutlookMailItem LoadTemplate(OutlookApplication app, OutlookFolder folder, string path)
        {
            var x = XElement.Load(path);
            var m = new OutlookMailItem(app, folder) { Subject = (string)x.Element("Subject"), HTMLBody = (string)x.Element("HTMLBody") };
            foreach (var r in x.Elements("Recipient")) m.Recipients.Add(r.Value).Type = (int)r.Attribute("Type");
            var atts = (OutlookAttachments)m.Attachments;
            foreach (var a in x.Elements("Attachment")) atts.list.Add(new OutlookAttachment((string)a.Attribute("FileName"), Convert.FromBase64String(a.Value)) { owner = atts });
            return m;
        }
    }

    public class OutlookAppointmentItem : OutlookItem, AppointmentItem
    {
        string location = "";
        DateTime start = DateTime.Today.AddHours(9), end = DateTime.Today.AddHours(9.5);
        public OutlookAppointmentItem(OutlookApplication app, OutlookFolder folder) : base(app, folder) { GlobalAppointmentID = "040000008200E00074C5B7101A82E008" + Guid.NewGuid().ToString("N").ToUpperInvariant(); }
        public string GlobalAppointmentID { get; }
        public string Location { get => location; set { location = value ?? ""; Changed("Location"); } }
        public string RequiredAttendees { get => ((OutlookRecipients)Recipients).Line(OlMailRecipientType.olTo); set => ((OutlookRecipients)Recipients).SetLine(OlMailRecipientType.olTo, value); }
        public string OptionalAttendees { get => ((OutlookRecipients)Recipients).Line(OlMailRecipientType.olCC); set => ((OutlookRecipients)Recipients).SetLine(OlMailRecipientType.olCC, value); }
        /// <summary>
        /// Outlook gives the meeting's organizer, who for a received meeting is someone else. This
        /// stub always gives the profile user's name.
        /// </summary>
        public string Organizer => app.Profile.User.Name;
        public DateTime Start { get => start; set { start = value; Changed("Start"); } }
        public DateTime End { get => end; set { end = value; Changed("End"); } }
        public bool AllDayEvent { get; set; }
        public OutlookRecurrencePattern Pattern { get; private set; }
        public bool IsRecurring => Pattern != null;
        /// <summary>
        /// Outlook also reports olApptOccurrence or olApptException for items drawn from a
        /// recurring series. This stub only has master or non-recurring items.
        /// </summary>
        public OlRecurrenceState RecurrenceState => Pattern != null ? OlRecurrenceState.olApptMaster : OlRecurrenceState.olApptNotRecurring;
        public OlMeetingStatus MeetingStatus { get; set; } = OlMeetingStatus.olNonMeeting;
        public OlSensitivity Sensitivity { get; set; }
        public bool MeetingSent { get; private set; }
        public RecurrencePattern GetRecurrencePattern() => Pattern ?? (Pattern = new OutlookRecurrencePattern { PatternStartDate = start.Date, DayOfWeekMask = (OlDaysOfWeek)(1 << (int)start.DayOfWeek), DayOfMonth = start.Day, MonthOfYear = start.Month });
        public void ClearRecurrencePattern() => Pattern = null;
        /// <summary>Sends the meeting request: item Send event and Application.ItemSend (cancellable), then saved in its calendar.</summary>
        public void Send()
        {
            if (!Recipients.ResolveAll()) throw new COMException("Outlook does not recognize one or more names.");
            if (!RaiseSend() || !app.RaiseItemSend(this)) return;
            MeetingStatus = OlMeetingStatus.olMeeting; MeetingSent = true;
            Inspector?.CloseWindow();
            Save();
        }
        protected override void CopyExtra(OutlookItem c) { if (Pattern != null) ((OutlookAppointmentItem)c).Pattern = Pattern.Clone(); }
    }

    public class OutlookContactItem : OutlookItem, ContactItem
    {
        public OutlookContactItem(OutlookApplication app, OutlookFolder folder) : base(app, folder) { }
        internal OutlookAddressEntry Entry => new OutlookAddressEntry(app.Profile, string.IsNullOrEmpty(Email1DisplayName) ? FullName : Email1DisplayName, Email1Address, OlAddressEntryUserType.olOutlookContactAddressEntry) { Contact = this, FirstName = FirstName, LastName = LastName };
        /// <summary>
        /// Setting these properties raises no PropertyChange and leaves Saved as it is, unlike
        /// Outlook. The same holds for the other plain auto-properties here, such as AllDayEvent,
        /// Sensitivity, MeetingStatus and MessageClass.
        /// </summary>
        public string FullName { get; set; } = "";
        public string FirstName { get; set; } = "";
        public string LastName { get; set; } = "";
        public string CompanyName { get; set; } = "";
        public string JobTitle { get; set; } = "";
        public string Email1Address { get; set; } = "";
        public string Email1AddressType { get; set; } = "SMTP";
        public string Email1DisplayName { get; set; } = "";
    }

    public class OutlookDistListItem : OutlookItem, DistListItem
    {
        internal List<OutlookAddressEntry> members = new List<OutlookAddressEntry>();
        public OutlookDistListItem(OutlookApplication app, OutlookFolder folder) : base(app, folder) { }
        internal OutlookAddressEntry Entry => new OutlookAddressEntry(app.Profile, DLName, "", OlAddressEntryUserType.olOutlookDistributionListAddressEntry) { List = this, members = members };
        public string DLName { get => Subject; set => Subject = value; }
        public int MemberCount => members.Count;
        public Recipient GetMember(int Index) => new OutlookRecipient(app.Profile, members[Index - 1].Name) { entry = members[Index - 1] };
        public void AddMember(Recipient Recipient) { if (!Recipient.Resolved && !Recipient.Resolve()) throw new COMException("The recipient could not be resolved."); members.Add((OutlookAddressEntry)Recipient.AddressEntry); Changed("Members"); }
        public void RemoveMember(Recipient Recipient) { members.RemoveAll(m => m.Address == Recipient.Address); Changed("Members"); }
        protected override void CopyExtra(OutlookItem c) => ((OutlookDistListItem)c).members = new List<OutlookAddressEntry>(members);
    }

}
