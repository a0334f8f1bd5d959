/*
 * Carries the optional settings for unfolding a table into pages: row and column order, scaling,
 * hierarchy page breaks and header repetition. Each field is nullable, so an unset option stays
 * distinct from an explicit false, and the properties substitute defaults when read. The JSON
 * constructor reads only the keys that are present and ToBundle writes only the non-null fields,
 * so a round trip keeps track of which options were set.
 */
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;
using System;

namespace Elteno.Dxp.Application.Export
{
	internal sealed class UnfoldSettings
	{
		private readonly bool? repeatColumnHeaders;
		private readonly bool? repeatRowHeaders;
		private readonly ScaleToFitOption? scaleToFit;
		private readonly OrderOfRowsAndColumns? orderOfRowsAndColumns;
		private readonly bool? pageBreakHierarchies;

		public UnfoldSettings(OrderOfRowsAndColumns? orderOfRowsAndColumns, ScaleToFitOption? scaleToFit,
			bool? pageBreakHierarchies, bool? repeatColumnHeaders, bool? repeatRowHeaders)
		{
			this.orderOfRowsAndColumns = orderOfRowsAndColumns;
			this.scaleToFit = scaleToFit;
			this.pageBreakHierarchies = pageBreakHierarchies;
			this.repeatColumnHeaders = repeatColumnHeaders;
			this.repeatRowHeaders = repeatRowHeaders;
		}

		/// <summary>
		/// A null bundle leaves every option unset, the same as CreateDefault.
		/// </summary>
		public UnfoldSettings(JsonBundle bundle)
		{
			if (bundle == null)
			{
				return;
			}

			if (bundle.ContainsKey("columnsFirstThenRows"))
			{
				// Stored as a boolean: true means columns first, false means rows first.
				orderOfRowsAndColumns = bundle.GetBool("columnsFirstThenRows", false)
					? OrderOfRowsAndColumns.ColumnsFirstThenRows
					: OrderOfRowsAndColumns.RowsFirstThenColumns;
			}

			if (bundle.ContainsKey("scaleToFit"))
			{
				scaleToFit = GetScaleToFitOption(bundle.GetString("scaleToFit", null));
			}

			if (bundle.ContainsKey("pageBreakHierarchies"))
			{
				pageBreakHierarchies = bundle.GetBool("pageBreakHierarchies", false);
			}

			if (bundle.ContainsKey("repeatColumnHeaders"))
			{
				repeatColumnHeaders = bundle.GetBool("repeatColumnHeaders", false);
			}

			if (bundle.ContainsKey("repeatRowHeaders"))
			{
				repeatRowHeaders = bundle.GetBool("repeatRowHeaders", false);
			}
		}

		/// <summary>
		/// Defaults to rows first, then columns, when unset.
		/// </summary>
		public OrderOfRowsAndColumns OrderOfRowsAndColumns =>
			orderOfRowsAndColumns ?? OrderOfRowsAndColumns.RowsFirstThenColumns;

		public bool PageBreakHierarchies => pageBreakHierarchies ?? false;

		/// <summary>
		/// An unset option yields the enum's zero value.
		/// </summary>
		public ScaleToFitOption ScaleToFit => scaleToFit.GetValueOrDefault();

		public bool RepeatColumnHeaders => repeatColumnHeaders ?? false;

		public bool RepeatRowHeaders => repeatRowHeaders ?? false;

		public static UnfoldSettings CreateDefault()
		{
			return new UnfoldSettings(null, null, null, null, null);
		}

		[DoNotUseOutsideAssembly]
		internal JsonBundle ToBundle()
		{
			// An instance with no options set produces an empty bundle.
			var bundle = new JsonBundle();
			if (orderOfRowsAndColumns != null)
			{
				bundle["columnsFirstThenRows"] = orderOfRowsAndColumns ==
												 OrderOfRowsAndColumns.ColumnsFirstThenRows;
			}

			if (scaleToFit != null)
			{
				// The "G" format writes the member name, which GetScaleToFitOption reads back.
				bundle["scaleToFit"] = ((ScaleToFitOption)scaleToFit).ToString("G");
			}

			if (pageBreakHierarchies != null)
			{
				bundle["pageBreakHierarchies"] = pageBreakHierarchies;
			}

			if (repeatColumnHeaders != null)
			{
				bundle["repeatColumnHeaders"] = repeatColumnHeaders;
			}

			if (repeatRowHeaders != null)
			{
				bundle["repeatRowHeaders"] = repeatRowHeaders;
			}

			return bundle;
		}

		/// <summary>
		/// Matches the four names exactly and case-sensitively; null or empty means NoScaling. Any
		/// other text, such as "fitpage", throws ArgumentOutOfRangeException with "ScaleToFit:"
		/// plus the text as its parameter name.
		/// </summary>
		private static ScaleToFitOption GetScaleToFitOption(string scaleOption)
		{
			if (string.IsNullOrEmpty(scaleOption))
			{
				scaleOption = ScaleToFitOption.NoScaling.ToString();
			}

			ScaleToFitOption resScaleOption;
			switch (scaleOption)
			{
				case "NoScaling":
					resScaleOption = ScaleToFitOption.NoScaling;
					break;
				case "FitPage":
					resScaleOption = ScaleToFitOption.FitPage;
					break;
				case "FitColumns":
					resScaleOption = ScaleToFitOption.FitColumns;
					break;
				case "FitRows":
					resScaleOption = ScaleToFitOption.FitRows;
					break;
				default:
					throw new ArgumentOutOfRangeException(string.Concat("ScaleToFit:", scaleOption));
			}

			return resScaleOption;
		}
	}
}
