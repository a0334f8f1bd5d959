using System;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Access.Adapters
{
	/// <summary>
	/// A class that represents the credentials value for a data source.
	/// </summary>
	[DataAccessApi]
	public sealed class AdapterCredentialsValue
	{
		/// <summary>
		/// The wrapped credentials are either basic or a token; the public constructors both route
		/// here so the null check covers both.
		/// </summary>
		private AdapterCredentialsValue(AdapterCredentials credentials)
		{
			Robustness.ValidateArgumentNotNull(nameof(credentials), credentials);
			Value = credentials;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AdapterCredentialsValue"/> class.
		/// </summary>
		/// <param name="username">The username for the credentials.</param>
		/// <param name="password">The password for the credentials.</param>
		public AdapterCredentialsValue(string username, string password) : this(new BasicAdapterCredentials(username, password))
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AdapterCredentialsValue"/> class.
		/// </summary>
		/// <param name="token">The token for the credentials.</param>
		public AdapterCredentialsValue(AdapterToken token) : this(token as AdapterCredentials)
		{
		}

		/// <summary>
		/// Gets the username for this credentials value.
		/// </summary>
		public string Username => Value.Handle(
			x => x.Username,
			_ => throw new InvalidOperationException("Username is not available when using token authentication."));

		/// <summary>
		/// Gets the password for this credentials value.
		/// </summary>
		public string Password => Value.Handle(
			x => x.Password,
			_ => throw new InvalidOperationException("Password is not available when using token authentication."));

		/// <summary>
		/// Gets the token for this credentials value.
		/// </summary>
		public AdapterToken Token => Value.Handle(_ => throw new InvalidOperationException("Token is not available when using basic authentication."), x => x);

		/// <summary>
		/// Username and Password throw unless this holds basic credentials, and Token throws unless
		/// it holds a token.
		/// </summary>
		internal AdapterCredentials Value { get; }

		/// <summary>
		/// Maps a null input to a null value instead of throwing, so callers can pass optional
		/// credentials straight through.
		/// </summary>
		internal static AdapterCredentialsValue Create(AdapterCredentials credentials)
			=> credentials is null ? null : new AdapterCredentialsValue(credentials);
	}
}
