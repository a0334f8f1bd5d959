/*
 * Converts strings to numbers by using a regular expression to pull out the first numeric-looking
 * run of characters and then parsing it. GetExpression builds the pattern from the flags and from
 * the number format of the configured locale. When the locale is null or unknown, it uses the
 * current culture instead. The extraction is wrapped in ParseReal and then in a call named after
 * the result type. The locale and five flags round-trip through GetSettings and AssignSettings and
 * are serialized under matching names.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using Elteno.Dxp.Data.Properties;

namespace Elteno.Dxp.Data.ConversionExpressions
{
	[Serializable]
	[PersistenceVersion(21, 0)]
    [PersistenceCompatibilityTypeAdded(21, 0)]
	internal sealed class StringToNumericConversion : ChangeDataTypeConversion
	{
		private readonly bool keepMinusSign;
		private readonly string locale;
		private readonly bool keepThousandsSeparator;
		private readonly bool keepDecimalPoint;
		private readonly bool allowParenthesis;
		private readonly bool allowExponent;

		public StringToNumericConversion(
			DataType resultType,
			string locale,
			bool allowParenthesis,
			bool keepMinusSign,
			bool keepThousandsSeparator,
			bool keepDecimalPoint,
			bool allowExponent)
			: base(resultType)
		{
			this.locale = locale;
			this.allowParenthesis = allowParenthesis;
			this.keepMinusSign = keepMinusSign;
			this.keepThousandsSeparator = keepThousandsSeparator;
			this.keepDecimalPoint = keepDecimalPoint;
			this.allowExponent = allowExponent;
		}

		private StringToNumericConversion(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			this.keepMinusSign = info.GetBoolean("KeepMinusSign");
			this.locale = info.GetString("Locale");
			this.keepThousandsSeparator = info.GetBoolean("KeepThousandsSeparator");
			this.keepDecimalPoint = info.GetBoolean("KeepDecimalPoint");
			this.allowParenthesis = info.GetBoolean("AllowParenthesis");
			this.allowExponent = info.GetBoolean("AllowExponent");
		}

		public override string ConversionIdentifier
		{
			get
			{
				return "StringToNumeric";
			}
		}

		public override string GetExpression(DataType inputType)
		{
			NumberFormatInfo formatInfo;
			// A null locale means the current culture, and no locale argument is passed to
			// ParseReal either.
			if (this.locale == null)
			{
				formatInfo = CultureInfo.CurrentCulture.NumberFormat;
			}
			else
			{
				try
				{
					formatInfo = CultureFactory.CreateCulture(this.locale).NumberFormat;
				}
				catch (CultureNotFoundException)
				{
					formatInfo = CultureInfo.CurrentCulture.NumberFormat;
				}
			}

			var regex = new StringBuilder();
			// The lazy prefix skips leading text and the trailing .*$ swallows the rest, so
			// replacing the whole value with $1 keeps just the captured number.
			regex.Append("^.*?");
			regex.Append('(');

			if (this.allowParenthesis)
			{
				// Lets an opening parenthesis be part of the captured text. It pairs with the
				// optional closing one added after the digits and exponent.
				regex.Append(@"\\(?");
			}

			if (this.keepMinusSign)
			{
				regex.Append("-?");
			}

			// The character class grows with the locale's separators: for en-US with both keep
			// flags set it becomes [0-9.,]+.
			regex.Append("[0-9");
			if (this.keepDecimalPoint)
			{
				regex.Append(formatInfo.NumberDecimalSeparator);
			}
			if (this.keepThousandsSeparator)
			{
				var thousands = formatInfo.NumberGroupSeparator;
				regex.Append(thousands);
				// Group separators that contain whitespace also get a plain space, so numbers
				// grouped with ordinary spaces match too.
				if (thousands.Any(c => Char.IsWhiteSpace(c)))
				{
					regex.Append(' ');
				}
			}
			regex.Append("]+");

			if (this.allowExponent)
			{
				// The optional exponent sits inside the capture group, so text such as 1.5e-3 is
				// kept whole.
				regex.Append("([eE][-+]?[0-9]+)?");
			}

			if (this.allowParenthesis)
			{
				regex.Append(@"\\)?");
			}

			regex.Append(')');
			regex.Append(".*$");
			// Example: en-US with keepMinusSign and keepDecimalPoint gives ^.*?(-?[0-9.]+).*$.
			// With that pattern, "abc -12.5 kg" reduces to "-12.5" before parsing, and a value the
			// pattern does not match yields null.
			return Localization.FormatInvariant(
				"{0}(ParseReal(if([Value] ~= \"{1}\", RxReplace([Value], \"{1}\", \"$1\", \"s\"), null){2}))",
				ResultType.Name,
				regex,
				this.locale == null ? string.Empty : ", " + ExpressionUtilities.EscapeStringLiteral(this.locale));
		}

		public override JsonBundle GetUiData(DataColumn column)
		{
			return new JsonBundle
				{
					{ "locales", LocaleBundle.GetLocales() },
				};
		}

		public override JsonBundle GetSettings(DataColumn column)
		{
			JsonBundle settings = base.GetSettings(column);
			// A null locale is reported as the current culture's name, so the settings always name
			// a concrete locale.
			settings["locale"] = this.locale ?? Localization.CurrentCulture.Name;
			settings["keepThousandsSeparator"] = this.keepThousandsSeparator;
			settings["keepDecimalPoint"] = this.keepDecimalPoint;
			settings["hasSettings"] = true;
			settings["keepMinusSign"] = this.keepMinusSign;
			settings["allowParenthesis"] = this.allowParenthesis;
			settings["allowExponent"] = this.allowExponent;
			// Tells the UI whether the target is DataType.Integer or DataType.LongInteger rather
			// than another numeric type.
			settings["isInteger"] = ResultType == DataType.Integer || ResultType == DataType.LongInteger;
			return settings;
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("KeepMinusSign", this.keepMinusSign);
			info.AddValue("Locale", this.locale);
			info.AddValue("KeepThousandsSeparator", this.keepThousandsSeparator);
			info.AddValue("KeepDecimalPoint", this.keepDecimalPoint);
			info.AddValue("AllowParenthesis", this.allowParenthesis);
			info.AddValue("AllowExponent", this.allowExponent);
		}

		public override ConversionExpression AssignSettings(JsonBundle settings)
		{
			// Flags missing from the bundle default to false, and a missing locale stays null,
			// which means the current culture.
			return new StringToNumericConversion(
				ResultType,
				settings.GetString("locale", null),
				settings.GetBool("allowParenthesis", false),
				settings.GetBool("keepMinusSign", false),
				settings.GetBool("keepThousandsSeparator", false),
				settings.GetBool("keepDecimalPoint", false),
				settings.GetBool("allowExponent", false));
		}

		protected override void AddHistoryDetails(DataHistoryBuilder builder)
		{
			builder.AddDetail(
				Properties.Resources.DataTableHistory_TreatHyphenAsMinus,
				this.keepMinusSign ? Resources.Yes : Resources.No);
			// History shows the display name of the stored locale or, when none is stored, of the
			// current culture, alongside yes/no for each flag.
			CultureInfo conversionCulture = this.locale != null ? CultureFactory.CreateCulture(this.locale) : Localization.CurrentCulture;
			builder.AddDetail(Properties.Resources.DataTableHistory_Locale, LocaleBundle.GetLocaleDisplayNameWithCountryFirst(conversionCulture));
			builder.AddDetail(Properties.Resources.DataTableHistory_KeepDecimalPoint, this.keepDecimalPoint ? Resources.Yes : Resources.No);
			builder.AddDetail(Properties.Resources.DataTableHistory_KeepThousandsSeparator, this.keepThousandsSeparator ? Resources.Yes : Resources.No);
			builder.AddDetail(Properties.Resources.DataTableHistory_AllowExponent, this.allowExponent ? Resources.Yes : Resources.No);
			builder.AddDetail(Properties.Resources.DataTableHistory_TreatParenthesisAsMinus, this.allowParenthesis ? Resources.Yes : Resources.No);
		}
	}
}
