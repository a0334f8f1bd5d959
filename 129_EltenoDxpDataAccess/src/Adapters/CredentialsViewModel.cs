using System.ComponentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Access.Adapters
{
	/// <summary>
	/// Holds a view model of credentials as properties, to be used as the settings of a prompt settings dialog box.
	/// </summary>
	[ImmutableObject(true)]
	[DataAccessApi]
	public sealed class CredentialsViewModel
	{
		/// <summary>
		/// Null credentials leave UserId and Password as null, which makes GetCredentials return
		/// null for basic authentication.
		/// </summary>
		internal CredentialsViewModel(bool useDatabaseCredentials, AdapterCredentials currentCredentials)
		{
			UseDatabaseCredentials = useDatabaseCredentials;
			if (currentCredentials != null)
			{
				currentCredentials.Handle(
					basic =>
					{
						UserId = basic.Username;
						Password = basic.Password;
					},
					token =>
					{
						// Token credentials are kept as JSON in Password, and UserId is cleared,
						// so Token can rebuild them later.
						UserId = string.Empty;
						Password = token.ToJson();
					});
			}
		}

		internal CredentialsViewModel()
		{
			UseDatabaseCredentials = false;
			UserId = string.Empty;
			Password = string.Empty;
		}

		/// <summary>
		/// Whether to use credentials provided by the data source (Login and password).
		/// </summary>
		public bool UseDatabaseCredentials { get; set; }

		/// <summary>
		/// The user ID to be used to access the data source.
		/// </summary>
		public string UserId { get; set; }

		/// <summary>
		/// The password to be used to access the data source.
		/// </summary>
		public string Password { get; set; }

		/// <summary>
		/// The access token
		/// </summary>
		public AdapterToken Token
		{
			// Reads back the token that SetCredentials or the constructor stored as JSON in
			// Password; an empty or null Password gives null.
			get
			{
				if (!string.IsNullOrEmpty(Password))
				{
					return AdapterToken.FromJson(Password);
				}

				return null;
			}
			set
			{
				Password = value.ToJson();
			}
		}

		/// <summary>
		/// The result depends on the authentication method: none for the first case, basic
		/// credentials for the next two, and the token for the last.
		/// </summary>
		internal AdapterCredentials GetCredentials(DataAdapterAuthenticationMethod authenticationMethod)
		{
			// Gives no credentials, rather than partial ones, when either field is null.
			BasicAdapterCredentials Basic()
			{
				return UserId == null || Password == null
					? null
					: new BasicAdapterCredentials(UserId, Password);
			}

			return authenticationMethod.Handle<AdapterCredentials>(
				null,
				Basic,
				Basic,
				() => Token);
		}

		/// <summary>
		/// Mirrors the constructor's mapping, so a token stays retrievable through Token.
		/// </summary>
		internal void SetCredentials(AdapterCredentials credentials)
		{
			credentials.Handle(
				x =>
				{
					UserId = x.Username;
					Password = x.Password;
				},
				x =>
				{
					UserId = string.Empty;
					Password = x.ToJson();
				});
		}
	}
}
