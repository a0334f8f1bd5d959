/*
 * Picks the visual factories that the license allows. Standard factories come from a fixed list of
 * type identifiers, some of them offered only to professional clients, and are looked up in the
 * registry. Custom factories come from the registry's custom set. All methods are lazy iterators,
 * so no lookup or license check runs until the result is enumerated, and each new enumeration
 * repeats them.
 */
using System.Collections.Generic;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.License;

namespace Elteno.Dxp.Application.Visuals {
    /// <summary>
	/// Gets the visuals that can be licensed in this product
	/// </summary>
	internal static class SupportedVisuals
	{
		/// <summary>
		/// Gets the visuals that can be licensed in this product
		/// </summary>
		public static IEnumerable<VisualFactory> GetLicensedCustomVisualFactories(VisualRegistry visualRegistry, LicenseManager licenseManager)
		{
			foreach (VisualFactory factory in visualRegistry.CustomFactories)
			{
				if(factory.IsLicensed(licenseManager))
					yield return factory;
			}
		}

		/// <summary>
		/// Gets the standard visuals
		/// </summary>
		public static IEnumerable<VisualFactory> GetLicensedStandardVisualFactories(VisualRegistry visualRegistry, LicenseManager licenseManager, bool isProfessionalClient)
		{
			foreach (TypeIdentifier visualType in GetSupportedVisuals(isProfessionalClient))
			{
				VisualFactory factory = visualRegistry.LookupFactory(visualType);
				// A type with no registered factory gives null here and is skipped, not treated as
				// an error.
				if(null != factory && factory.IsLicensed(licenseManager))
					yield return factory;
			}
		}

		/// <summary>
		/// Gets the visuals that can be licensed in this product
		/// </summary>
		public static IEnumerable<VisualFactory> GetLicensedVisualFactories(VisualRegistry visualRegistry, LicenseManager licenseManager, bool isProfessionalClient)
		{
			// Standard factories are always yielded before custom ones.
			foreach(VisualFactory factory in GetLicensedStandardVisualFactories(visualRegistry, licenseManager, isProfessionalClient))
				yield return factory;

			foreach(VisualFactory factory in GetLicensedCustomVisualFactories(visualRegistry, licenseManager))
				yield return factory;
		}

		/// <summary>
		/// Gets the visuals supported by this product.
		/// </summary>
		public static IEnumerable<TypeIdentifier> GetSupportedVisuals(bool isProfessionalClient)
		{
			// The yield order is the order callers receive. Professional-only types sit at fixed
			// positions, so with isProfessionalClient false the sequence runs Table, CrossTable,
			// BarChart, and so on.
			yield return VisualTypeIdentifiers.Table;
			yield return VisualTypeIdentifiers.CrossTable;
			if (isProfessionalClient)
			{
				yield return VisualTypeIdentifiers.GraphicalTable;
				yield return VisualTypeIdentifiers.HtmlTextArea;
			}
			yield return VisualTypeIdentifiers.BarChart;
			yield return VisualTypeIdentifiers.WaterfallChart;
			yield return VisualTypeIdentifiers.LineChart;
			yield return VisualTypeIdentifiers.CombinationChart;
			yield return VisualTypeIdentifiers.PieChart;
			yield return VisualTypeIdentifiers.ScatterPlot;
			if (isProfessionalClient)
			{
				yield return VisualTypeIdentifiers.ScatterPlot3D;
			}
			yield return VisualTypeIdentifiers.MapChart2;
			yield return VisualTypeIdentifiers.Treemap;
			if (isProfessionalClient)
			{
				yield return VisualTypeIdentifiers.HeatMap;
			}
			yield return VisualTypeIdentifiers.KpiChart;
			yield return VisualTypeIdentifiers.ParallelCoordinatePlot;
			if (isProfessionalClient)
			{
				// SummaryTable is offered only to professional clients.
				yield return VisualTypeIdentifiers.SummaryTable;
				yield return VisualTypeIdentifiers.BoxPlot;
			}
		}
	}
}
