using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Data.ConversionExpressions
{
	/// <summary>
	/// A conversion that uses Cmd to calculate the average value of a numeric column (one value)
	/// and replace all null values with this value.
	/// </summary>
	[Serializable]
	[PersistenceVersion(21, 0)]
	[PersistenceCompatibilityTypeAdded(21, 0)]
	internal sealed class ReplaceNullValuesWithAverageConversion : ReplaceNullValuesConversion
	{
		public const string ConversionTypeId = "ReplaceNullWithAverage";

		public ReplaceNullValuesWithAverageConversion()
			: base()
		{
		}

		private ReplaceNullValuesWithAverageConversion(SerializationInfo info, StreamingContext context)
		   : base(info, context)
		{
		}

		/// <summary>
		/// The conversion type identifier for this type.
		/// </summary>
		public override string ConversionType
		{
			get
			{
				return ConversionTypeId;
			}
		}

		protected override string LocalizedReplacementMethod
		{
			get { return Resources.DataTableHistory_AverageValue; }
		}

		/// <summary>
		/// Returns an ISNULL expression using an average value.
		/// </summary>
		/// <param name="inputType">The type of the input column.</param>
		/// <returns>An ISNULL expression using an average value.</returns>
		public override string GetExpression(DataType inputType)
		{
			// The average is cast back to the input type, so on an integer column it may be cut or
			// rounded. For example, an average of 2.5 cast to an integer column does not stay 2.5.
			// The non-null values keep their original values.
			return Localization.FormatInvariant("SN([Value], CAST(Avg([Value]) as {0}))", inputType.Name);
		}

		/// <summary>
		/// Gets the current settings for this conversion.
		/// </summary>
		/// <param name="column">The column to convert.</param>
		/// <returns>An empty bundle.</returns>
		public override JsonBundle GetSettings(DataColumn column)
		{
			// Does not take any settings.
			return new JsonBundle();
		}

		/// <summary>
		/// Assigns the settings to this conversion.
		/// </summary>
		/// <param name="settings">The settings to use.</param>
		/// <returns>A new conversion.</returns>
		public override ConversionExpression AssignSettings(JsonBundle settings)
		{
			// Does not take any settings.
			return this;
		}

		/// <summary>
		/// Validates the given settings.
		/// </summary>
		/// <param name="settings">The settings to verify.</param>
		/// <param name="localizedInvalidReason">If the expression is invalid this parameter returns a localized message.</param>
		/// <returns>False if the given settings are invalid.</returns>
		public override bool ValidateSettings(JsonBundle settings, out string localizedInvalidReason)
		{
			localizedInvalidReason = null;
			// This takes no settings, so any bundle is accepted, and AssignSettings returns this
			// same instance.
			return true;
		}
	}
}
