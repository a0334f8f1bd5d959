using System;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Internal;


namespace Elteno.Dxp.Data.Access.Modeling {

	/// <summary>Serves as a base class for data adapter credentials prompt models.</summary>
	[DataAccessApi]
	[Obsolete("Use models based on AdapterCredentialsPromptModelBase instead.")]
	public abstract class DataAdapterCredentialsPromptModelBase : AdapterCredentialsPromptModelBase {

		/// <summary>Gets the user ID.</summary>
		public abstract string UserId { get; }

		/// <summary>Gets the password.</summary>
		public abstract string Password { get; }

		/// <summary>Gets a value indicating whether the user provided valid credentials. Typically set by the credentials prompt operator.</summary>
		public abstract bool ValidCredentials { get; }

		internal override AdapterCredentials Credentials {
			get {
				// A missing password means no credentials at all, even when a user ID is set.
				if (string.IsNullOrEmpty(Password)) {
					return null;
				}
				// A password with no user ID is tried as a token first, and becomes basic
				// credentials only if parsing fails.
				if (string.IsNullOrEmpty(UserId) && AdapterToken.TryParse(Password, out var token)) {
					return token;
				}
				return new BasicAdapterCredentials(UserId, Password);
			}
		}
	}
}
