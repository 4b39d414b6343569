/*
 * Checks how Authentication builds an ExchangeService from the loaded user data. The URL comes
 * from autodiscover, from the URL cached on the user data, or from an explicit argument; the
 * credentials follow what the user data holds; and the certificate callback, trace listener and
 * impersonation are wired in. The redirect variable makes autodiscover answer with an HTTP
 * redirect, which connecting refuses, so a test that sets it proves that no autodiscover ran.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Security;
using LandaLio;
using LandaLio.Authentication;
using Microsoft.Exchange.WebServices.Data;
using Xunit;

namespace LandaLioTests
{
    public class ConnectTests : IDisposable
    {
        /// <summary>
        /// The process-wide variable the tests set to turn autodiscover into an HTTP redirect.
        /// </summary>
        private const string Redirect = "EWS_AUTODISCOVER_REDIRECT";
        private readonly string domain = Exchange.NewDomain();

        public void Dispose()
        {
            // Without this reset the redirect would leak into the next test. Tests in this
            // assembly run one at a time, so nothing else sees it meanwhile.
            Environment.SetEnvironmentVariable(Redirect, null);
        }

        [Fact]
        public void ConnectFindsTheUrlByAutodiscoverThenUsesTheCachedOrOverrideUrl()
        {
            // LoadUserData takes the address, user name, password and domain, and returns true
            // once they are stored.
            Assert.True(UserData.LoadUserData("alice@" + domain, "alice", "secret", "CONTOSO"));
            IUserData user = UserData.GetUserData();
            Uri found = new Uri("https://autodiscover." + domain + "/EWS/Exchange.asmx");

            // With no URL argument and nothing cached, autodiscover supplies the URL and stores it
            // on the user data.
            Assert.Equal(found, Authentication.ConnectToService(user, null).Url);
            Assert.Equal(found, user.AutodiscoverUrl);

            // An autodiscover now would be refused: the cached URL is used instead.
            Environment.SetEnvironmentVariable(Redirect, "http://autodiscover." + domain + "/autodiscover/autodiscover.xml");
            Assert.Equal(found, Authentication.ConnectToService(user, null).Url);

            Uri given = new Uri("https://mail." + domain + "/EWS/Exchange.asmx");
            // An explicit URL is used as given and also replaces the cached one.
            Assert.Equal(given, Authentication.ConnectToService(user, null, given.ToString()).Url);
            Assert.Equal(given, user.AutodiscoverUrl);
        }

        [Fact]
        public void HttpRedirectionIsRefused()
        {
            Environment.SetEnvironmentVariable(Redirect, "http://autodiscover." + domain + "/autodiscover/autodiscover.xml");
            UserData.LoadUserData("alice@" + domain, "alice", "secret", "CONTOSO");

            // A refused redirect throws and leaves no URL cached.
            Assert.ThrowsAny<Exception>(() => Authentication.ConnectToService(UserData.GetUserData(), null));
            Assert.Null(UserData.GetUserData().AutodiscoverUrl);
        }

        [Fact]
        public void CredentialsFollowTheUserData()
        {
            string url = "https://mail." + domain + "/EWS/Exchange.asmx";

            // An empty user name, password and domain set UseDefault, and the service then carries
            // the very DefaultNetworkCredentials instance.
            UserData.LoadUserData("alice@" + domain, "", "", "");
            Assert.True(UserData.GetUserData().UseDefault);
            Assert.Same(CredentialCache.DefaultNetworkCredentials, Credentials(Authentication.ConnectToService(UserData.GetUserData(), null, url)));

            // For an onmicrosoft.com address the credentials use the whole address as the user
            // name and an empty domain, not the user name and domain given.
            UserData.LoadUserData("alice@contoso.onmicrosoft.com", "alice", "secret", "CONTOSO");
            NetworkCredential web = (NetworkCredential)Credentials(Authentication.ConnectToService(UserData.GetUserData(), null, url));
            Assert.Equal(("alice@contoso.onmicrosoft.com", "secret", ""), (web.UserName, web.Password, web.Domain));

            UserData.LoadUserData("alice@" + domain, "alice", "secret", "CONTOSO");
            Assert.False(UserData.GetUserData().UseDefault);
            // Any other address keeps the user name, password and domain as loaded.
            NetworkCredential network = (NetworkCredential)Credentials(Authentication.ConnectToService(UserData.GetUserData(), null, url));
            Assert.Equal(("alice", "secret", "CONTOSO"), (network.UserName, network.Password, network.Domain));
        }

        private static ICredentials Credentials(ExchangeService service)
        {
            // Unwraps the WebCredentials on the service to the ICredentials it holds.
            return ((WebCredentials)service.Credentials).Credentials;
        }

        [Fact]
        public void CertificateCheckAcceptsOnlyCertificatesWithoutPolicyErrors()
        {
            Exchange.Connect("alice@" + domain);
#pragma warning disable SYSLIB0014
            RemoteCertificateValidationCallback check = ServicePointManager.ServerCertificateValidationCallback;
#pragma warning restore SYSLIB0014

            // Sender, certificate and chain are passed as null, so the result depends only on the
            // policy-errors flag.
            Assert.True(check(null, null, null, SslPolicyErrors.None));
            Assert.False(check(null, null, null, SslPolicyErrors.RemoteCertificateNameMismatch));
        }

        /// <summary>
        /// Keeps every trace message in order and ignores its type.
        /// </summary>
        private class Recorder : ITraceListener
        {
            public readonly List<string> Traces = new List<string>();

            public void Trace(string traceType, string traceMessage)
            {
                Traces.Add(traceMessage);
            }
        }

        [Fact]
        public void ListenerReceivesTheServiceTraffic()
        {
            Recorder listener = new Recorder();
            UserData.LoadUserData("alice@" + domain, "alice", "secret", "CONTOSO");
            ExchangeService service = Authentication.ConnectToService(UserData.GetUserData(), listener);
            MailHandler mail = new MailHandler { ExchService = service };
            EmailMessage msg = new EmailMessage(service);
            mail.SetField(msg, "subject", "Traced");

            string id = mail.Save(msg, "DontSend");

            // The listener must have seen a trace that names the save, the mailbox address and the
            // new item's id.
            Assert.Contains(listener.Traces, trace => trace.Contains("Save") && trace.Contains("alice@" + domain) && trace.Contains(id));
        }

        [Fact]
        public void ImpersonatedServiceWorksInTheOtherMailbox()
        {
            UserData.LoadUserData("admin@" + domain, "admin", "secret", "CONTOSO");
            IUserData admin = UserData.GetUserData();
            // The admin's credentials act as the given mailbox: the saved message binds from that
            // mailbox and fails to bind from the admin's.
            ExchangeService asBob = Authentication.ConnectToServiceWithImpersonation(admin, "bob@" + domain, null);
            MailHandler mail = new MailHandler { ExchService = asBob };
            EmailMessage msg = new EmailMessage(asBob);
            mail.SetField(msg, "subject", "For Bob");

            string id = mail.Save(msg, "DontSend");

            Assert.Equal("For Bob", EmailMessage.Bind(Exchange.Connect("bob@" + domain), new ItemId(id)).Subject);
            Assert.ThrowsAny<Exception>(() => EmailMessage.Bind(Exchange.Connect("admin@" + domain), new ItemId(id)));

            // The URL found is cached: no autodiscover runs for the next impersonation.
            Environment.SetEnvironmentVariable(Redirect, "http://autodiscover." + domain + "/autodiscover/autodiscover.xml");
            Assert.Equal(admin.AutodiscoverUrl, Authentication.ConnectToServiceWithImpersonation(admin, "carol@" + domain, null).Url);
        }
    }
}
