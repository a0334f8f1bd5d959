/*
 * Checks a sample TypeMappingsBuilder and the TypeMappings made from it. RegisterMappings declares
 * type names, conditions, contexts, value converters and parameter converters. TypeMappings.Create
 * builds the mappings from the builder. MapSchemaColumns then adds a column for each back-end
 * column it can map, and either fails or skips the ones it cannot. The same mappings also give
 * value converters and a DataTypeMapping whose default external type is the first name registered.
 */
using System;
using System.Linq;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Internals.Common;
using Elteno.Dxp.Data.Adapters.Internals.Tabular;
using Elteno.Dxp.Data.Adapters.Internals.TypeMapping;
using Xunit;

namespace Elteno.Dxp.Data.Adapters.Internals.Tests
{
    /// <summary>
    /// The type mappings an adapter declares (as the vendor adapters' TypeMappingsBuilder
    /// subclasses do) and how columns of a back end become schema columns through them.
    /// </summary>
    public class TypeMappingTests
    {
        /// <summary>
        /// Registration order matters: for DECIMAL the conditional mapping comes before the
        /// unconditional one. It is tried first and wins when its condition holds.
        /// </summary>
        private sealed class SampleTypeMappings : TypeMappingsBuilder
        {
            public override void RegisterMappings()
            {
                // Both names map to Int. ProviderType(4) also lets a column with no type name but
                // provider type 4 map to Int, as column e shows.
                Map("INTEGER", "INT").To(DataValueType.Int).ProviderType(4);
                // DECIMAL(5,0) meets Precision <= 9 and Scale == 0 and becomes Int; DECIMAL(12,2)
                // fails the condition and falls through to Double.
                Map("DECIMAL").To(DataValueType.Int).When(t => t.Precision <= 9 && t.Scale == 0);
                Map("DECIMAL").To(DataValueType.Double);
                // WithoutFiltering makes the column's SupportsDataOnDemandFilter attribute
                // "False".
                Map("CLOB").To(DataValueType.String).WithoutFiltering();
                // The using scopes apply their target type and context to every Map inside them.
                // Here INTERVAL maps to TimeSpan only for stored procedure result set columns.
                using (To(DataValueType.TimeSpan))
                {
                    using (When(SchemaContext.StoredProcedureResultSetColumn))
                    {
                        Map("INTERVAL").DefaultValue(TimeSpan.Zero);
                    }
                }

                // These add the converters checked later: int to long widening, and string or int
                // to bool.
                this.DefaultCastNumericTypes();
                this.DefaultConvertBools();
                // A TimeSpan parameter for an INTERVAL type is sent as its total seconds,
                // formatted invariantly: 90 seconds becomes "90".
                ConvertParameter(DataValueType.TimeSpan, "INTERVAL").With(p => p.Value<TimeSpan>().TotalSeconds.ToString(System.Globalization.CultureInfo.InvariantCulture));
                LoadProviderMappings();
            }
        }

        /// <summary>
        /// Passed to MapSchemaColumns and DefaultPrecisionConverter.
        /// </summary>
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(TypeMappingTests));

        /// <summary>
        /// Precision and scale default to -1, and the context is SourceTable.
        /// </summary>
        private static ExternalColumn Column(string name, string type, int precision = -1, int scale = -1, int? providerType = null)
            => new ExternalColumn(name, new TypeInfo(type, precision, scale, providerType, SchemaContext.SourceTable));

        [Fact]
        public void BackEndColumnsBecomeSchemaColumns()
        {
            TypeMappings mappings = TypeMappings.Create<SampleTypeMappings>();
            var table = new MutableDataTableSchema("T", "T");

            mappings.MapSchemaColumns(Logger, table, new[]
            {
                Column("a", "int"),
                Column("b", "DECIMAL", 5, 0),
                Column("c", "DECIMAL", 12, 2),
                Column("d", "CLOB"),
                Column("e", null, providerType: 4),
            }, ignoreUnsupportedColumns: false);

            Assert.Equal(new[] { "a", "b", "c", "d", "e" }, table.Columns.Select(c => c.Name).ToArray());
            Assert.Equal(new[] { DataValueType.Int, DataValueType.Int, DataValueType.Double, DataValueType.String, DataValueType.Int },
                table.Columns.Select(c => c.ValueType).ToArray());
            Assert.Equal(bool.FalseString, table.Columns["d"].Attributes["SupportsDataOnDemandFilter"]);
        }

        [Fact]
        public void UnsupportedColumnsFailTheTableOrAreDropped()
        {
            TypeMappings mappings = TypeMappings.Create<SampleTypeMappings>();

            var strict = new MutableDataTableSchema("T", "T");
            var error = Assert.Throws<DataAdapterMethodException>(() => mappings.MapSchemaColumns(Logger, strict,
                new[] { Column("a", "INTEGER"), Column("g", "GEOMETRY") }, ignoreUnsupportedColumns: false));
            // The error details name the column in quotes and its unmapped type.
            Assert.Contains("\"g\"", error.Error.GetErrorDetails());
            Assert.Contains("GEOMETRY", error.Error.GetErrorDetails());

            var lenient = new MutableDataTableSchema("T", "T");
            mappings.MapSchemaColumns(Logger, lenient, new[] { Column("a", "INTEGER"), Column("g", "GEOMETRY") }, ignoreUnsupportedColumns: true);
            // With ignoreUnsupportedColumns the GEOMETRY column is skipped and the supported one
            // is kept.
            Assert.Equal(new[] { "a" }, lenient.Columns.Select(c => c.Name).ToArray());

            // A mapping made for stored procedure result sets does not serve table columns.
            Assert.Null(mappings.GetDataValueType(new TypeInfo("INTERVAL", context: SchemaContext.TableColumn)));
            Assert.Equal(DataValueType.TimeSpan, mappings.GetDataValueType(new TypeInfo("INTERVAL", context: SchemaContext.StoredProcedureResultSetColumn)));
        }

        [Fact]
        public void ValuesReadAreConvertedToTheSchemaType()
        {
            TypeMappings mappings = TypeMappings.Create<SampleTypeMappings>();

            Assert.True(mappings.TryGetValueConverter(new ValueConverterKey(DataValueType.Bool, typeof(string)), out var parseBool));
            Assert.Equal(true, parseBool("True"));
            Assert.True(mappings.TryGetValueConverter(new ValueConverterKey(DataValueType.Bool, typeof(int)), out var intToBool));
            // Any non-zero int, -1 here, converts to true.
            Assert.Equal(true, intToBool(-1));
            Assert.True(mappings.TryGetValueConverter(new ValueConverterKey(DataValueType.Long, typeof(int)), out var widen));
            Assert.Equal(5L, widen(5));

            // A value already of the schema type's runtime type passes as it is; others have no converter.
            Assert.True(mappings.TryGetValueConverter(new ValueConverterKey(DataValueType.Int, typeof(int)), out var same));
            Assert.Equal(7, same(7));
            // No converter is registered from string to Int, so the lookup fails.
            Assert.False(mappings.TryGetValueConverter(new ValueConverterKey(DataValueType.Int, typeof(string)), out _));

            // The lowercase key "interval" finds the converter registered for "INTERVAL".
            Assert.True(mappings.TryGetParameterValueConverter(new ParameterValueConverterKey(DataValueType.TimeSpan, "interval"), out var parameter));
            Assert.Equal("90", parameter(new ParameterValue(TimeSpan.FromSeconds(90), new TypeInfo("INTERVAL"))));
        }

        [Fact]
        public void DataTypeMappingNamesTheFirstExternalTypeAsDefault()
        {
            DataTypeMapping mapping = TypeMappings.Create<SampleTypeMappings>().ToDataTypeMapping();

            var intTypes = mapping.GetExternalTypes(DataValueType.Int);
            // INTEGER is the first name registered for Int, so it is the default external type.
            Assert.Equal("INTEGER", intTypes.DefaultExternalType.TypeName);
            // DECIMAL is listed as an Int external type because of its conditional mapping; the
            // provider type adds no name.
            Assert.Equal(new[] { "DECIMAL", "INT", "INTEGER" }, intTypes.Select(t => t.TypeName).OrderBy(n => n).ToArray());
        }

        [Fact]
        public void DecimalPrecisionChoosesTheNumericType()
        {
            var converter = new DefaultPrecisionConverter(Logger);

            // Precision 9 with scale 0 gives Int, 18 with scale 0 gives Long, and any scale gives
            // Double. A type other than decimal gives null, and "decimal" matches without regard
            // to case.
            Assert.Equal(DataValueType.Int, converter.Convert(new MetadataInfo("c", "decimal", "t", 9, 0)));
            Assert.Equal(DataValueType.Long, converter.Convert(new MetadataInfo("c", "DECIMAL", "t", 18, 0)));
            Assert.Equal(DataValueType.Double, converter.Convert(new MetadataInfo("c", "DECIMAL", "t", 5, 2)));
            Assert.Null(converter.Convert(new MetadataInfo("c", "VARCHAR", "t", 10, 0)));
        }
    }
}
