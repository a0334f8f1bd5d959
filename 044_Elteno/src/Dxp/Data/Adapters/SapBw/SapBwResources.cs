/*
 * Supplies the SAP BW adapter's localized captions for the measures and dimensions column
 * categories. It does so through one shared instance, since the constructor is private.
 */
using System.ComponentModel;
using Elteno.Dxp.Data.Access.Adapters;

using Resources = Elteno.Dxp.Data.Adapters.SapBw.Properties.Resources;

namespace Elteno.Dxp.Data.Adapters.SapBw
{
	[ImmutableObject(true)]
	internal sealed class SapBwResources : DataAdapterResources
	{
		public static readonly SapBwResources Instance = new SapBwResources();

		SapBwResources()
		{
		}

		protected override string GetColumnCategoryMeasuresCore()
		{
			return Resources.ColumnCategoryMeasures;
		}

		protected override string GetColumnCategoryDimensionsCore()
		{
			return Resources.ColumnCategoryDimensions;
		}
	}
}
