/*
 * Checks how CalendarHandler maps field names to Appointment properties through SetField and
 * GetField, how it normalises enumerated and boolean values, what it reads from a saved item, and
 * which error text GetLastError holds after a refused call. Every test works on appointments
 * created on one service, and the handler is bound to that same service before any call. Failures
 * are compared with the string built by Exchange.Error, so the message, the negative code and the
 * method name all have to match exactly.
 */
using System;
using LandaLio;
using LandaLio.Authentication;
using Microsoft.Exchange.WebServices.Data;
using Xunit;

namespace LandaLioTests
{
    public class CalendarFieldTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test connects to a mailbox in a
        /// domain of its own.
        /// </summary>
        private readonly ExchangeService service = Exchange.Connect("alice@" + Exchange.NewDomain());
        private readonly CalendarHandler handler = new CalendarHandler();

        public CalendarFieldTests()
        {
            // Done in the constructor so every test starts with a handler bound to the mailbox its
            // appointments belong to.
            handler.ExchService = service;
        }

        /// <summary>
        /// Names match without regard to case and with or without spaces ("All Day Event" and
        /// "alldayevent"). Enumerated values come back in title case: "busy" gives "Busy", and the
        /// short "n" gives importance "Normal". An unrecognised sensitivity falls back to "Normal",
        /// while busystatus "unknown" reads back as an empty string. Note that alldayevent echoes
        /// "true" in lower case, whereas reminder and responserequested read back as "True".
        /// </summary>
        [Theory]
        [InlineData("All Day Event", "true", "true")]
        [InlineData("alldayevent", "false", "false")]
        [InlineData("billinginformation", "ACME-42", "ACME-42")]
        [InlineData("body", "Agenda", "Agenda")]
        [InlineData("busystatus", "busy", "Busy")]
        [InlineData("busystatus", "free", "Free")]
        [InlineData("busystatus", "outofoffice", "OutOfOffice")]
        [InlineData("busystatus", "tentative", "Tentative")]
        [InlineData("busystatus", "unknown", "")]
        [InlineData("categories", "Blue", "Blue")]
        [InlineData("Form Name", "IPM.Appointment.Review", "IPM.Appointment.Review")]
        [InlineData("importance", "high", "High")]
        [InlineData("importance", "n", "Normal")]
        [InlineData("importance", "low", "Low")]
        [InlineData("location", "Room 4", "Room 4")]
        [InlineData("netshowurl", "https://show.example/1", "https://show.example/1")]
        [InlineData("optionalattendees", "bob@example.com;carol@example.com", "bob@example.com;carol@example.com")]
        [InlineData("remindbeforehand", "15", "15")]
        [InlineData("reminder", "true", "True")]
        [InlineData("requiredattendees", "dave@example.com;erin@example.com", "dave@example.com;erin@example.com")]
        [InlineData("resources", "room4@example.com", "room4@example.com")]
        [InlineData("responserequested", "true", "True")]
        [InlineData("sensitivity", "confidential", "Confidential")]
        [InlineData("sensitivity", "normal", "Normal")]
        [InlineData("sensitivity", "personal", "Personal")]
        [InlineData("sensitivity", "private", "Private")]
        [InlineData("sensitivity", "Private", "Private")]
        [InlineData("sensitivity", "other", "Normal")]
        [InlineData("subject", "Review", "Review")]
        public void SetFieldValueReadsBackThroughGetField(string field, string value, string expected)
        {
            // The appointment is never saved, so each case checks the value held on the item
            // itself.
            Appointment evt = new Appointment(service);

            Assert.True(handler.SetField(evt, field, value));
            Assert.Equal(expected, handler.GetField(evt, field));
        }

        [Fact]
        public void TimesDurationAndMeetingStatusReadBack()
        {
            Appointment evt = new Appointment(service);
            // Start and end are parsed from text and read back in DateTime.ToString form, which
            // follows the current culture, so the expected values are built the same way instead
            // of as literals.
            handler.SetField(evt, "start", "2027-03-04 10:00");
            handler.SetField(evt, "end", "2027-03-04 11:30");
            handler.SetField(evt, "categories", "Blue");
            // Setting the same category twice still reads back as a single "Blue".
            handler.SetField(evt, "categories", "Blue");

            Assert.Equal(new DateTime(2027, 3, 4, 10, 0, 0).ToString(), handler.GetField(evt, "start"));
            Assert.Equal(new DateTime(2027, 3, 4, 11, 30, 0).ToString(), handler.GetField(evt, "end"));
            // Duration is derived from start and end: 11:30 minus 10:00 gives the TimeSpan text
            // "01:30:00".
            Assert.Equal("01:30:00", handler.GetField(evt, "duration"));
            Assert.Equal("Blue", handler.GetField(evt, "categories"));
            Assert.Equal("NonMeeting", handler.GetField(evt, "meetingstatus"));
            // Only the return value is checked; what SetField does with the id text is left
            // unasserted.
            Assert.True(handler.SetField(evt, "id", "ignored"));
        }

        [Fact]
        public void SavedAppointmentReadsServerFields()
        {
            Appointment evt = new Appointment(service);
            handler.SetField(evt, "subject", "Saved");
            handler.SetField(evt, "messageclass", "IPM.Appointment.Review");
            // Save with an empty option returns the new item's id, and Bind fetches the server's
            // copy so the server-filled fields can be read.
            string id = handler.Save(evt, "");
            Appointment saved = Appointment.Bind(service, new ItemId(id));

            Assert.Equal("IPM.Appointment.Review", handler.GetField(saved, "messageclass"));
            Assert.Equal(id, handler.GetField(saved, "id"));
            // The organizer is compared with the process-wide user data, which still holds the
            // address loaded when this instance connected.
            Assert.Equal(UserData.GetUserData().EmailAddress, handler.GetField(saved, "organizer"));
            Assert.Equal("False", handler.GetField(saved, "isrecurring"));
            Assert.NotEqual("", handler.GetField(saved, "modify"));
            Assert.True(int.Parse(handler.GetField(saved, "size")) > 0);
        }

        /// <summary>
        /// These names are recognised but not handled: SetField returns false, GetField returns
        /// "!!ERROR!!", and both record code -1101 with their own name as the source.
        /// </summary>
        [Theory]
        [InlineData("contacts")]
        [InlineData("mileage")]
        [InlineData("netmeetingautostart")]
        [InlineData("netmeetingofficedocument")]
        [InlineData("netmeetingorganizeralias")]
        [InlineData("netmeetingserver")]
        [InlineData("netmeetingtype")]
        [InlineData("reminderoverridedefault")]
        [InlineData("remindersound")]
        [InlineData("remindersoundfile")]
        public void UnsupportedFieldIsReportedBySetFieldAndGetField(string field)
        {
            Assert.False(handler.SetField(new Appointment(service), field, "x"));
            Assert.Equal(Exchange.Error("The " + field + " field is unsupported.", -1101, "SetField"), handler.GetLastError());
            Assert.Equal("!!ERROR!!", handler.GetField(new Appointment(service), field));
            Assert.Equal(Exchange.Error("The " + field + " field is unsupported.", -1101, "GetField"), handler.GetLastError());
        }

        /// <summary>
        /// The wording is part of the check: modify says "read only" while the others say
        /// "read-only". An "x" given to meetingresponse fails with -1089 instead.
        /// </summary>
        [Theory]
        [InlineData("duration", "The duration field is read-only.", -1096)]
        [InlineData("isrecurring", "The isrecurring field is read-only.", -1096)]
        [InlineData("modify", "The modify field is read only.", -1096)]
        [InlineData("organizer", "The organizer field is read-only.", -1096)]
        [InlineData("size", "The size field is read-only.", -1096)]
        [InlineData("meetingresponse", "Invalid value provided for meetingresponse", -1089)]
        public void SetFieldRefusesReadOnlyFieldsAndBadValues(string field, string message, int code)
        {
            Assert.False(handler.SetField(new Appointment(service), field, "x"));
            Assert.Equal(Exchange.Error(message, code, "SetField"), handler.GetLastError());
        }

        [Fact]
        public void UnknownFieldIsReported()
        {
            // An unknown name gives -1022 from both methods, with the same message.
            Assert.False(handler.SetField(new Appointment(service), "nonsense", "x"));
            Assert.Equal(Exchange.Error("No field found with the name nonsense", -1022, "SetField"), handler.GetLastError());
            Assert.Equal("!!ERROR!!", handler.GetField(new Appointment(service), "nonsense"));
            Assert.Equal(Exchange.Error("No field found with the name nonsense", -1022, "GetField"), handler.GetLastError());
        }
    }
}
