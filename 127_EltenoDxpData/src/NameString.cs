using Elteno.Dxp.Framework.DocumentModel;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text.RegularExpressions;

namespace Elteno.Dxp.Data
{
	using Elteno.Dxp.Data.Properties;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Utilities;
	using Elteno.Dxp.Internal.Utilities.Collections;

	/// <summary>
	/// Provides helper methods and constants for instances of <see cref="string"/> that are used to
	/// represent standard document objects that have <see cref="NameAttribute"/>, such as tables
	/// and columns.
	/// </summary>
	[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods",
		Justification = "This is a special class for manipulating names, in this class we are OK with null as a name (but we do check for it before atteampting to normalize instances strings)."),
	ApiVersion("2.0")]
	public static class NameString
	{
		/// <summary>
		/// Returns the maximum length allowed for a name string in Elteno.
		/// </summary>
		///
		/// <value>
		/// The maximum length (number of characters) that a name string can have.
		/// </value>
		[ApiVersion("2.0")]
		public static int MaxLength
		{
			[ApiVersion("2.0")] get { return 1000; }
		}

		/// <summary>
		/// Tests whether or not then specified names are equivalent (ignoring case).
		/// </summary>
		/// <param name="s1">The first string.</param>
		/// <param name="s2">The second string.</param>
		/// <returns>
		/// True if they are equivalent, otherwise false.
		/// </returns>
		///
		/// <exception cref="InvalidOperationException">
		/// Thrown if either name is null or empty.
		/// </exception>
		[ApiVersion("2.0")]
		public static bool AreEquivalentNameStrings(string s1, string s2)
		{
			ValidateNameArgument("s1", s1, false);
			ValidateNameArgument("s2", s2, false);

			// The names are compared after trimming and normalization, using the current culture
			// and ignoring case. Other members of this class compare ordinally, so the results
			// here can differ from theirs for some cultures.
			return (AsNormalizedNameString(s1).Equals(AsNormalizedNameString(s2), StringComparison.CurrentCultureIgnoreCase));
		}

		/// <summary>
		/// Converts the specified name to a 'legal' name string.
		/// </summary>
		///
		/// <exception cref="ArgumentNullException">
		/// Thrown if <paramref name="name"/> is null.
		/// </exception>
		///
		/// <param name="name">The name to convert.</param>
		///
		/// <returns>
		/// A legal name string based on the specified name.  Leading and traling
		/// space will be removed and the resulting string will be normalized.  There is no guarantee
		/// that the returned name does not conflict with an existing name.
		/// </returns>
		[ApiVersion("2.0")]
		public static string AsNormalizedNameString(string name)
		{
			ValidateNameArgument("name", name, false);
			return name.Trim().Normalize();
		}

		/// <summary>
		/// Creates a unique name by using the specified default name and confirming it
		/// doesn't exist in the takenNames.
		/// If the no two names collide with eachother - it will be guaranteed that the returned name
		/// will not collided with any names from the takenNames collection.
		/// </summary>
		/// <param name="suggestedName">The default name to use.</param>
		/// <param name="takenNames">A collection of names that are already taken.</param>
		///
		/// <exception cref="ArgumentException">
		/// Thrown if <paramref name="takenNames" /> is null.
		/// </exception>
		/// <exception cref="InvalidOperationException">
		/// Thrown if <paramref name="suggestedName" /> is null, empty or consists of whitespace.
		/// </exception>
		///
		/// <returns>
		/// A unique and legal name based on <paramref name="suggestedName"/>.
		/// </returns>
		[ApiVersion("2.0")]
		public static string CreateUniqueName(string suggestedName, IEnumerable<string> takenNames)
		{
			Robustness.ValidateArgumentNotNull("takenNames", takenNames);
			//Since we can't return a null or empty name suggestion (it would not pass the test on name strings)
			//we ensure that we don't send it in here
			Robustness.ValidateNotNullOrEmptyNameSuggestion(suggestedName);

			bool nameClashed;
			return CreateUniqueNameAllowEmpty(suggestedName, takenNames, out nameClashed);
		}

		/// <summary>
		/// Generates a list of unique and legal name strings from a list of
		/// original names. Empty names will be replaced with the default name, as will
		/// any null or empty strings in the collection.
		/// The names are normalized and subsequent names that collide with name strings with smaller indexes will
		/// have a number appended to them, (1), (2) etc. At least one name string will be returned for each
		/// original string.
		/// </summary>
		///
		/// <param name="defaultName">
		/// The name that will be used for original names if they are null or empty.
		/// If set to null or empty, names are not allowed to be null or empty.
		/// </param>
		/// <param name="originalNames">The collection of original names.</param>
		///
		/// <returns>
		/// A collection of unique, valid and legal names based on the original names.
		/// </returns>
		/// 
		/// <exception cref="ArgumentException">
		/// If <paramref name="defaultName"/> is null or empty and one or more names in the 
		/// original collection is empty. If names in <paramref name="originalNames"/> are found too long
		/// they are truncated to <see cref="NameString.MaxLength"/>.
		/// </exception>
		[ApiVersion("2.0")]
		public static IList<string> CreateUniqueNameCollection(string defaultName, IEnumerable<string> originalNames)
		{
			// Counters are keyed case-insensitively, so "Name" and "name" share one entry and the
			// later one gets a suffix. Each value holds the last suffix handed out for that base
			// name.
			var validatedNames = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
			var retList = new List<string>();

			foreach (string originalName in originalNames)
			{

				string tempName = originalName;
				// Whitespace-only names count as empty here, so they also take the default name.
				if (string.IsNullOrWhiteSpace(tempName))
				{
					if (string.IsNullOrWhiteSpace(defaultName))
					{
						throw new ArgumentException(
							"The original name collection contains a null or empty name , and no default name was provided.");
					}
					tempName = defaultName;
				}
				// Cut before normalizing, so the string passed on is never longer than MaxLength;
				// normalizing may still change its length.
				if (tempName.Length > MaxLength)
				{
					tempName = tempName.Substring(0, MaxLength);
				}

				tempName = AsNormalizedNameString(tempName);

				// A long name that is already taken is cut to leave ten characters for a " (n)"
				// suffix. For example, a 995-character duplicate becomes 990 characters, and "
				// (2)" then brings it to 994.
				if (tempName.Length > MaxLength - 10 && validatedNames.ContainsKey(tempName))
				{
					tempName = tempName.Substring(0, MaxLength - 10);
				}

				string uniqueName = tempName;

				while (validatedNames.ContainsKey(uniqueName))
				{
					// The pre-increment writes the new counter back into the dictionary, so the
					// next duplicate of the same base name carries on from there instead of
					// testing 2 again.
					uniqueName = tempName + " (" + ++validatedNames[tempName] + ")";
					// This only happens when the base name is still close to MaxLength. The base
					// then loses one character and is registered with counter 0, so the loop
					// either takes the shorter name as it is or suffixes it from 1 upward.
					if (uniqueName.Length > MaxLength)
					{
						tempName = tempName.Substring(0, tempName.Length - 1);
						uniqueName = tempName;
						validatedNames.Add(uniqueName, 0);
					}
				}

				tempName = uniqueName;
				// The chosen name is registered with counter 1. A later name equal to it then
				// first tries " (2)", and names that already end in a suffix are also blocked from
				// being handed out twice.
				validatedNames.Add(tempName, 1);
				retList.Add(tempName);
			}

			return retList;
		}

		/// <summary>
		/// Returns true if <paramref name="nameCandidate" /> is a valid name, a valid name:
		/// can't be null or empty, its length can't exceed <see cref="MaxLength"/>, its can't have
		/// leading or trailing whitespace.
		/// </summary>
		///
		/// <param name="nameCandidate">The candidate name.</param>
		///
		/// <returns>
		/// True if the candidate name is valid, otherwise false.
		/// </returns>
		[ApiVersion("2.0")]
		public static bool IsValidName(string nameCandidate)
		{
			if (string.IsNullOrWhiteSpace(nameCandidate))
			{
				return false;
			}

			if (nameCandidate.Length > MaxLength)
			{
				return false;
			}

			// A name with leading or trailing whitespace is rejected rather than trimmed.
			// AsNormalizedNameString is what produces names that pass this check.
			if (nameCandidate.Trim() != nameCandidate)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Tests if the specified name would be considered to be valid, when taking into account
		/// what could happen if the name was added to a collection of already used names.
		/// </summary>
		///
		/// <param name="suggestedName">The name for which to test validity.</param>
		/// <param name="takenNames">A collection of names that are already taken.</param>
		///
		/// <returns>
		/// True if the name would be valid, if it was added to the specified collection of names.
		/// Raises an exception if either <paramref name="suggestedName"/> is null or
		/// <paramref name="takenNames"/> is null.
		/// </returns>
		[ApiVersion("2.0")]
		public static bool IsValidUniqueName(string suggestedName, IEnumerable<string> takenNames)
		{
			Robustness.ValidateArgumentNotNull("takenNames", takenNames);

			if (string.IsNullOrWhiteSpace(suggestedName))
			{
				return false;
			}

			if (suggestedName.Length > MaxLength)
			{
				return false;
			}

			if (suggestedName.Trim() != suggestedName)
			{
				return false;
			}

			foreach (string name in takenNames)
			{
				// The comparison ignores case, so "Name" clashes with an existing "name".
				// Normalization is not applied to either side.
				if (suggestedName.Equals(name, StringComparison.OrdinalIgnoreCase))
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Validates the name of a <see cref="ICustomPropertyHolder"/>.
		/// </summary>
		///
		/// <param name="propertyName">The property name to validate.</param>
		///
		/// <exception cref="ArgumentException">
		/// If <paramref name="propertyName"/> is an empty string.
		/// </exception>
		[ApiVersion("2.0")]
		public static void ValidateCustomPropertyName(string propertyName)
		{
			NameString.ValidateCustomPropertyNameArgument("Name", propertyName);
		}

		/// <summary>
		/// Creates a unique name based on the suggested name, allowing the suggested name to be empty.
		/// </summary>
		internal static string CreateUniqueNameAllowEmpty(string suggestedName, IEnumerable<string> takenNames, out bool nameClashed)
		{
			Robustness.ValidateArgumentNotNull("takenNames", takenNames);

			// Taken names are compared ordinally and ignoring case. Duplicates in takenNames are
			// harmless.
			var takenNamesSet = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			takenNamesSet.AddRange(takenNames);

			// A blank suggestion becomes empty instead of throwing. If the empty name is taken,
			// the candidates are "(2)", "(3)" and so on.
			if (string.IsNullOrWhiteSpace(suggestedName))
			{
				suggestedName = string.Empty;
			}

			if (suggestedName.Length > MaxLength)
			{
				suggestedName = suggestedName.Substring(0, MaxLength);
			}

			suggestedName = suggestedName.Trim().Normalize();

			string tempSuggestedName = suggestedName;
			// An untaken suggestion is returned as it is, even if it already ends in a suffix like
			// " (3)".
			if (!takenNamesSet.Contains(tempSuggestedName))
			{
				nameClashed = false;
				return tempSuggestedName;
			}

			// A trailing " (n)" is stripped so that a clash on "Sales (2)" produces "Sales (3)"
			// and not "Sales (2) (2)". The first candidate checked is still the unstripped name.
			Regex suffixStripper = new Regex(@"[ ]\([0-9]+\)$");
			suggestedName = suffixStripper.Replace(suggestedName, string.Empty);

			//We start out with a suffix, one less than where we would want to start
			//that way incrementing the suffix will set it at the right one to start with
			int suffix = 1;
			// The loop ends when a free name is found. The != 0 test only fails if the counter
			// wraps past int.MaxValue back to zero.
			while (++suffix != 0)
			{
				//A bit ugly, but if multiple names are entered that would conflict with eachother
				//e.g. "name" and "name (2)" then the counter will move all the way up
				//and thereby provide a unique name - regardless.
				if (!takenNamesSet.Contains(tempSuggestedName))
				{
					break;
				}

				if (string.IsNullOrEmpty(suggestedName))
				{
					tempSuggestedName = "(" + suffix + ")";
				}
				else
				{
					tempSuggestedName = CreateNameWithSuffix(suggestedName, suffix);
				}
			}

			nameClashed = true;
			return tempSuggestedName;
		}

		/// <summary>
		/// Creates a uniq name using the specified default name and numberOfNames.
		/// The created name is guaranteed not to be empty.
		/// <para>
		/// The created name is guaranteed not to collide with any of the other returned names. You should not
		/// assume any other properties about the returned name other than just uniqueness.
		/// </para>
		/// </summary>
		///
		/// <param name="suggestedName">The default name to use.</param>
		/// <param name="numberOfNames">The number of uniqe names to return.</param>
		/// <exception cref="InvalidOperationException">
		/// Thrown if <paramref name="suggestedName"/> is null, empty or consists of whitespace
		/// and <paramref name="numberOfNames"/> is larger than zero.
		/// </exception>
		/// <returns>An enumerable containing the unique names, will always contain as many elements as <paramref name="numberOfNames"/>.</returns>
		/// <exception cref="ArgumentOutOfRangeException">
		/// Thrown if <paramref name="numberOfNames" /> is less than zero.
		/// </exception>
		[DoNotUseOutsideAssembly]
		internal static IList<string> CreateUniqueNameCollection(string suggestedName, int numberOfNames)
		{
			Robustness.ValidateArgumentNotNegative("numberOfNames", numberOfNames);

			var names = new List<string>();
			if (numberOfNames > 0)
			{
				//Since we can't return a null or empty name suggestion (it would not pass the test on name strings)
				//we ensure that it's not null or empty
				Robustness.ValidateNotNullOrEmptyNameSuggestion(suggestedName);

				if (suggestedName.Length > MaxLength)
				{
					suggestedName = suggestedName.Substring(0, MaxLength);
				}

				suggestedName = AsNormalizedNameString(suggestedName);

				names.Add(suggestedName);

				// Suffixes start at 2, so three names give "X", "X (2)" and "X (3)". None of these
				// names is checked against other names.
				for (int suffix = 2; suffix <= numberOfNames; suffix++)
				{
					names.Add(CreateNameWithSuffix(suggestedName, suffix));
				}
			}

			return names;
		}

		/// <summary>
		/// Creates a unique name using the specified suggested name and a set of taken names.
		/// </summary>
		///
		/// <param name="suggestedName">The suggested name.</param>
		/// <param name="takenNames">A set of names that are already taken.</param>
		///
		/// <returns>
		/// A unique name.
		/// </returns>
		internal static string CreateUniqueNameUsingSet(string suggestedName, IImmutableSet<string> takenNames)
		{
			Robustness.ValidateArgumentNotNull("takenNames", takenNames);
			Robustness.ValidateNotNullOrEmptyNameSuggestion(suggestedName);

			if (suggestedName.Length > MaxLength)
			{
				suggestedName = suggestedName.Substring(0, MaxLength);
			}

			suggestedName = AsNormalizedNameString(suggestedName);

			string tempSuggestedName = suggestedName;
			// Unlike the HashSet overload, this uses the set's own comparer, and stripping a
			// trailing " (n)" means the first candidate is the stripped base with " (2)".
			if (!takenNames.Contains(tempSuggestedName))
			{
				return tempSuggestedName;
			}

			Regex suffixStripper = new Regex(@"[ ]\([0-9]+\)$");
			suggestedName = suffixStripper.Replace(suggestedName, string.Empty);

			int suffix = 1;

			do
			{
				suffix++;
				tempSuggestedName = CreateNameWithSuffix(suggestedName, suffix);
			} while (takenNames.Contains(tempSuggestedName));

			return tempSuggestedName;
		}

		internal static string CreateUniqueNameUsingSet(string suggestedName, HashSet<string> takenNames, out bool nameClashed)
		{
			return CreateUniqueNameUsingSet(suggestedName, takenNames, " (", ")", out nameClashed);
		}

		/// <summary>
		/// Creates a unique name using the specified suggested name and a set of taken names.
		/// </summary>
		///
		/// <param name="suggestedName">Suggested name.</param>
		/// <param name="takenNames">The set of taken names.</param>
		/// <param name="suffixPrefix">The prefix to put in front on the suffix digits.</param>
		/// <param name="suffixPostfix">The postfix to put after the suffix digits.</param>
		/// <param name="nameClashed">True if a name clashed with the suggested name, otherwise false.</param>
		///
		/// <returns>
		/// A unique name.
		/// </returns>
		[DoNotUseOutsideAssembly]
		internal static string CreateUniqueNameUsingSet(string suggestedName, HashSet<string> takenNames, string suffixPrefix, string suffixPostfix, out bool nameClashed)
		{
			Robustness.ValidateArgumentNotNull("takenNames", takenNames);
			Robustness.ValidateNotNullOrEmptyNameSuggestion(suggestedName);

			if (suggestedName.Length > MaxLength)
			{
				suggestedName = suggestedName.Substring(0, MaxLength);
			}

			suggestedName = AsNormalizedNameString(suggestedName);

			string tempSuggestedName = suggestedName;
			// This overload does not strip an existing " (n)" suffix, so a clash on "A (2)" yields
			// "A (2) (2)". The prefix and postfix decide the suffix format.
			if (!takenNames.Contains(tempSuggestedName))
			{
				nameClashed = false;
				return tempSuggestedName;
			}

			int suffix = 1;
			while (++suffix != 0)
			{
				if (!takenNames.Contains(tempSuggestedName))
				{
					nameClashed = true;
					return tempSuggestedName;
				}

				tempSuggestedName = CreateNameWithSuffix(suggestedName, suffix, suffixPrefix, suffixPostfix);
			}

			nameClashed = true;
			return tempSuggestedName;
		}

		/// <summary>
		/// Checks if a name is a valid unique name from a set of already taken names.
		/// </summary>
		///
		/// <param name="suggestedName">The suggested name.</param>
		/// <param name="takenNames">A set of taken names.</param>
		/// <param name="localizedErrorReason">
		/// If the name is not valid this is set to a localized text 
		/// (language will be same as the one for exceptions thrown by this assembly)
		/// that explains why. If the name is valid this will be set to null.
		/// </param>
		///
		/// <returns>
		/// True if the name is a valid unique name.
		/// </returns>
		[DoNotUseOutsideAssembly]
		internal static bool IsValidUniqueNameFromNames(string suggestedName, IImmutableSet<string> takenNames, out string localizedErrorReason)
		{
			Robustness.ValidateArgumentNotNull("takenNames", takenNames);

			if (string.IsNullOrWhiteSpace(suggestedName))
			{
				localizedErrorReason = Resources.InvalidName_NameIsEmpty;
				return false;
			}

			if (suggestedName.Length > MaxLength)
			{
				localizedErrorReason = Localization.Format(Resources.InvalidName_TooLong, MaxLength);
				return false;
			}

			if (suggestedName.Trim() != suggestedName)
			{
				localizedErrorReason = Resources.InvalidName_LeadingOrTrailingWhiteSpace;
				return false;
			}

			// The case sensitivity of this check depends on the comparer the set was built with.
			if (takenNames.Contains(suggestedName))
			{
				localizedErrorReason = Resources.InvalidName_AlreadyInUse;
				return false;
			}

			localizedErrorReason = null;
			return true;
		}

		/// <summary>
		/// Checks if a name is a valid unique name from a set of already taken names.
		/// </summary>
		///
		/// <param name="suggestedName">The suggested name.</param>
		/// <param name="takenNames">A set of taken names.</param>
		/// <param name="localizedErrorReason">
		/// If the name is not valid this is set to a localized text
		/// (same language as exceptions thrown from this assembly)
		/// that explains why. If the name is valid this will be set to null.
		/// </param>
		///
		/// <returns>
		/// True if the name is a valid unique name.
		/// </returns>
		[DoNotUseOutsideAssembly]
		internal static bool IsValidUniqueNameFromNames(string suggestedName, HashSet<string> takenNames, out string localizedErrorReason)
		{
			Robustness.ValidateArgumentNotNull("takenNames", takenNames);

			if (string.IsNullOrWhiteSpace(suggestedName))
			{
				localizedErrorReason = Resources.InvalidName_NameIsEmpty;
				return false;
			}

			if (suggestedName.Length > MaxLength)
			{
				localizedErrorReason = Localization.Format(Resources.InvalidName_TooLong, MaxLength);
				return false;
			}

			if (suggestedName.Trim() != suggestedName)
			{
				localizedErrorReason = Resources.InvalidName_LeadingOrTrailingWhiteSpace;
				return false;
			}

			if (takenNames.Contains(suggestedName))
			{
				localizedErrorReason = Resources.InvalidName_AlreadyInUse;
				return false;
			}

			localizedErrorReason = null;
			return true;
		}

		[DoNotUseOutsideAssembly]
		internal static void ValidateCustomPropertyNameArgument(string parameterName, string propertyName)
		{
			Robustness.ValidateCustomPropertyNameArgument(parameterName, propertyName);
		}

		/// <summary>
		/// Validates the specified argument, if it is invalid an <see cref="ArgumentException"/> is thrown.
		/// </summary>
		/// <exception cref="ArgumentException">
		/// If <paramref name="argument"/> is not a valid name.
		/// </exception>
		/// <param name="parameterName">Name of the parameter that holds the candidate name.</param>
		/// <param name="argument">The candidate name.</param>
		[DoNotUseOutsideAssembly]
		internal static void ValidateNameArgument(string parameterName, string argument)
		{
			Robustness.ValidateNameArgument(parameterName, argument, true);
		}

		/// <summary>
		/// Creates a name with suffix using the normal format, e.g. "suggestedName (suffix)".
		/// </summary>
		///
		/// <param name="suggestedName">The suggested name.</param>
		/// <param name="suffix">The suffix.</param>
		///
		/// <returns>
		/// A name with suffix.
		/// </returns>
		private static string CreateNameWithSuffix(string suggestedName, int suffix)
		{
			return CreateNameWithSuffix(suggestedName, suffix, " (", ")");
		}

		/// <summary>
		/// Creates a name with suffix.
		/// </summary>
		///
		/// <param name="suggestedName">The suggested name.</param>
		/// <param name="suffix">The suffix of digist to insert.</param>
		/// <param name="suffixPrefix">The prefix to put in front on the suffix digits.</param>
		/// <param name="suffixPostfix">The postfix to put after the suffix digits.</param>
		///
		/// <returns>
		/// A name with suffix.
		/// </returns>
		private static string CreateNameWithSuffix(string suggestedName, int suffix, string suffixPrefix, string suffixPostfix)
		{
			string suffixString = suffixPrefix + suffix + suffixPostfix;

			// The base is cut, not the suffix, so the result never goes over MaxLength. For
			// example, a 998-character name with " (12)" keeps 995 characters, giving 1000 in all.
			if (suggestedName.Length + suffixString.Length > MaxLength)
			{
				suggestedName = suggestedName.Substring(0, MaxLength - suffixString.Length);
			}

			return suggestedName + suffixString;
		}

		/// <summary>
		/// When validateTrim is false, callers such as AsNormalizedNameString accept surrounding
		/// whitespace because they trim it themselves.
		/// </summary>
		private static void ValidateNameArgument(string parameterName, string argument, bool validateTrim)
		{
			Robustness.ValidateNameArgument(parameterName, argument, validateTrim);
		}
	}
}
