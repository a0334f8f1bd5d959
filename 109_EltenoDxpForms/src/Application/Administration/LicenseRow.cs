using Elteno.Dxp.Framework.License.Administration;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Application.Administration
{
	/// <summary>
	/// A row in the licenses grid for a license.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class LicenseRow : LicenseRowBase
	{
		private CustomizedLicense license;

		/// <summary>
		/// Initializes a new instance of the <see cref="LicenseRow"/> class.
		/// </summary>
		public LicenseRow(CustomizedLicense license)
		{
			this.license = license;
		}

		/// <summary>
		/// Indicates if this row is a license container.
		/// </summary>
		public override bool IsLicense
		{
			get { return true; }
		}
		
		/// <summary>
		/// Indicates if this row is a license function.
		/// </summary>
		public override bool IsFunction
		{
			get { return false; }
		}

		/// <summary>
		/// Gets the (simple) name of the license.
		/// </summary>
		public override string Name
		{
			get
			{
				// Displays a placeholder when the license has no name.
				if (string.IsNullOrEmpty(license.Name))
				{
					return "N/A";
				}

				return license.Name;
			}
		}

		/// <summary>
		/// Gets the description of the license.
		/// </summary>
		public override string Description
		{
			get { return license.Description; }
		}

		/// <summary>
		/// Gets or sets the LicenseEnabled value
		/// </summary>
		public override LicenseEnabled Enabled
		{
			// Derived from the functions and not from the license's own flag. Example: 2 of 3
			// functions enabled gives Some, and a license with no functions gives None.
			get
			{
				int functionCount = 0;

				foreach (LicensedFunctionAdministration function in license.Functions)
				{
					if (function.Enabled)
					{
						functionCount += 1;
					}
				}

				if (functionCount == 0)
				{
					return LicenseEnabled.None;
				}

				if (functionCount == license.Functions.Count)
				{
					return LicenseEnabled.All;
				}

				return LicenseEnabled.Some;
			}

			// Writing back stores only on or off on the license, so Some is saved as enabled.
			set { license.Enabled = (value != LicenseEnabled.None); }
		}

		/// <summary>
		/// Indicates if the license is inherited or not.
		/// </summary>
		public override bool IsInherited
		{
			get { return license.IsInherited; }
		}

		/// <summary>
		/// Gets the string to display in the inherited from column.
		/// </summary>
		public override string InheritedFrom
		{
			get
			{
				if (!IsInherited)
				{
					return string.Empty;
				}

				return FormatInheritance(license.InheritedFromGroupNames);
			}
		}

		/// <summary>
		/// Indicates if the license is read-only or has an inherited function (only relevant if we are in edit-mode.)
		/// </summary>
		public override bool IsReadOnlyOrInherited
		{
			// An inherited function makes the whole license row read-only in the grid, even if the
			// license itself is writable.
			get
			{
				if (license.ReadOnly)
				{
					return true;
				}

				foreach (LicensedFunctionAdministration function in license.Functions)
				{
					if (function.IsInherited)
					{
						return true;
					}
				}

				return false;
			}
		}

		/// <summary>
		/// Indicates if the license is read-only or not (only relevant if we are in edit-mode.)
		/// </summary>
		public override bool IsReadOnly
		{
			get { return license.ReadOnly; }
		}

		/// <summary>
		/// Gets the confirmation message to display if we 'uncheck it'.
		/// </summary>
		public override string ConfirmationMessage
		{
			// License rows never ask for confirmation. Only function rows can supply a message.
			get { return null; }
		}

		/// <summary>
		/// Gets the number of functions in the license.
		/// </summary>
		public override int FunctionCount
		{
			get { return license.Functions.Count; }
		}
	}
}
