using System;
using Elteno.Dxp.Application.Export;
using Elteno.Dxp.Application.Export.Pdf;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.Export.Pdf
{
	/// <summary>
	/// Please do not use this object.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class ExportScopePresentation
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="ExportScopePresentation" /> class.
		/// </summary>
		/// <param name="exportScope">The export scope.</param>
		public ExportScopePresentation(ExportScope exportScope)
		{
			this.exportScope = exportScope;
			// The localized text is read once here, so ToString keeps it even if the language
			// changes later.
			localizedString = LocalizationManager.GetLocalizedTextForExportScope(exportScope);
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets the export scope.
		/// </summary>
		public ExportScope ExportScope
		{
			get { return exportScope; }
		}
		
		#endregion

		#region Methods

		/// <summary>
		/// Returns a <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.
		/// </summary>
		/// <returns>
		/// The localized text of the export scope.
		/// </returns>
		public override string ToString()
		{
			return localizedString;
		}

		/// <summary>
		/// Determines whether the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>.
		/// </summary>
		/// <param name="obj">The <see cref="T:System.Object"/> to compare with the current <see cref="T:System.Object"/>.</param>
		/// <returns>
		/// true if the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>; otherwise, false.
		/// </returns>
		/// <filterpriority>2</filterpriority>
		public override bool Equals(object obj)
		{
			ExportScopePresentation converted = obj as ExportScopePresentation;
			// Equality and the hash use only the scope, so two presentations of the same scope
			// match in combo box lookups whatever their text.
			return converted != null && converted.ExportScope == ExportScope;
		}
		
		/// <summary>
		/// Serves as a hash function for a particular type. 
		/// </summary>
		/// <returns>
		/// A hash code for the current <see cref="T:System.Object"/>.
		/// </returns>
		/// <filterpriority>2</filterpriority>
		public override int GetHashCode()
		{
			unchecked
			{
				const int HashCodeContribution = 13;
				const int HashPrime = 7;
				// A fixed offset plus the scope hash; equal scopes always give equal hashes.
				return HashCodeContribution * HashPrime + exportScope.GetHashCode();
			}
		}
		#endregion

		#region Data Members

		private readonly ExportScope exportScope;
		private readonly string localizedString;

		#endregion
	}
}
