namespace Elteno.Dxp.Data.ConversionExpressions
{
    using System;
    using System.Collections.Generic;
    using Elteno.Dxp.Data.Hierarchies;
    using Elteno.Dxp.Data.Properties;
    using Elteno.Dxp.Framework.Persistence;
    using Elteno.Dxp.Internal.Utilities;
    using Elteno.Dxp.Json;

    /// <summary>
    /// Defines a time to numeric conversion expression. This is internal because the current version of the server doesn't support it directly.
    /// </summary>
    [PersistenceVersion(21, 0), PersistenceCompatibilityTypeAdded(21, 0)]
    [Serializable]
    internal sealed class TimeToNumericConversion : ChangeDataTypeConversion
    {
        /// <summary>
        /// Persisted under "Level", converted by TimeHierarchy.ConvertForPersistence for the
        /// version being written.
        /// </summary>
        private readonly TimeHierarchyLevel level;

        /// <summary>
        /// Creates a conversion instance which can convert a times based data type to a numeric.
        /// </summary>
        /// <param name="resultType">The data type that this conversion instance returns.</param>
        /// <param name="level">The time level that should be applied to the output.</param>
        public TimeToNumericConversion(DataType resultType, TimeHierarchyLevel level) : base(resultType)
        {
            this.level = level;
        }

        #region Deserialization constructors and methods

        /// <summary>
        /// Reads the stored "Level" as a TimeHierarchyLevel; the value written may have been
        /// converted for an older persistence version.
        /// </summary>
        private TimeToNumericConversion(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
            this.level = info.GetValue<TimeHierarchyLevel>("Level");
        }

        #endregion Deserialization constructors and methods

        /// <summary>
        /// Gets the conversion expression string that corresponds to this conversion instance.
        /// </summary>
        /// <param name="inputType">The input <see cref="DataType"/>.</param>
        /// <returns>The conversion expression string, to extract correct value from a time based data type to a numeric.</returns>
        public override string GetExpression(DataType inputType)
        {
            // The level name becomes the function name in the expression, so TimeHierarchyLevel
            // member names must match functions the expression language accepts.
            return Localization.FormatInvariant("CAST({0}([Value]) AS {1})", this.level, this.ResultType.Name);
        }

        /// <inheritdoc />
        public override string ConversionIdentifier
        {
            // Fixed identifier string; must stay stable for lookups by name.
            get { return "TimeToNumeric"; }
        }

        /// <inheritdoc />
        public override JsonBundle GetUiData(DataColumn column)
        {
            // Date parts come first and time parts after, so the UI lists levels from year down to
            // millisecond.
            var showHierarchyDays = new List<TimeHierarchyLevel>();
            var showHierarchyTime = new List<TimeHierarchyLevel>();

            //Show time hierarchy levels for the days part
            if (column.OriginalDataType == DataType.DateTime || column.OriginalDataType == DataType.Date)
            {
                showHierarchyDays.Add(TimeHierarchyLevel.Year);
                showHierarchyDays.Add(TimeHierarchyLevel.Quarter);
                showHierarchyDays.Add(TimeHierarchyLevel.Month);
                showHierarchyDays.Add(TimeHierarchyLevel.Week);
                showHierarchyDays.Add(TimeHierarchyLevel.DayOfYear);
                showHierarchyDays.Add(TimeHierarchyLevel.DayOfMonth);
                showHierarchyDays.Add(TimeHierarchyLevel.DayOfWeek);
            }
            //Show time hierarchy levels for the time part
            if (column.OriginalDataType == DataType.DateTime || column.OriginalDataType == DataType.Time)
            {
                showHierarchyTime.Add(TimeHierarchyLevel.Hour);
                showHierarchyTime.Add(TimeHierarchyLevel.Minute);
                showHierarchyTime.Add(TimeHierarchyLevel.Second);
                showHierarchyTime.Add(TimeHierarchyLevel.Millisecond);
            }

            // Appends the time levels after the date levels so the combined list keeps that order.
            showHierarchyDays.AddRange(showHierarchyTime);

            var level = new List<JsonBundle>();
            foreach (var bun in showHierarchyDays)
            {
                level.Add(new JsonBundle { { "value", bun.ToString() }, { "text", TimeHierarchy.GetDisplayName(bun) } });
            }

            return new JsonBundle
            {
                { "levels", level },
                { "title", Resources.TimeToNumericConversion_SelectLevelToUse }
            };
        }

        /// <inheritdoc />
        public override JsonBundle GetSettings(DataColumn column)
        {
            JsonBundle settings = base.GetSettings(column);
            settings["hasSettings"] = true;
            settings["level"] = level.ToString();
            return settings;
        }

        /// <inheritdoc />
        public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            base.GetObjectData(info, context);
            // Unlike the deserializer, this writes a value adapted to the target persistence
            // version rather than the raw level.
            info.AddValue("Level", TimeHierarchy.ConvertForPersistence(this.level, context.GetPersistingVersion()));
        }

        /// <inheritdoc />
        public override ConversionExpression AssignSettings(JsonBundle settings)
        {
            TimeHierarchyLevel level;
            // TryParse accepts any TimeHierarchyLevel name, not only the ones GetUiData offered
            // for this column's type.
            if (!Enum.TryParse(settings.GetString("level", null), out level))
            {
                return null;
            }

            return new TimeToNumericConversion(this.ResultType, level);
        }

        /// <inheritdoc />
        public override bool ValidateSettings(JsonBundle settings, out string localizedInvalidReason)
        {
            if (!base.ValidateSettings(settings, out localizedInvalidReason))
            {
                return false;
            }

            TimeHierarchyLevel level;
            // Returns false without setting a reason, leaving the base value in
            // localizedInvalidReason.
            if (!Enum.TryParse(settings.GetString("level", null), out level))
            {
                return false;
            }

            return true;
        }

        /// <inheritdoc />
        protected override void AddHistoryDetails(DataHistoryBuilder builder)
        {
            builder.AddDetail(Elteno.Dxp.Data.Properties.Resources.DataTableHistory_LevelConvertedToANumber, TimeHierarchy.GetDisplayName(this.level));
        }
    }
}
