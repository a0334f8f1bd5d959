/*
 * Registers how Teradata column type names map to the platform's DataValueType values, with
 * default values, conditions and extra column attributes, then calls LoadProviderMappings. DECIMAL
 * is mapped by precision and scale, INTERVAL types go to TimeSpan, and INTERVAL MINUTE gets a
 * separate provider type in stored procedure result sets. PERIOD types are split in two. A table
 * column becomes begin and end columns tagged with PeriodFunction and PeriodColumnName, which
 * TeradataSqlQueryTransformer reads to rebuild BEGIN(...) or END(...) calls, while a stored
 * procedure result set gets two parameters instead.
 */
using System.Collections.Generic;
using Teradata.Client.Provider;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Adapters.Internals;
using Elteno.Dxp.Data.Adapters.Internals.TypeMapping;

namespace Elteno.Dxp.Data.Adapters.Teradata
{
    internal sealed class TeradataTypeMappings : TypeMappingsBuilder
    {
        /// <summary>
        /// Suffix formats for the split PERIOD columns: for example, "DueDates" becomes "DueDates
        /// (begin)" and "DueDates (end)".
        /// </summary>
        private const string PeriodBeginFormat = "{0} (begin)";
        private const string PeriodEndFormat = "{0} (end)";

        /// <summary>
        /// True only for a split column whose PeriodFunction attribute is exactly BEGIN; a column
        /// without the attribute gives false.
        /// </summary>
        public static bool IsPeriodBegin(DataColumnSchema columnSchema)
        {
            string value;
            return columnSchema.Attributes.TryGetValue("PeriodFunction", out value) && value == "BEGIN";
        }

        public static string FormatPeriodBegin(string name)
        {
            return Localization.FormatInvariant(PeriodBeginFormat, name);
        }

        public static string FormatPeriodEnd(string name)
        {
            return Localization.FormatInvariant(PeriodEndFormat, name);
        }

        public override void RegisterMappings()
        {
            Map("INTEGER", "BYTEINT", "SMALLINT").To(DataValueType.Int);
            Map("BIGINT").To(DataValueType.Long);
            Map("VARCHAR", "CHAR", "LONG VARCHAR", "ST_GEOMETRY").To(DataValueType.String);
            Map("XML").To(DataValueType.String).DefaultValue("<x/>");
            // The two attributes are added to each JSON column so that queries for distinct
            // values, ranges and ORDER BY are not offered for it.
            Map("JSON").To(DataValueType.String).WithCustomColumnAttributes(column =>
            {
                // JSON can neither be distincted nor ordered
                column.Attributes.Add("SupportsDistinctValuesQuery", bool.FalseString);
                column.Attributes.Add("SupportsRangeQueriesAndOrderBy", bool.FalseString);
            });
            Map("DOUBLE", "DOUBLE PRECISION", "NUMBER", "REAL").To(DataValueType.Double);
            Map("DOUBLE").To(DataValueType.Float);
            // The DECIMAL conditions work by precision and scale: DECIMAL(5,0) meets the Int
            // condition, DECIMAL(12,0) only the Long one, and DECIMAL(10,2) only the unconditional
            // Double mapping.
            Map("DECIMAL").To(DataValueType.Int)
                .When(i => i.Precision <= 9 && i.Scale == 0);
            Map("DECIMAL").To(DataValueType.Long)
                .When(i => i.Precision <= 18 && i.Scale == 0);
            Map("DECIMAL").To(DataValueType.Double);

            // Each Map inside this block is given TimeSpan as its target, so every line here adds
            // only the driver's interval type as the default value.
            using (To(DataValueType.TimeSpan))
            {
                Map("INTERVAL DAY").DefaultValue<TdIntervalDay>();
                Map("INTERVAL DAY TO HOUR").DefaultValue<TdIntervalDayToHour>();
                Map("INTERVAL DAY TO MINUTE").DefaultValue<TdIntervalDayToMinute>();
                Map("INTERVAL DAY TO SECOND").DefaultValue<TdIntervalDayToSecond>();
                Map("INTERVAL HOUR").DefaultValue<TdIntervalHour>();
                Map("INTERVAL HOUR TO MINUTE").DefaultValue<TdIntervalHourToMinute>();
                Map("INTERVAL HOUR TO SECOND").DefaultValue<TdIntervalHourToSecond>();
                // This variant applies only to stored procedure result set columns and sets the
                // provider type to TdType.AnyType; the plain INTERVAL MINUTE mapping below carries
                // no such condition.
                using (When(SchemaContext.StoredProcedureResultSetColumn))
                {
                    // Known driver issue for interval unbounded minute columns
                    Map("INTERVAL MINUTE").DefaultValue<TdIntervalMinute>().ProviderType(TdType.AnyType);
                }
                Map("INTERVAL MINUTE").DefaultValue<TdIntervalMinute>();
                Map("INTERVAL MINUTE TO SECOND").DefaultValue<TdIntervalMinuteToSecond>();
                Map("INTERVAL SECOND").DefaultValue<TdIntervalSecond>();
            }

            Map("DATE").To(DataValueType.Date).DefaultValue<TdDate>();
            Map("TIME").To(DataValueType.Time).DefaultValue<TdTime>();
            Map("TIME WITH TIME ZONE").To(DataValueType.Time).DefaultValue<TdTimeWithTimeZone>();
            Map("TIMESTAMP").To(DataValueType.DateTime).DefaultValue<TdTimestamp>();
            Map("TIMESTAMP WITH TIME ZONE").To(DataValueType.DateTime).DefaultValue<TdTimestampWithTimeZone>();

            Map("BYTE", "VARBYTE", "BLOB").To(DataValueType.Binary);

            MapPeriod<TdPeriodDate>("PERIOD DATE", DataValueType.Date);
            MapPeriod<TdPeriodTime>("PERIOD TIME", DataValueType.Time);
            MapPeriod<TdPeriodTimestamp>("PERIOD TIMESTAMP", DataValueType.DateTime);
            MapPeriod<TdPeriodTimestampWithTimeZone>("PERIOD TIMESTAMP WITH TIME ZONE", DataValueType.DateTime);
            MapPeriod<TdPeriodTimeWithTimeZone>("PERIOD TIME WITH TIME ZONE", DataValueType.Time);

            LoadProviderMappings();
        }

        /// <summary>
        /// T is the driver's PERIOD value type, used as the default value, and dataValueType is the
        /// type given to each half of the split.
        /// </summary>
        private void MapPeriod<T>(string externalName, DataValueType dataValueType) where T : new()
        {
            // PERIOD is mapped to one or two columns depending on if it is from a table or stored procedure result set.

            // Table columns
            Map(externalName).To(dataValueType).DefaultValue<T>().When(SchemaContext.TableColumn)
                .WithCustomColumnFactory((table, columnName, info) =>
                {
                    // Create two new columns instead of the PERIOD column.
                    // Example:
                    // DueDates PERIOD(DATE) -> DueDates (begin) DATE, DueDates (end) DATE

                    var createdColumns = new List<MutableDataColumnSchema>();
                    string beginColumnName = FormatPeriodBegin(columnName);
                    // A half whose name already exists in the table is not added again, so only
                    // newly created columns are returned; if "DueDates (begin)" already exists,
                    // the list holds just the end column.
                    if (!table.Columns.Contains(beginColumnName))
                    {
                        var beginColumn = table.AddColumn(beginColumnName, dataValueType);
                        info.AddAttributes(beginColumn);
                        // These two attributes are what TeradataSqlQueryTransformer reads to turn
                        // this column back into BEGIN(t.DueDates).
                        beginColumn.Attributes["PeriodFunction"] = "BEGIN";
                        beginColumn.Attributes["PeriodColumnName"] = columnName;

                        createdColumns.Add(beginColumn);
                    }

                    string endColumnName = FormatPeriodEnd(columnName);
                    if (!table.Columns.Contains(endColumnName))
                    {
                        var endColumn = table.AddColumn(endColumnName, dataValueType);
                        info.AddAttributes(endColumn);
                        endColumn.Attributes["PeriodFunction"] = "END";
                        endColumn.Attributes["PeriodColumnName"] = columnName;

                        createdColumns.Add(endColumn);
                    }

                    return createdColumns;
                });

            // Stored procedure parameters / result set
            Map(externalName).To(dataValueType).DefaultValue<T>().When(SchemaContext.StoredProcedureResultSetColumn)
                .WithCustomParameterFactory((table, parameterName, info) =>
                {
                    // Create two new parameters instead of the PERIOD parameter
                    var createdParameters = new List<MutableDataTableNamedParameter>();

                    // Both parameters share one ExternalTypeInfo that names the PERIOD type.
                    var externalTypeInfo = new ExternalTypeInfo(externalName);
                    // The first parameter keeps the original name and the second gets the end
                    // suffix, so a parameter "Span" becomes "Span" and "Span (end)".
                    createdParameters.Add(table.AddNamedParameter(
                        parameterName, dataValueType, externalTypeInfo));

                    string endColumnName = FormatPeriodEnd(parameterName);
                    createdParameters.Add(table.AddNamedParameter(
                        endColumnName, dataValueType, externalTypeInfo));

                    return createdParameters;
                });
        }
    }
}
