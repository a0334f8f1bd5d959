using Elteno.Dxp.Internal;
using System.Collections.Generic;

namespace Elteno.Dxp.Forms.Application.Administration
{
	/// <summary>
	/// Container for a license or a license function.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal abstract class LicenseRowBase
	{
		/// <summary>
		/// Indicates if this row is a license container.
		/// </summary>
		public abstract bool IsLicense { get; }

		/// <summary>
		/// Indicates if this row is a license function.
		/// </summary>
		public abstract bool IsFunction { get; }

		/// <summary>
		/// Gets the (simple) name of the license or license function.
		/// </summary>
		public abstract string Name { get; }

		/// <summary>
		/// Gets the description of the license or license function.
		/// </summary>
		public abstract string Description { get; }

		/// <summary>
		/// Gets or sets the LicenseEnabled value.
		/// </summary>
		public abstract LicenseEnabled Enabled { get; set; }

		/// <summary>
		/// Indicates if the license/function is inherited or not.
		/// </summary>
		public abstract bool IsInherited { get; }

		/// <summary>
		/// Gets the string to display in the inherited from column.
		/// </summary>
		public abstract string InheritedFrom { get; }

		/// <summary>
		/// Indicates if the license/function is read-only or not (only relevant if we are in edit-mode.)
		/// </summary>
		public abstract bool IsReadOnlyOrInherited { get; }

		/// <summary>
		/// Indicates if the license (if it is one) is read-only or not (only relevant if we are in edit-mode.)
		/// </summary>
		public abstract bool IsReadOnly { get; }

		/// <summary>
		/// Gets the confirmation message to display if we 'uncheck it'.
		/// </summary>
		public abstract string ConfirmationMessage { get; }

		/// <summary>
		/// Gets the number of functions in a license.
		/// </summary>
		public abstract int FunctionCount { get; }

		/// <summary>
		/// Helper method to format the inheritace part.
		/// </summary>
		protected static string FormatInheritance(IList<string> groupNames)
		{
			string result = string.Empty;

			foreach (string groupName in groupNames)
			{
				if (result.Length > 0)
				{
					result += ", ";
				}

				result += groupName;
			}

			return result;
		}
	}
}
