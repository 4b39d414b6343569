/*
 * Runs one session through the LandaLio handlers. It loads account data and connects, then builds
 * a mail, a meeting, a task and a note, filling each by string field name with a handler's
 * SetField and storing it with Save. Each handler gets its ExchangeService through ExchService
 * first. Most saved ids are turned back into ItemIds and bound, so most printed values come from
 * stored items. A second, impersonating connection finds the meeting in the invitee's mailbox and
 * answers it.
 */
using System;
using LandaLio;
using LandaLio.Authentication;
using Microsoft.Exchange.WebServices.Data;

namespace Example
{
    // One short run of LandaLio against the stand-in Exchange in stubs/: mail, a meeting, a task and a sticky note.
    public static class Program
    {
        public static void Main()
        {
            // The account is kept inside UserData, since GetUserData takes no argument, so it must
            // be loaded before either connect call reads it.
            UserData.LoadUserData("alice@contoso.example", "alice", "secret", "CONTOSO");
            ExchangeService service = Authentication.ConnectToService(UserData.GetUserData(), null);
            Console.WriteLine("Connected to " + service.Url);

            MailHandler mail = new MailHandler();
            mail.ExchService = service;
            EmailMessage msg = new EmailMessage(service);
            mail.SetField(msg, "to", "bob@contoso.example");
            mail.SetField(msg, "subject", "Quarterly report");
            mail.SetField(msg, "body", "The figures are in.");
            // A fresh Guid makes the tag differ on every run.
            mail.SetField(msg, "sentmessagetag", "SentMessage:" + Guid.NewGuid());
            // Save returns the stored item's id as a string; binding it again means GetField below
            // reads the saved message, not the draft.
            string sentId = mail.Save(msg, "");
            EmailMessage sent = EmailMessage.Bind(service, new ItemId(sentId));
            Console.WriteLine("Sent " + sentId + ": to " + mail.GetField(sent, "to") + ", subject " + mail.GetField(sent, "subject"));

            CalendarHandler calendar = new CalendarHandler();
            calendar.ExchService = service;
            Appointment evt = new Appointment(service);
            calendar.SetField(evt, "subject", "Planning");
            calendar.SetField(evt, "start", "2027-03-04 10:00");
            calendar.SetField(evt, "end", "2027-03-04 11:00");
            calendar.SetField(evt, "requiredattendees", "bob@contoso.example");
            Console.WriteLine("Invited: " + calendar.Save(evt, "Send"));

            // This uses the same account data but impersonates the invitee, so the searches below
            // run in that mailbox.
            ExchangeService bob = Authentication.ConnectToServiceWithImpersonation(UserData.GetUserData(), "bob@contoso.example", null);
            SearchFilter planning = new SearchFilter.IsEqualTo(ItemSchema.Subject, "Planning");
            // ItemView(1) keeps one match. Items[0] throws when nothing matched, and the cast
            // throws if the first match is not a meeting request.
            MeetingRequest request = (MeetingRequest)bob.FindItems(WellKnownFolderName.Inbox, planning, new ItemView(1)).Items[0];
            Console.WriteLine("Bob's request: " + mail.GetField(request, "subject") + " from " + mail.GetField(request, "from"));
            // A separate handler bound to the impersonated service, so the answer is saved through
            // the invitee's connection.
            CalendarHandler bobCalendar = new CalendarHandler();
            bobCalendar.ExchService = bob;
            Appointment copy = (Appointment)bob.FindItems(WellKnownFolderName.Calendar, planning, new ItemView(1)).Items[0];
            bobCalendar.SetField(copy, "meetingresponse", "Accepted");
            bobCalendar.Save(copy, "ApptResponse");
            Console.WriteLine("Bob's answer: " + bobCalendar.GetField(copy, "meetingresponse") + " (3 is accepted)");

            TaskHandler tasks = new TaskHandler();
            tasks.ExchService = service;
            Task task = new Task(service);
            tasks.SetField(task, "subject", "File taxes");
            tasks.SetField(task, "status", "in progress");
            tasks.SetField(task, "% complete", "40");
            Task savedTask = Task.Bind(service, new ItemId(tasks.Save(task, "")));
            Console.WriteLine("Task: " + tasks.GetField(savedTask, "subject") + ", " + tasks.GetField(savedTask, "status") + ", " + tasks.GetField(savedTask, "% complete") + "%");

            NotesHandler notes = new NotesHandler();
            notes.ExchService = service;
            EmailMessage note = new EmailMessage(service);
            notes.SetDefaultNoteProperties(note);
            notes.SetField(note, "subject", "Call Bob");
            notes.SetField(note, "color", "yellow");
            // Only the note uses the Save overload that names a target folder, here Notes.
            EmailMessage savedNote = EmailMessage.Bind(service, new ItemId(notes.Save(note, "", new FolderId(WellKnownFolderName.Notes))));
            // Extended properties are loaded onto the bound note before colour, width and height
            // are read.
            notes.LoadExtendedProps(savedNote);
            Console.WriteLine("Note: " + notes.GetField(savedNote, "subject") + ", colour " + notes.GetField(savedNote, "color") + ", " + notes.GetField(savedNote, "width") + "x" + notes.GetField(savedNote, "height"));
        }
    }
}
