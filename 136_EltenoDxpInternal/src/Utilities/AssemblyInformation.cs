/*
 * Reads assembly metadata through reflection: the assembly version, string values of attributes
 * taken from custom attribute data, and a build time decoded from the Build and Revision parts of
 * a Version. The attribute readers pass GetCustomAttributesData to Find or FindAll, together with
 * a predicate that matches the attribute's full type name, so attributes are read as data without
 * being constructed. Find returns the first constructor argument of the first match as a string,
 * or an empty string. FindAll returns every constructor argument of the first match, or an empty
 * array. GetCompatibilityVersion builds an AssemblyCompatibilityVersionAttribute from those
 * arguments, and IsVersionCompatible relies on it, falling back to exact version equality.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Globalization;
using CollOfCAD = System.Collections.ObjectModel.ReadOnlyCollection<System.Reflection.CustomAttributeTypedArgument>;

namespace Elteno.Dxp.Internal.Utilities
{
	internal static class AssemblyInformation
	{
		internal static string GetVersion(Assembly assembly)
		{
			Robustness.ValidateArgumentNotNull("assembly", assembly);
			// The version comes from the assembly's name, and Version.ToString prints only the
			// parts it defines, e.g. 1.2.3.4.
			return assembly.GetName().Version.ToString();
		}

		internal static string GetFileVersion(Assembly assembly)
		{
			Robustness.ValidateArgumentNotNull("assembly", assembly);
			// Returns an empty string when the assembly has no AssemblyFileVersionAttribute.
			return Find(assembly.GetCustomAttributesData(), GetStringEqualityPredicate("System.Reflection.AssemblyFileVersionAttribute"));
		}

		internal static string GetBuildDate(Version version)
		{
			// Formats the UTC build time with the short date pattern of the current thread
			// culture.
			return GetUniversalBuildTime(version).ToShortDateString();
		}

		/// <summary>
		/// Declared as an extension, so it can be called as version.GetBuildYear(); the year is
		/// read after conversion to UTC.
		/// </summary>
		internal static int GetBuildYear(this Version version)
		{
			return GetUniversalBuildTime(version).Year;
		}

		private static DateTime GetUniversalBuildTime(Version version)
		{
			// Build is read as months and days after the base date. For example, Build 1215 with
			// Revision 360 adds 12 months, then 15 days, steps back one day and adds 3600 seconds,
			// giving the 15th of the month twelve months after the base, at 01:00.
			DateTime simpleBuildDate = new System.DateTime(2008, 1, 1);
			DateTime multiplyOfOneMonth = simpleBuildDate.AddMonths(version.Build / 100);
			multiplyOfOneMonth = multiplyOfOneMonth.AddDays(version.Build % 100);
			// The day part counts from one, so the resulting day of the month equals Build % 100;
			// a day part of 0 lands on the last day of the previous month.
			multiplyOfOneMonth = multiplyOfOneMonth.AddDays(-1);
			simpleBuildDate = multiplyOfOneMonth.AddSeconds(version.Revision * 10);
			// The constructed value has Kind Unspecified, so ToUniversalTime treats it as local
			// time and shifts it by the machine's offset.
			return simpleBuildDate.ToUniversalTime();
		}

		internal static string GetInformationalVersion(Assembly assembly)
		{
			Robustness.ValidateArgumentNotNull("assembly", assembly);
			return Find(assembly.GetCustomAttributesData(), GetStringEqualityPredicate("System.Reflection.AssemblyInformationalVersionAttribute"));
		}

		internal static string GetSatelliteContractVersion(Assembly assembly)
		{
			Robustness.ValidateArgumentNotNull("assembly", assembly);
			return Find(assembly.GetCustomAttributesData(), GetStringEqualityPredicate("System.Resources.SatelliteContractVersionAttribute"));
		}

		internal static CultureInfo GetNeutralResourcesLanguage(Assembly assembly)
		{
			Robustness.ValidateArgumentNotNull("assembly", assembly);
			string neutralCultureString = Find(assembly.GetCustomAttributesData(), GetStringEqualityPredicate("System.Resources.NeutralResourcesLanguageAttribute"));
			// An empty result means the attribute is absent and yields null; a name that is not a
			// known culture makes GetCultureInfo throw CultureNotFoundException.
			return neutralCultureString.Length > 0 ? CultureInfo.GetCultureInfo(neutralCultureString) : null;
		}

		internal static AssemblyCompatibilityVersionAttribute GetCompatibilityVersion(Assembly assembly)
		{
			Robustness.ValidateArgumentNotNull("assembly", assembly);
			// Takes the constructor arguments of the first matching attribute in order: the
			// minimum first, then the maximum.
			string[] versionTuple = FindAll(assembly.GetCustomAttributesData(), GetStringEqualityPredicate("Elteno.Dxp.Internal.AssemblyCompatibilityVersionAttribute"));
			if (versionTuple == null || versionTuple.Length == 0)
			{
				return null;
			}
			// Exactly two arguments are accepted; any other count throws
			// InvalidOperationException.
			if (versionTuple.Length != 2)
			{
				throw new System.InvalidOperationException("The AssemblyCompatibilityVersionAttribute has invalid number of arguments.");
			}

			string minVersion = versionTuple[0];
			// Empty bounds are replaced by fixed strings, so the attribute is always built from
			// two non-empty values.
			if (string.IsNullOrEmpty(minVersion))
			{
				minVersion = "0.0.0.0";
			}
			string maxVersion = versionTuple[1];
			if (string.IsNullOrEmpty(maxVersion))
			{
				maxVersion = "#.#.*.*";
			}
			return new AssemblyCompatibilityVersionAttribute(minVersion, maxVersion);
		}

		internal static bool ArePublicKeysEqual(AssemblyName x, AssemblyName y)
		{
			Robustness.ValidateArgumentNotNull("x", x);
			Robustness.ValidateArgumentNotNull("y", y);
			byte[] xKey = x.GetPublicKey();
			byte[] yKey = y.GetPublicKey();
			// Two names without a public key count as equal.
			if (xKey == null && yKey == null)
			{
				return true;
			}
			// If only one side has a key, the names differ.
			if ((xKey == null && yKey != null) || (xKey != null && yKey == null))
			{
				return false;
			}
			if (xKey.Length != yKey.Length)
			{
				return false;
			}
			// Keys of equal length are compared byte by byte, and the first differing byte
			// decides.
			for (int i = 0; i < xKey.Length; i++)
			{
				if (xKey[i] != yKey[i])
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Returns true if the assembly is marked as compatible with the given version.
		/// </summary>
		public static bool IsVersionCompatible(Assembly assembly, Version version)
		{
			Robustness.ValidateArgumentNotNull("assembly", assembly);
			Robustness.ValidateArgumentNotNull("version", version);
			Version assemblyVersion = assembly.GetName().Version;
			AssemblyCompatibilityVersionAttribute versionAttribute = GetCompatibilityVersion(assembly);
			// Without the attribute, only an exact match of all version parts counts as
			// compatible; with it, the decision is left to AreCompatible.
			return versionAttribute == null ? assemblyVersion.Equals(version) : versionAttribute.AreCompatible(assemblyVersion, version);
		}

		/// <summary>
		/// Stops at the first attribute the predicate accepts, so when there are several matches
		/// only the first in enumeration order is used.
		/// </summary>
		private static string Find(IEnumerable<CustomAttributeData> enumerable, Predicate<CustomAttributeData> predicate)
		{
			using (IEnumerator<CustomAttributeData> enumerator = enumerable.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					if (predicate(enumerator.Current))
					{
						// Only the first positional constructor argument is read; named property
						// arguments are ignored.
						CustomAttributeTypedArgument value = enumerator.Current.ConstructorArguments[0];
						return value.Value.ToString();
					}
				}
			}
			return string.Empty;
		}

		private static string[] FindAll(IEnumerable<CustomAttributeData> enumerable, Predicate<CustomAttributeData> predicate)
		{
			using (IEnumerator<CustomAttributeData> enumerator = enumerable.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					if (predicate(enumerator.Current))
					{
						// The array is sized to the constructor's argument count and filled in
						// order, with each value converted by ToString.
						string[] stringCollection = new string[enumerator.Current.ConstructorArguments.Count];
						int i = 0;
						foreach (CustomAttributeTypedArgument value in enumerator.Current.ConstructorArguments)
						{
							stringCollection[i++] = value.Value.ToString();
						}
						return stringCollection;
					}
				}
			}
			// An absent attribute gives an empty array, which GetCompatibilityVersion treats as no
			// attribute.
			return new string[0];
		}

		private static Predicate<CustomAttributeData> GetStringEqualityPredicate(string s)
		{
			return delegate(CustomAttributeData cad) {
				// Type.ToString yields the namespace-qualified name, and the comparison is exact
				// and case-sensitive, so an attribute with the same simple name in another
				// namespace does not match.
				return s.Equals(cad.Constructor.DeclaringType.ToString());
			};
		}
	}
}
