/*
 * Checks MailHandler's SetField and GetField on EmailMessage items. It covers spaced field names,
 * values given in lower case or as abbreviations and returned in display form, list fields that
 * collect several values, and fields filled by the server after a save. It also covers the errors
 * recorded for unsupported, read-only and unknown names. The expires field depends on the
 * handler's own ExchService version rather than on the item's service. After a successful call,
 * GetLastError reports "Success" with code 0 and an empty source.
 */
using System;
using LandaLio;
using Microsoft.Exchange.WebServices.Data;
using Xunit;

namespace LandaLioTests
{
    public class MailFieldTests
    {
        private readonly ExchangeService service = Exchange.Connect("alice@" + Exchange.NewDomain());
        private readonly MailHandler handler = new MailHandler();

        public MailFieldTests()
        {
            handler.ExchService = service;
        }

        /// <summary>
        /// Examples of normalisation: flag status "marked" reads "Flagged", while "none" or any
        /// other word reads "Not Flagged". Importance accepts "h" and "l", and remote status comes
        /// back in spaced title case such as "Marked for Download". "from", "from1" and "from2"
        /// each round-trip the address, and "Subject" shows that name matching ignores case.
        /// </summary>
        [Theory]
        [InlineData("bcc", "bob@example.com", "bob@example.com")]
        [InlineData("billing information", "ACME-42", "ACME-42")]
        [InlineData("body", "Hello", "Hello")]
        [InlineData("categories", "Red", "Red")]
        [InlineData("cc", "carol@example.com", "carol@example.com")]
        [InlineData("flag status", "none", "Not Flagged")]
        [InlineData("flag status", "complete", "Complete")]
        [InlineData("flag status", "marked", "Flagged")]
        [InlineData("flag status", "other", "Not Flagged")]
        [InlineData("form name", "IPM.Note.Expense", "IPM.Note.Expense")]
        [InlineData("from", "dave@example.com", "dave@example.com")]
        [InlineData("from1", "dave@example.com", "dave@example.com")]
        [InlineData("from2", "dave@example.com", "dave@example.com")]
        [InlineData("html body", "<p>Hi</p>", "<p>Hi</p>")]
        [InlineData("importance", "h", "High")]
        [InlineData("importance", "normal", "Normal")]
        [InlineData("importance", "l", "Low")]
        [InlineData("originator delivery requested", "true", "True")]
        [InlineData("originator delivery requested", "false", "False")]
        [InlineData("receipt requested", "true", "True")]
        [InlineData("receipt requested", "false", "False")]
        [InlineData("remote status", "none", "None")]
        [InlineData("remote status", "unmarked", "Unmarked")]
        [InlineData("remote status", "marked for download", "Marked for Download")]
        [InlineData("remote status", "marked for copy", "Marked for Copy")]
        [InlineData("remote status", "marked for delete", "Marked for Delete")]
        [InlineData("rtf body", "Plain words", "Plain words")]
        [InlineData("sensitivity", "confidential", "Confidential")]
        [InlineData("sensitivity", "normal", "Normal")]
        [InlineData("sensitivity", "private", "Private")]
        [InlineData("sensitivity", "personal", "Personal")]
        [InlineData("sensitivity", "other", "Normal")]
        [InlineData("Subject", "Quarterly report", "Quarterly report")]
        [InlineData("to", "erin@example.com", "erin@example.com")]
        [InlineData("unread", "true", "True")]
        [InlineData("unread", "false", "False")]
        public void SetFieldValueReadsBackThroughGetField(string field, string value, string expected)
        {
            EmailMessage msg = new EmailMessage(service);

            Assert.True(handler.SetField(msg, field, value));
            Assert.Equal(expected, handler.GetField(msg, field));
            // The last call was GetField, so this also shows that a successful read leaves the
            // success state in place.
            Assert.Equal("MESSAGE: Success\r\nCODE: 0\r\nSOURCE: ", handler.GetLastError());
        }

        [Fact]
        public void ListsDatesAndBodyFormatReadBack()
        {
            EmailMessage msg = new EmailMessage(service);
            // Setting "to" twice keeps both addresses; GetField joins them with a newline, in the
            // order they were added.
            handler.SetField(msg, "to", "bob@example.com");
            handler.SetField(msg, "to", "carol@example.com");
            handler.SetField(msg, "defer until", "2027-03-04 05:06:07");
            handler.SetField(msg, "body", "Hello");

            Assert.Equal("bob@example.com\ncarol@example.com", handler.GetField(msg, "to"));
            // Dates read back in DateTime.ToString form for the current culture.
            Assert.Equal(new DateTime(2027, 3, 4, 5, 6, 7).ToString(), handler.GetField(msg, "defer until"));
            // Setting "plain text" reads back as "Plain Text", and rtf body then returns the body
            // text. Setting "rich text" reads back as "HTML", and rtf body then returns an empty
            // string.
            Assert.True(handler.SetField(msg, "body format", "plain text"));
            Assert.Equal("Plain Text", handler.GetField(msg, "body format"));
            Assert.Equal("Hello", handler.GetField(msg, "rtf body"));
            Assert.True(handler.SetField(msg, "body format", "rich text"));
            Assert.Equal("HTML", handler.GetField(msg, "body format"));
            Assert.Equal("", handler.GetField(msg, "rtf body"));
        }

        [Fact]
        public void SavedMessageReadsServerFields()
        {
            EmailMessage msg = new EmailMessage(service);
            handler.SetField(msg, "subject", "Saved");
            handler.SetField(msg, "message class", "IPM.Note.Expense");
            // Save with "DontSend" stores the message without sending it and returns its id; the
            // later search finds such a message in Drafts.
            EmailMessage saved = EmailMessage.Bind(service, new ItemId(handler.Save(msg, "DontSend")));

            Assert.Equal("IPM.Note.Expense", handler.GetField(saved, "message class"));
            // The created field matches the server's DateTimeCreated in the same string form.
            Assert.Equal(saved.DateTimeCreated.ToString(), handler.GetField(saved, "created"));
            Assert.NotEqual("", handler.GetField(saved, "modify"));
            Assert.True(int.Parse(handler.GetField(saved, "size")) > 0);
        }

        [Fact]
        public void FieldNotLoadedReadsEmpty()
        {
            EmailMessage msg = new EmailMessage(service);
            handler.SetField(msg, "subject", "Narrow");
            handler.Save(msg, "DontSend");
            // Only the id is loaded, so the subject and recipients are absent on the found item.
            ItemView view = new ItemView(1) { PropertySet = new PropertySet(BasePropertySet.IdOnly) };
            EmailMessage found = (EmailMessage)service.FindItems(WellKnownFolderName.Drafts, new SearchFilter.IsEqualTo(ItemSchema.Subject, "Narrow"), view).Items[0];

            // A property that was not loaded reads as an empty string, not as an error.
            Assert.Equal("", handler.GetField(found, "subject"));
            Assert.Equal("", handler.GetField(found, "to"));
        }

        [Theory]
        [InlineData("auto forwarded")]
        [InlineData("flag icon")]
        [InlineData("is marked as task")]
        [InlineData("mileage")]
        [InlineData("task completed date")]
        public void UnsupportedFieldIsReportedBySetFieldAndGetField(string field)
        {
            Assert.False(handler.SetField(new EmailMessage(service), field, "x"));
            Assert.Equal(Exchange.Error("The " + field + " field is unsupported.", -1101, "SetField"), handler.GetLastError());
            Assert.Equal("!!ERROR!!", handler.GetField(new EmailMessage(service), field));
            Assert.Equal(Exchange.Error("The " + field + " field is unsupported.", -1101, "GetField"), handler.GetLastError());
        }

        /// <summary>
        /// Mail messages say "read only" without a hyphen. With the connected service expires is
        /// refused as read-only, while a handler on an Exchange2010 service reports it unsupported,
        /// as the test below shows.
        /// </summary>
        [Theory]
        [InlineData("conversation index", "The conversation index field is read only.", -1096)]
        [InlineData("conversation topic", "The conversation topic field is read only.", -1096)]
        [InlineData("created", "The created field is read only.", -1096)]
        [InlineData("modify", "The modify field is read only.", -1096)]
        [InlineData("sent on", "The sent on field is read only.", -1096)]
        [InlineData("size", "The size field is read only.", -1096)]
        [InlineData("voting response", "The voting response field is read only.", -1096)]
        [InlineData("expires", "The expires field is read only.", -1096)]
        public void SetFieldRefusesReadOnlyFieldsAndBadValues(string field, string message, int code)
        {
            Assert.False(handler.SetField(new EmailMessage(service), field, "x"));
            Assert.Equal(Exchange.Error(message, code, "SetField"), handler.GetLastError());
        }

        [Fact]
        public void UnknownFieldIsReported()
        {
            Assert.False(handler.SetField(new EmailMessage(service), "nonsense", "x"));
            Assert.Equal(Exchange.Error("No field found with the name nonsense", -1022, "SetField"), handler.GetLastError());
            Assert.Equal("!!ERROR!!", handler.GetField(new EmailMessage(service), "nonsense"));
            // GetField reports an unknown name with a different message from SetField, under the
            // same code -1022.
            Assert.Equal(Exchange.Error("Invalid field name specified", -1022, "GetField"), handler.GetLastError());
        }

        [Fact]
        public void ExpiresIsUnsupportedBeforeExchange2013()
        {
            // Only the handler's service is swapped for a bare Exchange2010 one. The message still
            // belongs to the connected service, so the version check follows the handler.
            handler.ExchService = new ExchangeService(ExchangeVersion.Exchange2010);
            EmailMessage msg = new EmailMessage(service);

            Assert.False(handler.SetField(msg, "expires", "2027-01-01"));
            Assert.Equal(Exchange.Error("The expires field is unsupported.", -1101, "SetField"), handler.GetLastError());
            // On this version GetField returns the text "Unsupported" rather than "!!ERROR!!".
            Assert.Equal("Unsupported", handler.GetField(msg, "expires"));
        }

        [Fact]
        public void GetFieldOfMissingBodyReportsTheError()
        {
            // A new message whose body was never set makes GetField fail, unlike the unloaded
            // fields above, which read as empty. Only the prefix of the error message is checked.
            Assert.Equal("!!ERROR!!", handler.GetField(new EmailMessage(service), "body"));
            Assert.StartsWith("MESSAGE: Error getting field value: ", handler.GetLastError());
        }
    }
}
