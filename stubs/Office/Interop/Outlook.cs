// Stands in for the Outlook primary interop assembly (Microsoft.Office.Interop.Outlook): the interfaces, enums and event delegates the project uses.
using System;
using System.Collections;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlAccountType { olExchange = 0, olImap = 1, olPop3 = 2, olHttp = 3, olEas = 4, olOtherAccount = 5 }
    public enum OlAddressEntryUserType { olExchangeUserAddressEntry = 0, olExchangeDistributionListAddressEntry = 1, olExchangePublicFolderAddressEntry = 2, olExchangeAgentAddressEntry = 3, olExchangeOrganizationAddressEntry = 4, olExchangeRemoteUserAddressEntry = 5, olOutlookContactAddressEntry = 10, olOutlookDistributionListAddressEntry = 11, olLdapAddressEntry = 20, olSmtpAddressEntry = 30, olOtherAddressEntry = 40 }
    public enum OlAttachmentType { olByValue = 1, olByReference = 4, olEmbeddeditem = 5, olOLE = 6 }
    public enum OlBodyFormat { olFormatUnspecified = 0, olFormatPlain = 1, olFormatHTML = 2, olFormatRichText = 3 }
    public enum OlCategoryColor { olCategoryColorNone = -1, olCategoryColorRed = 0, olCategoryColorOrange = 1, olCategoryColorPeach = 2, olCategoryColorYellow = 3, olCategoryColorGreen = 4, olCategoryColorDarkOrange = 11 }
    public enum OlDefaultFolders { olFolderDeletedItems = 3, olFolderOutbox = 4, olFolderSentMail = 5, olFolderInbox = 6, olFolderCalendar = 9, olFolderContacts = 10, olFolderDrafts = 16 }
    public enum OlExchangeStoreType { olPrimaryExchangeMailbox = 0, olExchangeMailbox = 1, olExchangePublicFolder = 2, olNotExchange = 3, olAdditionalExchangeMailbox = 4 }
    public enum OlFormatDateTime { olFormatDateTimeLongDayDate = 1, olFormatDateTimeShortDayDateTime = 13 }
    public enum OlFormatYesNo { olFormatYesNoYesNo = 1, olFormatYesNoOnOff = 2, olFormatYesNoTrueFalse = 3, olFormatYesNoIcon = 4 }
    public enum OlInspectorClose { olSave = 0, olDiscard = 1, olPromptForSave = 2 }
    public enum OlItemType { olMailItem = 0, olAppointmentItem = 1, olContactItem = 2, olTaskItem = 3, olDistributionListItem = 7 }
    public enum OlMailRecipientType { olOriginator = 0, olTo = 1, olCC = 2, olBCC = 3 }
    public enum OlMeetingStatus { olNonMeeting = 0, olMeeting = 1, olMeetingReceived = 3, olMeetingCanceled = 5 }
    public enum OlRecurrenceType { olRecursDaily = 0, olRecursWeekly = 1, olRecursMonthly = 2, olRecursMonthNth = 3, olRecursYearly = 5, olRecursYearNth = 6 }
    public enum OlRecurrenceState { olApptNotRecurring = 0, olApptMaster = 1, olApptOccurrence = 2, olApptException = 3 }
    public enum OlDaysOfWeek { olSunday = 1, olMonday = 2, olTuesday = 4, olWednesday = 8, olThursday = 16, olFriday = 32, olSaturday = 64 }
    public enum OlSensitivity { olNormal = 0, olPersonal = 1, olPrivate = 2, olConfidential = 3 }
    public enum OlUserPropertyType { olOutlookInternal = 0, olText = 1, olNumber = 3, olDateTime = 5, olYesNo = 6, olInteger = 20 }

    // ---- event delegates (PIA names) ----
    public delegate void ApplicationEvents_11_ItemSendEventHandler(object Item, ref bool Cancel);
    public delegate void ApplicationEvents_11_QuitEventHandler();
    public delegate void ApplicationEvents_11_NewMailExEventHandler(string EntryIDCollection);
    public delegate void InspectorsEvents_NewInspectorEventHandler(Inspector Inspector);
    public delegate void ExplorersEvents_NewExplorerEventHandler(Explorer Explorer);
    public delegate void ExplorerEvents_10_ActivateEventHandler();
    public delegate void ExplorerEvents_10_DeactivateEventHandler();
    public delegate void ExplorerEvents_10_FolderSwitchEventHandler();
    public delegate void ExplorerEvents_10_BeforeFolderSwitchEventHandler(object NewFolder, ref bool Cancel);
    public delegate void ExplorerEvents_10_SelectionChangeEventHandler();
    public delegate void ExplorerEvents_10_CloseEventHandler();
    public delegate void ExplorerEvents_10_InlineResponseEventHandler(object Item);
    public delegate void ExplorerEvents_10_InlineResponseCloseEventHandler();
    public delegate void InspectorEvents_10_ActivateEventHandler();
    public delegate void InspectorEvents_10_CloseEventHandler();
    public delegate void ItemsEvents_ItemAddEventHandler(object Item);
    public delegate void ItemsEvents_ItemChangeEventHandler(object Item);
    public delegate void ItemsEvents_ItemRemoveEventHandler();
    public delegate void MAPIFolderEvents_12_BeforeItemMoveEventHandler(object Item, MAPIFolder MoveTo, ref bool Cancel);
    public delegate void MAPIFolderEvents_12_BeforeFolderMoveEventHandler(MAPIFolder MoveTo, ref bool Cancel);
    public delegate void ItemEvents_10_SendEventHandler(ref bool Cancel);
    public delegate void ItemEvents_10_WriteEventHandler(ref bool Cancel);
    public delegate void ItemEvents_10_CloseEventHandler(ref bool Cancel);
    public delegate void ItemEvents_10_OpenEventHandler(ref bool Cancel);
    public delegate void ItemEvents_10_PropertyChangeEventHandler(string Name);
    public delegate void ItemEvents_10_BeforeDeleteEventHandler(object Item, ref bool Cancel);
    public delegate void ItemEvents_10_AttachmentAddEventHandler(Attachment Attachment);

    // ---- event interfaces ----
    public interface ApplicationEvents_11_Event
    {
        event ApplicationEvents_11_ItemSendEventHandler ItemSend;
        event ApplicationEvents_11_QuitEventHandler Quit;
        event ApplicationEvents_11_NewMailExEventHandler NewMailEx;
    }
    public interface InspectorsEvents_Event { event InspectorsEvents_NewInspectorEventHandler NewInspector; }
    public interface ExplorersEvents_Event { event ExplorersEvents_NewExplorerEventHandler NewExplorer; }
    public interface ExplorerEvents_10_Event
    {
        event ExplorerEvents_10_ActivateEventHandler Activate;
        event ExplorerEvents_10_DeactivateEventHandler Deactivate;
        event ExplorerEvents_10_FolderSwitchEventHandler FolderSwitch;
        event ExplorerEvents_10_BeforeFolderSwitchEventHandler BeforeFolderSwitch;
        event ExplorerEvents_10_SelectionChangeEventHandler SelectionChange;
        event ExplorerEvents_10_CloseEventHandler Close;
        event ExplorerEvents_10_InlineResponseEventHandler InlineResponse;
        event ExplorerEvents_10_InlineResponseCloseEventHandler InlineResponseClose;
    }
    public interface InspectorEvents_10_Event
    {
        event InspectorEvents_10_ActivateEventHandler Activate;
        event InspectorEvents_10_CloseEventHandler Close;
    }
    public interface ItemsEvents_Event
    {
        event ItemsEvents_ItemAddEventHandler ItemAdd;
        event ItemsEvents_ItemChangeEventHandler ItemChange;
        event ItemsEvents_ItemRemoveEventHandler ItemRemove;
    }
    public interface MAPIFolderEvents_12_Event
    {
        event MAPIFolderEvents_12_BeforeItemMoveEventHandler BeforeItemMove;
        event MAPIFolderEvents_12_BeforeFolderMoveEventHandler BeforeFolderMove;
    }
    public interface ItemEvents_10_Event
    {
        event ItemEvents_10_SendEventHandler Send;
        event ItemEvents_10_WriteEventHandler Write;
        event ItemEvents_10_CloseEventHandler Close;
        event ItemEvents_10_OpenEventHandler Open;
        event ItemEvents_10_PropertyChangeEventHandler PropertyChange;
        event ItemEvents_10_BeforeDeleteEventHandler BeforeDelete;
        event ItemEvents_10_AttachmentAddEventHandler AttachmentAdd;
    }

    // ---- application, session, stores, accounts ----
    public interface _Application
    {
        Explorer ActiveExplorer();
        Inspector ActiveInspector();
        NameSpace GetNamespace(string Type);
        object CreateItem(OlItemType ItemType);
        object CreateItemFromTemplate(string TemplatePath, object InFolder);
        COMAddIns COMAddIns { get; }
        Explorers Explorers { get; }
        Inspectors Inspectors { get; }
        LanguageSettings LanguageSettings { get; }
        NameSpace Session { get; }
        string Version { get; }
    }
    /// <summary>
    /// Application here has no CoClass, so new Application() does not compile, whereas the Outlook
    /// PIA maps it to ApplicationClass. Because _Application here declares no Quit method, Quit on
    /// Application names only the event. With the PIA, the _Application.Quit() method and the Quit
    /// event clash, and code subscribing to the event has to cast to ApplicationEvents_11_Event.
    /// </summary>
    public interface Application : _Application, ApplicationEvents_11_Event { }

    public interface _NameSpace
    {
        object GetItemFromID(string EntryIDItem, object EntryIDStore);
        MAPIFolder GetFolderFromID(string EntryIDFolder, object EntryIDStore);
        MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType);
        void SendAndReceive(bool showProgressDialog);
        Accounts Accounts { get; }
        Categories Categories { get; }
        Recipient CurrentUser { get; }
        Stores Stores { get; }
        Store DefaultStore { get; }
        object MAPIOBJECT { get; }
        Recipient CreateRecipient(string RecipientName);
    }
    public interface NameSpace : _NameSpace { }

    public interface _Store
    {
        string DisplayName { get; }
        string StoreID { get; }
        bool IsCachedExchange { get; }
        bool IsDataFileStore { get; }
        OlExchangeStoreType ExchangeStoreType { get; }
        PropertyAccessor PropertyAccessor { get; }
        MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType);
        MAPIFolder GetRootFolder();
    }
    public interface Store : _Store { }
    public interface _Stores : IEnumerable
    {
        int Count { get; }
        Store this[object Index] { get; }
    }
    public interface Stores : _Stores { }

    public interface _Account
    {
        string UserName { get; }
        OlAccountType AccountType { get; }
        string DisplayName { get; }
        string SmtpAddress { get; }
        Recipient CurrentUser { get; }
        Store DeliveryStore { get; }
        string AutoDiscoverXml { get; }
    }
    public interface Account : _Account { }
    public interface Accounts : IEnumerable
    {
        int Count { get; }
        Account this[object Index] { get; }
    }

    public interface Categories : IEnumerable
    {
        int Count { get; }
        Category this[object Index] { get; }
        Category Add(string Name, object Color, object ShortcutKey = null);
    }
    public interface Category
    {
        string Name { get; }
        OlCategoryColor Color { get; }
    }

    // ---- folders and items ----
    public interface MAPIFolder
    {
        string Name { get; set; }
        string EntryID { get; }
        string StoreID { get; }
        string FolderPath { get; }
        string FullFolderPath { get; }
        OlItemType DefaultItemType { get; }
        object Parent { get; }
        Store Store { get; }
        Folders Folders { get; }
        Items Items { get; }
        UserDefinedProperties UserDefinedProperties { get; }
        void Delete();
    }
    public interface Folder : MAPIFolder, MAPIFolderEvents_12_Event { }
    public interface Folders : IEnumerable
    {
        int Count { get; }
        MAPIFolder this[object Index] { get; }
        MAPIFolder Add(string Name, object Type);
    }

    public interface _Items : IEnumerable
    {
        int Count { get; }
        object this[object Index] { get; }
        object Add(object Type);
    }
    public interface Items : _Items, ItemsEvents_Event { }

    public interface UserDefinedProperties : IEnumerable
    {
        int Count { get; }
        UserDefinedProperty Add(string Name, OlUserPropertyType Type, object DisplayFormat = null, object Formula = null);
        UserDefinedProperty Find(string Name);
    }
    public interface UserDefinedProperty
    {
        string Name { get; }
        OlUserPropertyType Type { get; }
        void Delete();
    }
    public interface UserProperties : IEnumerable
    {
        int Count { get; }
        UserProperty this[object Index] { get; }
        UserProperty Add(string Name, OlUserPropertyType Type, object AddToFolderFields = null, object DisplayFormat = null);
        UserProperty Find(string Name, object Custom = null);
        void Remove(int Index);
    }
    public interface UserProperty
    {
        string Name { get; }
        OlUserPropertyType Type { get; }
        object Value { get; set; }
        void Delete();
    }

    public interface PropertyAccessor
    {
        object GetProperty(string SchemaName);
        void SetProperty(string SchemaName, object Value);
        void DeleteProperty(string SchemaName);
        string BinaryToString(object Value);
    }

    public interface Recipients : IEnumerable
    {
        int Count { get; }
        Recipient this[object Index] { get; }
        Recipient Add(string Name);
        void Remove(int Index);
        bool ResolveAll();
    }
    public interface Recipient
    {
        string Name { get; }
        string Address { get; }
        int Type { get; set; }
        bool Resolved { get; }
        AddressEntry AddressEntry { get; }
        bool Resolve();
        void Delete();
    }

    public interface AddressEntries : IEnumerable
    {
        int Count { get; }
        AddressEntry this[object Index] { get; }
    }
    public interface AddressEntry
    {
        string ID { get; }
        string Name { get; }
        string Address { get; }
        string Type { get; }
        OlAddressEntryUserType AddressEntryUserType { get; }
        AddressEntries Members { get; }
        ContactItem GetContact();
        ExchangeUser GetExchangeUser();
        ExchangeDistributionList GetExchangeDistributionList();
    }
    /// <summary>
    /// Outlook's ExchangeUser also declares CompanyName, Department, JobTitle, OfficeLocation and
    /// other directory fields. They are absent here, so code that needs them reads them off the
    /// implementing class.
    /// </summary>
    public interface ExchangeUser : AddressEntry
    {
        string FirstName { get; }
        string LastName { get; }
        string PrimarySmtpAddress { get; }
    }
    public interface ExchangeDistributionList : AddressEntry
    {
        string PrimarySmtpAddress { get; }
    }

    public interface Attachments : IEnumerable
    {
        int Count { get; }
        Attachment this[object Index] { get; }
        Attachment Add(object Source, object Type = null, object Position = null, object DisplayName = null);
        void Remove(int Index);
    }
    public interface Attachment
    {
        int Index { get; }
        string FileName { get; }
        string DisplayName { get; set; }
        string PathName { get; }
        int Size { get; }
        int BlockLevel { get; }
        OlAttachmentType Type { get; }
        PropertyAccessor PropertyAccessor { get; }
        void SaveAsFile(string Path);
        void Delete();
    }

    public interface RecurrencePattern
    {
        OlRecurrenceType RecurrenceType { get; set; }
        OlDaysOfWeek DayOfWeekMask { get; set; }
        DateTime PatternStartDate { get; set; }
        DateTime PatternEndDate { get; set; }
        int DayOfMonth { get; set; }
        int Instance { get; set; }
        int Interval { get; set; }
        int MonthOfYear { get; set; }
        int Occurrences { get; set; }
        bool NoEndDate { get; set; }
    }

    public interface _MailItem
    {
        Application Application { get; }
        string EntryID { get; }
        object Parent { get; }
        string MessageClass { get; set; }
        string Subject { get; set; }
        string Body { get; set; }
        string HTMLBody { get; set; }
        OlBodyFormat BodyFormat { get; set; }
        string To { get; set; }
        string CC { get; set; }
        string BCC { get; set; }
        string SentOnBehalfOfName { get; set; }
        string Categories { get; set; }
        string BillingInformation { get; set; }
        string SenderName { get; }
        string SenderEmailAddress { get; }
        string SenderEmailType { get; }
        Account SendUsingAccount { get; set; }
        bool Saved { get; }
        bool Sent { get; }
        bool Submitted { get; }
        DateTime CreationTime { get; }
        DateTime LastModificationTime { get; }
        DateTime ReceivedTime { get; }
        DateTime SentOn { get; }
        int Size { get; }
        Recipients Recipients { get; }
        Attachments Attachments { get; }
        UserProperties UserProperties { get; }
        PropertyAccessor PropertyAccessor { get; }
        Inspector GetInspector { get; }
        void Save();
        void Display(object Modal = null);
        void Close(OlInspectorClose SaveMode);
        void Delete();
        void Send();
        object Move(MAPIFolder DestFldr);
        object Copy();
    }
    public interface MailItem : _MailItem, ItemEvents_10_Event { }

    public interface _AppointmentItem
    {
        Application Application { get; }
        string EntryID { get; }
        object Parent { get; }
        string GlobalAppointmentID { get; }
        string Subject { get; set; }
        string Body { get; set; }
        string Location { get; set; }
        string Categories { get; set; }
        string RequiredAttendees { get; set; }
        string OptionalAttendees { get; set; }
        string Organizer { get; }
        DateTime Start { get; set; }
        DateTime End { get; set; }
        bool AllDayEvent { get; set; }
        bool IsRecurring { get; }
        OlRecurrenceState RecurrenceState { get; }
        OlMeetingStatus MeetingStatus { get; set; }
        OlSensitivity Sensitivity { get; set; }
        bool Saved { get; }
        DateTime CreationTime { get; }
        DateTime LastModificationTime { get; }
        Recipients Recipients { get; }
        Attachments Attachments { get; }
        UserProperties UserProperties { get; }
        PropertyAccessor PropertyAccessor { get; }
        RecurrencePattern GetRecurrencePattern();
        void ClearRecurrencePattern();
        void Save();
        void Display(object Modal = null);
        void Close(OlInspectorClose SaveMode);
        void Delete();
        void Send();
        object Move(MAPIFolder DestFldr);
        object Copy();
    }
    public interface AppointmentItem : _AppointmentItem, ItemEvents_10_Event { }

    public interface _ContactItem
    {
        Application Application { get; }
        string EntryID { get; }
        object Parent { get; }
        string FullName { get; set; }
        string FirstName { get; set; }
        string LastName { get; set; }
        string CompanyName { get; set; }
        string JobTitle { get; set; }
        string Email1Address { get; set; }
        string Email1AddressType { get; set; }
        string Email1DisplayName { get; set; }
        string Subject { get; set; }
        string Body { get; set; }
        bool Saved { get; }
        UserProperties UserProperties { get; }
        PropertyAccessor PropertyAccessor { get; }
        void Save();
        void Display(object Modal = null);
        void Close(OlInspectorClose SaveMode);
        void Delete();
        object Move(MAPIFolder DestFldr);
        object Copy();
    }
    public interface ContactItem : _ContactItem, ItemEvents_10_Event { }

    public interface _DistListItem
    {
        string EntryID { get; }
        string DLName { get; set; }
        string Subject { get; set; }
        int MemberCount { get; }
        Recipient GetMember(int Index);
        void AddMember(Recipient Recipient);
        void RemoveMember(Recipient Recipient);
        void Save();
        void Delete();
    }
    public interface DistListItem : _DistListItem, ItemEvents_10_Event { }

    // ---- explorers, inspectors, selection ----
    public interface Selection : IEnumerable
    {
        int Count { get; }
        object this[object Index] { get; }
    }
    public interface _Explorer
    {
        Application Application { get; }
        MAPIFolder CurrentFolder { get; set; }
        Selection Selection { get; }
        CommandBars CommandBars { get; }
        string Caption { get; }
        object ActiveInlineResponse { get; }
        object ActiveInlineResponseWordEditor { get; }
        void Activate();
        void Close();
        void Display();
        void ClearSelection();
        void AddToSelection(object Item);
    }
    public interface Explorer : _Explorer, ExplorerEvents_10_Event { }
    public interface _Explorers : IEnumerable
    {
        int Count { get; }
        Explorer this[object Index] { get; }
        Explorer Add(object Folder, object DisplayMode = null);
    }
    public interface Explorers : _Explorers, ExplorersEvents_Event { }

    public interface _Inspector
    {
        Application Application { get; }
        object CurrentItem { get; }
        object WordEditor { get; }
        CommandBars CommandBars { get; }
        string Caption { get; }
        void Activate();
        void Close(OlInspectorClose SaveMode);
        void Display(object Modal = null);
    }
    public interface Inspector : _Inspector, InspectorEvents_10_Event { }
    public interface _Inspectors : IEnumerable
    {
        int Count { get; }
        Inspector this[object Index] { get; }
        Inspector Add(object Item);
    }
    public interface Inspectors : _Inspectors, InspectorsEvents_Event { }
}
