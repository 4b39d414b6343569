using System;
using System.Linq;
using LandaLio.Authentication;
using Microsoft.Exchange.WebServices.Data;
using Xunit;

// The stand-in server and its autodiscover setting are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LandaLioTests
{
    internal static class Exchange
    {
        // A domain of its own, so that each test has a server of its own.
        internal static string NewDomain()
        {
            return Guid.NewGuid().ToString("N") + ".example";
        }

        // Connects to the address's mailbox as a client does: user data, then autodiscover.
        internal static ExchangeService Connect(string address)
        {
            UserData.LoadUserData(address, "user", "secret", "CONTOSO");
            return Authentication.ConnectToService(UserData.GetUserData(), null);
        }

        /// <summary>
        /// Single throws unless exactly one item among the first ten matches, so each subject must
        /// be unique within the folder.
        /// </summary>
        internal static T FindOne<T>(ExchangeService service, WellKnownFolderName folder, string subject) where T : Item
        {
            return (T)service.FindItems(folder, new SearchFilter.IsEqualTo(ItemSchema.Subject, subject), new ItemView(10)).Items.Single();
        }

        /// <summary>
        /// Builds the same CRLF-joined text that GetLastError returns.
        /// </summary>
        internal static string Error(string message, int code, string source)
        {
            return "MESSAGE: " + message + "\r\nCODE: " + code + "\r\nSOURCE: " + source;
        }
    }
}
