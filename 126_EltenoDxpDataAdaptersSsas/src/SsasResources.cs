/*
 * Supplies the adapter's column category labels through one shared instance, overriding the base
 * resource hooks to return the measures and dimensions strings from this assembly's resources.
 */
using System.ComponentModel;

using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Ssas.Properties;

namespace Elteno.Dxp.Data.Adapters.Ssas
{
	/// <summary>For internal implementation only.</summary>
	[ImmutableObject(true)]
	internal sealed class SsasResources : DataAdapterResources
	{
		/// <summary>For internal implementation only.</summary>
		public static readonly SsasResources Instance = new SsasResources();

		/// <summary>
		/// Private, so Instance is the only object of this type that can be created.
		/// </summary>
		private SsasResources()
		{
		}

		/// <inheritdoc cref="DataAdapterResources.GetColumnCategoryMeasuresCore"/>
		protected override string GetColumnCategoryMeasuresCore()
		{
			// Read on each call, so the text follows the resource lookup in effect at that time.
			return Resources.ColumnCategoryMeasures;
		}

		/// <inheritdoc cref="DataAdapterResources.GetColumnCategoryDimensionsCore"/>
		protected override string GetColumnCategoryDimensionsCore()
		{
			return Resources.ColumnCategoryDimensions;
		}
	}
}
