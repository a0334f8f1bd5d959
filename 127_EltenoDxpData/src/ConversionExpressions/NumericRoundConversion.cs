using System;
using System.Collections.Generic;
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
	/// Converting an expression to a new data type
	/// </summary>
	[Serializable]
	[PersistenceVersion(21, 0)]
	[PersistenceCompatibilityTypeAdded(21, 0)]
	internal sealed class NumericRoundConversion : ChangeDataTypeConversion
	{
		private readonly NumericRoundingMode roundingMode;

		/// <summary>
		/// Creates a new converter.
		/// </summary>
		/// <param name="resultType">The data type of the result.</param>
		/// <param name="roundingMode">The rounding mode to use.</param>
		public NumericRoundConversion(DataType resultType, NumericRoundingMode roundingMode) : 
            base(resultType)
        {
			this.roundingMode = roundingMode;
		}

		/// <summary>
		/// Deserialization constructor.
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		private NumericRoundConversion(SerializationInfo info, StreamingContext context) : 
            base(info,context)
        {
			roundingMode = info.GetValue<NumericRoundingMode>("RoundingMode");
		}
	
		/// <summary>
		/// Returns the string "NumericRound"
		/// </summary>
		public override string ConversionIdentifier
		{
			get { return "NumericRound"; }
		}

		/// <summary>
		/// Returns a CAST expression using the correct rounding expressions.
		/// </summary>
		/// <param name="inputType">The type of the input column.</param>
		/// <returns>A CAST expression.</returns>
		public override string GetExpression(DataType inputType)
		{
			// Example for Floor with an integer result: "cast (Floor([Value]) as <name>)". For 2.7
			// this gives 2, Ceiling gives 3, and _InternalRound with 0 decimals gives 3.
			switch (roundingMode)
			{
				case NumericRoundingMode.Floor:
					return Localization.FormatInvariant("cast ({0}([Value]) as {1})", "Floor", this.ResultType.Name);
				case NumericRoundingMode.Ceiling:
					return Localization.FormatInvariant("cast ({0}([Value]) as {1})", "Ceiling", this.ResultType.Name);
				case NumericRoundingMode.RoundAwayFromZero:
					return Localization.FormatInvariant("cast ({0}([Value], 0) as {1})", "_InternalRound", this.ResultType.Name);
				default:
					// A mode not listed above gets a plain cast with no explicit rounding.
					// GetDisplayName throws for the same values.
					return "cast ([Value] as " + this.ResultType.Name + ")";
			}
		}

		/// <summary>
		/// Provides a list of rounding modes for the user to choose from.
		/// </summary>
		/// <param name="column">The column to convert.</param>
		/// <returns>A bundle containing the list of rounds.</returns>
		public override JsonBundle GetUiData(DataColumn column)
		{
			JsonBundle retVal = new JsonBundle();

			List<JsonBundle> rounders = new List<JsonBundle>();
			// This lists every enum member, so a new member needs a case in GetDisplayName, or
			// this throws ArgumentOutOfRangeException.
			foreach (NumericRoundingMode roundingModeSetting in Enum.GetValues(typeof(NumericRoundingMode)))
			{
				rounders.Add(new JsonBundle
				{
					{"value", roundingModeSetting.ToString()}, 
					{"text", GetDisplayName(roundingModeSetting)}
				});
			}

			retVal.Add("levels", rounders);
			retVal.Add("title", Resources.NumericRoundConversion_SelectRoundingMode);

			return retVal;
		}

		/// <summary>
		/// Gets the current settings for this conversion.
		/// </summary>
		/// <param name="column">The column to convert.</param>
		/// <returns>A bundle containing the rounding mode.</returns>
		public override JsonBundle GetSettings(DataColumn column)
		{
			JsonBundle settings = base.GetSettings(column);

			settings["hasSettings"] = true;
			settings["level"] = roundingMode.ToString();

			return settings;
		}

		/// <summary>
		/// Sets the data for serialization.
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("RoundingMode", roundingMode);
		}

		/// <summary>
		/// Assigns the settings to this conversion.
		/// </summary>
		/// <param name="settings">The settings to use.</param>
		/// <returns>A new conversion.</returns>
		public override ConversionExpression AssignSettings(JsonBundle settings)
		{
			NumericRoundingMode roundingMode;
			if (!Enum.TryParse<NumericRoundingMode>(settings.GetString("level", null), out roundingMode))
			{
				// An unparseable level returns null, not a conversion. ValidateSettings rejects
				// the same input first.
				return null;
			}
			return new NumericRoundConversion(this.ResultType, roundingMode);
		}

		/// <summary>
		/// Validates the given settings.
		/// </summary>
		/// <param name="settings">The settings to verify.</param>
		/// <param name="localizedInvalidReason">If the expression is invalid this parameter returns a localized message.</param>
		/// <returns>False if the given settings are invalid.</returns>
		public override bool ValidateSettings(JsonBundle settings, out string localizedInvalidReason)
		{
			if (!base.ValidateSettings(settings, out localizedInvalidReason))
			{
				return false;
			}

			NumericRoundingMode roundingMode;
			if (!Enum.TryParse<NumericRoundingMode>(settings.GetString("level", null), out roundingMode))
			{
				localizedInvalidReason = Resources.ChangeDataTypeConversion_ValidateSettings_InternalError;
				return false;
			}

			localizedInvalidReason = null;
			return true;
		}

		/// <summary>
		/// Add details to the builder.
		/// </summary>
		/// <param name="builder">The builder to add the details to.</param>
		protected override void AddHistoryDetails(DataHistoryBuilder builder)
		{
			builder.AddDetail(Resources.DataTableHistory_Rounding, GetDisplayName(this.roundingMode));
		}

		private static string GetDisplayName(NumericRoundingMode roundingModeSetting)
		{
			switch (roundingModeSetting) 
			{
				case NumericRoundingMode.Floor:
					return Resources.NumericRoundConversion_RoundingModeFloor;
				case NumericRoundingMode.Ceiling:
					return Resources.NumericRoundConversion_RoundingModeCeiling;
				case NumericRoundingMode.RoundAwayFromZero:
					return Resources.NumericRoundConversion_RoundingModeAwayFromZero;
				default:
					throw new ArgumentOutOfRangeException("roundingModeSetting", roundingModeSetting, null);
			}
		}
	}
}
