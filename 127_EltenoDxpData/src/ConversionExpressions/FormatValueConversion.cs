using System;
using System.Globalization;
using System.Runtime.Serialization;
using System.Security.Permissions;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Data.ConversionExpressions
{
	/// <summary>
	/// A conversion where the cells in the source column are interpreted using a specified formatter. You typically
	/// need to input an expression to convert a string column into another type, e.g. a date column formatted
	/// in the american style (MM/dd/yyyy).
	/// No conversion is done here but rather initial column properties are set, thus the conversion is done
	/// by the object model.
	/// </summary>
	[Serializable]
	[PersistenceVersion(21, 0)]
	[PersistenceCompatibilityTypeAdded(21, 0)]
	internal sealed class FormatValueConversion : ChangeDataTypeConversion
	{
		private readonly IDataFormatter formatter;
		private readonly string locale;

		/// <summary>
		/// Creates a new conversion to the string data type with the specified formatter
		/// and locale.
		/// </summary>
		/// <param name="formatter">The formatter to use when formatting input values.</param>
		/// <param name="locale">The locale name, or null.</param>
		public FormatValueConversion(IDataFormatter formatter, string locale) : 
            base(DataType.String)
        {
			this.formatter = formatter;
			this.locale = locale;

			// A DataFormatterBase is stored as a read-only copy. Any later change must go through
			// AsWriteable, as ModifyInitialColumnProperties does.
			DataFormatterBase thisFormatter = this.formatter as DataFormatterBase;
			if (thisFormatter != null)
			{
				this.formatter = thisFormatter.AsReadOnly();
			}
		}

		/// <summary>
		/// Deserialization constructor.
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		private FormatValueConversion(SerializationInfo info, StreamingContext context) : 
            base(info,context)
        {
			// Formatter and locale are restored exactly as stored, without the read-only wrap that
			// the public constructor applies.
			formatter = info.GetValue<IDataFormatter>("Formatter");
			locale = info.GetString("Locale");
		}

		/// <summary>
		/// Returns the string "FormatValue"
		/// </summary>
		public override string ConversionIdentifier
		{
			get { return "FormatValue"; }
		}

		/// <summary>
		/// Returns "_InternalFormatValidOnly([Value])'.
		/// </summary>
		/// <param name="inputType">The type of the input column.</param>
		/// <returns>"_InternalFormatValidOnly([Value])'.</returns>
		public override string GetExpression(DataType inputType)
		{
			// This always gives "_InternalFormatValidOnly([Value])", whatever the input type is.
			return Localization.FormatInvariant("{0}([Value])", "_InternalFormatValidOnly");
		}

		/// <summary>
		/// Doesn't provide any ui data.
		/// </summary>
		/// <param name="column">The column to convert.</param>
		/// <returns>Null.</returns>
		public override JsonBundle GetUiData(DataColumn column)
		{
			return null;
		}

		/// <summary>
		/// Gets the current settings for this conversion.
		/// </summary>
		/// <param name="column">The column to convert.</param>
		/// <returns>A bundle containing the locale.</returns>
		public override JsonBundle GetSettings(DataColumn column)
		{
			JsonBundle settings = base.GetSettings(column);

			// The flag is false although a locale is included, so the settings bundle carries data
			// even when the flag says otherwise.
			settings["hasSettings"] = false;
			settings["locale"] = this.locale;

			return settings;
		}

		/// <summary>
		/// Handles the formatter and locale to use for parsing the values.
		/// </summary>
		/// <param name="properties">The initial properties for the column being converted.</param>
		/// <returns>A new set of properties.</returns>
		public override ImmutableDataColumnProperties ModifyInitialColumnProperties(ImmutableDataColumnProperties properties)
		{
			ImmutableDataColumnPropertiesBuilder builder = new ImmutableDataColumnPropertiesBuilder(properties);
			// If the formatter does not suit the column's type, the original properties are
			// returned and the builder is discarded.
			if (!properties.DataType.ValidateFormatter(this.formatter))
			{
				return properties;
			}

			DataFormatterBase mutableFormatter = this.formatter as DataFormatterBase;
			// The culture is overridden only when a locale was chosen and the formatter is a
			// DataFormatterBase. Otherwise the formatter is used as stored, with its own culture.
			if (mutableFormatter != null && this.locale != null)
			{
				// This works on a writable copy, so the shared read-only formatter is never
				// changed. The copy is made read-only again before it is stored.
				mutableFormatter = mutableFormatter.AsWriteable();
				mutableFormatter.CultureName = this.locale;
				builder.Formatter = mutableFormatter.AsReadOnly();
			}
			else
			{
				builder.Formatter = this.formatter;
			}
			return builder.Build();
		}

		/// <summary>
		/// Sets the data for serialization.
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("Formatter", formatter);
			info.AddValue("Locale", locale);
		}

		/// <summary>
		/// Assigns the settings to this conversion.
		/// </summary>
		/// <param name="settings">The settings to use.</param>
		/// <returns>A new conversion.</returns>
		public override ConversionExpression AssignSettings(JsonBundle settings)
		{
			// The formatter is carried over unchanged. Only the locale comes from the settings,
			// and a missing locale becomes null.
			return new FormatValueConversion(this.formatter, settings.GetString("locale", null));
		}

		/// <summary>
		/// Add details to the builder.
		/// </summary>
		/// <param name="builder">The builder to add the details to.</param>
		protected override void AddHistoryDetails(DataHistoryBuilder builder)
		{
			// With no locale, this casts the formatter to DataFormatterBase. A formatter of any
			// other type throws InvalidCastException here.
			CultureInfo culture = (this.locale != null) ? CultureFactory.CreateCulture(this.locale) : ((DataFormatterBase)this.formatter).CultureInfo;
			builder.AddDetail(Resources.DataTableHistory_Locale, LocaleBundle.GetLocaleDisplayNameWithCountryFirst(culture));
		}
	}
}
