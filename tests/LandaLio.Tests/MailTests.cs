/*
 * MailHandler is driven through a live ExchangeService. The tests compose messages with SetField,
 * store them with Save, read them back with GetField, export them with SaveAsEml and remove them
 * with DeleteByID. Save's mode string picks the outcome: "DontSend" keeps a draft and an empty
 * string sends. In both cases the returned string is an item id that the tests bind or look up.
 * Other mailboxes in the same domain are opened with Exchange.Connect to check what recipients
 * got, and failures show up as a false return plus a formatted message from GetLastError.
 */
using System;
using System.IO;
using System.Linq;
using LandaLio;
using Microsoft.Exchange.WebServices.Data;
using Xunit;

namespace LandaLioTests
{
    public class MailTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own domain value and
        /// its own alice connection.
        /// </summary>
        private readonly string domain = Exchange.NewDomain();
        private readonly ExchangeService alice;
        private readonly MailHandler mail = new MailHandler();

        public MailTests()
        {
            alice = Exchange.Connect("alice@" + domain);
            // Every test uses this handler with alice's connection unless it builds another
            // handler of its own.
            mail.ExchService = alice;
        }

        /// <summary>
        /// Builds an unsaved message addressed to bob with carol on cc. The tag is derived from the
        /// subject, so Compose("Report") tags it "SentMessage:Report", which the resend test
        /// expects to see replaced.
        /// </summary>
        private EmailMessage Compose(string subject)
        {
            EmailMessage msg = new EmailMessage(alice);
            mail.SetField(msg, "to", "bob@" + domain);
            mail.SetField(msg, "cc", "carol@" + domain);
            mail.SetField(msg, "subject", subject);
            mail.SetField(msg, "body", "See attached.");
            mail.SetField(msg, "sentmessagetag", "SentMessage:" + subject);
            return msg;
        }

        [Fact]
        public void SaveKeepsADraftOrSendsTheMessage()
        {
            EmailMessage draft = EmailMessage.Bind(alice, new ItemId(mail.Save(Compose("Draft"), "DontSend")));
            Assert.Equal("Draft", mail.GetField(draft, "subject"));
            Assert.Equal("bob@" + domain, mail.GetField(draft, "to"));

            EmailMessage msg = Compose("Report");
            // Sending returns the id of the Sent Items copy, not the id the local message held,
            // and the local item itself can no longer be bound afterwards.
            string sentId = mail.Save(msg, "");

            Assert.NotEqual(msg.Id.UniqueId, sentId);
            Assert.ThrowsAny<Exception>(() => EmailMessage.Bind(alice, msg.Id));
            EmailMessage sent = Exchange.FindOne<EmailMessage>(alice, WellKnownFolderName.SentItems, "Report");
            Assert.Equal(sentId, sent.Id.UniqueId);
            Assert.Equal("alice@" + domain, mail.GetField(sent, "from"));
            // Dates come back as DateTime.ToString output, so the expected text depends on the
            // current culture.
            Assert.Equal(sent.DateTimeSent.ToString(), mail.GetField(sent, "sent"));
            foreach (string recipient in new[] { "bob@", "carol@" })
            {
                // Both the to recipient and the cc recipient must receive an unread copy carrying
                // the same fields.
                EmailMessage received = Exchange.FindOne<EmailMessage>(Exchange.Connect(recipient + domain), WellKnownFolderName.Inbox, "Report");
                Assert.False(received.IsRead);
                Assert.Equal("See attached.", mail.GetField(received, "body"));
                Assert.Equal("carol@" + domain, mail.GetField(received, "cc"));
                Assert.Equal("Report", mail.GetField(received, "conversation topic"));
                Assert.Contains("Subject: Report\r\n", mail.GetField(received, "header"));
                Assert.NotEqual("", mail.GetField(received, "received"));
                // The conversation index is expected as the uppercase hex that Convert.ToHexString
                // produces from the raw bytes.
                Assert.Equal(Convert.ToHexString(received.ConversationIndex), mail.GetField(received, "conversation index"));
            }
        }

        [Fact]
        public void SendingAMessageWithoutATagGivesItsIdInSentItems()
        {
            EmailMessage msg = new EmailMessage(alice);
            mail.SetField(msg, "to", "bob@" + domain);
            mail.SetField(msg, "subject", "Untagged");

            string sentId = mail.Save(msg, "");
            Assert.Equal(Exchange.FindOne<EmailMessage>(alice, WellKnownFolderName.SentItems, "Untagged").Id.UniqueId, sentId);
        }

        /// <summary>
        /// A message first saved as a draft and then sent with an empty mode must leave the draft
        /// in place. It must also produce a sent item whose SentMessageTag still starts with
        /// "SentMessage:" but differs from the tag Compose set.
        /// </summary>
        [Fact]
        public void SavingASavedMessageSendsAnAtomicCopy()
        {
            EmailMessage msg = Compose("Again");
            mail.SetField(msg, "importance", "high");
            string draftId = mail.Save(msg, "DontSend");

            EmailMessage sent = EmailMessage.Bind(alice, new ItemId(mail.Save(msg, "")));

            Assert.Equal("Again", mail.GetField(sent, "subject"));
            Assert.Equal("High", mail.GetField(sent, "importance"));
            Assert.Equal("bob@" + domain, mail.GetField(sent, "to"));
            // Single fails the test if the sent item carries no property named SentMessageTag, or
            // more than one.
            string tag = (string)sent.ExtendedProperties.Single(p => p.PropertyDefinition.Name == "SentMessageTag").Value;
            Assert.StartsWith("SentMessage:", tag);
            Assert.NotEqual("SentMessage:Again", tag);
            Assert.Equal("Again", EmailMessage.Bind(alice, new ItemId(draftId)).Subject);
        }

        [Fact]
        public void SaveAsEmlWritesTheMessageInInternetForm()
        {
            EmailMessage msg = Compose("Export");
            mail.Save(msg, "DontSend");
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".eml");

            Assert.True(mail.SaveAsEml(msg, path));
            string eml = File.ReadAllText(path);
            // The file is deleted before the assertions, so a failing check does not leave it in
            // the temp folder.
            File.Delete(path);
            Assert.Contains("Subject: Export\r\n", eml);
            Assert.Contains("To: bob@" + domain + "\r\n", eml);
            Assert.Contains("Cc: carol@" + domain + "\r\n", eml);
            Assert.EndsWith("\r\n\r\nSee attached.", eml);

            // Only the .eml extension is accepted, and a message that was never saved cannot be
            // exported; both cases return false with the error text checked next.
            Assert.False(mail.SaveAsEml(msg, Path.ChangeExtension(path, ".txt")));
            Assert.Equal(Exchange.Error("Error saving the mail message: The file type must be a .EML file.", -1201, "SaveAsEML"), mail.GetLastError());
            Assert.False(mail.SaveAsEml(Compose("Unsaved"), path));
            Assert.StartsWith("MESSAGE: Error saving the mail message: ", mail.GetLastError());
        }

        [Fact]
        public void DeleteByIdRemovesTheMessage()
        {
            string id = mail.Save(Compose("Old"), "DontSend");
            string binned = mail.Save(Compose("Binned"), "DontSend");

            // A hard delete makes the id unbindable, while MoveToDeletedItems leaves the item
            // findable in Deleted Items under the same id; deleting an id that is already gone
            // returns false.
            Assert.True(mail.DeleteByID(id, DeleteMode.HardDelete));
            Assert.ThrowsAny<Exception>(() => EmailMessage.Bind(alice, new ItemId(id)));
            Assert.True(mail.DeleteByID(binned, DeleteMode.MoveToDeletedItems));
            Assert.Equal(binned, Exchange.FindOne<EmailMessage>(alice, WellKnownFolderName.DeletedItems, "Binned").Id.UniqueId);

            Assert.False(mail.DeleteByID(id, DeleteMode.HardDelete));
            Assert.StartsWith("MESSAGE: Error deleting specific email: ", mail.GetLastError());
        }

        [Fact]
        public void MeetingRequestAndResponseFieldsRead()
        {
            CalendarHandler calendar = new CalendarHandler { ExchService = alice };
            Appointment evt = new Appointment(alice);
            calendar.SetField(evt, "subject", "Planning");
            calendar.SetField(evt, "requiredattendees", "bob@" + domain);
            // Saving with "Send" and a required attendee is what puts the meeting request in bob's
            // inbox. Bob's "ApptResponse" save then sends the reply, whose subject gains the
            // "Accepted: " prefix.
            calendar.Save(evt, "Send");

            ExchangeService bob = Exchange.Connect("bob@" + domain);
            MeetingRequest request = Exchange.FindOne<MeetingRequest>(bob, WellKnownFolderName.Inbox, "Planning");
            Assert.Equal("Planning", mail.GetField(request, "subject"));
            Assert.Equal("alice@" + domain, mail.GetField(request, "from"));
            Assert.Equal("bob@" + domain, mail.GetField(request, "to"));

            CalendarHandler bobCalendar = new CalendarHandler { ExchService = bob };
            Appointment copy = Exchange.FindOne<Appointment>(bob, WellKnownFolderName.Calendar, "Planning");
            bobCalendar.SetField(copy, "meetingresponse", "Accepted");
            bobCalendar.Save(copy, "ApptResponse");

            MeetingResponse response = Exchange.FindOne<MeetingResponse>(alice, WellKnownFolderName.Inbox, "Accepted: Planning");
            Assert.Equal("Accepted: Planning", mail.GetField(response, "subject"));
            Assert.Equal("bob@" + domain, mail.GetField(response, "from"));
        }
    }
}
