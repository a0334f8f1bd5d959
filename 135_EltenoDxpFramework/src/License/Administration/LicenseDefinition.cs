using System.Collections.Generic;

using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.License.Administration
{
	/// <summary>
	/// Represents a license definition which may occur in multiple individual licenses. 
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class LicenseDefinition
	{
		private List<License> definingLicenses = new List<License>();
		private List<LicensedFunction> functions = new List<LicensedFunction>();

		/// <summary>
		/// Returns a list of all licensed functions in all individual definitions.
		/// </summary>
		public List<LicensedFunction> Functions
			{
			get { return this.functions; }
			}

		/// <summary>
		/// Returns the prototype license of the definition.
		/// </summary>
		public License DefiningLicense
			{
			// Throws if no license was ever added; the manager always adds one right after
			// creating a definition.
			get { return this.definingLicenses[0]; }
			}

		/// <summary>
		/// Adds an individual license to the definition.
		/// </summary>
		public void AddDefiningLicense(License license)
			{
			this.definingLicenses.Add(license);
			foreach (LicensedFunction lf in license.LicensedFunctions)
				{
				// Duplicate functions across merged licenses are skipped using the function's
				// equality, so each function appears once.
				if (!this.functions.Contains(lf))
					{
					this.functions.Add(lf);
					}
				}
			}
		}
	}
