// Stand-in for the EWS Managed API's autodiscover: no Exchange server can be had here, so the lookup answers for
// the address's domain with a redirection to https://autodiscover.<domain>/autodiscover/autodiscover.xml, or to the
// URL in EWS_AUTODISCOVER_REDIRECT when that is set, and asks the caller's callback before following it.

using System;
using Microsoft.Exchange.WebServices.Data;

namespace Microsoft.Exchange.WebServices.Autodiscover
{
    internal static class AutodiscoverService
    {
        internal static Uri FindEwsUrl(string emailAddress, AutodiscoverRedirectionUrlValidationCallback validateRedirectionUrlCallback)
        {
            int at = emailAddress.IndexOf('@');
            if (at < 0)
                throw new FormatException("'" + emailAddress + "' is not a valid SMTP address.");

            string redirectionUrl = Environment.GetEnvironmentVariable("EWS_AUTODISCOVER_REDIRECT");
            if (string.IsNullOrEmpty(redirectionUrl))
                redirectionUrl = "https://autodiscover." + emailAddress.Substring(at + 1) + "/autodiscover/autodiscover.xml";

            if (!validateRedirectionUrlCallback(redirectionUrl))
                throw new InvalidOperationException("Autodiscover blocked a potentially insecure redirection to " + redirectionUrl + ".");

            return new Uri("https://" + new Uri(redirectionUrl).Host + "/EWS/Exchange.asmx");
        }
    }
}
