using System.Collections.Generic;
using System.Linq;
using log4net;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Odbc;
using Elteno.Dxp.Data.Access.Odbc.Info;
using Elteno.Dxp.Data.Access.Query;
using Connection100 = Elteno.Dxp.Data.Access.Odbc.Connection100;
using Connection200 = Elteno.Dxp.Data.Access.Odbc.Connection200;
using Connection300 = Elteno.Dxp.Data.Access.Odbc.Connection300;
using Connection380 = Elteno.Dxp.Data.Access.Odbc.Connection380;
using ConnectionBase = Elteno.Dxp.Data.Access.Odbc.ConnectionBase;
using IInfoProvider = Elteno.Dxp.Data.Access.Odbc.IInfoProvider;

namespace Elteno.Dxp.Data.Adapters.Odbc
{
    /// <summary>
    /// Turns what an ODBC driver reports into adapter capabilities. Visiting a connection of a
    /// higher ODBC version falls through to the handlers of each lower version.
    /// </summary>
    internal class CapabilitiesBuilder : IConnectionBaseVisitor,
        ConnectionBase.IVisitor<Connection100>,
        ConnectionBase.IVisitor,
        ConnectionBase.IVisitor<Connection200>,
        ConnectionBase.IVisitor<Connection300>,
        ConnectionBase.IVisitor<Connection380>
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(CapabilitiesBuilder));
        internal CapabilitiesBuilder()
        {
            Capabilities = new MutableDataAdapterCapabilities();
        }

        public MutableDataAdapterCapabilities Capabilities { get; }
        public FunctionCallFormatters FunctionCallFormatters { get; set; }

        public void Visit(Connection100 connection)
        {
        }

        public void Visit(Connection200 connection)
        {
            Visit((Connection100) connection);
        }

        public void Visit(Connection300 connection)
        {
            Visit((Connection200) connection);
        }

        public void Visit(Connection380 connection)
        {
            Visit(connection as Connection300);
        }

        /// <summary>
        /// Type mapping must be read before capabilities are built, since it fills
        /// Capabilities.DataTypeMapping from the driver's type list.
        /// </summary>
        public void ReadFromConnection(ConnectionBase connection)
        {
            var sqlTypeScope = SqlTypeScope.Load(connection);

            GetDataTypeMapping(sqlTypeScope);

            Capabilities.SupportsNativeRelations = FunctionSupportOverloads.SupportsForeignKeys(connection);
        }

        public void ReadFromInfoProvider(IInfoProvider info)
        {
            // SUBSTRING is named only when the driver reports the ODBC substring function; null
            // tells the query layer no substring method exists.
            Capabilities.SqlQueryCapabilities.SubstringMethodName = InfoProviderOverloads.GetStringFunctions(info)
                .ValueOrDefault(StringFunctions.None).HasFlag(StringFunctions.Substring)
                ? "SUBSTRING"
                : null;
            Capabilities.SqlQueryCapabilities.SupportsCaseExpressions = InfoProviderOverloads.GetSql92ValueExpressions(info)
                .ValueOrDefault(Sql92ValueExpressions.None).HasFlag(Sql92ValueExpressions.Case);
            Capabilities.SqlQueryCapabilities.SupportsNestedAggregations = false;

            // A driver reporting no quote string, or one longer than one character, falls back to
            // a double quote, the SQL-92 identifier delimiter.
            string quoteChars = InfoProviderOverloads.GetIdentifierQuoteChars(info).ValueOrDefault("\"");
            char identifierQuoteChar = quoteChars.Length == 1 ? quoteChars[0] : '"';
            Capabilities.NativeQueryLanguage.IdentifierTokens.Add(new TokenSpecification(
                identifierQuoteChar,
                identifierQuoteChar));

            // Driver keywords and all SQL-92 reserved words are both added, so identifiers
            // matching either are treated as keywords; a missing keyword list adds nothing.
            foreach (string keyword in InfoProviderOverloads.GetReservedKeywords(info).ValueOrDefault(new string[] { }))
            {
                Capabilities.NativeQueryLanguage.Keywords.Add(keyword);
            }
            foreach (string keyword in Sql92ReservedWords.AllKeywords)
            {
                Capabilities.NativeQueryLanguage.Keywords.Add(keyword);
            }
            
            Capabilities.SupportsCustomQueries = true;
            Capabilities.SupportsCustomQueryValidation = true;

            var customCasts = BuildTypeCastingCapabilities(InfoProviderOverloads.GetConversionTargets(info));
            if (customCasts.ConversionMaps.Any())
            {
                foreach (var typeCode in customCasts.ConversionMaps)
                {
                    var sourceType = SqlTypeScope.DataValueTypeFromOdbcTypeCode(typeCode.SourceTypeCode);
                    var targetTypes = typeCode.TargetTypeCodes.Select(SqlTypeScope.DataValueTypeFromOdbcTypeCode);
                    Capabilities.TypeCastCapabilities.AddSupportedCasts(sourceType, targetTypes);
                }
            }
            
            // Read without a default, unlike the other info values, so the driver must report its
            // join operators.
            AddJoins(InfoProviderOverloads.GetRelationalJoinOperators(info).Value);
            
            // Import is always available; external and on-demand loading are added only when the
            // driver supports at least one aggregate function, since in-database loading needs
            // aggregation.
            Capabilities.SourceMode |= SourceMode.Import;
            var hasAggregateFunctions = InfoProviderOverloads.GetAggregateFunctions(info)
                                            .ValueOrDefault(AggregateFunctions.None) != AggregateFunctions.None;

            if (hasAggregateFunctions)
            {
                Capabilities.SourceMode |= SourceMode.External;
                Capabilities.SourceMode |= SourceMode.OnDemand;
            }
            else
            {
                Logger.Debug(
                    "Disabled in-database loading because no aggregate functions are supported.");

            }

            Capabilities.SupportsPrompting = SupportsPrompting();

            // Match-text support follows the driver's LIKE predicate support.
            Capabilities.SqlQueryCapabilities.SupportsMatchTextFunction = InfoProviderOverloads
                                                                              .GetPredicates(info)
                                                                              .ValueOrDefault(default(Sql92Predicates))
                                                                              .HasFlag(
                                                                                  Sql92Predicates
                                                                                      .Like);

            RegisterStandardMethods(info);
        }

        internal void ReadCapabilities(ConnectionBase connection)
        {
            connection.Accept(this);
        }

        internal OdbcDataAdapterCapabilities Build()
        {
            return Capabilities.AsImmutable();
        }
        
        internal OdbcDataConnectionCapabilities BuildConnectionCapabilities()
        {
            return Capabilities.AsConnectionImmutable();
        }

        /// <summary>
        /// Expands a conversion-target bit set into the list of type codes whose flag is set, in
        /// the order of TypeConversionMap.AllTypeCodes.
        /// </summary>
        private static List<OdbcTypeCode> ConversionTargets(TypeConversionTarget target)
        {
            var result = new List<OdbcTypeCode>();

            foreach (var typeCode in TypeConversionMap.AllTypeCodes)
            {
                if (target.HasFlag(TypeConversionMap.TypeToConversionTargetMap[typeCode]))
                {
                    result.Add(typeCode);
                }
            }

            return result;
        }

        private static bool SupportsPrompting()
        {
            return true;
        }

        private static ConversionTargets BuildTypeCastingCapabilities(IReadOnlyDictionary<OdbcTypeCode, TypeConversionTarget> lookup)
        {
            var conversions = new ConversionTargets();

            foreach (var typeCode in lookup)
            {
                conversions.ConversionMaps.Add(new TypeCodeMap
                {
                    SourceTypeCode = typeCode.Key,
                    TargetTypeCodes = ConversionTargets(typeCode.Value)
                });
            }

            return conversions;
        }

        /// <summary>
        /// The SQL-92 operators are always registered; every other function group passes its driver
        /// flags, with None when the driver reports nothing, so that group adds no methods.
        /// </summary>
        private void RegisterStandardMethods(IInfoProvider info)
        {
            Capabilities.MethodRegistrators += new Sql92OperatorRegistrator();
            var methodRegistrators = new IOdbcMethodRegistrator[]
            {
                new Sql92StringFunctionRegistrator(InfoProviderOverloads.GetSql92StringFunctions(info).ValueOrDefault(Sql92StringFunctions.None)),
                new TimeDateFunctionRegistrator(
                    InfoProviderOverloads.GetTimeDateFunctions(info).ValueOrDefault(TimeDateFunctions.None),
                    FunctionCallFormatters?.TimeDateFunctionCallFormatter),
                new OdbcStringMethodRegistrator(
                    InfoProviderOverloads.GetStringFunctions(info).ValueOrDefault(StringFunctions.None)),
                new AggregateFunctionsRegistrator(
                    InfoProviderOverloads.GetAggregateFunctions(info).ValueOrDefault(AggregateFunctions.None)),
                new OdbcNumericFunctionsRegistrator(
                    InfoProviderOverloads.GetSqlNumericFunctions(info).ValueOrDefault(NumericFunctions.None)),
                new Sql92ValueFunctionsRegistrator(
                    InfoProviderOverloads.GetSql92ValueExpressions(info).ValueOrDefault(Sql92ValueExpressions.None))
            };

            foreach (var registrator in methodRegistrators)
            {
                registrator.RegisterMethods(Capabilities.OdbcMethodRegistrar);
            }
        }

        /// <summary>
        /// SQL-92 FULL JOIN is exposed as OuterJoin; flags without a matching join type are
        /// ignored.
        /// </summary>
        private void AddJoins(Sql92RelationalJoinOperators joins)
        {
            if (joins.HasFlag(Sql92RelationalJoinOperators.CrossJoin))
            {
                Capabilities.DataRelationJoinTypes.Add(DataRelationJoinType.Cross);
            }

            if (joins.HasFlag(Sql92RelationalJoinOperators.FullJoin))
            {
                Capabilities.DataRelationJoinTypes.Add(DataRelationJoinType.FullOuter);
            }

            if (joins.HasFlag(Sql92RelationalJoinOperators.InnerJoin))
            {
                Capabilities.DataRelationJoinTypes.Add(DataRelationJoinType.Inner);
            }

            if (joins.HasFlag(Sql92RelationalJoinOperators.RightOuterJoin))
            {
                Capabilities.DataRelationJoinTypes.Add(DataRelationJoinType.RightOuter);
            }

            if (joins.HasFlag(Sql92RelationalJoinOperators.LeftOuterJoin))
            {
                Capabilities.DataRelationJoinTypes.Add(DataRelationJoinType.LeftOuter);
            }
        }

        /// <summary>
        /// Groups the driver's SQL types by the application value type. Types with no mapped value
        /// type are skipped. The first driver type seen for a value type becomes its default, so
        /// driver type order decides the default.
        /// </summary>
        private void GetDataTypeMapping(SqlTypeScope sqlTypeScope)
        {
            IDictionary<DataValueType, ExternalTypeInfoCollection> externalTypes =
                Capabilities.DataTypeMapping.TypeMapping;

            var caseSensitivityLookup = new Dictionary<DataValueType, List<ExternalTypeInfo>>();
            var defaultTypeLookup = new Dictionary<DataValueType, ExternalTypeInfo>();

            foreach (SqlTypeInfo type in sqlTypeScope.Types)
            {
                var eltenoType = SqlTypeScope.DataValueTypeFromOdbcTypeCode((OdbcTypeCode)type.DataType);

                if (eltenoType == null)
                {
                    continue;
                }

                if (!caseSensitivityLookup.TryGetValue(eltenoType, out var caseSensitive))
                {
                    caseSensitive = new List<ExternalTypeInfo>();
                    caseSensitivityLookup.Add(eltenoType, caseSensitive);
                }

                var externalTypeInfo = new ExternalTypeInfo(type.TypeName);
                caseSensitive.Add(externalTypeInfo);
                if (!defaultTypeLookup.ContainsKey(eltenoType))
                {
                    defaultTypeLookup.Add(eltenoType, externalTypeInfo);
                }
            }

            // Only value types that got at least one driver type receive a mapping entry; for
            // them, defaultTypeLookup always holds a value.
            foreach (var eltenoType in DataValueType.AllTypes)
            {
                if (caseSensitivityLookup.TryGetValue(eltenoType, out var casedTypes))
                {
                    externalTypes.Add(eltenoType, new ExternalTypeInfoCollection(casedTypes, defaultTypeLookup[eltenoType]));
                }
            }
        }
    }
}
