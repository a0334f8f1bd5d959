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
	/// A conversion that uses Cmd to calculate the median value of a numeric column (one value)
	/// and replace all null values with this value.
	/// </summary>
	[Serializable]
	[PersistenceVersion(21, 0)]
	[PersistenceCompatibilityTypeAdded(21, 0)]
	internal sealed class ReplaceNullValuesWithMedianConversion : ReplaceNullValuesConversion
	{
		public const string ConversionTypeId = "ReplaceNullWithMedian";

		public ReplaceNullValuesWithMedianConversion()
			: base()
		{
		}

		private ReplaceNullValuesWithMedianConversion(SerializationInfo info, StreamingContext context)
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
			get { return Resources.DataTableHistory_MedianValue; }
		}

		/// <summary>
		/// Returns an ISNULL expression using a median value.
		/// </summary>
		/// <param name="inputType">The type of the input column.</param>
		/// <returns>An ISNULL expression using a median value.</returns>
		public override string GetExpression(DataType inputType)
		{
			// The median is cast to the input type. For example, the values 1, 2, 3 and 10 have a
			// median of 2.5, which an integer column does not keep as 2.5. Cells that are not null
			// keep their values.
			return Localization.FormatInvariant("SN([Value], CAST(Median([Value]) as {0}))", inputType.Name);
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
