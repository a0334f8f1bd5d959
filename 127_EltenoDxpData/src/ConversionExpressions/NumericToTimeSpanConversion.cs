using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Security.Permissions;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Methods.BinningMethods;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Data.ConversionExpressions
{
	/// <summary>
	/// Converting a numeric value to a TimeSpan value using a specified level.
	/// </summary>
	[Serializable]
	[PersistenceVersion(21, 0)]
	[PersistenceCompatibilityTypeAdded(21, 0)]
	internal sealed class NumericToTimeSpanConversion : ChangeDataTypeConversion
	{
		private readonly TimeSpanHierarchyLevel level;

		/// <summary>
		/// Creates a new converter with the specified level.
		/// </summary>
		/// <param name="level">The level to use.</param>
		public NumericToTimeSpanConversion(TimeSpanHierarchyLevel level) : 
            base(DataType.TimeSpan)
        {
			this.level = level;
		}

		/// <summary>
		/// Deserialization constructor.
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		private NumericToTimeSpanConversion(SerializationInfo info, StreamingContext context) : 
            base(info, context)
        {
			this.level = info.GetValue<TimeSpanHierarchyLevel>("Level");
		}

		/// <summary>
		/// Returns the string "NumericToTimeSpan"
		/// </summary>
		public override string ConversionIdentifier
		{
			get { return "NumericToTimeSpan"; }
		}

		/// <summary>
		/// Returns a TimeSpan expression using the specified level.
		/// </summary>
		/// <param name="inputType">The type of the input column.</param>
		/// <returns>A TimeSpan expression.</returns>
		public override string GetExpression(DataType inputType)
		{
			switch (this.level)
			{
				// None is left out of the choices in GetUiData, but a level parsed from settings
				// or restored from a saved analysis can still reach this plain cast.
				case TimeSpanHierarchyLevel.None:
					return "cast ([Value] as TimeSpan)";
				case TimeSpanHierarchyLevel.Days:
					// Whole-unit levels cast to INTEGER first, so the fractional part is lost. For
					// example, 2.5 at the Hours level gives 2 hours.
					return "TimeSpan(CAST ([Value] AS INTEGER), 0, 0, 0, 0)";
				case TimeSpanHierarchyLevel.Hours:
					return "TimeSpan(0, CAST ([Value] AS INTEGER), 0, 0, 0)";
				case TimeSpanHierarchyLevel.Minutes:
					return "TimeSpan(0, 0, CAST ([Value] AS INTEGER), 0, 0)";
				case TimeSpanHierarchyLevel.Seconds:
					return "TimeSpan(0, 0, 0, CAST ([Value] AS INTEGER), 0)";
				case TimeSpanHierarchyLevel.Milliseconds:
					// Milliseconds are cast to REAL rather than INTEGER, so a fractional value
					// such as 1.5 ms is kept.
					return "TimeSpan(0, 0, 0, 0, CAST ([Value] AS REAL))";
				default:
					// An enum value not listed above gives a typed null.
					return "cast (null as " + this.ResultType.Name + ")";
			}
		}

		/// <summary>
		/// Provides a list of levels for the user to choose from.
		/// </summary>
		/// <param name="column">The column to convert.</param>
		/// <returns>A bundle containing the list of levels.</returns>
		public override JsonBundle GetUiData(DataColumn column)
		{
			JsonBundle retVal = new JsonBundle();

			List<JsonBundle> levels = new List<JsonBundle>();
			foreach (TimeSpanHierarchyLevel tsLevel in Enum.GetValues(typeof(TimeSpanHierarchyLevel)))
			{
				// Should not be possible to select this one
				if (tsLevel == TimeSpanHierarchyLevel.None)
				{
					continue;
				}

				levels.Add(new JsonBundle
				{
					{"value", tsLevel.ToString()}, 
					{"text", BinByTimeSpanMethod.GetDisplayName(tsLevel)}
				});
			}

			retVal.Add("levels", levels);
			retVal.Add("title", Resources.NumericToTimeSpanConversion_SelectLevelToUse);
			
			return retVal;
		}

		/// <summary>
		/// Gets the current settings for this conversion.
		/// </summary>
		/// <param name="column">The column to convert.</param>
		/// <returns>A bundle containing the level.</returns>
		public override JsonBundle GetSettings(DataColumn column)
		{
			JsonBundle settings = base.GetSettings(column);

			settings["hasSettings"] = true;
			settings["level"] = this.level.ToString();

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
			info.AddValue("Level", this.level);
		}

		/// <summary>
		/// Assigns the settings to this conversion.
		/// </summary>
		/// <param name="settings">The settings to use.</param>
		/// <returns>A new conversion.</returns>
		public override ConversionExpression AssignSettings(JsonBundle settings)
		{
			TimeSpanHierarchyLevel level;
			if (!Enum.TryParse<TimeSpanHierarchyLevel>(settings.GetString("level", null), out level))
			{
				// A level that cannot be parsed returns null instead of a conversion, matching the
				// rejection in ValidateSettings.
				return null;
			}
			return new NumericToTimeSpanConversion(level);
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

			TimeSpanHierarchyLevel level;
			if (!Enum.TryParse<TimeSpanHierarchyLevel>(settings.GetString("level", null), out level))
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
			builder.AddDetail(Resources.DataTableHistory_NumberUsedAs, BinByTimeSpanMethod.GetDisplayName(this.level));
		}
	}
}
