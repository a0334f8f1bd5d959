/*
 * Converts strings to Date, DateTime, Time or TimeSpan values by emitting a call to the matching
 * Parse function, passing a format string and an optional locale. For the UI, GetFormatOptions
 * renders each predefined format of the target type on a fixed sample value and appends a "custom"
 * entry. GetSettings uses that option list to decide whether the stored format counts as custom.
 * The locale, format string and custom flag round-trip through settings and serialization.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using System.Linq;
using Elteno.Dxp.Data.Formatters;
using System.Globalization;
using Elteno.Dxp.Data.Properties;

namespace Elteno.Dxp.Data.ConversionExpressions
{
	[Serializable]
	[PersistenceVersion(21, 0)]
    [PersistenceCompatibilityTypeAdded(21, 0)]
	internal sealed class StringToTimeConversion : ChangeDataTypeConversion
	{
		private readonly string locale;
		private readonly string formatString;
		private readonly bool isCustom;

		public StringToTimeConversion(DataType resultType, string locale, string formatString, bool isCustom)
			: base(resultType)
		{
			// Only time types and TimeSpan are accepted, and a null formatString is rejected. A
			// null locale is allowed and means the current culture.
			Robustness.ValidateArgumentSatisfiesCondition(
				resultType.IsTime || resultType == DataType.TimeSpan,
				"resultType",
				"The result type must be of a time type.");
			Robustness.ValidateArgumentNotNull("formatString", formatString);
			this.locale = locale;
			this.formatString = formatString;
			this.isCustom = isCustom;
		}

		private StringToTimeConversion(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			this.locale = info.GetString("Locale");
			this.formatString = info.GetString("FormatString");
			this.isCustom = info.GetBoolean("IsCustom");
		}

		public override string ConversionIdentifier
		{
			get
			{
				return "StringToTime";
			}
		}

		public override string GetExpression(DataType inputType)
		{
			string function;
			// Each supported result type maps to its own parser; any other time type falls through
			// to a null cast.
			if (this.ResultType == DataType.Date)
			{
				function = "ParseDate";
			}
			else if (this.ResultType == DataType.DateTime)
			{
				function = "ParseDateTime";
			}
			else if (this.ResultType == DataType.Time)
			{
				function = "ParseTime";
			}
			else if (this.ResultType == DataType.TimeSpan)
			{
				function = "ParseTimeSpan";
			}
			else
			{
				return "cast (null as " + ResultType.Name + ")";
			}
			// Example: Date, format yyyy-MM-dd and no locale give ParseDate([Value], <escaped
			// format literal>). The locale is appended as a third argument only when one is set.
			return Localization.FormatInvariant(
				"{0}([Value], {1}{2})",
				function,
				ExpressionUtilities.EscapeStringLiteral(this.formatString),
				this.locale == null ? string.Empty : ", " + ExpressionUtilities.EscapeStringLiteral(this.locale));
		}

		public override JsonBundle GetUiData(DataColumn column)
		{
			// A blank or whitespace locale is treated as no culture, and GetFormatOptions then
			// resolves that to the current culture.
			var culture = string.IsNullOrWhiteSpace(this.locale) ? null : CultureFactory.CreateCulture(this.locale);

			return new JsonBundle
				{
					{ "formatOptions", GetFormatOptions(this.ResultType, culture) },
					{ "locales", LocaleBundle.GetLocales() },
				};
		}

		public override JsonBundle GetSettings(DataColumn column)
		{
			var culture = string.IsNullOrWhiteSpace(this.locale) ? null : CultureFactory.CreateCulture(this.locale);
			var customFormatOptions = GetFormatOptions(this.ResultType, culture);
			JsonBundle settings = base.GetSettings(column);
			settings["hasSettings"] = true;
			settings["locale"] = (culture ?? Localization.CurrentCulture).Name;
			settings["formatString"] = this.formatString;
			// The format counts as custom when the flag is stored or when it equals none of the
			// offered option values. The option selection then shows the "custom" entry instead of
			// the format itself.
			var isCustom = this.isCustom || customFormatOptions.All(o => o.GetString("value", null) != this.formatString);
			settings["isCustom"] = isCustom;
			settings["formatOption"] = isCustom ? "custom" : this.formatString;
			return settings;
		}

		private static List<JsonBundle> GetFormatOptions(DataType resultType, CultureInfo culture)
		{

			var formatOptions = new List<JsonBundle>();
			if (resultType.IsTime)
			{
				DateSettings ds = null;
				// Fixed sample instant used only to render a preview text for each format option.
				var timeValue = new DateTime(2009, 9, 16, 15, 25, 55, 754);
				if (resultType == DataType.Date)
				{
					ds = new DateSettings(FormattingTypes.Date, false, culture ?? Localization.CurrentCulture);
				}
				else if (resultType == DataType.DateTime)
				{
					ds = new DateSettings(FormattingTypes.DateTime, false, culture ?? Localization.CurrentCulture);
				}
				else if (resultType == DataType.Time)
				{
					ds = new DateSettings(FormattingTypes.Time, false, culture ?? Localization.CurrentCulture);
				}
				else
				{
					// Time types other than Date, DateTime and Time throw here.
					throw ExceptionHelper.InvalidOperation("Unexpected date type.");
				}

				foreach (var formatString in ds.FormatStrings)
				{
					JsonBundle option = new JsonBundle();
					option["value"] = formatString;
					DateTimeFormatter dtf = new DateTimeFormatter();
					if (culture != null)
					{
						dtf.CultureName = culture.Name;
					}
					dtf.FormatString = formatString;
					option["text"] = dtf.Format(timeValue);
					option["isCustom"] = false;
					formatOptions.Add(option);
				}
			}
			else if (resultType == DataType.TimeSpan)
			{
				// Fixed sample duration of 25 days, 9 hours, 3 minutes, 7 seconds and 15
				// milliseconds, used only for previews.
				var timeSpanValue = new TimeSpan(25, 9, 3, 7, 15);
				// The TimeSpan format list is built without a culture; only the preview formatter
				// below receives it.
				var ds = new TimeSpanSettings();
				foreach (var formatString in ds.FormatStrings)
				{
					JsonBundle option = new JsonBundle();
					option["value"] = formatString;
					TimeSpanFormatter tsf = new TimeSpanFormatter();
					if (culture != null)
					{
						tsf.CultureName = culture.Name;
					}
					tsf.FormatString = formatString;
					option["text"] = tsf.Format(timeSpanValue);
					option["isCustom"] = false;
					formatOptions.Add(option);
				}
			}
			// Appended in every case, so the custom entry is always the last option.
			var customOption = new JsonBundle();
			customOption["value"] = "custom";
			customOption["text"] = Resources.StringToTimeConversion_CustomLabel;
			customOption["isCustom"] = true;
			formatOptions.Add(customOption);
			return formatOptions;
		}


		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("FormatString", this.formatString);
			info.AddValue("Locale", this.locale);
			info.AddValue("IsCustom", this.isCustom);
		}

		public override ConversionExpression AssignSettings(JsonBundle settings)
		{
			// A missing format string becomes empty so the constructor's null check passes; a
			// missing locale stays null.
			return new StringToTimeConversion(
				this.ResultType,
				settings.GetString("locale", null),
				settings.GetString("formatString", null) ?? string.Empty,
				settings.GetBool("isCustom", false));

		}

		protected override void AddHistoryDetails(DataHistoryBuilder builder)
		{
			// History shows the display name of the stored locale, or of the current culture when
			// none is stored, followed by the format string.
			CultureInfo conversionCulture = this.locale != null ? CultureFactory.CreateCulture(this.locale) : Localization.CurrentCulture;
			builder.AddDetail(Properties.Resources.DataTableHistory_Locale, LocaleBundle.GetLocaleDisplayNameWithCountryFirst(conversionCulture));
			builder.AddDetail(Properties.Resources.DataTableHistory_FormatString, this.formatString);
		}
	}
}
