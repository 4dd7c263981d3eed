/*
 * Checks TorneLin's Salesforce web service calls against the backend replacement: reading the
 * user's info for a session cookie, and creating, editing and deleting an appointment as a
 * Salesforce event. Each test signs a user in on the backend, calls the static SFWebService
 * methods with the returned cookie, and compares the result with what the backend holds.
 */
using System;
using Backend;
using TorneLin;
using Xunit;

namespace PrivoRia.Tests
{
    /// <summary>
    /// TorneLin's own Salesforce calls against the backend replacement (stubs/Backend), started
    /// in-process on the staging address the settings point at (127.0.0.1:5080).
    /// </summary>
    public class BackendTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test starts its own backend here and
        /// Dispose stops it.
        /// </summary>
        readonly BackendServer server = TestEnvironment.StartBackend();

        public void Dispose()
        {
            server.Stop();
        }

        [Fact]
        public void GetUserInfoAnswersForTheSignedInSessionOnly()
        {
            string cookie = server.SignIn("ann@corp.example");
            User user = server.GetUser("ann@corp.example");

            SFUserInfo info = SFWebService.GetUserInfo(cookie, true);

            Assert.NotNull(info);
            Assert.Equal(user.SfUserId, info.user_id);
            Assert.Equal(user.SfOrgId, info.org_id);
            Assert.Equal(user.SfBccEmail, info.salesforce_bcc_email);
            // An empty cookie and a session the backend never issued both give null, not another
            // user's info.
            Assert.Null(SFWebService.GetUserInfo("", true));
            Assert.Null(SFWebService.GetUserInfo("_privoria_session=unknown", true));
        }

        [Fact]
        public void AppointmentCreateEditDeleteIsStoredUpdatedAndRemoved()
        {
            string cookie = server.SignIn("bob@corp.example");
            var appt = new CMAppointment
            {
                EntryId = "00000000AB12CD34",
                Event = new CMAppointment.Event2
                {
                    Subject = "Kickoff", Location = "Room 1", Description = "Agenda",
                    StartDateTime = "2024-05-01 10:00:00 UTC+1", EndDateTime = "2024-05-01 11:00:00 UTC+1", Type = "Meeting",
                },
            };

            Assert.True(SFWebService.SynchAppointmentWithSalesforce(SFWebService.AppointmentSyncActionTypes.Create, appt, cookie));
            SfEvent stored = Assert.Single(server.Events);
            Assert.Equal("00000000AB12CD34", stored.EntryId);
            Assert.Equal("bob@corp.example", stored.Owner);
            Assert.Equal("Kickoff", (string)stored.Event["subject"]);
            Assert.Equal("Room 1", (string)stored.Event["location"]);

            appt.Event.Subject = "Kickoff (moved)";
            appt.Event.Location = "Room 2";
            Assert.True(SFWebService.SynchAppointmentWithSalesforce(SFWebService.AppointmentSyncActionTypes.Edit, appt, cookie));
            stored = Assert.Single(server.Events);
            // Editing updates the one stored event in place and raises its revision to 2.
            Assert.Equal(2, stored.Revision);
            Assert.Equal("Kickoff (moved)", (string)stored.Event["subject"]);
            Assert.Equal("Room 2", (string)stored.Event["location"]);

            Assert.True(SFWebService.SynchAppointmentWithSalesforce(SFWebService.AppointmentSyncActionTypes.Delete, appt, cookie));
            Assert.Empty(server.Events);
            // Delete removes the event and also clears the appointment's EntryId.
            Assert.Equal("", appt.EntryId);
        }
    }
}
