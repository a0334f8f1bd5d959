/*
 * Parses the JSON answer of the REST user endpoint and copies its user, group and license data
 * onto a principal. LoginAndSetValuesOnPrincipal is the only entry point: it checks that a server
 * supports the REST login, sends a GET with retry, and lets Create deserialize and validate the
 * body before the values are applied. The nested response types mirror the JSON objects. Only
 * their public members feed the principal; the rest appear only in ToString for trace logging.
 */
using log4net;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Services.RestServices;
using Elteno.Dxp.Services.Http;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace Elteno.Dxp.Services.RestServices
{
	/// <summary>
	/// Represents the response to "<code>user/v1/me</code>".
	/// </summary>
	[DataContract]
	class LoginResponse
	{
		#region Properties

		[DataMember(Name = "user")]
		UserResponse User { get; set; }

		[DataMember(Name = "groups")]
		GroupResponse[] Groups { get; set; }

		[DataMember(Name = "licenses")]
		Dictionary<string, string[]> Licenses { get; set; }

		[DataMember(Name = "named-user-licenses")]
		NamedUserLicenseResponse[] NamedUserLicenses { get; set; }

		[DataMember(Name = "subscription")]
		SubscriptionInformationResponse SubscriptionInformation { get; set; }

		/// <summary>
		/// Picks the named-user license with the highest rank, or null when the array is missing or
		/// empty. OrderByDescending is stable, so ties go to the earliest entry: ranks 1, 3, 3
		/// yield the first rank-3 license.
		/// </summary>
		NamedUserLicenseResponse NamedUserLicense
		{
			get
			{
				return NamedUserLicenses is {Length: > 0} named ? named.OrderByDescending(r => r.Rank).First() : null;
			}
		}

		#endregion

		#region Constructors

		/// <summary>
		/// Instances come only from deserialization in Create.
		/// </summary>
		private LoginResponse()
		{
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Login and set servers, licenses, and other information on the passed in principal.
		/// </summary>
		/// <param name="principal">The principal to set values on.</param>
		/// <returns>If the method was successful or <c>false</c> if the feature is unsupported.</returns>
		public static bool LoginAndSetValuesOnPrincipal(EltenoPrincipal principal)
		{
			// A false return tells the caller to log in through the SOAP service instead, and
			// nothing on the principal is changed.
			if (!Servers.GetAnyServerInformation().SupportsLoginServiceUsingRestVersion)
			{
				Log.Debug("Use SOAP service for login.");
				return false;
			}

			Log.Debug("Use REST service for login.");
			// Create runs inside the response callback, so parsing and validation happen before
			// any value is applied to the principal.
			LoginResponse response = EltenoHttpClient.ExecuteRequestOnAnyEltenoServerWithRetry(
				new Uri("/elteno/rest/user/v1/me", UriKind.Relative),
				principal,
				RetryOptions.AllowDuplicates, RequestOptions.Get(), 
				null,
				r => Create(r.GetBodyAsStreamNotNull()));

			principal.EltenoIdentity.SetName(response.User.CompositeName);
			principal.EltenoIdentity.SetDisplayName(response.User.DisplayName);
			// Groups was validated as non-null in Create, so an empty array simply passes no
			// groups.
			principal.SetGroupsAndRoles(response.Groups.Select(g => (g.Name, g.Domain)));
			// A named-user license takes precedence over subscription information. When neither is
			// present, the license names already on the principal are left as they were.
			if (response.NamedUserLicense != null)
			{
				principal.UserLicenseDisplayName = response.NamedUserLicense.DisplayName;
				principal.UserLicenseName = response.NamedUserLicense.Name;
			}
			else if (response.SubscriptionInformation != null)
			{
				principal.UserLicenseDisplayName = response.SubscriptionInformation.DisplayName;
				principal.UserLicenseName = response.SubscriptionInformation.Name;
			}

			principal.SetTemporaryLicenseCacheData(response.Licenses);

			return true;
		}

		private static LoginResponse Create(System.IO.Stream stream)
		{
			// UseSimpleDictionaryFormat lets a plain JSON object such as {"a": ["x"]} map onto the
			// Licenses dictionary instead of a key/value array.
			DataContractJsonSerializerSettings settings = new DataContractJsonSerializerSettings
			{
				DateTimeFormat = new DateTimeFormat("ISO-8601"),
				UseSimpleDictionaryFormat = true,
			};
			
			LoginResponse response = (LoginResponse) new DataContractJsonSerializer(typeof(LoginResponse), settings).ReadObject(stream);
			// User, Groups and Licenses are required. NamedUserLicenses and
			// SubscriptionInformation may be absent and are checked for null where they are used.
			Robustness.ValidateArgumentNotNull("LoginResponse", response);
			Robustness.ValidateArgumentNotNull("User", response.User);
			Robustness.ValidateArgumentNotNull("Groups", response.Groups);
			Robustness.ValidateArgumentNotNull("Licenses", response.Licenses);
			if (EltenoHttpClient.IsHttpTraceEnabled)
			{
				Log.DebugFormat("Login response:\n{0}", response);
			}

			return response;
		}

		/// <summary>
		/// Used for trace logging. It assumes the required members are set, as Create guarantees,
		/// and prints "---" when there are no named-user licenses.
		/// </summary>
		public override string ToString()
		{
			StringBuilder text = new StringBuilder();
			text.AppendLine(User.ToString());
			text.AppendLine(string.Join<GroupResponse>("\n", Groups!));
			text.AppendLine(string.Join("\n", Licenses!.Select(kvp => kvp.Key + ": [" + string.Join(", ", kvp.Value!) + "]")));
			text.AppendLine(NamedUserLicenses == null ? "---" : string.Join<NamedUserLicenseResponse>("\n", NamedUserLicenses!));
			text.AppendLine(SubscriptionInformation?.ToString());
			return text.ToString();
		}

		#endregion

		#region Private stuff

		private static readonly ILog Log = LogManager.GetLogger(typeof(LoginResponse));

		/// <summary>
		/// The serializer fills the private setters. Only DisplayName and CompositeName are read
		/// outside ToString.
		/// </summary>
		[DataContract]
		class UserResponse
		{
			#region Properties

			[DataMember(Name = "display-name")]
			public string DisplayName { get; private set; }

			[DataMember(Name = "composite-name")]
			public string CompositeName { get; private set; }

			[DataMember(Name = "name")]
			string UserName { get; set; }

			[DataMember(Name = "domain")]
			string Domain { get; set; }

			[DataMember(Name = "email")]
			string Email { get; set; }

			[DataMember(Name = "id")]
			Guid Id { get; set; }

			#endregion

			public override string ToString()
			{
				return $"{CompositeName} ({UserName}-{DisplayName}-{Domain}) {Email} [{Id}]";
			}
		}

		[DataContract]
		class GroupResponse
		{
			#region Properties
			
			[DataMember(Name = "name")]
			public string Name { get; private set; }

			[DataMember(Name = "domain")]
			public string Domain { get; private set; }

			[DataMember(Name = "composite-name")]
			string CompositeName { get; set; }

			[DataMember(Name = "display-name")]
			string DisplayName { get; set; }

			[DataMember(Name = "id")]
			Guid Id { get; set; }

			#endregion

			public override string ToString()
			{
				return $"{DisplayName} ({Name} - {Domain} / {CompositeName}) [{Id}]";
			}
		}
		
		[DataContract]
		class NamedUserLicenseResponse
		{
			[DataMember(Name = "display-name")]
			public string DisplayName { get; private set; }

			[DataMember(Name = "rank")]
			public int Rank { get; private set; }

			/// <summary>
			/// The JSON "id" value becomes the license Name stored on the principal.
			/// </summary>
			[DataMember(Name = "id")]
			public string Name { get; set; }

			public override string ToString()
			{
				return $"{Name} ({DisplayName}) {Rank}";
			}
		}
		
		[DataContract]
		class SubscriptionInformationResponse
		{
			[DataMember(Name = "display-name")]
			public string DisplayName { get; private set; }
			
			[DataMember(Name = "name")]
			public string Name { get; private set; }

			[DataMember(Name = "starts")]
			string StartsText { get; set; }

			[DataMember(Name = "expires")]
			string ExpiresText { get; set; }

			[DataMember(Name = "renews")]
			string RenewsText { get; set; }

			[DataMember(Name = "expired")]
			bool Expired { get; set; }

			[DataMember(Name = "manage-subscription-url")]
			string ManageSubscriptionUrl { get; set; }

			public override string ToString()
			{
				return $"{DisplayName} ({Name}) [{StartsText}->{ExpiresText} ({RenewsText} at {ManageSubscriptionUrl}) Expired: {Expired}";
			}
		}

		#endregion
	}
}
