using System;

using Elteno.Dxp.Data.Collections;

namespace Elteno.Dxp.Data.Access.Adapters
{
	/// <summary>
	/// Represents the key part of a <see cref="CredentialsCache"/> entry that corresponds to a <see cref="AdapterCredentials"/> object.
	/// </summary>
	internal sealed class CredentialsCacheKey
	{
		/// <summary>
		/// Represents the absence of credentials.
		/// </summary>
		public static readonly CredentialsCacheKey None = new CredentialsCacheKey();

		private readonly System.Collections.Generic.IReadOnlyList<string> components;

		/// <summary>
		/// None has no components, so it adds no strings to the hash.
		/// </summary>
		private CredentialsCacheKey(params string[] components)
		{
			this.components = components;
		}

		/// <summary>
		/// Creates a key for integrated credentials.
		/// </summary>
		/// <param name="windowsUserName">The Windows user name.</param>
		/// <returns>The credentials cache key.</returns>
		public static CredentialsCacheKey Integrated(string windowsUserName)
		{
			return new CredentialsCacheKey(windowsUserName);
		}

		/// <summary>
		/// Creates the key for the specified credentials.
		/// </summary>
		/// <param name="credentials">The credentials.</param>
		/// <returns>A credentials cache key.</returns>
		public static CredentialsCacheKey From(AdapterCredentials credentials)
		{
			// Basic credentials key on user name and password, token credentials on the access
			// token alone; a token with no access token throws.
			return
				credentials.Handle(
					x => new CredentialsCacheKey(x.Username, x.Password),
					x => new CredentialsCacheKey(x.AccessToken ?? throw new InvalidOperationException("Cannot create a cache key without an access token.")));
		}

		public void AddTo(HashValueBuilder hvb)
		{
			hvb.AddStrings(this.components);
		}
	}
}
