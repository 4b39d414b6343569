/*
 * Exercises the custom-field calls shared by MailHandler, CalendarHandler, NotesHandler and
 * TaskHandler. CreateCustomField defines a named field of a given type on an item, SetCustomField
 * stores a value, and after the handler's Save, GetCustomField reads it back as text. Notes are
 * EmailMessage items saved into the Notes folder, and their Save takes that folder as a third
 * argument. An unknown type name is reported even by a handler that has no service set.
 */
using LandaLio;
using Microsoft.Exchange.WebServices.Data;
using Xunit;

namespace LandaLioTests
{
    public class CustomFieldTests
    {
        private readonly ExchangeService service = Exchange.Connect("alice@" + Exchange.NewDomain());

        /// <summary>
        /// Each value is given in the text form its type accepts; only yesno changes on the way
        /// back, with "true" reading as "True".
        /// </summary>
        [Theory]
        [InlineData("text", "Apollo", "Apollo")]
        [InlineData("number", "42", "42")]
        [InlineData("percent", "0.25", "0.25")]
        [InlineData("currency", "12.5", "12.5")]
        [InlineData("yesno", "true", "True")]
        [InlineData("date", "2027-03-04", "2027-03-04")]
        [InlineData("duration", "90", "90")]
        [InlineData("keywords", "red, green", "red, green")]
        public void CustomFieldSetOnAnItemReadsBackAfterSave(string type, string value, string expected)
        {
            MailHandler mail = new MailHandler { ExchService = service };
            EmailMessage msg = new EmailMessage(service);
            // The field is created before it is set, on the same unsaved item.
            Assert.True(mail.CreateCustomField(msg, "Field", type));
            Assert.True(mail.SetCustomField(msg, "Field", value, type));
            // The value is read back from the same in-memory item after the save, not from a fresh
            // bind.
            mail.Save(msg, "DontSend");
            Assert.Equal(expected, mail.GetCustomField(msg, "Field", type));

            CalendarHandler calendar = new CalendarHandler { ExchService = service };
            Appointment evt = new Appointment(service);
            Assert.True(calendar.CreateCustomField(evt, "Field", type));
            Assert.True(calendar.SetCustomField(evt, "Field", value, type));
            calendar.Save(evt, "");
            Assert.Equal(expected, calendar.GetCustomField(evt, "Field", type));

            NotesHandler notes = new NotesHandler { ExchService = service };
            EmailMessage note = new EmailMessage(service);
            Assert.True(notes.CreateCustomField(note, "Field", type));
            Assert.True(notes.SetCustomField(note, "Field", value, type));
            // Saved into the Notes folder, which is passed explicitly to this handler's Save.
            notes.Save(note, "", new FolderId(WellKnownFolderName.Notes));
            Assert.Equal(expected, notes.GetCustomField(note, "Field", type));

            TaskHandler tasks = new TaskHandler { ExchService = service };
            Task task = new Task(service);
            Assert.True(tasks.CreateCustomField(task, "Field", type));
            Assert.True(tasks.SetCustomField(task, "Field", value, type));
            tasks.Save(task, "");
            Assert.Equal(expected, tasks.GetCustomField(task, "Field", type));
            // A name that was never created reads as an empty string rather than as an error.
            Assert.Equal("", tasks.GetCustomField(task, "Missing", type));
        }

        [Fact]
        public void CreatedCustomFieldIsTheOneReadBack()
        {
            MailHandler mail = new MailHandler { ExchService = service };
            EmailMessage msg = new EmailMessage(service);
            Assert.True(mail.CreateCustomField(msg, "Count", "number"));
            mail.Save(msg, "DontSend");
            // A number field that was created but never set reads back as "0" after the save.
            Assert.Equal("0", mail.GetCustomField(msg, "Count", "number"));

            CalendarHandler calendar = new CalendarHandler { ExchService = service };
            Appointment evt = new Appointment(service);
            Assert.True(calendar.CreateCustomField(evt, "Count", "number"));
            calendar.Save(evt, "");
            Assert.Equal("0", calendar.GetCustomField(evt, "Count", "number"));

            NotesHandler notes = new NotesHandler { ExchService = service };
            EmailMessage note = new EmailMessage(service);
            Assert.True(notes.CreateCustomField(note, "Count", "number"));
            notes.Save(note, "", new FolderId(WellKnownFolderName.Notes));
            Assert.Equal("0", notes.GetCustomField(note, "Count", "number"));

            TaskHandler tasks = new TaskHandler { ExchService = service };
            Task task = new Task(service);
            Assert.True(tasks.CreateCustomField(task, "Count", "number"));
            tasks.Save(task, "");
            Assert.Equal("0", tasks.GetCustomField(task, "Count", "number"));
        }

        [Fact]
        public void UnknownCustomFieldTypeIsReported()
        {
            // No ExchService is set, so these checks depend only on the type name "colour".
            MailHandler mail = new MailHandler();
            Assert.False(mail.CreateCustomField(new EmailMessage(service), "Field", "colour"));
            // The messages differ by handler: mail and calendar say "custom field" while notes and
            // tasks capitalise "Custom Field". Every SetCustomField failure reads "Invalid field
            // type specified", and all of them use code -4.
            Assert.Equal(Exchange.Error("Invalid custom field type specified", -4, "CreateCustomField"), mail.GetLastError());
            Assert.False(mail.SetCustomField(new EmailMessage(service), "Field", "x", "colour"));
            Assert.Equal(Exchange.Error("Invalid field type specified", -4, "SetCustomField"), mail.GetLastError());

            CalendarHandler calendar = new CalendarHandler();
            Assert.False(calendar.CreateCustomField(new Appointment(service), "Field", "colour"));
            Assert.Equal(Exchange.Error("Invalid custom field type specified", -4, "CreateCustomField"), calendar.GetLastError());
            Assert.False(calendar.SetCustomField(new Appointment(service), "Field", "x", "colour"));
            Assert.Equal(Exchange.Error("Invalid field type specified", -4, "SetCustomField"), calendar.GetLastError());

            NotesHandler notes = new NotesHandler();
            Assert.False(notes.CreateCustomField(new EmailMessage(service), "Field", "colour"));
            Assert.Equal(Exchange.Error("Invalid Custom Field type specified", -4, "CreateCustomField"), notes.GetLastError());
            Assert.False(notes.SetCustomField(new EmailMessage(service), "Field", "x", "colour"));
            Assert.Equal(Exchange.Error("Invalid field type specified", -4, "SetCustomField"), notes.GetLastError());

            TaskHandler tasks = new TaskHandler();
            Assert.False(tasks.CreateCustomField(new Task(service), "Field", "colour"));
            Assert.Equal(Exchange.Error("Invalid Custom Field type specified", -4, "CreateCustomField"), tasks.GetLastError());
            Assert.False(tasks.SetCustomField(new Task(service), "Field", "x", "colour"));
            Assert.Equal(Exchange.Error("Invalid field type specified", -4, "SetCustomField"), tasks.GetLastError());
        }
    }
}
