using System;
using System.Runtime.Serialization;
using System.Security.Principal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Services
{
	/// <summary>
	/// The identity of a user of the server: the name and display name the server knows the user
	/// by, the scheme the user signs in with, and whether and when the sign-in succeeded. Name and
	/// display name are filled in from the server during authentication.
	/// </summary>
	[Serializable]
	internal class EltenoIdentity : IIdentity, ISerializable
	{
		private static class SerializationKeys
		{
			public const string Name = "name";
			public const string DisplayName = "displayName";
			public const string AuthenticationScheme = "authenticationScheme";
		}

		private string name;

		private string displayName;

		private readonly AuthenticationScheme authenticationScheme;

		/// <summary>
		/// The sign-in state is not serialized: a deserialized identity must sign in again.
		/// </summary>
		[NonSerialized]
		private bool isAuthenticated;

		[NonSerialized]
		private DateTime? authenticationTime;

		/// <summary>
		/// Creates an identity that is not yet authenticated.
		/// </summary>
		/// <param name="name">The user name.</param>
		/// <param name="displayName">The display name, or null to show the user name.</param>
		/// <param name="authenticationScheme">The scheme the identity signs in with.</param>
		public EltenoIdentity(string name, string displayName, AuthenticationScheme authenticationScheme)
		{
			this.name = name;
			this.displayName = displayName;
			this.authenticationScheme = authenticationScheme;
		}

		/// <summary>
		/// Deserialization constructor.
		/// </summary>
		protected EltenoIdentity(SerializationInfo info, StreamingContext context)
		{
			Robustness.ValidateArgumentNotNull(nameof(info), info);

			this.name = GetValue<string>(info, SerializationKeys.Name, null, false);
			this.displayName = GetValue<string>(info, SerializationKeys.DisplayName, null, true);
			this.authenticationScheme = GetValue<AuthenticationScheme>(info, SerializationKeys.AuthenticationScheme, null, false);
		}

		/// <summary>
		/// The credentials to send with plain web requests (downloads) for this identity: the
		/// process's own Windows credentials, since this identity holds no password.
		/// </summary>
		public virtual System.Net.ICredentials GenerateCredentials()
		{
			return System.Net.CredentialCache.DefaultCredentials;
		}

		/// <summary>
		/// The user name, as the server knows it once authenticated.
		/// </summary>
		public string Name => this.name;

		/// <summary>
		/// The name to show for the user; the user name when the server gave no display name.
		/// </summary>
		public string DisplayName => string.IsNullOrEmpty(this.displayName) ? this.name : this.displayName;

		/// <summary>
		/// The scheme the identity signs in with.
		/// </summary>
		public AuthenticationScheme AuthenticationScheme => this.authenticationScheme;

		/// <summary>
		/// The name of <see cref="AuthenticationScheme"/>.
		/// </summary>
		public string AuthenticationType => this.authenticationScheme.ToString();

		/// <summary>
		/// True from a successful sign-in until <see cref="SetUnAuthorized"/>.
		/// </summary>
		public bool IsAuthenticated => this.isAuthenticated;

		/// <summary>
		/// When the last successful sign-in happened (UTC), or null if there was none. Compared
		/// before and after a failed request to tell whether someone signed in again meanwhile.
		/// </summary>
		public DateTime? AuthenticationTime => this.authenticationTime;

		/// <summary>
		/// Sets the user name the server reports for the identity.
		/// </summary>
		public void SetName(string newName)
		{
			this.name = newName;
		}

		/// <summary>
		/// Sets the display name the server reports for the identity.
		/// </summary>
		public void SetDisplayName(string newDisplayName)
		{
			this.displayName = newDisplayName;
		}

		/// <summary>
		/// Marks the identity signed in, now.
		/// </summary>
		public void SetAuthenticated()
		{
			this.authenticationTime = DateTime.UtcNow;
			this.isAuthenticated = true;
		}

		/// <summary>
		/// Marks the identity signed out or rejected by the server; the time of the last sign-in
		/// is kept.
		/// </summary>
		public void SetUnAuthorized()
		{
			this.isAuthenticated = false;
		}

		/// <summary>
		/// Populates a <see cref="SerializationInfo"/> with the data needed to serialize the identity.
		/// </summary>
		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			Robustness.ValidateArgumentNotNull(nameof(info), info);

			info.AddValue(SerializationKeys.Name, this.name);
			info.AddValue(SerializationKeys.DisplayName, this.displayName);
			info.AddValue(SerializationKeys.AuthenticationScheme, this.authenticationScheme);
		}

		/// <summary>
		/// Reads a value written by <see cref="GetObjectData"/> or a subclass. The value is looked up
		/// under <paramref name="key"/>, and then under "<paramref name="typeQualifier"/>.<paramref name="key"/>"
		/// when a qualifier is given.
		/// </summary>
		/// <param name="info">The serialization info.</param>
		/// <param name="key">The name the value was stored under.</param>
		/// <param name="typeQualifier">The type name older versions prefixed the key with, or null.</param>
		/// <param name="optional">If true, a missing value gives default(T); otherwise it throws.</param>
		/// <exception cref="SerializationException">The value is missing and not optional.</exception>
		protected static T GetValue<T>(SerializationInfo info, string key, string typeQualifier, bool optional)
		{
			Robustness.ValidateArgumentNotNull(nameof(info), info);

			string qualifiedKey = typeQualifier == null ? null : typeQualifier + "." + key;
			foreach (SerializationEntry entry in info)
			{
				if (entry.Name == key || entry.Name == qualifiedKey)
				{
					return (T)info.GetValue(entry.Name, typeof(T));
				}
			}

			if (optional)
			{
				return default(T);
			}

			throw new SerializationException("The serialized identity holds no value '" + key + "'.");
		}

		/// <summary>
		/// Returns the user name, display name, scheme and sign-in state.
		/// </summary>
		public override string ToString()
		{
			return Localization.FormatInvariant("{0} ({1}), {2}, authenticated {3}", this.name, this.displayName, this.authenticationScheme, this.isAuthenticated);
		}
	}
}
