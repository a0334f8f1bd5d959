/*
 * Wraps a credentials profile name as an immutable value whose equality and hash code ignore
 * letter case, so "Prod" and "PROD" identify the same profile.
 */
namespace Elteno.Dxp.Data.Access.Adapters
{
	#region Namespaces.

	using System;
	using System.ComponentModel;

	using Elteno.Dxp.Internal;

	#endregion

	[ImmutableObject(true)]
	internal sealed class AdapterCredentialsProfileName
	{
		/// <summary>
		/// Represents the empty profile name.
		/// </summary>
		public static readonly AdapterCredentialsProfileName Empty = new AdapterCredentialsProfileName(string.Empty);

		public AdapterCredentialsProfileName(string profileName)
		{
			this.Name = profileName;
		}

		public string Name { get; }
		
		public override string ToString()
		{
			return this.Name;
		}

		public override int GetHashCode()
		{
			// Upper-casing with the invariant culture before hashing keeps the hash in line with
			// the case-insensitive Equals, so equal names hash alike.
			return this.Name.ToUpperInvariant().GetHashCodeOrdinal();
		}

		public override bool Equals(object obj)
		{
			return obj is AdapterCredentialsProfileName other &&
				this.Name.Equals(other.Name, StringComparison.OrdinalIgnoreCase);
		}
	}
}
