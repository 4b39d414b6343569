/*
 * NotesHandler keeps sticky notes as EmailMessage items: SetDefaultNoteProperties seeds defaults,
 * SetField and GetField translate named fields, Save stores the item in the folder passed and
 * returns its id, and DeleteByID removes it. After a note is bound from the server, the tests call
 * LoadExtendedProps before reading colour, size, position or body fields. Each field round trip,
 * read-only refusal and unknown-name error is checked against GetLastError.
 */
using System;
using LandaLio;
using Microsoft.Exchange.WebServices.Data;
using Xunit;

namespace LandaLioTests
{
    public class NoteTests
    {
        private readonly ExchangeService service = Exchange.Connect("alice@" + Exchange.NewDomain());
        private readonly NotesHandler notes = new NotesHandler();

        public NoteTests()
        {
            notes.ExchService = service;
        }

        [Fact]
        public void StickyNoteIsSavedInTheFolderGivenAndReadsBack()
        {
            EmailMessage note = new EmailMessage(service);
            // Height, left and top are never set in this test, so the 166 and 200 read back below
            // come from these defaults or from Save.
            notes.SetDefaultNoteProperties(note);
            Assert.True(notes.SetField(note, "subject", "Call Bob"));
            Assert.True(notes.SetField(note, "body", "About the invoice"));
            Assert.True(notes.SetField(note, "color", "yellow"));
            Assert.True(notes.SetField(note, "width", "320"));

            string id = notes.Save(note, "", new FolderId(WellKnownFolderName.Notes));
            Assert.Equal(id, Exchange.FindOne<EmailMessage>(service, WellKnownFolderName.Notes, "Call Bob").Id.UniqueId);
            EmailMessage bound = EmailMessage.Bind(service, new ItemId(id));
            notes.LoadExtendedProps(bound);

            // Colour names are stored as numbers, so yellow reads back as "3".
            Assert.Equal("3", notes.GetField(bound, "color"));
            Assert.Equal("320", notes.GetField(bound, "width"));
            Assert.Equal("166", notes.GetField(bound, "height"));
            Assert.Equal("200", notes.GetField(bound, "left"));
            Assert.Equal("200", notes.GetField(bound, "top"));
            Assert.Equal("IPM.StickyNote", notes.GetField(bound, "message class"));
            Assert.Equal("Call Bob", notes.GetField(bound, "subject"));
            Assert.Equal("About the invoice", notes.GetField(bound, "body"));
            Assert.Equal("Plain Text", notes.GetField(bound, "body format"));
            Assert.Equal(bound.DateTimeCreated.ToString(), notes.GetField(bound, "created"));

            Assert.True(notes.DeleteByID(id, DeleteMode.HardDelete));
            Assert.ThrowsAny<Exception>(() => EmailMessage.Bind(service, new ItemId(id)));
        }

        [Fact]
        public void SavingASavedNoteUpdatesIt()
        {
            EmailMessage note = new EmailMessage(service);
            notes.SetDefaultNoteProperties(note);
            string id = notes.Save(note, "", new FolderId(WellKnownFolderName.Notes));
            notes.SetField(note, "left", "40");

            // Saving a note that already has an id updates it in place: the same id comes back and
            // the changed left value is stored.
            Assert.Equal(id, notes.Save(note, "", new FolderId(WellKnownFolderName.Notes)));
            EmailMessage bound = EmailMessage.Bind(service, new ItemId(id));
            notes.LoadExtendedProps(bound);
            Assert.Equal("40", notes.GetField(bound, "left"));
        }

        [Fact]
        public void HtmlBodyIsReadAsTextAfterLoading()
        {
            EmailMessage note = new EmailMessage(service);
            // Before saving, html body reads back exactly as set and rtf body is empty. After Save
            // and LoadExtendedProps, rtf body gives the text without tags, "Buy milk", and html
            // body reads empty.
            notes.SetField(note, "html body", "<p>Buy <b>milk</b></p>");
            Assert.Equal("<p>Buy <b>milk</b></p>", notes.GetField(note, "html body"));
            Assert.Equal("", notes.GetField(note, "rtf body"));
            notes.Save(note, "", new FolderId(WellKnownFolderName.Notes));

            notes.LoadExtendedProps(note);

            Assert.Equal("Buy milk", notes.GetField(note, "rtf body"));
            Assert.Equal("", notes.GetField(note, "html body"));
        }

        /// <summary>
        /// The colour table maps blue to 0, green to 1, pink to 2 and white to 4, with yellow at 3
        /// above. A number passes through unchanged, and "colour" is accepted as another spelling
        /// of "color".
        /// </summary>
        [Theory]
        [InlineData("color", "blue", "0")]
        [InlineData("colour", "green", "1")]
        [InlineData("color", "pink", "2")]
        [InlineData("color", "white", "4")]
        [InlineData("color", "7", "7")]
        [InlineData("height", "90", "90")]
        [InlineData("top", "15", "15")]
        [InlineData("categories", "Home", "Home")]
        [InlineData("form name", "IPM.StickyNote.Form", "IPM.StickyNote.Form")]
        [InlineData("message class", "IPM.StickyNote.Mine", "IPM.StickyNote.Mine")]
        public void SetFieldValueReadsBackThroughGetField(string field, string value, string expected)
        {
            EmailMessage note = new EmailMessage(service);

            Assert.True(notes.SetField(note, field, value));
            Assert.Equal(expected, notes.GetField(note, field));
        }

        [Fact]
        public void ReadOnlyAndUnknownFieldsAreReported()
        {
            EmailMessage note = new EmailMessage(service);

            // Read-only fields fail with code -1096 and unknown names with -1022. GetField on an
            // unknown name returns "!!ERROR!!" and records the same message under GetField.
            Assert.False(notes.SetField(note, "created", "x"));
            Assert.Equal(Exchange.Error("The created field is read only.", -1096, "SetField"), notes.GetLastError());
            Assert.False(notes.SetField(note, "modify", "x"));
            Assert.Equal(Exchange.Error("The modify field is read only.", -1096, "SetField"), notes.GetLastError());
            Assert.False(notes.SetField(note, "nonsense", "x"));
            Assert.Equal(Exchange.Error("No field found with the name nonsense", -1022, "SetField"), notes.GetLastError());
            Assert.Equal("!!ERROR!!", notes.GetField(note, "nonsense"));
            Assert.Equal(Exchange.Error("No field found with the name nonsense", -1022, "GetField"), notes.GetLastError());
        }
    }
}
