using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Properties;

namespace Elteno.Dxp.Framework.Licenses
	{
	/// <summary>
	/// A base type for Clinical licenses.
	/// <note type="requiredinherit">License Implementors.</note>
	/// </summary>
	internal abstract class Clinical : License.License
		{
		private const string LicenseId = "Elteno.Dxp.Clinical";

		/// <summary>
		/// The base constructor for new types of clinical licenses.
		/// </summary>
		protected Clinical()
			: base(LicenseId, Resources.LicenseNameClinical, string.Empty)
			{
			}

		/// <summary/>
		public override int Compare(LicensedFunction lf1, LicensedFunction lf2)
			{
			// Orders by name, then Id, by concatenating them with the culture-sensitive string
			// comparison. Functions with the same name but different Ids therefore still get a
			// fixed order.
			return string.Concat(lf1.Name, lf1.Id).CompareTo(string.Concat(lf2.Name, lf2.Id));
			}

		/// <summary/>
		public class Functions : License.License.Functions
			{
			/// <summary/>
			protected Functions()
				{
				}

			/// <summary>
			/// Creates the licensed function
			/// </summary>
			protected static LicensedFunction CreateLicensedFunction(
			string id,
			string name,
			string description)
				{
				// Every clinical function is created with the clinical license Id as its parent,
				// so GetLicensedFunction finds it under this license.
				return License.License.Functions.CreateLicensedFunction(id,
						name,
						description,
						LicenseId,
						Resources.LicenseNameClinical);
				}
			}
		}
	}
