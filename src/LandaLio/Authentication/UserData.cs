using System;
using System.Security;

namespace LandaLio.Authentication
{
	///<summary>
	/// Interface class is a reference to the MELRARIO_ExchangeInterface class that contains the user data references. The interface allows the web service infrastructure
	/// to use the connection information without having to know about that class. The method was used instead of moving the UserData class to another library.
	///</summary>
	public interface IUserData
	{
		String EmailAddress
		{
			get;
			set;
		}

		SecureString Password
		{
			get;
			set;
		}

		Uri AutodiscoverUrl
		{
			get;
			set;
		}

		String UserName
		{
			get;
			set;
		}

		String Domain
		{
			get;
			set;
		}

		String RawPassword
		{
			get;
			set;
		}

		bool UseDefault
		{
			get;
			set;
		}
	}

	/// <summary>
	/// Alows the package to pass the required user settings from the GUI to the package data layers
	/// </summary>
	public class UserData : IUserData
	{
		/// <summary>
		/// Single shared instance. Each LoadUserData call replaces it, which drops any cached
		/// AutodiscoverUrl.
		/// </summary>
		public static UserData userData;
		public static IUserData GetUserData()
		{
			// Returns null until LoadUserData has run.
			if (userData == null)
			{
				return null;
			}

			return userData;
		}

		public static bool LoadUserData(string email, string username, string password, string domain)
		{
			userData = new UserData();

			userData.UserName = username;
			userData.EmailAddress = email;
			userData.Domain = domain;

			userData.Password = new System.Security.SecureString();
			userData.RawPassword = password;
			// A null password throws here, after the shared instance has already been replaced.
			foreach (char c in password)
			{
				userData.Password.AppendChar(c);
			}
			// From here on, AppendChar on this SecureString throws InvalidOperationException.
			userData.Password.MakeReadOnly();

			// Only all three being empty selects default credentials. Null values and the email
			// address don't count toward this.
			if (username == "" && password == "" && domain == "")
			{
				userData.UseDefault = true;
			}
			else
			{
				userData.UseDefault = false;
			}

			// Always true. Failures surface only as exceptions.
			return true;
		}

		/// <summary>
		/// Email address for the user to be accessed
		/// </summary>
		public String EmailAddress { get; set; }

		/// <summary>
		/// The password for the connecting user
		/// </summary>
		public SecureString Password { get; set; }

		/// <summary>
		/// The known Auto Discover URL to use for connecting to the exchange server
		/// </summary>
		public Uri AutodiscoverUrl { get; set; }

		/// <summary>
		/// The username to use for connecting to the Exchange service
		/// </summary>
		public String UserName { get; set; }

		/// <summary>
		/// The domain of the connection account
		/// </summary>
		public String Domain { get; set; }

		/// <summary>
		/// The plain text value of the raw password used for login
		/// </summary>
		public String RawPassword { get; set; }

		/// <summary>
		/// Sets the flag to use the current logged in users information rather than passed in connection information
		/// </summary>
		public bool UseDefault { get; set; }
	}
}
