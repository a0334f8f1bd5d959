using System;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Internal;
using DateFormatCategory = Elteno.Dxp.Data.Formatters.DateFormatCategory;
using NumberFormatCategory = Elteno.Dxp.Data.Formatters.NumberFormatCategory;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// This class will map different data types to different formatters depending on what kind of formatter is required.
	/// </summary>
	internal class FormattingAdapter
	{
		readonly Data.DataType dataType;
		readonly IFormattingHost host;
		readonly CategoryKey key;
		readonly string nameOverride;

		public FormattingAdapter(IFormattingHost host, Data.DataType dataType, CategoryKey key, string nameOverride = null)
		{
			// Host and key are required; the name override may be null, in which case Name asks
			// the host for the key's name.
			Elteno.Dxp.Internal.Utilities.Robustness.ValidateArgumentNotNull("host", host);
			Elteno.Dxp.Internal.Utilities.Robustness.ValidateArgumentNotNull("key", key);
			this.host = host;
			this.dataType = dataType;
			this.key = key;
			this.nameOverride = nameOverride;
		}

		public Data.DataType DataType
		{
			get { return dataType; }
		}

		/// <summary>
		/// Null when the host's formatting holds nothing for this data type and key, so callers
		/// must handle a missing formatter.
		/// </summary>
		public IDataFormatter Formatter
		{
			get
			{
				if (FormattingHost.Formatting.IsEmpty(DataType, Key))
				{
					return null;
				}

				return FormattingHost.Formatting.GetFormatter(DataType, Key);
			}
		}

		/// <summary>
		/// Empty when there is no formatter. Time types are checked before the fixed types, and
		/// numeric types are named by their number category; any other type, or a numeric formatter
		/// that is not a NumberFormatter, also yields empty.
		/// </summary>
		public string FormatterName
		{
			get
			{
				if (Formatter == null)
				{
					return string.Empty;
				}

				if (DataType.IsTime)
				{
					return Elteno.Dxp.Application.Properties.Resources.FormatterSettings_DateCategory;
				}
				else if (DataType == Data.DataType.String)
				{
					return Elteno.Dxp.Application.Properties.Resources.FormatterSettings_TextCategory;
				}
				else if (DataType == Data.DataType.TimeSpan)
				{
					return Elteno.Dxp.Application.Properties.Resources.FormatterSettings_TimeSpanCategory;
				}
				else if (DataType == Data.DataType.Boolean)
				{
					return Elteno.Dxp.Application.Properties.Resources.FormatterSettings_BooleanCategory;
				}
				else if (DataType.IsNumeric)
				{
					var format = NumberFormatter;
					if (format != null)
					{
						return NumberSettings.GetLocalizedNumberFormatCategory(format.Category);
					}
				}
				return string.Empty;
			}
		}

		public IFormattingHost FormattingHost
		{
			get { return host; }
		}

		public CategoryKey Key
		{
			// Falls back to CategoryKey.Empty when the key is null.
			get { return key ?? CategoryKey.Empty; }
		}

		public string Name
		{
			get { return nameOverride ?? host.GetName(key); }
		}

		public NumberFormatter NumberFormatter
		{
			get { return Formatter as Data.Formatters.NumberFormatter; }
		}

		public DateTimeFormatter DateTimeFormatter
		{
			get { return Formatter as Data.Formatters.DateTimeFormatter; }
		}

		/// <summary>
		/// Shows settings only for a non-null, non-string formatter. A number formatter in the
		/// General category shows only when the caller asks for it; any other formatter ignores the
		/// flag.
		/// </summary>
		public bool CanShowFormattingSettings(bool showForGeneralCategory = false)
		{
			var formatter = Formatter;
			var numberFormat = formatter as NumberFormatter;
			var hasSpecifiedNumberCategory = numberFormat == null || numberFormat.Category != NumberFormatCategory.General;
			showForGeneralCategory |= hasSpecifiedNumberCategory;

			return formatter != null && DataType != Data.DataType.String && showForGeneralCategory;
		}

		/// <summary>
		/// Find the valuetype of the column.
		/// </summary>
		/// <param name="scale"></param>
		/// <returns></returns>
		protected static DataType GetDataType(Scale scale)
		{
			// A scale inside a ScaleAxis takes the axis's formatting data type, or null if it has
			// none. Otherwise the active column of the enclosing parallel coordinate plot decides,
			// and that is null when no column is active.
			var axis = scale.Context.GetAncestor<ScaleAxis>();

			//If this is the preview axis the customers choice of any data column type will be ignored and the datatype chosen at "data category to display"
			//is used.
			if (axis != null)
			{
				DataType type;
				return !axis.TryGetFormattingDataType(out type) ? null : type;
			}
			return scale.Context.GetAncestor<ParallelCoordinatePlot>().Columns.ActivePlotColumnReference?.DataType;
		}

		/// <summary>
		/// Gets a new formatter of the specified category
		/// </summary>
		/// <param name="formatCategory"></param>
		/// <returns></returns>
		internal NumberFormatter GetNewNumberFormatter(NumberFormatCategory formatCategory)
		{
			// Read before the default is built so the short-formatting settings of the current
			// formatter can be carried over.
			var numberFormat = NumberFormatter;
			var formatter = (NumberFormatter)Formatting.GetWriteableDefaultFormatter(FormattingHost, DataType);

			if (formatCategory == NumberFormatCategory.Currency && !formatter.IsCurrencyCultureSet)
			{
				//Currency cultures get weird outcomes if they are different from the normal culture. It has to be synced from the start to avoid this issue.
				//A currency culture that is not set will follow the normal culture and be the same.
				formatter.CurrencyCultureName = formatter.CultureInfo.Name;
				// Runs only when switching to Currency with no currency culture set. It pins the
				// currency culture to the formatter's own culture and takes that culture's
				// currency decimal digits.
				formatter.DecimalDigits = formatter.CurrencyCulture.NumberFormat.CurrencyDecimalDigits;
			}

			formatter.Category = formatCategory;
			if (numberFormat != null)
			{
				formatter.ShortFormattingEnabled = numberFormat.ShortFormattingEnabled;
				if (numberFormat.ShortFormattingSymbolScheme != null)
				{
					// Copied so the new formatter gets its own scheme object rather than sharing
					// the old one.
					var scheme = new ShortFormattingSymbolScheme(numberFormat.ShortFormattingSymbolScheme);
					formatter.ShortFormattingSymbolScheme = scheme;
				}
			}
			return formatter;
		}

		/// <summary>
		/// Gets a new formatter of the specified category
		/// </summary>
		/// <param name="formatCategory"></param>
		/// <returns></returns>
		internal DateTimeFormatter GetNewDateFormatter(DateFormatCategory formatCategory)
		{
			var formatter = (DateTimeFormatter)Formatting.GetWriteableDefaultFormatter(FormattingHost, DataType);

			formatter.Category = formatCategory;
			// Every category uses the standard "d" short-date pattern, so the formatter's culture
			// decides the order of day, month and year.
			formatter.FormatString = "d";

			return formatter;
		}
	}
}
