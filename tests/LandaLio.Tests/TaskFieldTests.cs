/*
 * TaskHandler's field mapping is checked on Task objects that are never saved, so SetField and
 * GetField work only on the local item. SetField normalises input: importance accepts "h" or "l",
 * sensitivity and status accept lower or title case and read back in title case, booleans read
 * back as "True", and an unknown sensitivity word falls back to Normal. Failures return false and
 * leave a message, code and source in GetLastError: -1101 for unsupported fields, -1096 for
 * read-only, -4 for a bad value and -1022 for an unknown name.
 */
using System;
using LandaLio;
using Microsoft.Exchange.WebServices.Data;
using Xunit;

namespace LandaLioTests
{
    public class TaskFieldTests
    {
        private readonly ExchangeService service = Exchange.Connect("alice@" + Exchange.NewDomain());
        private readonly TaskHandler handler = new TaskHandler();

        public TaskFieldTests()
        {
            handler.ExchService = service;
        }

        /// <summary>
        /// Empty strings for date completed and due date are accepted and read back empty, so a
        /// date can be cleared.
        /// </summary>
        [Theory]
        [InlineData("% complete", "50", "50")]
        [InlineData("actual work", "30", "30")]
        [InlineData("billing information", "ACME-42", "ACME-42")]
        [InlineData("body", "Steps", "Steps")]
        [InlineData("categories", "Green", "Green")]
        [InlineData("company", "Contoso", "Contoso")]
        [InlineData("complete", "true", "True")]
        [InlineData("contacts", "Bob", "Bob")]
        [InlineData("date completed", "", "")]
        [InlineData("due date", "", "")]
        [InlineData("form name", "IPM.Task.Form", "IPM.Task.Form")]
        [InlineData("importance", "h", "High")]
        [InlineData("importance", "normal", "Normal")]
        [InlineData("importance", "l", "Low")]
        [InlineData("message class", "IPM.Task.Special", "IPM.Task.Special")]
        [InlineData("mileage", "12 km", "12 km")]
        [InlineData("reminder", "true", "True")]
        [InlineData("role", "2", "2")]
        [InlineData("sensitivity", "confidential", "Confidential")]
        [InlineData("sensitivity", "personal", "Personal")]
        [InlineData("sensitivity", "private", "Private")]
        [InlineData("sensitivity", "Private", "Private")]
        [InlineData("sensitivity", "normal", "Normal")]
        [InlineData("sensitivity", "other", "Normal")]
        [InlineData("status", "completed", "Completed")]
        [InlineData("status", "deferred", "Deferred")]
        [InlineData("status", "in progress", "In Progress")]
        [InlineData("status", "not started", "Not Started")]
        [InlineData("status", "waiting on others", "Waiting On Others")]
        [InlineData("status", "Waiting On Others", "Waiting On Others")]
        [InlineData("subject", "File taxes", "File taxes")]
        [InlineData("team task", "true", "True")]
        [InlineData("total work", "120", "120")]
        public void SetFieldValueReadsBackThroughGetField(string field, string value, string expected)
        {
            Task task = new Task(service);

            Assert.True(handler.SetField(task, field, value));
            Assert.Equal(expected, handler.GetField(task, field));
        }

        [Theory]
        [InlineData("date completed")]
        [InlineData("due date")]
        [InlineData("reminder time")]
        [InlineData("start date")]
        public void DatesReadBack(string field)
        {
            Task task = new Task(service);

            Assert.True(handler.SetField(task, field, "2027-03-04 09:00"));
            // "2027-03-04 09:00" is parsed and read back as DateTime.ToString in the current
            // culture, so the expected value is built the same way.
            Assert.Equal(new DateTime(2027, 3, 4, 9, 0, 0).ToString(), handler.GetField(task, field));
        }

        [Theory]
        [InlineData("reminder override default")]
        [InlineData("reminder sound")]
        [InlineData("reminder sound file")]
        [InlineData("schedule + priority")]
        public void UnsupportedFieldIsReportedBySetFieldAndGetField(string field)
        {
            // Each call gets a fresh Task, so the GetField error does not depend on the failed
            // SetField.
            Assert.False(handler.SetField(new Task(service), field, "x"));
            Assert.Equal(Exchange.Error("The " + field + " field is unsupported.", -1101, "SetField"), handler.GetLastError());
            Assert.Equal("!!ERROR!!", handler.GetField(new Task(service), field));
            Assert.Equal(Exchange.Error("The " + field + " field is unsupported.", -1101, "GetField"), handler.GetLastError());
        }

        /// <summary>
        /// "x" is refused for status with -4, unlike sensitivity, where an unrecognised word such
        /// as "other" becomes Normal.
        /// </summary>
        [Theory]
        [InlineData("owner", "The owner field is read only.", -1096)]
        [InlineData("status", "Invalid field value passed.", -4)]
        public void SetFieldRefusesReadOnlyFieldsAndBadValues(string field, string message, int code)
        {
            Assert.False(handler.SetField(new Task(service), field, "x"));
            Assert.Equal(Exchange.Error(message, code, "SetField"), handler.GetLastError());
        }

        [Fact]
        public void UnknownFieldIsReported()
        {
            // Unknown names fail in both directions: GetField returns "!!ERROR!!", and the error
            // source names the method that failed.
            Assert.False(handler.SetField(new Task(service), "nonsense", "x"));
            Assert.Equal(Exchange.Error("No field found with the name nonsense", -1022, "SetField"), handler.GetLastError());
            Assert.Equal("!!ERROR!!", handler.GetField(new Task(service), "nonsense"));
            Assert.Equal(Exchange.Error("No field found with the name nonsense", -1022, "GetField"), handler.GetLastError());
        }
    }
}
