 namespace Elteno.Dxp.Framework.DocumentModel
    {
		using System;
		using Elteno.Dxp.Internal;
		using Utilities = Elteno.Dxp.Internal.Utilities;

		/// <summary>
		/// Class provides factory methods for <see cref="TypeIdentifier"/> instances for the framework namespace.
		/// </summary>
		[ApiVersion("2.0")]
        public abstract class TypeIdentifiers
        {
			/// <summary>
			/// The internal constructor prevents derivation outside this assembly, so the class
			/// serves only as a holder of the static factories.
			/// </summary>
			[Protected]
            internal TypeIdentifiers()
            {
            }

			/// <summary>
			/// Factory method that creates a type identifier that are guaranteed to be unique within the Elteno namespace.
			/// </summary>
			/// <remarks>
			/// This method only exists to check that the parameters are valid.
			/// </remarks>
			/// <param name="name">The full name of the type.</param>
			/// <param name="displayName">The display name of the type.</param>
			/// <returns>A type identifier.</returns>
			[Protected]
			internal static TypeIdentifier CreateEltenoTypeIdentifier(string name, string displayName)
			{
				return CreateEltenoTypeIdentifier(name, displayName, string.Empty);
			}

			/// <summary>
			/// Factory method that creates a type identifier that are guaranteed to be unique within the Elteno namespace.
			/// </summary>
			/// <remarks>
			/// This method only exists to check that the parameters are valid.
			/// </remarks>
			/// <param name="name">The full name of the type.</param>
			/// <param name="displayNameGetter">Getter for the display name of the type.</param>
			/// <returns>A type identifier.</returns>
			[Protected]
			internal static TypeIdentifier CreateEltenoTypeIdentifier(string name, Func<string> displayNameGetter)
			{
				// A getter returning empty text stands in for a missing description, keeping the
				// locale-sensitive path for both values.
				return CreateEltenoTypeIdentifier(name, displayNameGetter, () => string.Empty);
			}

			/// <summary>
			/// Factory method that creates a type identifier that are guaranteed to be unique within the Elteno namespace.
			/// </summary>
			/// <remarks>
			/// This method only exists to check that the parameters are valid.
			/// </remarks>
			/// <param name="name">The full name of the type.</param>
			/// <param name="displayName">The display name of the type.</param>
			/// <param name="description">The description of the type.</param>
			/// <returns>A type identifier.</returns>
			[Protected]
			internal static TypeIdentifier CreateEltenoTypeIdentifier(string name, string displayName, string description)
			{
				// Display name must be non-empty, but the description may be empty, which is how
				// the two-argument overload passes string.Empty.
				Utilities.Robustness.ValidateArgumentNotNullOrEmptyString("name", name);
				Utilities.Robustness.ValidateArgumentNotNullOrEmptyString("displayName", displayName);
				Utilities.Robustness.ValidateArgumentNotNull("description", description);

				// Validation runs before the prefix check so a null name raises the argument error
				// rather than failing inside StartsWith.
				if (!name.StartsWith("Elteno.", StringComparison.Ordinal))
				{
					throw new ArgumentException(Utilities.Localization.Format("The name '{0}' must start with 'Elteno.'.", name));
				}

				return new TypeIdentifier(name, displayName, description);
			}

			/// <summary>
			/// Factory method that creates a type identifier that are guaranteed to be unique within the Elteno namespace.
			/// </summary>
			/// <remarks>
			/// This method only exists to check that the parameters are valid.
			/// </remarks>
			/// <param name="name">The full name of the type.</param>
			/// <param name="displayNameGetter">Getter for the display name of the type.</param>
			/// <param name="descriptionGetter">Getter for the description of the type.</param>
			/// <returns>A type identifier.</returns>
			[Protected]
			internal static TypeIdentifier CreateEltenoTypeIdentifier(string name, Func<string> displayNameGetter, Func<string> descriptionGetter)
			{
				Utilities.Robustness.ValidateArgumentNotNullOrEmptyString("name", name);
				// Only the delegates are checked for null; whatever they return is left to the
				// caller.
				Utilities.Robustness.ValidateArgumentNotNull("displayNameGetter", displayNameGetter);
				Utilities.Robustness.ValidateArgumentNotNull("descriptionGetter", descriptionGetter);

				// The prefix check uses ordinal comparison so the result never depends on the
				// current culture; "elteno.X" or "EltenoX" is rejected, "Elteno.X" passes.
				if (!name.StartsWith("Elteno.", StringComparison.Ordinal))
				{
					throw new ArgumentException(Utilities.Localization.Format("The name '{0}' must start with 'Elteno.'.", name));
				}

				// Only the getters are stored, so the display name and description are not read
				// here and their values are never checked for empty text.
				return TypeIdentifier.CreateTypeIdentifierWithLocaleSensitiveResources(name, displayNameGetter, descriptionGetter);
			}
		}
    }
