/*
 * Builds an ODBC adapter connection from a live connection, and LoadOdbcInformation must run
 * before Build. Loading picks the first adapter model whose validity condition matches the
 * connection context. It then layers that model's SQL info over the driver's info and defaults,
 * reads capabilities, loads the type scope, and dispatches to the Visit overloads, which create
 * the query formatters. Schema providers and the query executor are set up last, because they read
 * the formatter, table reference formatter and transform sequence that earlier steps stored in
 * fields. Build passes the collected providers to a new OdbcAdapterConnection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using log4net;

using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Odbc;
using Elteno.Dxp.Data.Access.Odbc.Info;
using Elteno.Dxp.Data.Adapters.Internals;
using ExceptionHelper = Elteno.Dxp.Data.Adapters.Internals.ExceptionHelper;
using Elteno.Dxp.Data.Adapters.Odbc.ConnectionContext;
using Elteno.Dxp.Data.Adapters.Odbc.Formatting;
using Elteno.Dxp.Data.Adapters.Odbc.Properties;
using Elteno.Dxp.Data.Adapters.Odbc.Transforms;
using Elteno.Dxp.Data.Formats.Sbdf;

using DataAdapterMethodError = Elteno.Dxp.Data.Access.Adapters.DataAdapterMethodError;
using ExternalTypeInfo = Elteno.Dxp.Data.Access.Query.ExternalTypeInfo;
using SqlFunctionCall = Elteno.Dxp.Data.Access.Query.SqlFunctionCall;
using SqlSetFunctionCall = Elteno.Dxp.Data.Access.Query.SqlSetFunctionCall;
using BooleanExpressionConversions = Elteno.Dxp.Data.Access.Query.Visitors.BooleanExpressionConversions;
using ExternalTypePropagation = Elteno.Dxp.Data.Access.Query.Visitors.ExternalTypePropagation;

using BoolCastToSimpleCase = Elteno.Dxp.Data.Adapters.Odbc.Transforms.BoolCastToSimpleCase;
namespace Elteno.Dxp.Data.Adapters.Odbc
{
	internal sealed class OdbcAdapterConnectionBuilder : IConnectionBaseVisitor
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof(OdbcAdapterConnectionBuilder));

		private readonly IDataAdapterExecutionContext executionContext;
		private readonly IConnectionProvider connectionProvider;
		private readonly IConnectionStringProvider connectionStringProvider;
		private readonly IDataBaseInfoProvider dbInfoProvider;
		private readonly OdbcDataAdapterMethodRegistry adapterSpecificMethodRegistry;

		/// <summary>
		/// Per-connection state filled in by LoadOdbcInformation and its helpers; all of it is null
		/// until that method runs, and later steps read what earlier steps stored here.
		/// </summary>
		private OdbcAdapterModel adapterModel;
		private PriorityInfoProvider infoProvider;
		private SqlTypeScope typeScope;
		private TransformSequence queryTransformer;
		private Sql92EntryQueryFormatter queryFormatter;
		private TableReferenceFormatter tableReferenceFormatter;
		private OdbcDataConnectionCapabilities capabilities;

		public OdbcAdapterConnectionBuilder(
			IDataAdapterExecutionContext executionContext,
			IConnectionProvider connectionProvider,
			IConnectionStringProvider connectionStringProvider,
			IDataBaseInfoProvider dbInfoProvider,
			OdbcDataAdapterMethodRegistry adapterSpecificMethodRegistry)
		{
			this.executionContext = executionContext;
			this.connectionProvider = connectionProvider;
			this.connectionStringProvider = connectionStringProvider;
			this.dbInfoProvider = dbInfoProvider;
			this.adapterSpecificMethodRegistry = adapterSpecificMethodRegistry;
		}

		/// <summary>
		/// SetupSchemaProviders and SetupQueryExecutor fill the table, schema, relations, procedure
		/// and executor providers. The prompt, validator, complete-schema and native-handle
		/// properties are never assigned in this class, so they reach Build as whatever a caller
		/// set, or null.
		/// </summary>
		public ITableProvider TableProvider { get; set; }
		public IProcedureProvider ProcedureProvider { get; set; }
		public IQueryExecutor QueryExecutor { get; set; }
		public ITableRelationsProvider TableRelationsProvider { get; set; }
		public ITableSchemaProvider TableSchemaProvider { get; set; }
		public IPromptDataProvider PromptDataProvider { get; set; }
		public IPromptValueParser PromptValueParser { get; set; }
		public IPromptDefinitionsProvider PromptDefinitionsProvider { get; set; }
		public ICompleteTableSchemaProvider CompleteTableSchemaProvider { get; set; }
		public ICustomQueryValidator QueryValidator { get; set; }
		public IDisposable NativeHandle { get; set; }

		public void LoadOdbcInformation(ConnectionBase connection, IEnumerable<OdbcAdapterModel> adapterModels)
		{
			ConnectionContext.Context connectionContext;
			try
			{
				// An ArgumentException while reading the context becomes a known runtime error
				// saying the driver or database could not be interpreted.
				connectionContext = connection.InfoProvider.GetContext();
			}
			catch (ArgumentException e)
			{
				Logger.Error("Failed to obtain connection context.", e);
				throw ExceptionHelper.Exception(
					DataAdapterMethodError.CreateKnownRuntimeError(Resources.CouldNotInterpretDriverOrDb));
			}

			// The order of adapterModels matters because the first match wins. A model built with
			// the default AlwaysTrue condition matches everything, so it must come after any more
			// specific models.
			this.adapterModel = adapterModels.FirstOrDefault(m => m.ValidityCondition.Evaluate(connectionContext));
			if (this.adapterModel == null)
			{
				Logger.Error("Failed to obtain adapter model.");
				throw ExceptionHelper.Exception(
					DataAdapterMethodError.CreateKnownRuntimeError(Resources.UnsupportedDriverOrDbVersion));
			}

			// Capabilities and formatters read their settings through this combined provider. It
			// receives the model's SqlInfo, the driver's info provider and DefaultInfo, in that
			// order.
			this.infoProvider = new PriorityInfoProvider(
				this.adapterModel.SqlInfo, connection.InfoProvider, new DefaultInfo());

			// This must come before Accept, because SetupFormatters reads this.capabilities for
			// its method registry.
			this.LoadCapabilities(connection, this.infoProvider);

			this.typeScope = SqlTypeScope.Load(connection);
			// Each Visit overload upcasts down to Visit(Connection100), so formatters are created
			// for every connection version.
			connection.Accept(this);

			// This must follow Accept: the schema providers use tableReferenceFormatter and
			// queryFormatter, which only SetupFormatters assigns.
			this.SetupSchemaProviders(connection, this.typeScope)
				.SetupQueryExecutor(this.typeScope);
		}

		/// <summary>
		/// If this is called before LoadOdbcInformation, capabilities and the query-related
		/// providers are still null.
		/// </summary>
		public DataAdapterConnection Build()
		{
			return new OdbcAdapterConnection(
				this.executionContext,
				this.TableProvider,
				this.TableSchemaProvider,
				this.QueryExecutor,
				this.dbInfoProvider,
				this.capabilities,
				this.ProcedureProvider,
				this.TableRelationsProvider,
				this.PromptDataProvider,
				this.PromptValueParser,
				this.PromptDefinitionsProvider,
				this.CompleteTableSchemaProvider,
				this.QueryValidator,
				this.NativeHandle);
		}

		public void Visit(Connection100 connection)
		{
			this.SetupFormatters(connection, this.typeScope);
		}

		public void Visit(Connection200 connection)
		{
			// A newer version reuses the older version's setup by upcasting. The chain 380 → 300 →
			// 200 → 100 ends in SetupFormatters.
			this.Visit((Connection100)connection);
		}

		public void Visit(Connection300 connection)
		{
			this.Visit((Connection200)connection);
		}

		public void Visit(Connection380 connection)
		{
			this.Visit((Connection300)connection);
		}

		/// <summary>
		/// Builds the query rewrite pipeline by appending transforms with +=, so the append order
		/// is the order they are stored in. The SN-to-COALESCE mapping and ExternalTypePropagation
		/// are always added, and propagation is always appended last.
		/// </summary>
		private static TransformSequence GetTransformSequence(OdbcAdapterModel model)
		{
			var sequence = new TransformSequence();

			if (!model.SupportsBoolInAggregateFunctions)
			{
				// Added only when the model says aggregates cannot take boolean arguments.
				sequence += CastBoolToIntInAggregateFunctionsTransformation.Transform;
			}

			if (!model.SupportsExplicitCastFromBoolToInt)
			{
				// When bool-to-int casts are not allowed, constant casts are first reduced to
				// constants, and the remaining BOOLEAN→INTEGER casts are rewritten as CASE
				// expressions.
				sequence += ReduceBoolConstCastToConst.Transform;
				sequence += new BoolCastToSimpleCase(
					new ExternalTypeInfo("BOOLEAN"),
					new ExternalTypeInfo("INTEGER")).Transform;
			}

			sequence += new FunctionMapper(
				new Dictionary<string, string>
					{
						{ "SN", "COALESCE" },
					}).Transform;

			// Note that there is a risk of nulls in tables being exposed when we replace functions above.
			if (model.BooleanStrategy == OdbcAdapterModel.BooleanValueStrategy.Transform)
			{
				// Added only for models whose boolean strategy is Transform; with Default, boolean
				// expressions are left as they are.
				sequence += BooleanExpressionConversions.Transform;
			}

			sequence += ExternalTypePropagation.Execute;

			return sequence;
		}

		private void LoadCapabilities(ConnectionBase connection, IInfoProvider info)
		{
			// The model's function call formatters are seeded first; the builder then reads the
			// connection and then the combined info provider.
			var builder = new CapabilitiesBuilder
							  {
								  FunctionCallFormatters = this.adapterModel.FunctionCallFormatters
							  };
			builder.ReadFromConnection(connection);
			builder.ReadFromInfoProvider(info);

			this.capabilities = builder.BuildConnectionCapabilities();
		}

		private void SetupFormatters(Connection100 connection, SqlTypeScope typeScope)
		{
			// Quote chars and special characters are read with .Value, so they must be available.
			// Reserved keywords fall back to an empty array.
			var identifierFormatter = IdentifierFormatter.Create(
				this.infoProvider.GetIdentifierQuoteChars().Value,
				this.infoProvider.GetReservedKeywords().ValueOrDefault(Array.Empty<string>()),
				this.infoProvider.GetSpecialCharacters().Value.ToCharArray());

			// Table names are schema-qualified only when the schema usage flags include TableDml.
			this.tableReferenceFormatter = TableReferenceFormatter.Create(
				this.infoProvider.GetCatalogLocation().Value,
				this.infoProvider.GetQualifierNameSeparator().Value,
				identifierFormatter,
				this.infoProvider.GetSchemaUsage().Value.HasFlag(SqlSchemaUsage.TableDml));

			var defaultTypeFormatter = TypeFormatter.Default(typeScope);

			var columnReferenceFormatter = ColumnReferenceFormatter.Create(
				identifierFormatter,
				this.infoProvider.GetSchemaUsage().Value,
				".");

			var castFormatter = GetCastFormatter(connection, typeScope);

			var valueFormatter = GetValueFormatter(typeScope);

			var joinFormatter = this.GetJoinFormatter();

			// The same combined instance serves both as the function formatter and as the
			// set-function formatter. The adapter-specific registry is tried before the
			// capabilities registry, and a null capabilities registry is dropped.
			var fn = new CombinedMethodFormatter(this.adapterSpecificMethodRegistry, this.capabilities?.OdbcMethodRegistry);
			this.queryFormatter = new Sql92EntryQueryFormatter(
				castFormatter, 
				fn,
				fn,
				this.adapterModel.TopLimitStyle,
				joinFormatter,
				this.tableReferenceFormatter,
				identifierFormatter,
				valueFormatter,
				defaultTypeFormatter,
				columnReferenceFormatter);
		}

		private OdbcAdapterConnectionBuilder SetupSchemaProviders(ConnectionBase connection, SqlTypeScope typeScope)
		{
			var nameProvider = UniqueNameProvider.UnderscoreSeparated;

			// The table list excludes both information-schema and system tables.
			var tableFilter = TableFilter.ExcludeInformationSchema.And(TableFilter.ExcludeSystemTable);

			// This is stored in a field because the information-schema provider and both query
			// executors share the same transform sequence.
			this.queryTransformer = GetTransformSequence(this.adapterModel);

			var catalogSchemaProvider = new CatalogBasedTableSchemaProvider(
				this.connectionProvider,
				nameProvider,
				connection.SupportsPrimaryKeys(),
				this.infoProvider.GetSearchPatternEscape().Value);

			ITableSchemaProvider tableSchemaProvider;
			// Default and Query both use the query-based provider: Limit0 reduction when the model
			// uses LIMIT style, Where10 otherwise. Catalog reuses the catalog provider, and an
			// unknown value throws.
			switch (this.adapterModel.ColumnStrategy)
			{
				case OdbcAdapterModel.ColumnMetadataStrategy.Default:
				case OdbcAdapterModel.ColumnMetadataStrategy.Query:
					var reductionMethod = this.adapterModel.TopLimitStyle == TopLimitStyle.Limit
						? QueryBasedTableSchemaProvider.ReductionMethod.Limit0
						: QueryBasedTableSchemaProvider.ReductionMethod.Where10;
					tableSchemaProvider = new QueryBasedTableSchemaProvider(
						this.connectionProvider,
						this.tableReferenceFormatter,
						reductionMethod);
					break;
				case OdbcAdapterModel.ColumnMetadataStrategy.Catalog:
					tableSchemaProvider = catalogSchemaProvider;
					break;
				case OdbcAdapterModel.ColumnMetadataStrategy.InformationSchema:
					// This depends on queryFormatter, which was set during Accept before this
					// method runs.
					tableSchemaProvider = new InformationSchemaTableSchemaProvider(
						this.queryFormatter,
						this.queryTransformer,
						this.connectionProvider,
						typeScope);
					break;
				default:
					throw new EnumNotImplementedException<OdbcAdapterModel.ColumnMetadataStrategy>(
						this.adapterModel.ColumnStrategy);
			}

			this.TableProvider = new DisplayGroupSelector(
				new TableProviderCollection(
					new CatalogBasedTableProvider(this.connectionProvider, nameProvider, tableFilter)));

			// ProcedureProvider is not provided by this stuff...
			this.ProcedureProvider = null;

			// The strategy-selected provider is used only when the connection reports foreign key
			// support. Otherwise schema comes from the catalog provider and there is no relations
			// provider.
			this.TableSchemaProvider = connection.SupportsForeignKeys()
										   ? tableSchemaProvider
										   : catalogSchemaProvider;

			this.TableRelationsProvider = connection.SupportsForeignKeys()
											  ? catalogSchemaProvider
											  : null;

			return this;
		}

		private void SetupQueryExecutor(SqlTypeScope typeScope)
		{
			// A feature flag decides the executor. The optimized one works from the connection
			// provider; the standard one works from the connection string provider and also takes
			// the type scope.
			if (Features.Default.EnableOptimizedQueryExecution)
			{
				this.QueryExecutor = new OptimizedQueryExecutor(
					this.executionContext,
					this.connectionProvider,
					this.queryFormatter,
					this.queryTransformer,
					this.dbInfoProvider);
			}
			else
			{
				this.QueryExecutor = new StandardQueryExecutor(
					this.executionContext,
					this.connectionStringProvider,
					this.queryFormatter,
					this.queryTransformer,
					typeScope,
					this.dbInfoProvider);
			}
		}

		private ICastFormatter GetCastFormatter(Connection100 connection, SqlTypeScope typeScope)
		{
			// Default inspects the driver's convert-function flags, treating a missing value as 0.
			// CONVERT wins when both flags are set, and CAST is used when only CAST is set. With
			// neither flag set, a connection version error is thrown.
			switch (this.adapterModel.CastFormattingStrategy)
			{
				case OdbcAdapterModel.CastExpressionFormattingStrategy.Sql92:
					return new Sql92CastFormatter();
				case OdbcAdapterModel.CastExpressionFormattingStrategy.OdbcConvert:
					return new OdbcConvertFormatter(typeScope);
				case OdbcAdapterModel.CastExpressionFormattingStrategy.Default:
				default:
					var convertFunctions = connection.GetConvertFunctions().ValueOrDefault(0);
					if (convertFunctions.HasFlag(SqlConvertFunctions.Convert))
					{
						return new OdbcConvertFormatter(typeScope);
					}
					if (convertFunctions.HasFlag(SqlConvertFunctions.Cast))
					{
						return new Sql92CastFormatter();
					}
					throw ExceptionHelper.Exception(
						DataAdapterMethodError.CreateConnectionVersionError("The database must support CONVERT or CAST."));
			}
		}

		private ValueFormatter GetValueFormatter(SqlTypeScope typeScope)
		{
			// The model's escape sequences are used only with the Custom strategy; otherwise the
			// default value formatter ignores them.
			if (this.adapterModel.EscapeStrategy == OdbcAdapterModel.EscapeCharStrategy.Custom)
			{
				return new CustomValueFormatter(
					typeScope,
					this.adapterModel.EscapeSequences);
			}
			return ValueFormatter.Default(typeScope);
		}

		private IJoinFormatter GetJoinFormatter()
		{
			OuterJoins outerJoinCapabilities;
			// Outer join capabilities are taken into account only if the ODBC join escape clause
			// is supported; a missing answer counts as false.
			if (this.infoProvider.SupportsOdbcJoinEscapeClause().ValueOrDefault(false))
			{
				outerJoinCapabilities = this.infoProvider.GetOuterJoinCapabilities().ValueOrDefault(0);
			}
			else
			{
				// Do not use any ODBC vendor specific syntax if this is not supported.
				outerJoinCapabilities = 0;
			}

			return JoinFormatter.Create(
				outerJoinCapabilities,
				this.infoProvider.GetRelationalJoinOperators().ValueOrDefault(0));
		}

		/// <summary>
		/// Tries each non-null method registry in turn and reports whether any of them formatted
		/// the call.
		/// </summary>
		private sealed class CombinedMethodFormatter : IFunctionCallFormatter, ISetFunctionCallFormatter
		{
			private readonly IReadOnlyList<OdbcDataAdapterMethodRegistry> registries;

			public CombinedMethodFormatter(params OdbcDataAdapterMethodRegistry[] methodRegistries)
			{
				this.registries = methodRegistries.Where(m => m != null).ToList();
			}

			public bool TryFormat(SqlFunctionCall value, IQueryFormatAppender appender)
			{
				// Select is lazy, so FirstOrDefault stops at the first registry that returns true
				// and later registries are not called. The result is false when none succeeds or
				// the list is empty.
				return this.registries.Select(r => r.TryFormat(value, appender)).FirstOrDefault(r => r);
			}

			public bool TryFormat(SqlSetFunctionCall value, IQueryFormatAppender appender)
			{
				return this.registries.Select(r => r.TryFormat(value, appender)).FirstOrDefault(r => r);
			}
		}
	}
}
