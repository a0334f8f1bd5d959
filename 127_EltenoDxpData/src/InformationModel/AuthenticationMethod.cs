using System;
using System.ComponentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.InformationModel;

/// <summary>
/// One of the authentication methods defined in ZALVINIA that Information Services can support.
/// </summary>
[ImmutableObject(true)]
internal sealed class AuthenticationMethod
{
	/// <summary>
	/// Order gives the underlying values; reordering changes any stored or compared numbers.
	/// </summary>
	internal enum AuthenticationMethodId
	{
		UsernamePassword,
		OAuth2,
		Kerberos,
		Custom,
		Unknown,
	}

	/// <summary>
	/// Fixed shared instances; the private constructor means no other values can exist.
	/// </summary>
	public static readonly AuthenticationMethod UsernamePassword = new(AuthenticationMethodId.UsernamePassword, Properties.Resources.InformationServicesAuthMethUsernamePasswordDisplayName);

	public static readonly AuthenticationMethod OAuth2 = new(AuthenticationMethodId.OAuth2, Properties.Resources.InformationServicesAuthMethOAuth2DisplayName);

	public static readonly AuthenticationMethod Kerberos = new(AuthenticationMethodId.Kerberos, Properties.Resources.InformationServicesAuthMethKerberosDisplayName);

	public static readonly AuthenticationMethod Custom = new(AuthenticationMethodId.Custom, Properties.Resources.InformationServicesAuthMethCustomDisplayName);

	public static readonly AuthenticationMethod Unknown = new(AuthenticationMethodId.Unknown, Properties.Resources.InformationServicesAuthMethUnknownDisplayName);

	private AuthenticationMethod(AuthenticationMethodId authenticationMethodId, string displayName)
	{
		Identifier = authenticationMethodId;
		DisplayName = displayName;
	}

	/// <summary>
	/// The unique identifier of this authentication method.
	/// The identifier can be one of the pre-defined types defined in
	/// <see cref="AuthenticationMethodId"/>.
	/// </summary>
	internal AuthenticationMethodId Identifier
	{
		get;
	}

	/// <summary>
	/// The display name for this authentication method.
	/// </summary>
	internal string DisplayName
	{
		get;
	}

	public static bool operator == (AuthenticationMethod? left, AuthenticationMethod? right)
	{
		if (left is null)
		{
			return right is null;
		}

		// Equals compares only Identifier, so two instances with the same id are equal whatever
		// their display names.
		return left.Equals(right);
	}

	public static bool operator != (AuthenticationMethod? left, AuthenticationMethod? right)
	{
		return !(left == right);
	}

	public override bool Equals(object? obj)
	{
		return obj is AuthenticationMethod other
			&& Identifier.Equals(other.Identifier);
	}

	public override int GetHashCode()
	{
		// The hash also uses DisplayName, though Equals ignores it; equal instances hash alike
		// only when their names match too.
		return (37 * Identifier.GetHashCode()) + DisplayName.GetHashCodeOrdinal();
	}

	public override string ToString()
	{
		return DisplayName;
	}
}
