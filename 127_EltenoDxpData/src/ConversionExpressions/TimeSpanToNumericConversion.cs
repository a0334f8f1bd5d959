/*
 * Converts time span values to numbers at one chosen level. GetExpression builds a CAST expression
 * that uses the level's enum member name as the function name and the result type's name as the
 * target type. GetUiData offers every level for selection. GetSettings writes the level as its
 * member name, and AssignSettings and ValidateSettings parse it back from that same form.
 * Serialization stores the level under the "Level" key, and because the field is readonly, a new
 * setting always produces a new instance.
 */
namespace Elteno.Dxp.Data.ConversionExpressions
{
    using System;
    using System.Collections.Generic;
    using Elteno.Dxp.Data.Properties;
    using Elteno.Dxp.Framework.Persistence;
    using Elteno.Dxp.Internal.Utilities;
    using Elteno.Dxp.Json;

    /// <summary>
    /// Defines a time span to numeric conversion expression.
    /// </summary>
    [PersistenceVersion(21, 0), PersistenceCompatibilityTypeAdded(21, 0)]
    [Serializable]
    internal sealed class TimeSpanToNumericConversion : ChangeDataTypeConversion
    {
        /// <summary>
        /// Fixed at construction; changing the level goes through AssignSettings, which returns a
        /// new instance.
        /// </summary>
        private readonly TimeSpanConversionLevel level;

        /// <summary>
        /// Creates a conversion instance which can convert a time span data type to a numeric.
        /// </summary>
        /// <param name="resultType">The data type that this conversion instance returns.</param>
        /// <param name="level">The time level that should be applied to the output.</param>
        public TimeSpanToNumericConversion(DataType resultType, TimeSpanConversionLevel level) : base(resultType)
        {
            this.level = level;
        }

        #region Deserialization constructors and methods

        private TimeSpanToNumericConversion(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
            // The key must match the one GetObjectData writes, or persisted conversions can no
            // longer be read back.
            this.level = info.GetValue<TimeSpanConversionLevel>("Level");
        }

        #endregion Deserialization constructors and methods

        /// <summary>
        /// Gets the conversion expression string that corresponds to this conversion instance.
        /// </summary>
        /// <param name="inputType">The input <see cref="DataType"/>.</param>
        /// <returns>The conversion expression string, to extract correct value from a time span data type to a numeric.</returns>
        public override string GetExpression(DataType inputType)
        {
            // The enum member name is used verbatim, so level TotalHours with a result type named
            // Real gives "CAST(TotalHours([Value]) AS Real)", and renaming a member changes the
            // generated expression.
            return Localization.FormatInvariant("CAST({0}([Value]) AS {1})", this.level, this.ResultType.Name);
        }

        /// <inheritdoc />
        public override string ConversionIdentifier
        {
            get { return "TimeSpanToNumeric"; }
        }

        /// <inheritdoc />
        public override JsonBundle GetUiData(DataColumn column)
        {
            var level = new List<JsonBundle>();
            // Lists every member of the enum, so any member without a case in GetDisplayName makes
            // this method throw.
            foreach (TimeSpanConversionLevel levelValue in (TimeSpanConversionLevel[])Enum.GetValues(typeof(TimeSpanConversionLevel)))
            {
                // "value" holds the member name, which is the form AssignSettings parses when the
                // choice comes back.
                level.Add(new JsonBundle { { "value", levelValue.ToString() }, { "text", GetDisplayName(levelValue) } });
            }

            return new JsonBundle
            {
                { "levels", level },
                { "title", Resources.TimeSpanToNumericConversion_SelectLevelToUse }
            };
        }

        /// <inheritdoc />
        public override JsonBundle GetSettings(DataColumn column)
        {
            JsonBundle settings = base.GetSettings(column);
            settings["hasSettings"] = true;
            // ToString yields the member name, for example "Minutes", which AssignSettings and
            // ValidateSettings parse back.
            settings["level"] = level.ToString();
            return settings;
        }

        /// <inheritdoc />
        public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Level", this.level);
        }

        /// <inheritdoc />
        public override ConversionExpression AssignSettings(JsonBundle settings)
        {
            TimeSpanConversionLevel level;
            // A missing "level" key gives null, which fails to parse; Enum.TryParse also accepts a
            // numeric string such as "3".
            if (!Enum.TryParse(settings.GetString("level", null), out level))
            {
                // Null tells the caller that the settings could not be applied.
                return null;
            }

            // Only the level comes from the settings; the result type is carried over from this
            // instance.
            return new TimeSpanToNumericConversion(this.ResultType, level);
        }

        /// <inheritdoc />
        public override bool ValidateSettings(JsonBundle settings, out string localizedInvalidReason)
        {
            // Base validation runs first, and its reason is passed out unchanged.
            if (!base.ValidateSettings(settings, out localizedInvalidReason))
            {
                return false;
            }

            TimeSpanConversionLevel level;
            if (!Enum.TryParse(settings.GetString("level", null), out level))
            {
                // Returns false here without changing the reason the base call set.
                return false;
            }

            return true;
        }

        /// <inheritdoc />
        protected override void AddHistoryDetails(DataHistoryBuilder builder)
        {
            // Uses the same localized name that GetUiData shows in the picker.
            builder.AddDetail(Elteno.Dxp.Data.Properties.Resources.DataTableHistory_LevelConvertedToANumber, GetDisplayName(this.level));
        }

        private static string GetDisplayName(TimeSpanConversionLevel conversionLevel)
        {
            // Maps each level to a localized resource string; a value with no case throws
            // ArgumentOutOfRangeException, which then reaches GetUiData or AddHistoryDetails.
            switch (conversionLevel)
            {
                case TimeSpanConversionLevel.Days: return Resources.TimeSpanToNumericConversion_Days;
                case TimeSpanConversionLevel.Hours: return Resources.TimeSpanToNumericConversion_Hours;
                case TimeSpanConversionLevel.Minutes: return Resources.TimeSpanToNumericConversion_Minutes;
                case TimeSpanConversionLevel.Seconds: return Resources.TimeSpanToNumericConversion_Seconds;
                case TimeSpanConversionLevel.Milliseconds: return Resources.TimeSpanToNumericConversion_Milliseconds;
                case TimeSpanConversionLevel.TotalDays: return Resources.TimeSpanToNumericConversion_TotalDays;
                case TimeSpanConversionLevel.TotalHours: return Resources.TimeSpanToNumericConversion_TotalHours;
                case TimeSpanConversionLevel.TotalMinutes: return Resources.TimeSpanToNumericConversion_TotalMinutes;
                case TimeSpanConversionLevel.TotalSeconds: return Resources.TimeSpanToNumericConversion_TotalSeconds;
                case TimeSpanConversionLevel.TotalMilliseconds: return Resources.TimeSpanToNumericConversion_TotalMilliseconds;

                default:
                    throw new ArgumentOutOfRangeException("conversionLevel", conversionLevel, null);
            }
        }
    }
}
