/*
 * Drives meetings end to end between mailboxes that share one domain. The organizer builds an
 * appointment with the Meeting helper and sends it with Save and the "Send" option. Each attendee
 * then connects to their own mailbox, finds a copy, and answers by setting meetingresponse and
 * calling Save with "ApptResponse"; the organizer can later cancel. Save returns the item's id,
 * "0" after a decline or cancellation, or "!!ERROR!!" with the reason left for GetLastError.
 */
using System;
using LandaLio;
using Microsoft.Exchange.WebServices.Data;
using Xunit;

namespace LandaLioTests
{
    public class CalendarTests
    {
        /// <summary>
        /// One domain per instance keeps the organizer and every attendee on the same server, so
        /// invitations and answers reach each other.
        /// </summary>
        private readonly string domain = Exchange.NewDomain();
        private readonly ExchangeService alice;
        private readonly CalendarHandler calendar = new CalendarHandler();

        public CalendarTests()
        {
            alice = Exchange.Connect("alice@" + domain);
            calendar.ExchService = alice;
        }

        /// <summary>
        /// Builds an unsaved one-hour appointment; attendees are a semicolon-separated list, and an
        /// empty string adds none.
        /// </summary>
        private Appointment Meeting(string subject, string attendees)
        {
            Appointment evt = new Appointment(alice);
            calendar.SetField(evt, "subject", subject);
            calendar.SetField(evt, "location", "Room 4");
            calendar.SetField(evt, "start", "2027-03-04 10:00");
            calendar.SetField(evt, "end", "2027-03-04 11:00");
            calendar.SetField(evt, "requiredattendees", attendees);
            return evt;
        }

        // The attendee's copy of the meeting, with a handler of the attendee's own.
        private Appointment CopyOf(string attendee, string subject, out CalendarHandler handler)
        {
            // Exchange.Connect also replaces the process-wide user data with the attendee's.
            ExchangeService service = Exchange.Connect(attendee + "@" + domain);
            handler = new CalendarHandler { ExchService = service };
            // FindOne uses Single, so it throws unless exactly one item has that subject; the
            // tests use this to assert that an item arrived or is gone.
            return Exchange.FindOne<Appointment>(service, WellKnownFolderName.Calendar, subject);
        }

        [Fact]
        public void SaveWithoutAttendeesSendsNoInvitations()
        {
            // Saved with an empty option and no attendees, the item stays NonMeeting and nothing
            // with its subject appears in the organizer's Inbox.
            Appointment saved = Appointment.Bind(alice, new ItemId(calendar.Save(Meeting("Dentist", ""), "")));

            Assert.Equal("Dentist", calendar.GetField(saved, "subject"));
            Assert.Equal("Room 4", calendar.GetField(saved, "location"));
            Assert.Equal("NonMeeting", calendar.GetField(saved, "meetingstatus"));
            Assert.Empty(alice.FindItems(WellKnownFolderName.Inbox, new SearchFilter.IsEqualTo(ItemSchema.Subject, "Dentist"), new ItemView(1)).Items);
        }

        [Fact]
        public void InvitationIsAnsweredThenCancelled()
        {
            Appointment evt = Meeting("Planning", "bob@" + domain + ";carol@" + domain);
            string id = calendar.Save(evt, "Send");
            // Sending to attendees turns the status into "Meeting".
            Assert.Equal("Meeting", calendar.GetField(Appointment.Bind(alice, new ItemId(id)), "meetingstatus"));
            Exchange.FindOne<MeetingRequest>(Exchange.Connect("bob@" + domain), WellKnownFolderName.Inbox, "Planning");

            Appointment bobs = CopyOf("bob", "Planning", out CalendarHandler bob);
            // The attendee's copy reads "Received" until it is answered.
            Assert.Equal("Received", bob.GetField(bobs, "meetingstatus"));
            Assert.True(bob.SetField(bobs, "meetingresponse", "Accepted"));
            Assert.Equal(bobs.Id.UniqueId, bob.Save(bobs, "ApptResponse"));
            // Rebinding through a new connection reads the stored answer: an accepted copy reads
            // "3", while the tentative test below reads "2".
            Assert.Equal("3", bob.GetField(Appointment.Bind(Exchange.Connect("bob@" + domain), bobs.Id), "meetingresponse"));
            // The organizer gets the answer as a response whose subject is the answer, a colon and
            // the meeting subject.
            Exchange.FindOne<MeetingResponse>(alice, WellKnownFolderName.Inbox, "Accepted: Planning");

            Appointment carols = CopyOf("carol", "Planning", out CalendarHandler carol);
            carol.SetField(carols, "meetingresponse", "Declined");
            // A declined copy gives "0" instead of an id.
            Assert.Equal("0", carol.Save(carols, "ApptResponse"));
            Exchange.FindOne<MeetingResponse>(alice, WellKnownFolderName.Inbox, "Declined: Planning");

            // Cancelling reuses the organizer's in-memory appointment. After Save with "Send"
            // returns "0", the organizer's calendar no longer holds it and the attendee's copy
            // reads "Canceled".
            calendar.SetField(evt, "meetingstatus", "Canceled");
            Assert.Equal("0", calendar.Save(evt, "Send"));
            Assert.ThrowsAny<Exception>(() => Exchange.FindOne<Appointment>(alice, WellKnownFolderName.Calendar, "Planning"));
            // The handler from this lookup is discarded; the earlier attendee handler reads the
            // fresh copy.
            Assert.Equal("Canceled", bob.GetField(CopyOf("bob", "Planning", out _), "meetingstatus"));

            // A new send after the cancellation still returns the id of the organizer's calendar
            // item.
            string retro = calendar.Save(Meeting("Retro", "bob@" + domain), "Send");
            Assert.Equal(Exchange.FindOne<Appointment>(alice, WellKnownFolderName.Calendar, "Retro").Id.UniqueId, retro);
        }

        [Fact]
        public void TentativeAnswerKeepsTheCopy()
        {
            calendar.Save(Meeting("Lunch", "bob@" + domain), "Send");
            Appointment bobs = CopyOf("bob", "Lunch", out CalendarHandler bob);
            bob.SetField(bobs, "meetingresponse", "Tentative");

            Assert.Equal(bobs.Id.UniqueId, bob.Save(bobs, "ApptResponse"));
            Assert.Equal("2", bob.GetField(bobs, "meetingresponse"));
            Exchange.FindOne<MeetingResponse>(alice, WellKnownFolderName.Inbox, "Tentative: Lunch");
        }

        [Fact]
        public void SaveReportsAMissingAnswerAndAnUnknownOption()
        {
            calendar.Save(Meeting("Review", "bob@" + domain), "Send");
            Appointment bobs = CopyOf("bob", "Review", out CalendarHandler bob);

            // With no meetingresponse set, ApptResponse fails with -1201; an option Save does not
            // know fails with -4.
            Assert.Equal("!!ERROR!!", bob.Save(bobs, "ApptResponse"));
            Assert.Equal(Exchange.Error("No meeting response type has been specified.", -1201, "Save"), bob.GetLastError());
            Assert.Equal("!!ERROR!!", bob.Save(bobs, "Publish"));
            Assert.Equal(Exchange.Error("Invalid parameter specified for the Save command", -4, "Save"), bob.GetLastError());
        }

        [Fact]
        public void SavingASavedAppointmentUpdatesIt()
        {
            Appointment evt = Meeting("Standup", "");
            string id = calendar.Save(evt, "");
            calendar.SetField(evt, "location", "Room 5");

            // A second Save of an already saved item returns the same id and writes the change to
            // the server.
            Assert.Equal(id, calendar.Save(evt, ""));
            Assert.Equal("Room 5", calendar.GetField(Appointment.Bind(alice, new ItemId(id)), "location"));
        }

        [Fact]
        public void DeleteByIdRemovesTheAppointment()
        {
            string id = calendar.Save(Meeting("Gym", ""), "");

            // DeleteByID returns true once, then false for an id that no longer binds.
            Assert.True(calendar.DeleteByID(id, DeleteMode.HardDelete));
            Assert.ThrowsAny<Exception>(() => Appointment.Bind(alice, new ItemId(id)));
            Assert.False(calendar.DeleteByID(id, DeleteMode.HardDelete));
        }
    }
}
