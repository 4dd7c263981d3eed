// Stands in for the product backend's browser pages: welcome, sign-in (auth/index issues
// the session cookie, then outlook_login_complete), dashboard, stats, templates, campaign verify, the
// sidebar's contacts/leads of an item's addresses, its Salesforce and e-mail templates and the
// Salesforce add-email form. Plain minimal HTML built from the stored data.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Backend
{
    public partial class BackendServer
    {
        static string H(object s) => WebUtility.HtmlEncode(s?.ToString() ?? "");

        static string Html(string title, string body) =>
            "<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>" + H(title) + "</title></head><body><h1>" + H(title) + "</h1>" + body + "</body></html>";

        Reply HtmlPage(string title, string body) => Text(200, Html(title, body), "text/html; charset=utf-8");

        Reply Page(Req q)
        {
            var p = q.Path;
            var u = q.User;
            if (p == "" && q.Q("event_id") != null)
            {
                lock (gate) hits.Add(new TrackerHit { Kind = "event", Session = q.Q("cm_session"), UserEmail = q.Q("cm_user_email"), Time = DateTime.UtcNow, Query = q.Query.ToDictionary(k => k.Key, k => k.Value[0]) });
                return HtmlPage("Event", "<p>Event " + H(q.Q("event_id")) + " recorded.</p>");
            }
            if (p == "auth/index") return SignInPage(q);
            if (p == "outlook_login_complete" || p == "azure_login_complete")
                return HtmlPage("Signed in", u == null ? "<p>Not signed in.</p>" : "<p id=\"email\">" + H(u.Email) + "</p><p>You can close this window.</p>");
            if (u == null && (p.StartsWith("dashboard") || p.StartsWith("stats") || p.StartsWith("templates") || p.StartsWith("teams") || p.StartsWith("salesforce")))
                return new Reply { Status = 302, Location = BaseUrl + "auth/index", ContentType = "text/plain" };
            if (p == "dashboard" || p == "dashboard/stats")
                return HtmlPage("Dashboard",
                    "<p id=\"email\">" + H(u.Email) + "</p><p id=\"account-type\">" + (u.Paid ? "paid" : "unpaid") + "</p>" +
                    "<p>Tracked e-mails: <span id=\"emails\">" + Emails.Count(e => e.Owner == u.Email) + "</span>; opens: <span id=\"opens\">" +
                    TrackerHits.Count(h => h.Kind == "open" && Emails.Any(e => e.Session == h.Session && e.Owner == u.Email)) + "</span></p>" +
                    "<p><a href=\"" + BaseUrl + "stats/campaigns\">Campaigns</a> <a href=\"" + BaseUrl + "templates\">Templates</a></p>" +
                    "<input type=\"hidden\" id=\"sf_signed_in\" value=\"" + (u.SfUserId != null ? "true" : "false") + "\">");
            if (p == "salesforce/contacts_leads") return ContactsLeadsPage(q);
            if (p == "salesforce/templates") return SalesforceTemplatesPage(q);
            if (p == "templates/sidebar") return EmailTemplatesPage(q);
            if (p == "stats/campaigns")
                return HtmlPage("Campaigns", "<table><tr><th>Id</th><th>Subject</th><th>Send at</th><th>Recipients</th></tr>" +
                    string.Concat(Campaigns.Where(c => c.Owner == u.Email).Select(c => "<tr><td>" + H(c.Id) + "</td><td>" + H(c.Fields.TryGetValue("subject", out var s) ? s : "") +
                        "</td><td>" + H(c.Fields.TryGetValue("send_at", out var t) ? t : "") + "</td><td>" + RecipientLists.FirstOrDefault(l => l.Id == c.RecipientListId)?.Rows.Count + "</td></tr>")) +
                    "</table><h2>Send results</h2><ul>" + string.Concat(SendStatuses.Where(s => s.Owner == u.Email).Select(s => "<li>" + H(s.Subject) + ": " + H(s.Status) + " " + H(s.ErrorMessage) + "</li>")) + "</ul>");
            if (p == "templates")
                return HtmlPage("Templates", "<ul>" + string.Concat(Templates.OrderByDescending(t => t.UpdatedAt).Select(t =>
                    "<li><a href=\"" + BaseUrl + "templates/" + t.Id + "/edit\">" + H(t.Name) + "</a> (" + H(t.Owner) + ")</li>")) + "</ul>");
            var seg = p.Split('/');
            if (seg.Length == 3 && seg[0] == "templates" && seg[2] == "edit")
            {
                var t = Templates.FirstOrDefault(x => x.Id.ToString() == seg[1]);
                return t == null ? Text(404, "Template not found", "text/plain")
                    : HtmlPage("Template " + t.Name, "<p>Owner: " + H(t.Owner) + "</p><textarea name=\"html\" rows=\"20\" cols=\"80\">" + H(t.Html) + "</textarea>");
            }
            if (p == "teams/mail-merge-campaigns/verify")
            {
                var l = RecipientLists.FirstOrDefault(x => x.Id.ToString() == q.Q("mail_merge_recipient_list_id"));
                return HtmlPage("Verify campaign", (l == null ? "<p>Recipient list not found.</p>" :
                    "<p>Recipients: <span id=\"recipients\">" + l.Rows.Count + "</span></p><p>Merge fields: " + H(string.Join(", ", l.MergeFields.Values)) + "</p>") +
                    "<dl>" + string.Concat(q.Query.Where(k => k.Key.StartsWith("mail_merge_campaign[")).Select(k => "<dt>" + H(k.Key.Substring(20).TrimEnd(']')) + "</dt><dd>" + H(k.Value[0]) + "</dd>")) + "</dl>");
            }
            if (p == "dashboard/add-email/new" || p == "dashboard/add-email") return AddEmailPage(q);
            if (p == "welcome") return HtmlPage("Welcome to PrivoRia", "<p>Track your e-mails, file them to Salesforce and send mail merges from Outlook.</p>");
            return null;
        }

        // The sidebar's Salesforce view of an item (mode read/compose/appointment): each address of
        // email[] with the stored Contact and Lead records of that e-mail address.
        Reply ContactsLeadsPage(Req q)
        {
            var mails = q.Query.TryGetValue("email[]", out var l) ? l : new List<string>();
            var shown = mails.Select(m => People(m).ToList()).ToList();
            return HtmlPage("Contacts and leads", "<p id=\"mode\">" + H(q.Q("mode")) + "</p><ul>" +
                string.Concat(mails.Select((m, i) => "<li><span class=\"email\">" + H(m) + "</span>" +
                    string.Concat(shown[i].Select(x => " <span class=\"" + ((string)x["attributes"]["type"]).ToLowerInvariant() + "\">" + H(x["Name"] ?? x["Id"]) + "</span>")) + "</li>")) + "</ul>" +
                "<input type=\"hidden\" id=\"quick_add_sobjects\" value=\"" + H(string.Join(",", shown.SelectMany(x => x).Select(x => (string)x["Id"]))) + "\">" +
                "<button id=\"salesforce-quick-add\">Quick add</button> <button id=\"salesforce-add-email\">Add email</button>");
        }

        /// <summary>The stored Contact and Lead records of an e-mail address.</summary>
        IEnumerable<JObject> People(string email) => new[] { "Contact", "Lead" }.SelectMany(SfRecords)
            .Where(x => string.Equals((string)x["Email"], email, StringComparison.OrdinalIgnoreCase));

        /// <summary>A list of links to the same page with ?template_id= (and the email it was opened for).</summary>
        string TemplateLinks(string path, string email, IEnumerable<(string Id, string Name)> templates) =>
            "<ul>" + string.Concat(templates.Select(t => "<li><a href=\"" + H(BaseUrl + path + "?template_id=" + Uri.EscapeDataString(t.Id) +
                (email == null ? "" : "&email=" + Uri.EscapeDataString(email))) + "\">" + H(t.Name) + "</a></li>")) + "</ul>";

        // The sidebar's Salesforce templates (EmailTemplate records): ?email= lists them; ?template_id=
        // shows one for the insert button, and opened for an address it also hands the template, for
        // that address's Contact or Lead, to the add-in in email-content.
        Reply SalesforceTemplatesPage(Req q)
        {
            var email = q.Q("email");
            var templates = SfRecords("EmailTemplate");
            if (q.Q("template_id") == null)
                return HtmlPage("Salesforce templates", TemplateLinks("salesforce/templates", email, templates.Select(x => ((string)x["Id"], (string)x["Name"]))));
            var t = templates.FirstOrDefault(x => (string)x["Id"] == q.Q("template_id"));
            if (t == null) return Text(404, "Template not found", "text/plain");
            bool html = !string.IsNullOrEmpty((string)t["HtmlValue"]);
            string body = html ? (string)t["HtmlValue"] : (string)t["Body"];
            return HtmlPage((string)t["Name"],
                "<div id=\"email-template-body\" data-id=\"" + H(t["Id"]) + "\" email-template-subject=\"" + H(t["Subject"]) + "\">" + H(body) + "</div>" +
                "<button id=\"insert-salesforce-template\">Insert</button>" +
                "<div id=\"email-content\" data-person-id=\"" + H(email == null ? null : People(email).FirstOrDefault()?["Id"]) + "\" data-email-format-type=\"" + (html ? "html" : "text") +
                "\" data-template-name=\"" + H(t["Name"]) + "\" data-email-subject=\"" + H(t["Subject"]) + "\">" + (email == null ? "" : H(body)) + "</div>");
        }

        // The sidebar's e-mail templates (the stored templates): ?email= lists them; ?template_id= shows
        // one with its subject for the insert button.
        Reply EmailTemplatesPage(Req q)
        {
            if (q.Q("template_id") == null)
                return HtmlPage("Email templates", TemplateLinks("templates/sidebar", q.Q("email"), Templates.OrderByDescending(x => x.UpdatedAt).Select(x => (x.Id.ToString(), x.Name))));
            var t = Templates.FirstOrDefault(x => x.Id.ToString() == q.Q("template_id"));
            if (t == null) return Text(404, "Template not found", "text/plain");
            return HtmlPage(t.Name, "<span id=\"email-template-subject\" title=\"" + H(t.Subject) + "\">" + H(t.Subject) + "</span>" +
                "<div id=\"email-template-body\" data-id=\"" + t.Id + "\">" + H(t.Html) + "</div><button id=\"insert-email-template\">Insert</button>");
        }

        // GET without email: the form. GET/POST with email: session cookie, then outlook_login_complete.
        Reply SignInPage(Req q)
        {
            var email = q.Q("email");
            if (q.Method == "POST" && email == null) { var f = Form(q.Text); email = f.TryGetValue("email", out var l) ? l[0] : null; }
            if (string.IsNullOrWhiteSpace(email) || !email.Contains("@"))
                return HtmlPage("Sign in", "<form method=\"post\" action=\"" + BaseUrl + "auth/index\"><input type=\"email\" name=\"email\"><button type=\"submit\">Sign in</button></form>");
            var cookie = SignIn(email.Trim());
            var r = new Reply { Status = 302, Location = BaseUrl + "outlook_login_complete?account_status=" + (GetUser(email.Trim()).Paid ? "active" : "inactive"), ContentType = "text/plain" };
            r.Cookies.Add(cookie + "; path=/");
            return r;
        }

        // The embedded "add email to Salesforce" form (AddToSalesforceHelper): GET shows it, POST stores
        // the record and shows the hidden fields and flash message the add-in reads.
        Reply AddEmailPage(Req q)
        {
            string hidden(string n, string v) => "<input type=\"hidden\" id=\"" + H(n) + "\" name=\"" + H(n) + "\" value=\"" + H(v) + "\">";
            if (q.Method == "POST")
            {
                var f = Form(q.Text);
                string V(string k) => f.TryGetValue(k, out var l) ? l[0] : "";
                var r = StoreAddToSfPage(q, V("subject"), f.TryGetValue("from_address[]", out var fr) ? fr[0] : V("from_address"), V("to"), V("body"));
                return HtmlPage("Add email", "<div class=\"flash_alert\">Email successfully added to SalesForce!</div>" +
                    hidden("force_redirect_to_save_and_send_complete", "true") + hidden("who_id", V("who_id")) + hidden("task_ids", string.Join(",", r.TaskIds)) +
                    hidden("selected_attachments", string.Join(",", f.Keys.Where(k => k.StartsWith("available_attachments[")).Select(k => k.Substring(22).TrimEnd(']')))));
            }
            var fields = string.Concat(q.Query.Select(k => k.Key.StartsWith("available_attachments[") ? "<label><input type=\"checkbox\" name=\"" + H(k.Key) +
                "\" value=\"" + H(k.Value[0]) + "\" checked>" + H(k.Value[0]) + "</label>" : hidden(k.Key, k.Value[0])));
            return HtmlPage("Add email", "<form method=\"post\" action=\"" + BaseUrl + "dashboard/add-email\">" + fields + "<p>Subject: " + H(q.Q("subject")) +
                "</p><textarea name=\"body\" id=\"email_body\"></textarea><div id=\"upload_progress\"></div><input type=\"text\" name=\"to\"><button type=\"submit\">Add</button></form>");
        }

        AddToSfRecord StoreAddToSfPage(Req q, string subject, string from, string to, string body)
        {
            var r = new AddToSfRecord { Api = "page", Owner = q.User?.Email, Subject = subject, From = from, Body = body, To = to.Split(',').Select(x => x.Trim()).Where(x => x.Length > 0).ToList() };
            StoreAddToSf(r);
            return r;
        }
    }
}
