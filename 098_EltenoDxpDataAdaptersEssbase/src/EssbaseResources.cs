using System.ComponentModel;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Essbase.Properties;

namespace Elteno.Dxp.Data.Adapters.Essbase
{
	/// <summary>
	/// Provides string resources from the Essbase adapter assembly.
	/// </summary>
	[ImmutableObject(true)]
	internal sealed class EssbaseResources : DataAdapterResources
	{
		/// <summary>
		/// A singleton instance of <see cref="EssbaseResources"/>
		/// </summary>
		public static readonly EssbaseResources Instance = new EssbaseResources();

		/// <summary>
		/// The constructor is private so that Instance remains the only instance of this class.
		/// </summary>
		private EssbaseResources()
		{
		}

		/// <summary>
		/// Retrieves the measures column category display string.
		/// </summary>
		protected override string GetColumnCategoryMeasuresCore()
		{
			// Each lookup goes through the resource manager, so the text follows the current UI
			// culture or the Resources.Culture override.
			return Resources.ColumnCategoryMeasures;
		}

		/// <summary>
		/// Retrieves the dimensions column category display string.
		/// </summary>
		protected override string GetColumnCategoryDimensionsCore()
		{
			return Resources.ColumnCategoryDimensions;
		}
	}
}
