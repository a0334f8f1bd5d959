using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Internal
{
	/// <summary>
	/// Defines the set of <see cref="System.Version"/>s that an assembly is compatible with. Can be used to allow extension modules
	/// to be developed against an older version of an core assembly, and provide one extension that works on several versions.
	/// </summary>
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false)]
	internal sealed class AssemblyCompatibilityVersionAttribute : Attribute
	{
		/// <summary>
		/// Each of the four dot-separated parts must be exactly "#" or "*", so "1.0.*.*" is
		/// rejected; only the wildcards "#.#.*.*" or similar pass.
		/// </summary>
		private const string Pattern = "^((\\#\\.)|(\\*\\.)){3}((\\#)|(\\*)){1}$";
		private string maxVersion;
		private string minVersion;

		/// <summary>
		/// The min version of the assembly.
		/// </summary>
		public string MinVersion
		{
			get { return minVersion; }
		}

		/// <summary>
		/// The max version of the assembly.
		/// </summary>
		public string MaxVersion
		{
			get { return maxVersion; }
		}

		/// <summary>
		/// Creates a new instance of the attribute. 
		/// </summary>
		public AssemblyCompatibilityVersionAttribute(string minVersion, string maxVersion)
		{
			Robustness.ValidateArgumentNotNullOrEmptyString("minVersion", minVersion);
			Robustness.ValidateArgumentNotNullOrEmptyString("maxVersion", maxVersion);

			if (!ValidateMaxVersion(maxVersion))
			{
				throw new ArgumentException("The max version may only contain the characters # (dash), . (point), and * (star).");
			}

			this.maxVersion = maxVersion;
			this.minVersion = minVersion;
		}

		/// <summary>
		/// Validates the max version number 
		/// </summary>
		
		[DoNotUseOutsideAssembly]
		//DO NOT USE: This method is normally used in a static constructor this could lead to a problem
		//in the VS shell. To be used only in test/Orcas
		public static bool ValidateMaxVersion(string maxVersion)
		{
			return Regex.IsMatch(maxVersion, Pattern);
		}

		/// <summary>
		/// Returns true if the specified assembly versions are compatible. 
		/// </summary>
		public bool AreCompatible(Version sourceAssemblyVersion, Version targetAssemblyVersion)
		{
			string maxVersionString = this.MaxVersion;
			string maxStringValue = "*";
			ushort maxUShortValue = ushort.MaxValue;
			string maxUnsignedStringValue = maxUShortValue.ToString(NumberFormatInfo.InvariantInfo);
			// A "*" becomes 65535, the largest value a ushort can hold, so that part of the max
			// version is open-ended.
			string maxVersionWithoutMacros = maxVersionString.Replace(maxStringValue, maxUnsignedStringValue);

			// Both arrays are indexed 0 to 3, so the source version must have all four parts or
			// this throws IndexOutOfRange.
			string[] sourceAssemblyNumbers = sourceAssemblyVersion.ToString().Split('.');
			string[] maxVersionNumbers = maxVersionWithoutMacros.Split('.');

			for (int i = 0; i < 4; i++)
			{
				if (maxVersionNumbers[i] == "#")
				{
					maxVersionNumbers[i] = sourceAssemblyNumbers[i];
				}

				if (i < 3)
				{
					maxVersionNumbers[i] += ".";
				}
			}

			// Both bounds are inclusive; MinVersion is never pattern-checked, so an unparsable
			// value throws here rather than in the constructor.
			Version assemblyCompatibilityMinimumVersion = new Version(this.MinVersion);
			Version assemblyCompatibilityMaximumVersion = new Version(string.Concat(maxVersionNumbers));

			return (targetAssemblyVersion >= assemblyCompatibilityMinimumVersion) && (targetAssemblyVersion <= assemblyCompatibilityMaximumVersion);
		}
	}
}
