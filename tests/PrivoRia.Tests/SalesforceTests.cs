/*
 * Drives the loaded add-in through its ribbon, inspector wrappers and sidebar helper, against a
 * backend that records what it receives. The scenarios are templates inserted into a composed
 * mail, a mail filed against Salesforce records with its attachments, and appointments kept in
 * step with Salesforce events. Where a sidebar page would be clicked, the test fetches the page
 * with Browse and reads values from its markup with LoadedAddin.Element. It then calls the method
 * or raises the event the page would trigger, using reflection where that member is private.
 * Calendar tests share CalendarAddin and NewAppointment to set up sync and an open appointment.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using AddinExpress.Host;
using Microsoft.Office.Interop.Outlook;
using OfficeStandIn;
using PrivoRia.Objects;
using Xunit;

namespace PrivoRia.Tests
{
    /// <summary>
    /// Jobs 9-11: templates into a composed mail, filing a mail in Salesforce, calendar sync. No
    /// sidebar page loads under Mono, so a test begins behind the page where one is in the way.
    /// </summary>
    public class SalesforceTests
    {
        /// <summary>
        /// Looks up the wrapper the add-in keeps for an open inspector and casts it. An inspector
        /// of another kind throws InvalidCastException.
        /// </summary>
        static T Wrapper<T>(Inspector inspector) where T : InspectorWrapper => (T)AddinModule.GetInspectorWrapper(inspector);

        // The handlers of what the page's own click raises (the helper's event), since no page element can be clicked here.
        static EventHandler PageEvent(DashboardHelper helper, string name) =>
            (EventHandler)typeof(DashboardHelper).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(helper);

        /// <summary>
        /// Recipients are resolved before the window opens, so the inspector opens with them
        /// already resolved.
        /// </summary>
        static OutlookMailItem ComposeTo(LoadedAddin addin, string to)
        {
            var mail = addin.App.Compose();
            mail.To = to;
            mail.Recipients.ResolveAll();
            addin.Host.OpenInspector(mail);
            return mail;
        }

        // The page's links (a templates list).
        static List<string> Links(string html) =>
            Regex.Matches(html, "href=\"([^\"]*)\"").Cast<Match>().Select(m => WebUtility.HtmlDecode(m.Groups[1].Value)).ToList();

        [Fact]
        public void SalesforceTemplatesButtonListsTheTemplatesAndTheirPagesHandThemOver()
        {
            using (var addin = new LoadedAddin())
            {
                addin.SignIn(paid: true);
                // The contact's email matches the To address, so the template page can carry that
                // contact's id. The two templates cover one HTML template and one plain-text
                // template whose HtmlValue is empty.
                addin.Backend.AddSalesforceRecord("Contact", new { Id = "003A", Name = "Bob Ray", Email = "bob@client.example" });
                addin.Backend.AddSalesforceRecord("EmailTemplate", new { Id = "00X1", Name = "Call", Subject = "Our call", HtmlValue = "<p>Thanks for your time</p>", Body = "" });
                addin.Backend.AddSalesforceRecord("EmailTemplate", new { Id = "00X2", Name = "Note", Subject = "", HtmlValue = "", Body = "line 1\nline 2" });
                var mail = ComposeTo(addin, "bob@client.example");
                var wrapper = Wrapper<MailItemWrapperCompose>(mail.Inspector);

                // Click returns true when the control is found and run. The button loads the
                // templates page for the mail's recipient into the inspector's sidebar.
                Assert.True(addin.Host.Click(addin.Host.FindControl(HostRibbon.MailCompose, "Salesforce Templates"), mail.Inspector));
                var helper = wrapper.DashboardRegionForm.DashboardHelper;
                // The recipient address is URL-encoded in the query, so @ becomes %40.
                Assert.Contains("salesforce/templates?container=inspector&email=bob%40client.example", helper.RequestedUrl);
                var links = Links(addin.Browse(helper));
                // One link per template record.
                Assert.Equal(2, links.Count);

                // Behind the page: its insert button hands over the template it shows.
                string call = addin.Browse(helper, links[0]);
                Assert.Contains("id=\"insert-salesforce-template\"", call);
                // InsertTemplate is private, so it is invoked through reflection. It receives the
                // body element's content and its email-template-subject attribute.
                typeof(MailItemWrapperCompose).GetMethod("InsertTemplate", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(wrapper,
                    new object[] { LoadedAddin.Element(call, "email-template-body"), LoadedAddin.Element(call, "email-template-body", "email-template-subject"), true });
                Assert.Equal("Our call", mail.Subject);
                Assert.Matches("<body[^>]*><p>Thanks for your time</p>", mail.HTMLBody);
                // Inserting the template leaves the mail saved.
                Assert.True(mail.Saved);

                // Behind the page: the template it hands over in email-content for the recipient's contact;
                // a plain-text one keeps its lines inside <pre>.
                string note = addin.Browse(helper, links[1]);
                // Reads one attribute of the email-content element, or the element's content when
                // attr is null.
                string Content(string attr) => LoadedAddin.Element(note, "email-content", attr);
                Assert.Equal("003A", Content("data-person-id"));
                // The format type is not html for the plain-text template, so its body is inserted
                // as preformatted text.
                wrapper.ApplySalesForceTemplate(Content("data-template-name"), Content(null), Content("data-email-subject"), Content("data-email-format-type") == "html", Content("data-person-id"));
                // The plain-text template goes in before the body already there. Its empty subject
                // leaves the earlier subject in place.
                Assert.Contains("<pre>line 1\nline 2</pre><p>Thanks", mail.HTMLBody);
                Assert.Equal("Our call", mail.Subject);
            }
        }

        [Fact]
        public void EmailTemplateMergeFieldsTakeTheFirstRecipientsNames()
        {
            using (var addin = new LoadedAddin())
            {
                addin.SignIn(paid: true);
                // Merge fields appear in both the body and the subject, and both are filled from
                // the recipient's names.
                addin.Backend.AddTemplate("Welcome", addin.Email, "<p>Dear {{first_name}} {{last_name}},</p>", subject: "Welcome aboard, {{first_name}}");
                addin.App.Profile.AddExchangeUser("Bob Stone", "bob@corp.example");
                // To is given as a display name. It resolves against the address book entry added
                // above, which supplies the first and last name.
                var mail = ComposeTo(addin, "Bob Stone");
                var wrapper = Wrapper<MailItemWrapperCompose>(mail.Inspector);

                Assert.False(wrapper.ApplyEmailTemplate("<p>x</p>", "x", true)); // no recipient taken for templates yet

                Assert.True(addin.Host.Click(addin.Host.FindControl(HostRibbon.MailCompose, "Email Templates"), mail.Inspector));
                var helper = wrapper.DashboardRegionForm.DashboardHelper;
                // The resolved SMTP address, not the display name, goes into the page request.
                Assert.Contains("templates/sidebar?container=inspector&email=bob%40corp.example", helper.RequestedUrl);
                string page = addin.Browse(helper, Links(addin.Browse(helper)).Single());
                Assert.Contains("id=\"insert-email-template\"", page);

                // Behind the page: what its insert button hands over.
                Assert.True(wrapper.ApplyEmailTemplate(LoadedAddin.Element(page, "email-template-body"), LoadedAddin.Element(page, "email-template-subject", "title"), true));
                Assert.Equal("Welcome aboard, Bob", mail.Subject);
                Assert.Contains("<p>Dear Bob Stone,</p>", mail.HTMLBody);
                // A template without fields still replaces the subject. It succeeds now that a
                // recipient is known.
                Assert.True(wrapper.ApplyEmailTemplate("<p>Summary</p>", "Service summary", true));
                Assert.Equal("Service summary", mail.Subject);
            }
        }

        [Fact]
        public void QuickAddFilesTheMailAgainstThePagesRecordsWithItsAttachments()
        {
            using (var addin = new LoadedAddin())
            {
                addin.SignIn(paid: true);
                addin.Backend.AddSalesforceRecord("Contact", new { Id = "003A", Name = "Bob Ray", Email = "bob@client.example" });
                addin.Backend.AddSalesforceRecord("Lead", new { Id = "00QB", Name = "Cy Lu", Email = "cy@client.example" });
                // The mail comes from the contact's address and goes to the signed-in user, with
                // the lead's address as the last recipient.
                var mail = addin.App.ReceiveMail("Bob", "bob@client.example", "Quote", "<p>See attached</p>", addin.Email, "cy@client.example");
                var helper = addin.ExplorerRegion.DashboardHelper;
                addin.Module.GetActiveExplorerWrapper().InitializeRegion(); // as the sidebar is shown
                // Loading the read-item page for this mail collects the ids of the participants
                // known to Salesforce.
                helper.LoadSalesForceContactLeadsInSidebarForReadItem(mail);
                string sobjects = LoadedAddin.Element(addin.Browse(helper), "quick_add_sobjects", "value");
                // The ids are comma-joined, with the contact first and the lead second.
                Assert.Equal("003A,00QB", sobjects);

                // The unique name keeps repeated or parallel runs from colliding on the temp file.
                string file = Path.Combine(Path.GetTempPath(), "quote-" + Guid.NewGuid().ToString("N") + ".txt");
                File.WriteAllText(file, "price list");
                // The file only has to exist during the call, which reads it for the upload. The
                // finally block removes it even when the call throws.
                try
                {
                    // Behind the page: the quick add with the records the page shows and the mail's saved attachment.
                    Assert.True(helper.AddToSalesforceHelper.AddEmailToSalesForceWithAttachmentViaV2API("bob@client.example",
                        new List<string> { addin.Email }, new List<string> { "cy@client.example" }, "Quote", "See attached",
                        sobjects, "mail-1", new List<string> { file }));
                }
                finally
                {
                    File.Delete(file);
                }

                // Exactly one filing record is expected. Its sobjects, sender, subject and owner
                // are compared together as one tuple.
                var record = Assert.Single(addin.Backend.AddToSfRecords);
                Assert.Equal(("003A,00QB", "bob@client.example", "Quote", addin.Email), (record.Sobjects, record.From, record.Subject, record.Owner));
                // To followed by Cc gives the user and then the lead, which shows each address
                // landed in the right field.
                Assert.Equal(new[] { addin.Email, "cy@client.example" }, record.To.Concat(record.Cc));
                var attachment = Assert.Single(addin.Backend.Attachments);
                // The attachment is tied to the tasks the filing created, through their ids joined
                // with commas.
                Assert.Equal(string.Join(",", record.TaskIds), attachment.TaskIds);
                Assert.Equal("price list", System.Text.Encoding.UTF8.GetString(attachment.Content));
            }
        }

        [Fact]
        public void QuickAddFilesNothingWithoutRecordsAndTheAddEmailFormUploadsTheAttachments()
        {
            using (var addin = new LoadedAddin())
            {
                addin.SignIn(paid: true);
                // No Salesforce records are set up, so the page offers nothing for quick add.
                var mail = addin.App.ReceiveMail("Bob", "bob@client.example", "Offer", "<p>hi</p>", addin.Email);
                string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(dir);
                foreach (var name in new[] { "offer.txt", "terms.txt" })
                {
                    File.WriteAllText(Path.Combine(dir, name), name + " content");
                    mail.Attachments.Add(Path.Combine(dir, name));
                }
                // The directory is removed right after the files are attached. The upload below
                // must therefore use the copies the mail holds.
                Directory.Delete(dir, true);
                var helper = addin.ExplorerRegion.DashboardHelper;
                addin.Module.GetActiveExplorerWrapper().InitializeRegion(); // as the sidebar is shown
                helper.LoadSalesForceContactLeadsInSidebarForReadItem(mail); // the selected mail's contacts page
                // Read mode, the explorer container and the sender passed as email[] identify the
                // page that is requested.
                Assert.Contains("salesforce/contacts_leads?container=explorer&mode=read&email[]=bob%40client.example", helper.RequestedUrl);
                string contacts = addin.Browse(helper);
                // The sobjects value is empty, and that empty value is what makes quick add file
                // nothing.
                Assert.Equal("", LoadedAddin.Element(contacts, "quick_add_sobjects", "value"));

                // The event raised by the page's quick-add click. Its single handler must belong
                // to the explorer wrapper.
                var quickAdd = PageEvent(helper, "SalesforceQuickAddClicked");
                Assert.IsType<ExplorerWrapper>(Assert.Single(quickAdd.GetInvocationList()).Target);
                // Raising the event with no records files nothing and adds no Salesforce category
                // to the mail.
                quickAdd(helper, EventArgs.Empty);
                Assert.Empty(addin.Backend.AddToSfRecords);
                Assert.DoesNotContain("Salesforce", mail.Categories);

                // Behind the page: its Add email button opens the form; the form is submitted as it stands.
                Assert.Contains("id=\"salesforce-add-email\"", contacts);
                // OpenAddToSalesforceForm is private and takes no arguments, so it is invoked
                // through reflection in place of the button's click.
                typeof(DashboardHelper).GetMethod("OpenAddToSalesforceForm", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(helper, null);
                string form = addin.Browse(helper);
                Assert.Equal(DashboardHelper.CMPageTypes.AddToSalesforcePage, helper.PageType);
                // Each input that has a name and a value is HTML-decoded and then URL-escaped into
                // form data, so the form is posted as it was rendered.
                string fields = string.Join("&", Regex.Matches(form, "<input [^>]*name=\"([^\"]*)\" value=\"([^\"]*)\"").Cast<Match>()
                    .Select(m => Uri.EscapeDataString(WebUtility.HtmlDecode(m.Groups[1].Value)) + "=" + Uri.EscapeDataString(WebUtility.HtmlDecode(m.Groups[2].Value))));
                string action = WebUtility.HtmlDecode(Regex.Match(form, "<form [^>]*action=\"([^\"]*)\"").Groups[1].Value);
                // The signed-in address is appended as the to field. The returned result page
                // supplies the values read below.
                string result = addin.Browse(helper, action, fields + "&to=" + Uri.EscapeDataString(addin.Email), complete: false);
                // GetPageType works out the page type from the action URL alone.
                Assert.Equal(DashboardHelper.CMPageTypes.AddToSalesforceResultPage, DashboardHelper.GetPageType(new Uri(action)));

                // Behind the result page: the task ids and chosen attachments it shows, then the upload.
                var add = helper.AddToSalesforceHelper;
                // The task ids and chosen attachment ids are copied from the result page into the
                // helper. The comma list is split into separate ids.
                add.TaskIDs = LoadedAddin.Element(result, "task_ids", "value");
                add.SelectedAttachmentIDs = LoadedAddin.Element(result, "selected_attachments", "value").Split(',').ToList();
                // Sizes are checked before the upload, and both small files pass.
                Assert.True(add.CheckSelectedAttachmentSizes());
                Assert.True(add.UploadAttachments());

                var record = Assert.Single(addin.Backend.AddToSfRecords);
                Assert.Equal("Offer", record.Subject);
                // Only attachments tied to this record's tasks are compared. They are sorted so
                // the check does not depend on upload order.
                Assert.Equal(new[] { "offer.txt content", "terms.txt content" }, addin.Backend.Attachments
                    .Where(a => a.TaskIds == string.Join(",", record.TaskIds)).Select(a => System.Text.Encoding.UTF8.GetString(a.Content)).OrderBy(x => x));
            }
        }

        /// <summary>
        /// Signs in, turns appointment sync on and opens the calendar folder. The caller disposes
        /// the returned add-in.
        /// </summary>
        static LoadedAddin CalendarAddin()
        {
            var addin = new LoadedAddin();
            addin.SignIn(paid: true);
            addin.Module.Settings.SynchAppointmentsWithSF = true;
            addin.Explorer.CurrentFolder = addin.App.GetFolder(OlDefaultFolders.olFolderCalendar);
            return addin;
        }

        static OutlookAppointmentItem NewAppointment(LoadedAddin addin, string subject, params string[] attendees)
        {
            var appt = (OutlookAppointmentItem)addin.App.CreateItem(OlItemType.olAppointmentItem);
            // Display opens an inspector, so the wrapper exists before the fields are set. The
            // appointment starts tomorrow at 10:00 and lasts one hour.
            appt.Display();
            appt.Subject = subject;
            appt.Start = DateTime.Today.AddDays(1).AddHours(10);
            appt.End = appt.Start.AddHours(1);
            foreach (var a in attendees) appt.Recipients.Add(a);
            return appt;
        }

        /// <summary>
        /// Returns null when the user property is absent.
        /// </summary>
        static object Prop(OutlookAppointmentItem appt, string name) => appt.UserProperties.Find(name)?.Value;

        [Fact]
        public void AppointmentSavedChangedAndDeletedKeepsItsSalesforceEventInStep()
        {
            using (var addin = CalendarAddin())
            {
                var appt = NewAppointment(addin, "Kick-off", "bob@client.example", "cy@client.example");
                // An item opened before its first save counts as New.
                Assert.Equal(AppointmentItemWrapperCompose.OpenModes.New, Wrapper<AppointmentItemWrapperCompose>(appt.Inspector).OpenMode);

                appt.Save(); // saved with its window still open: nothing is sent yet
                Assert.Empty(addin.Backend.Events);

                // Closing the window with save sends the event once, starting at revision 1.
                appt.Close(OlInspectorClose.olSave);
                var ev = Assert.Single(addin.Backend.Events);
                // BitConverter renders the key as pairs joined by dashes. Removing the dashes
                // gives the plain hex used as the event's id.
                string key = BitConverter.ToString(appt.SearchKey).Replace("-", "");
                Assert.Equal(key, ev.EntryId);
                Assert.Equal("Kick-off", (string)ev.Event["subject"]);
                Assert.Equal(1, ev.Revision);
                // The item records that it was synced and keeps the JSON that was sent.
                Assert.Equal(true, Prop(appt, "CMSynchedToSF"));
                Assert.Contains("Kick-off", (string)Prop(appt, "CMSynchJSONData"));

                appt.Display();
                // Reopening an item that was already synced counts as Edit.
                Assert.Equal(AppointmentItemWrapperCompose.OpenModes.Edit, Wrapper<AppointmentItemWrapperCompose>(appt.Inspector).OpenMode);
                appt.Start = appt.Start.AddHours(2);
                // Moving the start by two hours while keeping the one-hour length changes the
                // event. The same event gets revision 2 instead of a second event being created.
                appt.End = appt.Start.AddHours(1);
                appt.Close(OlInspectorClose.olSave);
                ev = Assert.Single(addin.Backend.Events);
                Assert.Equal(2, ev.Revision);
                // The start is compared by prefix in local minutes, so any seconds or offset after
                // that do not matter.
                Assert.StartsWith(appt.Start.ToString("yyyy-MM-dd HH:mm"), (string)ev.Event["start_date_time"]);

                appt.Display();
                appt.Close(OlInspectorClose.olSave); // saved again unchanged: no new revision
                Assert.Equal(2, Assert.Single(addin.Backend.Events).Revision);

                // Deleting removes the backend event and marks the item with sync type DELETE.
                appt.Delete();
                Assert.Empty(addin.Backend.Events);
                Assert.Equal("DELETE", Prop(appt, "CMSynchType"));
            }
        }

        [Fact]
        public void RecurringAppointmentIsSentWithItsPattern()
        {
            using (var addin = CalendarAddin())
            {
                var appt = NewAppointment(addin, "Weekly review");
                var pattern = appt.GetRecurrencePattern();
                pattern.RecurrenceType = OlRecurrenceType.olRecursWeekly;
                pattern.DayOfWeekMask = OlDaysOfWeek.olMonday | OlDaysOfWeek.olFriday;
                // Weekly on Mondays and Fridays, for six occurrences.
                pattern.Occurrences = 6;
                appt.Close(OlInspectorClose.olSave);

                // The recurrence is sent as its type name plus the pattern's properties.
                var recurrence = Assert.Single(addin.Backend.Events).Event["recurrence"];
                Assert.Equal("olRecursWeekly", (string)recurrence["type"]);
                // 34 is olMonday (2) plus olFriday (32), the mask set above.
                Assert.Equal(34, (int)recurrence["properties"]["DayOfWeekMask"]);
                Assert.Equal(6, (int)recurrence["properties"]["Occurrences"]);
            }
        }

        [Fact]
        public void SyncToggleSendsTheFlaggedAppointmentAndDeletingOneNeverSentSendsNothing()
        {
            using (var addin = CalendarAddin())
            {
                // Global sync is off, so only the item's own toggle can get this appointment sent.
                addin.Module.Settings.SynchAppointmentsWithSF = false;
                var appt = NewAppointment(addin, "Lunch");
                var toggle = addin.Host.FindControl(HostRibbon.Appointment, "Sync To Salesforce");
                addin.Host.OpenInspector(appt);

                // Clicking the toggle sets CMSyncToSF on the item, and the button then reports
                // itself as pressed.
                Assert.True(addin.Host.Click(toggle, appt.Inspector));
                Assert.Equal(true, Prop(appt, "CMSyncToSF"));
                Assert.True(addin.Host.Query(toggle, appt.Inspector).Pressed);

                appt.Close(OlInspectorClose.olSave); // the calendar hears of it once the window is gone
                Assert.Equal("Lunch", (string)Assert.Single(addin.Backend.Events).Event["subject"]);

                var coffee = NewAppointment(addin, "Coffee");
                coffee.Close(OlInspectorClose.olSave); // not flagged, and global sync is off
                addin.Module.Settings.SynchAppointmentsWithSF = true;
                coffee.Delete(); // deleting an item never sent creates nothing
                // Still only the one event, from the appointment flagged earlier.
                Assert.Single(addin.Backend.Events);
            }
        }

        [Fact]
        public void CalendarSyncOverriddenForTheUsersDomainIsOff()
        {
            // Settings are saved for an address whose domain has calendar sync overridden off. The
            // finally block resets them so later tests do not inherit the address or sync.
            var settings = TestEnvironment.EnsureStagingSettings();
            settings.EmailAddress = "cy@customer-a.example";
            settings.SynchAppointmentsWithSF = true;
            settings.Save();
            try
            {
                // The add-in is loaded for the same address as the saved settings.
                using (var addin = new LoadedAddin("Cy Park", "cy@customer-a.example"))
                {
                    addin.SignIn(paid: true);
                    addin.Explorer.CurrentFolder = addin.App.GetFolder(OlDefaultFolders.olFolderCalendar);
                    var appt = NewAppointment(addin, "Board");
                    addin.Host.OpenInspector(appt);

                    // The toggle is disabled for this user. Closing with save sends nothing, even
                    // though sync was saved as on.
                    Assert.False(addin.Host.Query(addin.Host.FindControl(HostRibbon.Appointment, "Sync To Salesforce"), appt.Inspector).Enabled);
                    appt.Close(OlInspectorClose.olSave);
                    Assert.Empty(addin.Backend.Events);
                }
            }
            finally
            {
                // A fresh settings object is saved over the earlier one, clearing the address and
                // turning sync off.
                settings = new TorneLin.CMSettings();
                settings.EmailAddress = "";
                settings.SynchAppointmentsWithSF = false;
                settings.Save();
            }
        }
    }
}
