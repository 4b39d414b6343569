using System;
using System.Net;
using Microsoft.Exchange.WebServices.Autodiscover;
using Microsoft.Exchange.WebServices.Data;

namespace LandaLio.Authentication
{
	public class Authentication
	{
		/// <summary>
		/// The static constructor runs before any member of this class is first used, so the
		/// certificate check is in place before any connection is attempted.
		/// </summary>
		static Authentication()
		{
			//Method initializes the installation of the SSL certification handler created in the CertificationCallback class
			CertificationCallback.Initialize();
		}

		///<summary>
		/// Callback method required by the Microsoft.Exchange.WebServices.Data API when trying to autodiscover the Exchange Web service.
		/// This callback is required as it's used to verfiy the URL to use for the web service connection. Http URLs are
		/// not valid Autodiscover URLs so we need to verify that the currently configured URL is an HTTPS URL in order to ensure
		/// proper encrypted communications between the mail client and the Exchange server.
		///</summary>
		///<param name="redirectionUrl">This is the URL passed in when the callback is triggered. It could potentially be any URL
		/// on the system.</param>
		private static bool RedirectionUrlValidationCallback(String redirectionUrl)
		{
			// The default for the validation setup is 'false', then the redirection URL is 
			// validated to be sure it is https only, when it is, validation is set to 'true'
			bool isValid = false;
			// A relative or malformed URL throws here rather than returning false.
			Uri redirectionUri = new Uri(redirectionUrl);
			if (redirectionUri.Scheme == "https")
			{
				isValid = true;
			}
			return isValid;
		}

		///<summary>
		/// This service connects a service object to the Exchange web service using the authentication information provided.
		///</summary>
		///<param name="userData">This is an interface to an implemented class with the connecting user data. The class is pulled from the MELRARIO_ExchangeInterface 
		/// settings with the GetUserData() method.</param>
		///<param name="listener">This is the trace object used to record log information about the communications between the mail client and the
		/// Exchange server.</param>
		///<returns>Returns a new service object to be used by the caller based on the user data inforamtion passed into the method.</returns>
		public static ExchangeService ConnectToService(IUserData userData, ITraceListener listener, String autodiscoverOverride = "")
		{
			try
			{
				ExchangeService service = new ExchangeService();
				//Make sure that the tracing is turned on so that we can record the traffic passed in/out.
				if (listener != null)
				{
					// Tracing is configured only when a listener is supplied. Otherwise the
					// service keeps its default trace settings.
					service.TraceListener = listener;
					service.TraceFlags = TraceFlags.All;
					service.TraceEnabled = true;
				}

				// Get the connection username/password and domain info

				if (userData.UseDefault)
				{
					// UseDefault takes precedence and sends the logged-on process user's
					// credentials. UserName, Domain and the email address are then ignored for
					// login.
					service.Credentials = CredentialCache.DefaultNetworkCredentials;
				}
				else if (userData.EmailAddress.Contains("onmicrosoft.com"))
				{
					// Addresses that match the check above log in with the full email address as
					// user name, and Domain is ignored. A null EmailAddress throws at that check.
					service.Credentials = new WebCredentials(userData.EmailAddress, userData.RawPassword);
				}
				else
				{
					service.Credentials = new NetworkCredential(userData.UserName, userData.RawPassword, userData.Domain);
				}

				// Only the empty string means "no override". A null override reaches new Uri and
				// throws ArgumentNullException.
				if (autodiscoverOverride == "")
				{
					// A null or empty cached URL counts as uncached. Autodiscover then runs and
					// its result is stored back on userData.
					if (userData.AutodiscoverUrl == null || string.IsNullOrEmpty(userData.AutodiscoverUrl.OriginalString))
					{
						//Check to see if we have a cached URL to use. If we don't then use the autodiscover method to find the URL we should be using.
						//The Exchange web service API does not like http URLs the redirection URL will only accept the https addresses to force encrypted communications.
						service.AutodiscoverUrl(userData.EmailAddress, RedirectionUrlValidationCallback);

						//Cache off the URL for future connects
						userData.AutodiscoverUrl = service.Url;
					}
					else
					{
						//Use the cached URL and don't try to autodiscover again
						service.Url = userData.AutodiscoverUrl;
					}
				}
				else
				{
					// The override skips autodiscover and the https callback. It also replaces the
					// cached URL, so later calls without an override reuse it.
					Uri overrideUri = new Uri(autodiscoverOverride);
					service.Url = overrideUri;
					userData.AutodiscoverUrl = overrideUri;
				}

				return service;
			}
			catch (Exception)
			{
				throw;
			}
		}

		///<summary>
		/// This service connects a service object to the Exchange web service using the authentication information provided and using
		/// the passed in values for impersonation.
		///</summary>
		///<param name="userData">This is an interface to an implemented class with the connecting user data. The class is pulled from the MELRARIO_ExchangeInterface 
		/// settings with the GetUserData() method.</param>
		///<param name="listener">This is the trace object used to record log information about the communications between the mail client and the
		/// Exchange server.</param>
		///<returns>Returns a new service object to be used by the caller based on the user data inforamtion passed into the method.</returns>
		public static ExchangeService ConnectToServiceWithImpersonation(IUserData userData, String impersonatedUserSMTPAddress, ITraceListener listener)
		{
			// Unlike ConnectToService, this always uses NetworkCredential and ignores UseDefault.
			// Only a null cached URL triggers autodiscover here.
			ExchangeService service = new ExchangeService();

			//Make sure that the tracing is turned on so that we can record the traffic passed in/out.
			if (listener != null)
			{
				service.TraceListener = listener;
				service.TraceFlags = TraceFlags.All;
				service.TraceEnabled = true;
			}

			//Get the connection username/password and domain info
			service.Credentials = new NetworkCredential(userData.UserName, userData.RawPassword, userData.Domain);

			//Set the impersonated user id that we are going to perform tasks as. This must be the SMTP address
			ImpersonatedUserId impersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, impersonatedUserSMTPAddress);
			// Every request made through this service then acts on behalf of this SMTP address,
			// not the connecting account.
			service.ImpersonatedUserId = impersonatedUserId;

			if (userData.AutodiscoverUrl == null)
			{
				//The exchange web service doesn't like http URLs the redirection url callback will only accept the 
				//URLs to be https. It's a convention so that all communications are encrypted.
				service.AutodiscoverUrl(userData.EmailAddress, RedirectionUrlValidationCallback);

				//Cache off the URL for future connects
				userData.AutodiscoverUrl = service.Url;

			}
			else
			{
				//Use the cached URL
				service.Url = userData.AutodiscoverUrl;
			}

			return service;
		}
	}
}
