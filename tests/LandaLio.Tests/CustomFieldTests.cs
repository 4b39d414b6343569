using LandaLio;
using Microsoft.Exchange.WebServices.Data;
using Xunit;

namespace LandaLioTests
{
    public class CustomFieldTests
    {
        private readonly ExchangeService service = Exchange.Connect("alice@" + Exchange.NewDomain());

        [Fact]
        public void SetCustomFieldAnswersTrueOnceTheFieldIsSet()
        {
            Assert.True(new CalendarHandler().SetCustomField(new Appointment(service), "Project", "Apollo", "text"));
            Assert.True(new NotesHandler().SetCustomField(new EmailMessage(service), "Project", "Apollo", "text"));
        }
    }
}
