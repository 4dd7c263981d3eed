// Stands in for the product backend's JSON API, the tracking URLs put into mail and the update
// files (Outlook/ADXVersion.xml, Outlook/PrivoRia.exe).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Backend
{
    public partial class BackendServer
    {
        Reply Route(Req q)
        {
            var p = q.Path;
            var seg = p.Split('/');
            string M = q.Method;
            switch (p)
            {
                case "api/v1/salesforce/get_userinfo": return GetSfUserInfo(q);
                case "api/v1/salesforce/add_to_sf" when M == "POST": return AddToSfV1(q);
                case "api/v2/salesforce/events" when M == "POST": return PutEvent(q, null);
                case "api/v2/salesforce/add_to_sf" when M == "POST": return AddToSfV2(q);
                case "api/v2/salesforce/attachment" when M == "POST": return Attachment(q);
                case "api/v1/mail_merge_campaigns/bulk_generate_trackers" when M == "POST": return BulkTrackers(q);
                case "api/v1/mail_merge_campaigns/mail_merge_campaign_send_status" when M == "POST": return SendStatusOf(q);
                case "api/v1/mail_merge_campaigns/mail_merge_recipient_list" when M == "POST": return UploadList(q);
                case "api/v1/mail_merge_campaigns" when M == "POST": return SaveCampaign(q, null);
                case "api/v1/user/info": return UserInfo(q);
                case "api/v1/templates.json": return TemplatesJson(q);
                case "api/v1/templates/obtain_bee_template": return BeeTemplate(q);
                case "api/v1/email": return NewEmailSession(q);
                case "users/sign_out": return SignOut(q);
                case "api/v1/tracker": case "api/v1/read": case "ratings": return Track(q);
                case "Outlook/ADXVersion.xml": return VersionDocument();
                case "Outlook/PrivoRia.exe":
                    lock (gate) return installer == null ? Text(404, "No installer held", "text/plain")
                        : new Reply { ContentType = "application/octet-stream", Body = installer };
            }
            if (seg.Length == 5 && p.StartsWith("api/v2/salesforce/events/"))
                return M == "PUT" ? PutEvent(q, seg[4]) : M == "DELETE" ? DeleteEvent(q, seg[4]) : Fail(405, "Method not allowed");
            if (seg.Length == 4 && p.StartsWith("api/v1/mail_merge_campaigns/") && M == "PUT") return SaveCampaign(q, seg[3]);
            if (seg.Length == 4 && p.StartsWith("api/v1/email/") && M == "PUT") return PutEmail(q, seg[3]);
            if (p.StartsWith("api/v1/salesforce/") && M == "GET" && q.Q("table") != null) return SfTable(q);
            return Page(q) ?? Text(404, "Not found: " + p, "text/plain");
        }

        // JSON array with the signed-in user's Salesforce info; [] without a session.
        Reply GetSfUserInfo(Req q)
        {
            if (q.User == null) return Json(new object[0]);
            var u = q.User;
            return Json(new[] { new { user_id = u.SfUserId, org_id = u.SfOrgId, salesforce_bcc_email = q.Q("include_sf_bcc_email") == "0" ? "" : u.SfBccEmail } });
        }

        // The union of the three readers of user/info; status failure without a session.
        Reply UserInfo(Req q)
        {
            var u = q.User;
            if (u == null) return Json(new { status = "failure", message = "Not signed in" });
            return Json(new
            {
                status = "success",
                data = new
                {
                    email = u.Email,
                    custom_url = u.CustomUrl,
                    is_internal_communication = u.InternalCommunication,
                    aggregate_send_only = u.AggregateSendOnly,
                    account_type = u.Paid ? "paid" : "unpaid",
                    templates = TemplateList(Templates),
                }
            });
        }

        static object TemplateList(IEnumerable<Template> ts) =>
            ts.OrderByDescending(t => t.UpdatedAt).Select(t => new { id = t.Id, name = t.Name, updated_at = t.UpdatedAt.ToString("yyyy-MM-ddTHH:mm:ssZ"), username = t.Owner }).ToList();

        // Store or update the appointment by entry id. PUT stores an event the server hasn't seen
        // too: the add-in sends the first sync of an item flagged in its window as an update.
        Reply PutEvent(Req q, string id)
        {
            var o = JObject.Parse(q.Text);
            id = id ?? (string)o["entry_id"];
            if (string.IsNullOrEmpty(id)) return Fail(422, "entry_id missing");
            lock (gate)
            {
                var e = events.FirstOrDefault(x => x.EntryId == id);
                if (e == null)
                    events.Add(e = new SfEvent { EntryId = id, Created = DateTime.UtcNow });
                e.Sobjects = (string)o["sobjects"];
                e.Event = o["event"] as JObject;
                e.Owner = q.User?.Email ?? e.Owner;
                e.Updated = DateTime.UtcNow;
                e.Revision++;
                return Json(new { status = "success", entry_id = id, revision = e.Revision });
            }
        }

        // E5
        Reply DeleteEvent(Req q, string id)
        {
            lock (gate)
                return events.RemoveAll(x => x.EntryId == id) > 0 ? Json(new { status = "success", entry_id = id }) : Fail(404, "Event not found");
        }

        // Creates one Salesforce task per To/Cc address (at least one) and stores the record.
        Reply StoreAddToSf(AddToSfRecord r)
        {
            lock (gate)
            {
                int n = Math.Max(1, r.To.Count + r.Cc.Count);
                for (int i = 0; i < n; i++) r.TaskIds.Add("00T" + (nextTask++).ToString("D15"));
                addToSf.Add(r);
            }
            return Json(new { status = "success", task_ids_str = string.Join(",", r.TaskIds) });
        }

        // JSON {from[], to[], cc[], subject (url-encoded), email_message (url-encoded)}
        Reply AddToSfV1(Req q)
        {
            var o = JObject.Parse(q.Text);
            List<string> L(string k) => o[k]?.Select(x => (string)x).Where(x => !string.IsNullOrEmpty(x)).ToList() ?? new List<string>();
            return StoreAddToSf(new AddToSfRecord
            {
                Api = "v1", Owner = q.User?.Email, From = L("from").FirstOrDefault(), To = L("to"), Cc = L("cc"),
                Subject = WebUtility.UrlDecode((string)o["subject"] ?? ""), Body = WebUtility.UrlDecode((string)o["email_message"] ?? ""),
            });
        }

        // ASCII form; sobjects and email_id are sent raw.
        Reply AddToSfV2(Req q)
        {
            var f = Form(Encoding.ASCII.GetString(q.Body), "sobjects", "email_id");
            string V(string k) => f.TryGetValue(k, out var l) ? l[0] : "";
            List<string> A(string k) => V(k).Split(',').Select(x => x.Trim()).Where(x => x.Length > 0).ToList();
            return StoreAddToSf(new AddToSfRecord
            {
                Api = "v2", Owner = q.User?.Email, Sobjects = V("sobjects"), EmailId = V("email_id"), Subject = V("subject"),
                From = V("from_address"), To = A("to_address"), Cc = A("cc_address"), Body = V("body"),
            });
        }

        // Multipart task_ids, quick_add_attachment, file "upload"; the task ids must be known.
        Reply Attachment(Req q)
        {
            var parts = Multipart(q);
            var ids = parts.FirstOrDefault(x => x.Name == "task_ids")?.Text ?? "";
            var file = parts.FirstOrDefault(x => x.Name == "upload");
            if (file == null) return Fail(422, "No file");
            lock (gate)
            {
                var known = addToSf.SelectMany(r => r.TaskIds).ToList();
                var missing = ids.Split(',').Select(x => x.Trim()).Where(x => !known.Contains(x)).ToList();
                if (missing.Count > 0) return Fail(404, "Unknown task: " + string.Join(",", missing));
                attachments.Add(new AttachmentRecord
                {
                    TaskIds = ids, QuickAdd = parts.FirstOrDefault(x => x.Name == "quick_add_attachment")?.Text,
                    FileName = file.FileName, Content = file.Data, Owner = q.User?.Email,
                });
            }
            return Json(new { status = "success" });
        }

        // One session id per recipient and one tracker per sent link, in the order sent.
        Reply BulkTrackers(Req q)
        {
            var f = Form(Encoding.ASCII.GetString(q.Body), "[id]");
            string V(string k) => f.TryGetValue("mail_merge_campaign[" + k + "]", out var l) ? l[0] : "";
            List<string> L(string k) => f.TryGetValue("mail_merge_campaign[" + k + "][]", out var l) ? l.ToList() : new List<string>();
            var r = new TrackerRequest
            {
                CampaignId = V("id"), Subject = V("subject"), Owner = q.User?.Email, SentFrom = V("sent_from"), ListNames = V("list_names"),
                EmailTemplate = V("email_template"), Aggregate = V("aggregate") == "true", To = L("to_addresses").Where(x => x.Length > 0).ToList(),
                Bcc = L("bcc_addresses"), Links = L("links"), SocialReactions = L("social_reactions"), EventsManagement = L("events_management"),
            };
            int.TryParse(V("mail_merge_email_count"), out r.EmailCount);
            var data = new JObject();
            int recipients;
            lock (gate)
            {
                var same = r.CampaignId.Length > 0 ? trackerRequests.FirstOrDefault(x => x.CampaignId == r.CampaignId && x.Owner == r.Owner) : null;
                r.Uuid = same?.Uuid ?? Guid.NewGuid().ToString();
                foreach (var to in r.To)
                {
                    if (data[to] != null) continue;
                    var session = Guid.NewGuid().ToString();
                    r.SessionByRecipient[to] = session;
                    var links = new JArray();
                    foreach (var link in r.Links)
                    {
                        var t = new Tracker { Token = Guid.NewGuid().ToString("N").Substring(0, 16), Session = session, Recipient = to, Destination = link, CampaignUuid = r.Uuid };
                        trackers[t.Token] = t;
                        links.Add(new JObject { ["destination_url"] = link, ["tracker_url"] = t.Token });
                    }
                    data[to] = new JObject { ["session_id"] = session, ["links"] = links };
                }
                trackerRequests.Add(r);
                recipients = trackerRequests.Where(x => x.Uuid == r.Uuid).Sum(x => x.SessionByRecipient.Count);
            }
            var readTime = q.User?.ReadTimeEnabled ?? false;
            return Json(new JObject
            {
                ["status"] = "success", ["data"] = data,
                ["social_reactions"] = new JArray(r.SocialReactions), ["events_management"] = new JArray(r.EventsManagement),
                ["campaign_stat"] = new JObject { ["uuid"] = r.Uuid, ["recipients"] = recipients, ["readtime_enable"] = readTime },
            });
        }

        // E9
        Reply SendStatusOf(Req q)
        {
            var f = Form(Encoding.ASCII.GetString(q.Body), "[id]");
            string V(string k) => f.TryGetValue("mail_merge_campaign[" + k + "]", out var l) ? l[0] : "";
            lock (gate)
                statuses.Add(new SendStatus { Status = V("status"), CampaignId = V("id"), Subject = V("subject"), ErrorMessage = V("error_message"), Owner = q.User?.Email, Time = DateTime.UtcNow });
            return Json(new { status = "success" });
        }

        // filter_by me | not_by_me | "" and a case-insensitive name search.
        Reply TemplatesJson(Req q)
        {
            var filter = q.Q("filter_by") ?? "";
            var query = q.Q("query") ?? "";
            var me = q.User?.Email;
            var ts = Templates.Where(t =>
                (filter == "me" ? me != null && string.Equals(t.Owner, me, StringComparison.OrdinalIgnoreCase)
                 : filter == "not_by_me" ? !string.Equals(t.Owner, me, StringComparison.OrdinalIgnoreCase) : true)
                && (t.Name ?? "").IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0);
            return Json(new { status = "success", templates = TemplateList(ts) });
        }

        // The template's HTML as-is, found by its id.
        Reply BeeTemplate(Req q)
        {
            int.TryParse(q.Q("templates[template_id]") ?? q.Q("templates[template_name]"), out var id);
            var t = Templates.FirstOrDefault(x => x.Id == id);
            return t == null ? Text(404, "Template not found", "text/plain") : Text(200, t.Html ?? "", "text/html; charset=utf-8");
        }

        // PUT api/v1/email/{session}?...: merges query and body (form or JSON) into the record.
        Reply PutEmail(Req q, string session)
        {
            var fields = q.Query.ToDictionary(k => k.Key, k => string.Join(",", k.Value));
            var body = q.Text.Trim();
            if (body.StartsWith("{"))
                foreach (var pr in JObject.Parse(body).Properties())
                    fields[pr.Name] = pr.Value is JArray a ? string.Join(",", a.Select(x => (string)x)) : (string)pr.Value;
            else if (body.Length > 0)
                foreach (var kv in Form(body)) fields[kv.Key] = string.Join(",", kv.Value);
            lock (gate)
            {
                var e = emails.FirstOrDefault(x => x.Session == session);
                if (e == null) emails.Add(e = new EmailRecord { Session = session, Created = DateTime.UtcNow });
                foreach (var kv in fields) e.Fields[kv.Key] = kv.Value;
                e.Owner = q.User?.Email ?? e.Owner;
                e.Updated = DateTime.UtcNow;
                e.PutCount++;
            }
            return Json(new { status = "success", message = "Successfully updated", session });
        }

        // A new e-mail session key for the signed-in user; the reply must start with {"session":
        Reply NewEmailSession(Req q)
        {
            if (q.User == null) return Fail(401, "Session rejected");
            var k = new EmailSessionKey { Session = Guid.NewGuid().ToString(), UserEmail = q.User.Email };
            lock (gate) sessionKeys.Add(k);
            return Json(new { session = k.Session, user_email = k.UserEmail });
        }

        // Salesforce-REST-style array of the records of ?table=<type>.
        Reply SfTable(Req q)
        {
            if (q.User == null) return Json(new object[0]);
            return Json(new JArray(SfRecords(q.Q("table"))));
        }

        // Ends the session of the cookie sent.
        Reply SignOut(Req q)
        {
            if (q.Token != null) lock (gate) sessions.Remove(q.Token);
            var r = q.Method == "DELETE" ? Json(new { status = "success" }) : new Reply { Status = 302, Location = BaseUrl + "auth/index" };
            r.Cookies.Add(CookieName + "=; path=/; expires=Thu, 01 Jan 1970 00:00:00 GMT");
            return r;
        }

        // Multipart (fields mail_merge_recipient_list_id, provider; files recipients_csv, body_template).
        Reply UploadList(Req q)
        {
            var parts = Multipart(q);
            string F(string n) => parts.FirstOrDefault(x => x.Name == n)?.Text ?? "";
            var csv = parts.FirstOrDefault(x => x.Name == "recipients_csv" && x.FileName != null);
            var body = parts.FirstOrDefault(x => x.Name == "body_template" && x.FileName != null);
            RecipientList list;
            lock (gate)
            {
                var idText = F("mail_merge_recipient_list_id").Trim();
                if (idText.Length > 0)
                {
                    list = lists.FirstOrDefault(x => x.Id.ToString() == idText);
                    if (list == null) return Fail(404, "Recipient list " + idText + " not found");
                }
                else
                {
                    if (csv == null) return Json(new { status = "failure", message = "No recipients file" });
                    lists.Add(list = new RecipientList { Id = nextList++, Owner = q.User?.Email });
                }
                list.Provider = F("provider");
                if (csv != null)
                {
                    var rows = Csv(csv.Text);
                    if (rows.Count == 0) return Json(new { status = "failure", message = "The recipients file is empty" });
                    list.CsvFileName = csv.FileName;
                    list.Headers = rows[0];
                    list.Rows = rows.Skip(1).Where(r => r.Any(c => c.Length > 0)).ToList();
                    list.MergeFields = list.Headers.Where(h => h.Length > 0).GroupBy(FieldName).ToDictionary(g => g.Key, g => g.First());
                }
            }
            if (body != null)
            {
                var name = FileNameOf(body.FileName);
                int dot = name.LastIndexOf('.');
                list.BodyTemplateFileName = body.FileName;
                list.BodyTemplateId = AddTemplate(dot > 0 ? name.Substring(0, dot) : name, q.User?.Email, body.Text).Id;
            }
            return Json(new { status = "success", mail_merge_recipient_list = new { id = list.Id, merge_fields = list.MergeFields, recipients_count = list.Rows.Count } });
        }

        static string FieldName(string header) =>
            new string(header.ToLowerInvariant().Select(c => char.IsLetterOrDigit(c) ? c : '_').ToArray()).Trim('_');

        static List<List<string>> Csv(string text)
        {
            var rows = new List<List<string>>();
            var row = new List<string>();
            var cell = new StringBuilder();
            bool quoted = false;
            text = text.TrimStart('\uFEFF');
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (quoted)
                {
                    if (c == '"' && i + 1 < text.Length && text[i + 1] == '"') { cell.Append('"'); i++; }
                    else if (c == '"') quoted = false;
                    else cell.Append(c);
                }
                else if (c == '"') quoted = true;
                else if (c == ',') { row.Add(cell.ToString().Trim()); cell.Clear(); }
                else if (c == '\n' || c == '\r')
                {
                    if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n') i++;
                    row.Add(cell.ToString().Trim()); cell.Clear(); rows.Add(row); row = new List<string>();
                }
                else cell.Append(c);
            }
            if (cell.Length > 0 || row.Count > 0) { row.Add(cell.ToString().Trim()); rows.Add(row); }
            return rows;
        }

        // POST creates a campaign, PUT {id} updates one. Values of send_at, user_timezone, list_names are sent raw.
        Reply SaveCampaign(Req q, string id)
        {
            var f = Form(Encoding.ASCII.GetString(q.Body), "[draft_id]", "[change_key]", "[send_at]", "[user_timezone]", "[list_names]");
            lock (gate)
            {
                Campaign c;
                if (id == null) c = new Campaign { Id = (nextCampaign++).ToString(), Owner = q.User?.Email, Created = DateTime.UtcNow };
                else if ((c = campaigns.FirstOrDefault(x => x.Id == id)) == null) return Fail(404, "Campaign " + id + " not found");
                if (f.TryGetValue("mail_merge_recipient_list_id", out var li))
                {
                    var list = lists.FirstOrDefault(x => x.Id.ToString() == li[0].Trim());
                    if (list == null) return Json(new { status = "failure", message = "Recipient list " + li[0] + " not found" });
                    c.RecipientListId = list.Id;
                }
                else if (id == null) return Json(new { status = "failure", message = "mail_merge_recipient_list_id missing" });
                foreach (var kv in f)
                    if (kv.Key.StartsWith("mail_merge_campaign[")) c.Fields[kv.Key.Substring(20).TrimEnd(']')] = kv.Value[0];
                c.Updated = DateTime.UtcNow;
                if (id == null) campaigns.Add(c);
                return Json(new { status = "success", id = c.Id });
            }
        }

        static readonly byte[] Gif = Convert.FromBase64String("R0lGODlhAQABAIAAAAAAAP///yH5BAEAAAAALAAAAAABAAEAAAIBRAA7");

        // api/v1/tracker (open, link), api/v1/read (read time), ratings: record the hit.
        // cm_destination comes unencoded and last, so it is taken as the raw rest of the query.
        Reply Track(Req q)
        {
            var raw = q.RawQuery;
            int d = raw.IndexOf("cm_destination=");
            var query = d < 0 ? q.Query : Form(raw.Substring(0, d));
            string V(string k) => query.TryGetValue(k, out var l) ? l[0] : null;
            var h = new TrackerHit
            {
                Kind = q.Path == "ratings" ? "rating" : V("cm_type") ?? (q.Path.EndsWith("read") ? "read" : "open"),
                Session = V("cm_session"), UserEmail = V("cm_user_email"), Link = V("cm_link"), CampaignUuid = V("cs"), Checksum = V("i"),
                Destination = d < 0 ? null : raw.Substring(d + 15), Time = DateTime.UtcNow,
                Query = q.Query.ToDictionary(k => k.Key, k => k.Value[0]),
            };
            lock (gate)
            {
                if (h.Link != null && trackers.TryGetValue(h.Link, out var t)) h.Destination = h.Destination ?? t.Destination;
                hits.Add(h);
            }
            if (h.Kind == "link")
                return string.IsNullOrEmpty(h.Destination) ? Text(404, "Unknown link", "text/plain") : new Reply { Status = 302, Location = h.Destination, ContentType = "text/plain" };
            if (h.Kind == "rating") return Text(200, Html("Thank you", "<p>Your rating (" + WebUtility.HtmlEncode(V("value")) + ") was recorded.</p>"), "text/html; charset=utf-8");
            return new Reply { ContentType = "image/gif", Body = Gif };
        }

        // Update check: the version document, the latest version and its release notes as <title>/<bullet>
        // (the add-in downloads the installer from the fixed Outlook/PrivoRia.exe).
        Reply VersionDocument()
        {
            XElement doc;
            lock (gate)
                doc = new XElement("update",
                    new XElement("version", updateVersion),
                    new XElement("releasenotes", new XElement("title", "PrivoRia " + updateVersion), updateNotes.Select(n => new XElement("bullet", n))));
            return Text(200, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n" + doc, "text/xml; charset=utf-8");
        }
    }
}
