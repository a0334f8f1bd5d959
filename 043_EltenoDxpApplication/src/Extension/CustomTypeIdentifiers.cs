using System;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Extension
{
	/// <summary>
	/// Base class to be used for defining identifiers related to visualizations and tools.
	/// Since TypeIdentifier's are supposed to be unique Elteno may throw an exception
	/// if a TypeIdentifier is registered twice.
	/// </summary>
	[ApiExtendable]
	[ApiVersion("2.0")]
	public abstract class CustomTypeIdentifiers : TypeIdentifiers
	{
		/// <summary>
		/// Creates a new CustomTypeIdentifiers.
		/// </summary>
		[ApiVersion("2.0")]
		protected CustomTypeIdentifiers()
		{
		}

		/// <summary>
		/// Creates a CustomTypeIdentifiers instance from the specified values.
		/// </summary>
		/// <param name="name">A unique name for the type identifier</param>
		/// <param name="displayName">A textual description of the identifier.</param>
		/// <param name="description">A textual description of the identifier.</param>
		/// <returns>Returns the created object</returns>
		[ApiVersion("2.0")]
		protected static CustomTypeIdentifier CreateTypeIdentifier(string name, string displayName, string description)
		{
			// Name and display name must be non-empty, while the description may be an empty
			// string but not null.
			Robustness.ValidateArgumentNotNullOrEmptyString("name", name);
			Robustness.ValidateArgumentNotNullOrEmptyString("displayName", displayName);
			Robustness.ValidateArgumentNotNull("description", description);

			// The "Elteno." prefix is kept for built-in identifiers. The check is ordinal and
			// case-sensitive, so "elteno.X" passes.
			if (name.StartsWith("Elteno.", StringComparison.Ordinal))
			{
				throw new ArgumentException(Localization.FormatInvariant("The name '{0}' must not start with 'Elteno.'.", name));
			}

			return new CustomTypeIdentifier(name, displayName, description);
		}
	}
}
