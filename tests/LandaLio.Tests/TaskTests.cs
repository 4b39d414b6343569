/*
 * Tasks are saved through TaskHandler, bound again from the server and read with GetField, then
 * updated and hard-deleted. Setting status to completed makes complete read True, and the owner
 * field is expected to match UserData's email address. A theory checks that setting complete to
 * False derives the status from % complete.
 */
using System;
using LandaLio;
using LandaLio.Authentication;
using Microsoft.Exchange.WebServices.Data;
using Xunit;

namespace LandaLioTests
{
    public class TaskTests
    {
        private readonly ExchangeService service = Exchange.Connect("alice@" + Exchange.NewDomain());
        private readonly TaskHandler tasks = new TaskHandler();

        public TaskTests()
        {
            tasks.ExchService = service;
        }

        [Fact]
        public void TaskIsCreatedUpdatedAndDeleted()
        {
            Task task = new Task(service);
            tasks.SetField(task, "subject", "File taxes");
            tasks.SetField(task, "due date", "2027-04-15");
            tasks.SetField(task, "status", "in progress");
            tasks.SetField(task, "% complete", "40");
            tasks.SetField(task, "importance", "high");
            string id = tasks.Save(task, "");

            Task bound = Task.Bind(service, new ItemId(id));
            Assert.Equal("File taxes", tasks.GetField(bound, "subject"));
            // A date without a time reads back as midnight on that day.
            Assert.Equal(new DateTime(2027, 4, 15).ToString(), tasks.GetField(bound, "due date"));
            Assert.Equal("In Progress", tasks.GetField(bound, "status"));
            Assert.Equal("40", tasks.GetField(bound, "% complete"));
            Assert.Equal("High", tasks.GetField(bound, "importance"));
            Assert.Equal(UserData.GetUserData().EmailAddress, tasks.GetField(bound, "owner"));

            tasks.SetField(bound, "status", "completed");
            // Saving an already saved task updates it and returns the same id.
            Assert.Equal(id, tasks.Save(bound, ""));
            Task updated = Task.Bind(service, new ItemId(id));
            Assert.Equal("True", tasks.GetField(updated, "complete"));
            Assert.Equal("Completed", tasks.GetField(updated, "status"));

            Assert.True(tasks.DeleteByID(id, DeleteMode.HardDelete));
            Assert.ThrowsAny<Exception>(() => Task.Bind(service, new ItemId(id)));
        }

        [Theory]
        [InlineData(null, "Not Started")]
        [InlineData("0", "Not Started")]
        [InlineData("25", "In Progress")]
        public void NotCompleteFollowsThePercentComplete(string percentComplete, string status)
        {
            // With no percentage set, or with 0, status becomes Not Started; 25 gives In Progress.
            Task task = new Task(service);
            if (percentComplete != null)
                tasks.SetField(task, "% complete", percentComplete);

            Assert.True(tasks.SetField(task, "complete", "False"));
            Assert.Equal(status, tasks.GetField(task, "status"));
            Assert.Equal("False", tasks.GetField(task, "complete"));
        }
    }
}
