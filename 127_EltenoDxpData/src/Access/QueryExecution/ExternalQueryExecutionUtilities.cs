/*
 * Runs queries against tables backed by an external data connection and turns each result into a
 * data-engine view. A typechecked CREATE VIEW expression goes through TransformAndConvertQuery,
 * which rewrites the tree with three creators, converts it to an SqlQuery, and then adds on-demand
 * filters, static filters, prompt and named parameters, normalization and a row limit. That step
 * either returns a finished empty ViewHandle, or yields a QueryExecuter and a ViewCreator.
 * ExecuteQuery runs the executer synchronously and passes the result to the ViewCreator.
 * ExecuteStreamingQuery instead registers a callback that builds a view lazily from each streamed
 * result. The ViewCreator checks the returned columns against the expected view signature and
 * reorders them, falling back to an empty table that carries an error.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using log4net;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Modeling;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Access.Query.Transformations;
using Elteno.Dxp.Data.Access.Query.Visitors;
using static Elteno.Dxp.Data.ColumnOrigin;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.SyntaxTree;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Typechecked;
using Elteno.Dxp.Data.Expressions.Visitors.Parsed;
using Elteno.Dxp.Data.Expressions.Visitors.Typechecked;
using Elteno.Dxp.Data.Formats.Sbdf;
using Elteno.Dxp.Data.Formats.Stdf;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.OnDemand;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Data.Properties;
using Settings = Elteno.Dxp.Data.Properties.Settings;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Utilities;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using static Elteno.Dxp.Internal.Utilities.Timing;

namespace Elteno.Dxp.Data.Access.QueryExecution
{
	/// <summary>
	/// The ExecuteViewQuery, ExecuteStreamingViewQuery, value helpers and
	/// CreateAndExecuteQueryForExternalTable all end in an ExecuteQuery or ExecuteStreamingQuery
	/// overload, and both of those start with TransformAndConvertQuery.
	/// </summary>
	internal static class ExternalQueryExecutionUtilities
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(ExternalQueryExecutionUtilities));
		/// <summary>
		/// A separate logger for query transformation and execution-status records. Each record is
		/// written together with the per-query log context passed through these methods.
		/// </summary>
		private static readonly LogHelper QueryLogHelper = new LogHelper("Elteno.Dxp.Data.Queries.External");

		/// <summary>
		/// Read once, when the class is first used. A later change to the setting does not affect
		/// the direct-write path chosen in GetAndWriteQueryResult.
		/// </summary>
		private static readonly bool EnableDirectWrite = Settings.Default.DataAccess_EnableDirectWrite;

		/// <summary>
		/// Replaces function calls that read a document, table or column property with a constant
		/// holding the property's current value. The SQL sent to the external source then contains
		/// literals instead of property lookups.
		/// </summary>
		private class ReplaceProperty : TypecheckedCreator
		{
			private readonly IDataPropertyRegistry propertyRegistry;
			private readonly DataManager dataManager;
			/// <summary>
			/// Table properties are always read from this table, whichever table the query names.
			/// It is the main table chosen by TransformQuery.
			/// </summary>
			private readonly DataTable defaultDataTable;

			/// <summary>
			/// Resolves the property registry from the data manager's context and builds the
			/// preprocessor origin from the used preprocessor variables.
			/// </summary>
			public ReplaceProperty(DataManager dataManager, DataTable defaultDataTable, UsedPreprocessorVariables usedPreprocessorVariables)
				: this(dataManager.Context.GetService<IDataPropertyRegistry>(), dataManager, defaultDataTable, CreatePreprocessorPropertiesColumnOrigin(usedPreprocessorVariables))
			{
			}

			private ReplaceProperty(IDataPropertyRegistry propertyRegistry, DataManager dataManager, DataTable defaultDataTable, PossiblyUsedPreprocessorPropertiesOrigin preprocessorOrigin)
				: base(preprocessorOrigin)
			{
				this.propertyRegistry = propertyRegistry;
				this.dataManager = dataManager;
				this.defaultDataTable = defaultDataTable;
			}

			/// <summary>
			/// Copies every dependency, including the existing PreprocessorOrigin, so a new creator
			/// reports the same preprocessor usage as this one.
			/// </summary>
			public override TypecheckedCreator GetNewCreator()
			{
				return new ReplaceProperty(propertyRegistry, dataManager, defaultDataTable, PreprocessorOrigin);
			}

			/// <summary>
			/// Tries document, table, column-by-name and column-by-common-properties calls in that
			/// order, and only the first kind that matches is considered. If that kind's property
			/// is not registered, the call goes to base.Replace unchanged. For example, a
			/// document-property call with an unregistered name never reaches the column branches.
			/// </summary>
			protected override TypecheckedSqlAst Replace(TypecheckedFunctionCall old)
			{
				IDataPropertyRegistry registry = propertyRegistry;
				string propertyName;
				if(old.TryGetDocumentProperty(out propertyName))
				{
					if(registry.ContainsProperty(DataPropertyClass.Analysis, propertyName))
					{
						IDataProperty dataProperty = registry.GetProperty(DataPropertyClass.Analysis, propertyName);
						// A property with no declared DataType gets one derived from its import
						// value type.
						DataType dataType = dataProperty.DataType ?? DataType.FromImportType(dataProperty.ValueType);
						return CreateConstant(dataProperty.Value, dataType, old);
					}
				}
				else if(old.TryGetTableProperty(out propertyName))
				{
					if(registry.ContainsProperty(DataPropertyClass.Table, propertyName))
					{
						IDataProperty dataProperty = registry.GetProperty(DataPropertyClass.Table, propertyName);
						DataType dataType = dataProperty.DataType ?? DataType.FromImportType(dataProperty.ValueType);
						// The value comes from defaultDataTable's properties. An unset property
						// yields null, which becomes a null constant.
						return CreateConstant(GetPropertyValue(defaultDataTable.Properties, propertyName), dataType, old);
					}
				}
				else if (old.TryGetColumnProperty(out QualifiedName columnName, out propertyName))
				{
					DataTable table;
					DataColumn column;
					// All three must hold: the table exists in the data manager, it has the named
					// column, and the property is registered for columns. Otherwise the call falls
					// to base.Replace.
					if (dataManager.Tables
							.TryGetValue(columnName.TableName, out table)
							&& table.Columns.TryGetValue(columnName.Name, out column)
							&&
							registry.ContainsProperty(DataPropertyClass.Column,
								propertyName))
					{
						IDataProperty dataProperty =
							registry.GetProperty(DataPropertyClass.Column, propertyName);
						DataType dataType = dataProperty.DataType;
						// An inherited-type property takes the column's own data type, so on a
						// Real column it becomes a Real constant. Otherwise the declared type is
						// used, or the import type when none is declared.
						if (dataProperty.HasInheritedType)
						{
							dataType = column.Properties.DataType;
						}
						else if (dataType == null)
						{
							dataType = DataType.FromImportType(dataProperty.ValueType);
						}

						return CreateConstant(GetPropertyValue(column.Properties, propertyName),
							dataType, old);
					}
				}
				else if (old.TryGetColumnProperty(out ImmutableDataColumnProperties commonProperties, out propertyName) &&
					registry.ContainsProperty(DataPropertyClass.Column, propertyName))
				{
					IDataProperty dataProperty = registry.GetProperty(DataPropertyClass.Column,
						propertyName);
					DataType dataType = dataProperty.DataType;
					if (dataProperty.HasInheritedType)
					{
						dataType = commonProperties.DataType;
					}
					else if (dataType == null)
					{
						dataType = DataType.FromImportType(dataProperty.ValueType);
					}

					return CreateConstant(GetPropertyValue(commonProperties, propertyName),
						dataType, old);
				}

				return base.Replace(old);
			}

			/// <summary>
			/// Returns null for a property with no value, so unset properties become null constants
			/// instead of failing in GetProperty.
			/// </summary>
			private static object GetPropertyValue(IDataPropertiesAccessor properties,
				string propertyName)
			{
				return !properties.HasPropertyValue(propertyName)
						? null
						: properties.GetProperty(propertyName);
			}

			/// <summary>
			/// Dispatches on the data type through the visitor, which picks the matching CLR type
			/// for the constant.
			/// </summary>
			private static TypecheckedSqlAst CreateConstant(object value, DataType dataType, TypecheckedFunctionCall old)
			{
				return dataType.Accept(new TypecheckedConstantCreator(value, dataType, old));
			}

			/// <summary>
			/// Builds a constant node of the CLR type matching a DataType. The value and the
			/// original call are captured so the new node keeps the call's alias and metadata.
			/// </summary>
			private class TypecheckedConstantCreator : IDataTypeVisitor<TypecheckedSqlAst>
			{
				private readonly object value;
				private readonly DataType dataType;
				private readonly TypecheckedFunctionCall functionCall;

				public TypecheckedConstantCreator(object value, DataType dataType, TypecheckedFunctionCall functionCall)
				{
					this.value = value;
					this.dataType = dataType;
					this.functionCall = functionCall;
				}

				public TypecheckedSqlAst VisitUndefined()
				{
					// An Undefined data type cannot become a constant and throws NotSupported.
					throw ExceptionHelper.NotSupported("DataType {0} is not supported", this.dataType);
				}

				public TypecheckedSqlAst VisitString()
				{
					// A null string casts fine and becomes a null constant in Create.
					return this.Create((string) this.value);
				}

				public TypecheckedSqlAst VisitInteger()
				{
					// A null value is replaced by default(int) only so the unboxing cast is valid.
					// Create still sees the null field and returns a null constant, not 0.
					return this.Create((int) (this.value ?? default(int)));
				}

				public TypecheckedSqlAst VisitReal()
				{
					return this.Create((double) (this.value ?? default(double)));
				}

				public TypecheckedSqlAst VisitDate()
				{
					// Date, DateTime and Time all map to DateTime constants.
					return this.Create((DateTime) (this.value ?? default(DateTime)));
				}

				public TypecheckedSqlAst VisitDateTime()
				{
					return this.Create((DateTime) (this.value ?? default(DateTime)));
				}

				public TypecheckedSqlAst VisitTime()
				{
					return this.Create((DateTime) (this.value ?? default(DateTime)));
				}

				public TypecheckedSqlAst VisitCurrency()
				{
					return this.Create((decimal) (this.value ?? default(decimal)));
				}

				/// <summary>
				/// A null binary object casts fine and becomes a null constant in Create.
				/// </summary>
				public TypecheckedSqlAst VisitBinary()
				{
					return this.Create((BinaryLargeObject) this.value);
				}

				public TypecheckedSqlAst VisitBoolean()
				{
					return this.Create((bool) (this.value ?? default(bool)));
				}

				public TypecheckedSqlAst VisitLongInteger()
				{
					return this.Create((long) (this.value ?? default(long)));
				}

				public TypecheckedSqlAst VisitTimeSpan()
				{
					return this.Create((TimeSpan) (this.value ?? default(TimeSpan)));
				}

				public TypecheckedSqlAst VisitSingleReal()
				{
					return this.Create((float) (this.value ?? default(float)));
				}

				private TypecheckedSqlAst Create<T>(T v)
				{
					// A null value gives a null constant, checked before the generic value is
					// used. The Visit methods substitute a default for a null value type, so the
					// visitor is meant to receive null or a value of the matching type.
					if(this.value == null)
					{
						// The null constant keeps the call's alias, return type, properties,
						// metadata id and column origin, so the surrounding tree sees the same
						// column signature.
						return new TypeCheckedNullConstant(new ParsedNullConstant(functionCall.Parsed.Alias, null), this.functionCall.Alias, this.functionCall.ReturnType, this.functionCall.Properties, this.functionCall.MetaDataId, this.functionCall.ColumnOrigin);
					}

					// A non-null value becomes a typed constant whose parsed form carries the
					// call's parsed alias.
					return new TypecheckedConstant<T>(ParsedSelectItem.Constant(v, dataType, functionCall.Parsed.Alias), functionCall.Alias, functionCall.ReturnType, functionCall.MetaDataId, functionCall.ColumnOrigin);
				}
			}
		}

		/// <summary>
		/// Rewrites column references to the column's ExternalId on dataTable, so the external
		/// source sees its own column identifiers instead of the display names.
		/// </summary>
		private class RenameColumns : TypecheckedCreator
		{
			private readonly IDataPropertyRegistry propertyRegistry;
			private readonly DataTable dataTable;

			public RenameColumns(DataTable dataTable, UsedPreprocessorVariables usedPreprocessorVariables)
				: this(dataTable, dataTable.Context.GetService<IDataPropertyRegistry>(), CreatePreprocessorPropertiesColumnOrigin(usedPreprocessorVariables))
			{
			}

			private RenameColumns(DataTable dataTable, IDataPropertyRegistry propertyRegistry, PossiblyUsedPreprocessorPropertiesOrigin preprocessorOrigin)
				: base(preprocessorOrigin)
			{
				this.propertyRegistry = propertyRegistry;
				this.dataTable = dataTable;
			}

			public override TypecheckedCreator GetNewCreator()
			{
				return new RenameColumns(dataTable, propertyRegistry, PreprocessorOrigin);
			}

			/// <summary>
			/// Only columns whose surrounding SELECT reads directly from a view object are renamed.
			/// Columns outside a SELECT, or under any other kind of FROM, are returned unchanged.
			/// </summary>
			protected override TypecheckedSqlAst Replace(TypecheckedColumnObject old)
			{
				TypecheckedSelectStatement surroundingQuery = this.SurroundingSelectStatement;
				if(surroundingQuery == null || !(surroundingQuery.From.TableDefinition is TypecheckedViewObject))
				{
					return old;
				}

				// The column is looked up by name on dataTable. A null or empty ExternalId keeps
				// the original reference. Example: column Sales with ExternalId SALES_AMT becomes
				// SALES_AMT, qualified with dataTable.Name.
				string id = dataTable.Columns[old.Parsed.QualifiedColumnName.Name].ExternalId;
				if(string.IsNullOrEmpty(id))
				{
					return old;
				}

				QualifiedName newColumnName = new QualifiedName(id, dataTable.Name);
				return new TypecheckedColumnObject(old.Parsed.Rename(newColumnName), old.Alias, old.ReturnType, old.Properties, old.MetaDataId, old.ColumnOrigin);
			}
		}

		/// <summary>
		/// A mutable holder shared between RenameTables and TransformQuery. The last table resolved
		/// by TryReplaceName ends up here and becomes the main table used for execution.
		/// </summary>
		private class ReferencedDataTable
		{
			private DataTable dataTable;

			public DataTable DataTable
			{
				get { return dataTable; }
				set	{ dataTable = value; }
			}
		}

		/// <summary>
		/// Replaces the name of each table produced by an in-database connector with the base table
		/// name of its virtual join view. This applies both to FROM view objects and to column
		/// qualifiers.
		/// </summary>
		private class RenameTables : TypecheckedCreator
		{
			private readonly DataTableCollection dataTables;
			private readonly ReferencedDataTable referencedDataTable;

			public RenameTables(DataTableCollection dataTables, ReferencedDataTable referencedDataTable, UsedPreprocessorVariables usedPreprocessorVariables)
				: this(dataTables, referencedDataTable, CreatePreprocessorPropertiesColumnOrigin(usedPreprocessorVariables))
			{
			}

			private RenameTables(DataTableCollection dataTables, ReferencedDataTable referencedDataTable, PossiblyUsedPreprocessorPropertiesOrigin preprocessorOrigin)
				: base(preprocessorOrigin)
			{
				this.dataTables = dataTables;
				this.referencedDataTable = referencedDataTable;
			}

			public override TypecheckedCreator GetNewCreator()
			{
				return new RenameTables(dataTables, referencedDataTable, PreprocessorOrigin);
			}

			/// <summary>
			/// Columns are requalified only when the surrounding FROM is a view object without an
			/// alias. Columns under an aliased view keep their qualifier.
			/// </summary>
			protected override TypecheckedSqlAst Replace(TypecheckedColumnObject old)
			{
				TypecheckedSelectStatement surroundingQuery = this.SurroundingSelectStatement;
				if(surroundingQuery == null)
				{
					return old;
				}

				var typecheckedViewObject = surroundingQuery.From.TableDefinition as TypecheckedViewObject;
				if (typecheckedViewObject == null)
				{
					return old;
				}

				if(typecheckedViewObject.Alias != null)
				{
					return old;
				}

				QualifiedName columnName = old.Parsed.QualifiedColumnName;
				string newTableName;
				if(!TryReplaceName(columnName.TableName, out newTableName))
				{
					return old;
				}

				var newColumnName = new QualifiedName(columnName.Name, newTableName);
				return new TypecheckedColumnObject(old.Parsed.Rename(newColumnName), old.Alias, old.ReturnType, old.Properties, old.MetaDataId, old.ColumnOrigin);
			}

			/// <summary>
			/// Renames the FROM view object and reuses the old parsed alias, so an aliased view
			/// keeps its alias after renaming.
			/// </summary>
			protected override TypecheckedSqlAst Replace(TypecheckedViewObject old)
			{
				string tableName = old.Parsed.MainTableName;

				string newTableName;
				if (!TryReplaceName(tableName, out newTableName))
				{
					return old;
				}

				TypecheckedAlias oldAlias = old.Alias;
				ParsedAlias parsedAlias = oldAlias != null ? oldAlias.Parsed : null;
				return new TypecheckedViewObject(new ParsedViewObject(newTableName, parsedAlias), oldAlias, old.TableScope);
			}

			/// <summary>
			/// Succeeds only when the table exists in the data manager, is produced by an
			/// IConnectorInDbColumnProducer, and its connection knows the producer's virtual join
			/// view. Each success overwrites referencedDataTable, so when several tables resolve,
			/// the last one visited wins.
			/// </summary>
			private bool TryReplaceName(string tableName, out string newTableName)
			{
				DataTable table;
				if(!this.dataTables.TryGetValue(tableName, out table))
				{
					newTableName = null;
					return false;
				}

				IConnectorInDbColumnProducer connectorInDbColumnProducer = table.Producer as IConnectorInDbColumnProducer;
				if(connectorInDbColumnProducer == null)
				{
					newTableName = null;
					return false;
				}

				VirtualJoinView virtualJoinView;
				if(!connectorInDbColumnProducer.DataConnectionReference.TryGetVirtualJoinView(connectorInDbColumnProducer.VirtualJoinViewId, out virtualJoinView))
				{
					newTableName = null;
					return false;
				}

				// Recorded only on success. A query with no connector-backed table leaves the
				// holder null, and TransformAndConvertQuery then returns an empty view without
				// querying.
				referencedDataTable.DataTable = table;

				newTableName = virtualJoinView.BaseTableName;
				return true;
			}
		}

		/// <summary>
		/// Holds the connection, table schema and converted SQL for one query, and runs it either
		/// as a single mashup query or as a streaming one.
		/// </summary>
		private class QueryExecuter
		{
			private readonly ManagedDataConnection dataConnection;
			private readonly DataTableSchema schema;
			private readonly SqlQuery sqlQuery;

			public QueryExecuter(ManagedDataConnection dataConnection, DataTableSchema schema, SqlQuery sqlQuery)
			{
				this.dataConnection = dataConnection;
				this.schema = schema;
				this.sqlQuery = sqlQuery;
			}

			public ManagedDataConnection DataConnection
			{
				get { return dataConnection; }
			}

			public SqlQuery SqlQuery
			{
				get { return sqlQuery; }
			}

			public StreamingQueryHandle ExecuteStreamingQuery(IDictionary<string, string> logContext, DataAdapterExecutionContext executionContext, CancellationToken? cancellationToken, bool triggeredByUser, StreamingQueryCallback streamingQueryCallback)
			{
				try
				{
					return dataConnection.ExecuteMashupStreamingQuery(sqlQuery, schema, executionContext, logContext, triggeredByUser, streamingQueryCallback, cancellationToken);
				}
				catch(CanceledException)
				{
					// Cancellation is logged with no message and zero time before it is rethrown.
					// Other exceptions pass through here unlogged.
					QueryLogHelper.LogQueryExecutionResult(logContext, LogHelper.ExecutionStatus.Canceled, null, 0);
					throw;
				}
			}

			public DataAdapterMethodResult<DataAdapterQueryResultContent> ExecuteQuery(IDictionary<string, string> logContext, DataAdapterExecutionContext executionContext, CancellationToken? cancellationToken)
			{
				try
				{
					return dataConnection.ExecuteMashupQuery(sqlQuery, schema, executionContext, logContext, null, cancellationToken);
				}
				catch(CanceledException)
				{
					QueryLogHelper.LogQueryExecutionResult(logContext, LogHelper.ExecutionStatus.Canceled, null, 0);
					throw;
				}
			}
		}

		/// <summary>
		/// Turns an adapter query result into a ViewHandle over a data-engine table. On any error
		/// it produces an empty table shaped like the view, carrying that error. A rowLimit of 0
		/// disables the limit check.
		/// </summary>
		private class ViewCreator
		{
			private readonly CxxSession cxxSession;
			private readonly GlobalMethodRegistry globalMethodRegistry;
			private readonly CreateViewExpressionTypeChecked createViewQuery;
			/// <summary>
			/// Produced by NormalizationTransformation. It maps view column names to the column
			/// names in the result, and names that are absent map to themselves.
			/// </summary>
			private readonly Dictionary<string, string> columnNameMapping;
			private readonly int rowLimit;

			public ViewCreator(CxxSession cxxSession, GlobalMethodRegistry globalMethodRegistry, CreateViewExpressionTypeChecked createViewQuery, Dictionary<string, string> columnNameMapping, int rowLimit)
			{
				this.cxxSession = cxxSession;
				this.globalMethodRegistry = globalMethodRegistry;
				this.createViewQuery = createViewQuery;
				this.columnNameMapping = columnNameMapping;
				this.rowLimit = rowLimit;
			}

			/// <summary>
			/// Runs four checks in order: equal column counts, each expected column present by
			/// name, equal data types, and the result table still existing in the engine. The first
			/// failure sets a DataAdapterError and returns false, with no view.
			/// </summary>
			private bool TryMatchResultWithExpectedResult(DataAdapterQueryResultContent resultContent, out ViewHandle viewHandle, out DataAdapterError error)
			{
				StdfTableMetadata metadata = resultContent.Metadata;
				CxxTable resultTable = resultContent.Data;

				// Example: a view expecting 3 columns and a result with 2 fails here. The error
				// details list both column signature lists.
				int expectedColumnCount = createViewQuery.ViewColumnNames.Count;
				int actualColumnCount = metadata.Columns.Count;
				if(expectedColumnCount != actualColumnCount)
				{
					var details = new StringBuilder();
					details.AppendLine(Elteno.Dxp.Data.Properties.Resources.DataAdapterResultDoesNotMatch_CountMismatch);
					details.AppendLine(Localization.FormatInvariant(Elteno.Dxp.Data.Properties.Resources.DataAdapterResultDoesNotMatch_ExpectedColumnCount, expectedColumnCount));
					details.AppendLine(Localization.FormatInvariant(Elteno.Dxp.Data.Properties.Resources.DataAdapterResultDoesNotMatch_ActualColumnCount, actualColumnCount));
					details.AppendLine(Elteno.Dxp.Data.Properties.Resources.DataAdapterResultDoesNotMatch_ExpectedColumnSignatures);
					for(int c = 0; c < expectedColumnCount; ++c)
					{
						details.AppendLine(createViewQuery.ViewColumnNames[c] + " : " + createViewQuery.ColumnProperties[c].DataType);
					}
					details.AppendLine(Elteno.Dxp.Data.Properties.Resources.DataAdapterResultDoesNotMatch_ActualColumnSignatures);
					foreach(StdfColumnMetadata m in metadata.Columns)
					{
						details.AppendLine(m.Name + " : " + m.DataType.TypeName);
					}

					viewHandle = null;
					Log.Error("The number of columns returned by the data connection does not match the expected number of columns.");
					error = new DataAdapterResultDoesNotMatchError(details.ToString());
					return false;
				}

				// columnName->index map for metadata
				var actualColumnLookup = new Dictionary<string, int>();
				// Maps each result column name to its position. Duplicate names in the metadata
				// make Dictionary.Add throw.
				int actualIndex = 0;
				foreach(StdfColumnMetadata m in metadata.Columns)
				{
					actualColumnLookup.Add(m.Name, actualIndex++);
				}

				// now validate and reorder columns according to metadata
				var orderedAndValidatedSourceColumns = new List<CxxColumnId>();
				for(int c = 0; c < createViewQuery.ViewColumnNames.Count; ++c)
				{
					string columnName;
					// The mapped name is used for the lookup when one exists. Otherwise the view
					// column name itself is looked up.
					if(!columnNameMapping.TryGetValue(createViewQuery.ViewColumnNames[c], out columnName))
					{
						columnName = createViewQuery.ViewColumnNames[c];
					}

					ImmutableDataColumnProperties columnProperties = createViewQuery.ColumnProperties[c];

					int index;
					if(!actualColumnLookup.TryGetValue(columnName, out index))
					{
						viewHandle = null;
						Log.Error("The data column " + columnName + " was not found in the result from the external connection.");
						System.Text.StringBuilder details = new System.Text.StringBuilder();
						details.AppendLine(Localization.Format(Elteno.Dxp.Data.Properties.Resources.DataAdapterResultDoesNotMatch_MissingColumn, columnName));
						error = new DataAdapterResultDoesNotMatchError(details.ToString());
						return false;
					}

					// The metadata type is mapped back to a DataType before the comparison. A
					// result column of LongInteger where Integer is expected therefore fails.
					DataType resultDataType = SbdfDataRowReader.UnmapValueType(metadata.Columns[index].DataType);
					DataType expectedDataType = columnProperties.DataType;
					if(!resultDataType.Equals(expectedDataType))
					{
						viewHandle = null;
						Log.Error("The found column type does not match the expected column type.");
						var details = new StringBuilder();
						details.AppendLine(Elteno.Dxp.Data.Properties.Resources.DataAdapterResultDoesNotMatch_TypeMismatch);
						details.AppendLine(Localization.Format(Resources.DataAdapterResultDoesNotMatch_ExpectedType, expectedDataType));
						details.AppendLine(Localization.Format(Resources.DataAdapterResultDoesNotMatch_ActualType, resultDataType));
						error = new DataAdapterResultDoesNotMatchError(details.ToString());
						return false;
					}

					// Columns are taken from the result table by metadata index, so the view
					// follows ViewColumnNames order. Example: view [A, B] over result [B, A] takes
					// indices 1 then 0.
					orderedAndValidatedSourceColumns.Add(resultTable[(ulong) index]);
				}

				if(!this.cxxSession.ColumnManager.Tables.Contains(resultTable.Id))
				{
					viewHandle = null;
					Log.ErrorFormat("Data engine table {0} does not exist.", resultTable.Id.LowLevelRepresentation);
					error = DataAdapterMethodError.CreateInternalError("Could not find table " + resultTable.Id.LowLevelRepresentation);
					return false;
				}

				// Built with no info or error codes, using the validated, reordered column list
				// and the view's own names, properties and origins.
				var viewResult = new CxxCreateViewResult(createViewQuery.ViewName, resultTable.Id,
				createViewQuery.ViewColumnNames, new ImmutableList<CxxColumnId>(orderedAndValidatedSourceColumns),
				this.createViewQuery.ColumnProperties, this.createViewQuery.ColumnOrigins, CxxQueryExecutionInfoCodes.None, CxxQueryExecutionErrorCodes.None);

				viewHandle = new ViewHandle(viewResult, cxxSession, globalMethodRegistry);
				error = null;
				return true;
			}

			/// <summary>
			/// An adapter error is handled first. A successful result is then checked against the
			/// row limit, and only then matched against the expected columns.
			/// </summary>
			public ViewHandle CreateView(DataAdapterMethodResult<DataAdapterQueryResultContent> queryResult, NotificationService notificationService, bool addNotificationForAllErrors)
			{
				var view = this.CreateFromError(queryResult.Error, notificationService, addNotificationForAllErrors);
				if(view != null)
				{
					return view;
				}
				queryResult.AssertSuccessful();

				DataAdapterError matchError;
				// The query asks for rowLimit + 1 rows, so getting more than rowLimit rows means
				// the limit was exceeded. With a limit of 1000, a result of 1001 rows gives a
				// LimitExceeded error.
				if(this.rowLimit > 0 && queryResult.Content.RowCount > this.rowLimit)
				{
					matchError = DataAdapterMethodError.CreateLimitExceededError();
				}
				else
				{
					ViewHandle viewHandle;
					if(TryMatchResultWithExpectedResult(queryResult.Content, out viewHandle, out matchError))
					{
						return viewHandle;
					}
				}

				// On an exceeded limit or a mismatch, the result table is removed from the data
				// engine before the empty fallback table is created.
				var columnManager = new CxxColumnManager(cxxSession);
				columnManager.Tables.Remove(queryResult.Content.Data.Id);

				// A notification is added only when every error is requested, or when the error
				// has important details.
				if(addNotificationForAllErrors || matchError.HasImportantDetails())
				{
					matchError.AddDetailedErrorNotification(notificationService);
				}

				return new ViewHandle(CxxCreateViewResult.CreateEmptyTable(createViewQuery, cxxSession), cxxSession, globalMethodRegistry, matchError);
			}

			/// <summary>
			/// Returns null when there is no error. Callers read null as "continue with the
			/// result".
			/// </summary>
			public ViewHandle CreateFromError(DataAdapterError error, NotificationService notificationService, bool addNotificationForAllErrors)
			{
				if(error == null) return null;

				if(addNotificationForAllErrors || error.HasImportantDetails())
				{
					error.AddDetailedErrorNotification(notificationService);
				}

				return new ViewHandle(CxxCreateViewResult.CreateEmptyTable(createViewQuery, cxxSession), cxxSession, globalMethodRegistry, error);
			}
		}

		/// <summary>
		/// Receives streamed results and publishes each one as a lazily built view. The first
		/// result that is actually evaluated stops the query timer and logs execution.
		/// </summary>
		private class ViewCreatingStreamingQueryCallback : StreamingQueryCallback
		{
			private readonly IDictionary<string, string> logContext;
			private readonly Action<StreamingPropertyQueryValue<ViewHandle>> action;
			private readonly CxxSession cxxSession;
			private readonly ViewCreator viewCreator;
			private readonly NotificationService notificationService;
			private readonly bool addNotificationForAllErrors;
			private readonly CancellationToken cancellationToken;

			private readonly DataAccessLibraryItem sourceLibraryItem;
			private readonly DataAccessDataSourceLink dataSourceLink;
			private readonly SqlQuery sqlQuery;
			private readonly ServerLoggerManager serverLoggerManager;
			private readonly ApplicationThreadSettings applicationThreadSettings;
			private readonly GlobalDataAdapterRegistry adapterRegistryService;
			private readonly Stopwatch queryTimer;
			/// <summary>
			/// Stays 0 until a result is first evaluated. Interlocked.Exchange lets exactly one
			/// evaluation log the execution, even when results are evaluated on different threads.
			/// </summary>
			private int isFirstResultObtained;

			/// <summary>
			/// Services are captured from the execution context at construction.
			/// applicationThreadSettings stays null when the context has no ApplicationThread.
			/// </summary>
			internal ViewCreatingStreamingQueryCallback(QueryExecuter queryExecuter, Stopwatch queryTimer, DataAdapterExecutionContext executionContext, IDictionary<string, string> logContext, CxxSession cxxSession, ViewCreator viewCreator, NotificationService notificationService, bool addNotificationForAllErrors, Action<StreamingPropertyQueryValue<ViewHandle>> action, CancellationToken cancellationToken)
			{
				this.sqlQuery = queryExecuter.SqlQuery;
				ManagedDataConnectionLink linkedDataConnectionLink = queryExecuter.DataConnection.ManagedDataConnectionLink;
				this.queryTimer = queryTimer;
				this.sourceLibraryItem = linkedDataConnectionLink.ManagedDataSource.LibraryItem;
				this.dataSourceLink = linkedDataConnectionLink.ManagedDataSource.DataSourceLink;
				ApplicationThread currentThread = executionContext.GetService<ApplicationThread>();
				if(currentThread != null)
				{
					this.applicationThreadSettings = currentThread.ApplicationThreadSettings;
				}
				this.serverLoggerManager = executionContext.GetService<ServerLoggerManager>();
				this.adapterRegistryService = executionContext.GetService<GlobalDataAdapterRegistry>();
				this.logContext = logContext;
				this.cxxSession = cxxSession;
				this.viewCreator = viewCreator;
				this.notificationService = notificationService;
				this.addNotificationForAllErrors = addNotificationForAllErrors;
				this.cancellationToken = cancellationToken;
				this.action = action;
			}

			public override void OnDataAvailable(StreamingQueryResult streamingQueryResult)
			{
				// A cancelled query publishes nothing. The result is released here.
				if(cancellationToken.IsCancellationRequested)
				{
					streamingQueryResult.DecRef();
					// Cancellation was requested, result no longer needs to be updated.
					return;
				}

				// The first function builds the view and releases the streamed result in its
				// finally block, whether or not building succeeds. The second function only
				// releases the result.
				this.action(new LazyStreamingPropertyQueryValue<ViewHandle>(() =>
				{
					try
					{
						DataAdapterMethodResult<DataAdapterQueryResultContent> queryResult = GetQueryResult(streamingQueryResult, cancellationToken);

						// The timer measures from dispatch in ExecuteStreamingQuery up to the
						// first result evaluated here.
						if(Interlocked.Exchange(ref this.isFirstResultObtained, 1) == 0)
						{
							ExternalQueryExecutionUtilities.Log.Debug("First streaming query result obtained.");
							this.queryTimer.Stop();
							long executionTimeMilliSeconds = this.queryTimer.ElapsedMilliseconds;

							// When an application thread was captured, logging runs through
							// ImpersonateWithNoCheck on its settings. Otherwise it runs directly
							// on the current thread.
							if(this.applicationThreadSettings != null)
							{
								this.applicationThreadSettings.ImpersonateWithNoCheck(() =>
								{
									this.dataSourceLink.LogQueryExecutionResult(this.serverLoggerManager, this.logContext, this.adapterRegistryService, this.sourceLibraryItem, sqlQuery.ToString(), queryResult, executionTimeMilliSeconds);
								}
								);
							}
							else
							{
								this.dataSourceLink.LogQueryExecutionResult(this.serverLoggerManager, this.logContext, this.adapterRegistryService, this.sourceLibraryItem, sqlQuery.ToString(), queryResult, executionTimeMilliSeconds);
							}
						}

						return viewCreator.CreateView(queryResult, notificationService, addNotificationForAllErrors);
					}
					finally
					{
						streamingQueryResult.DecRef();
					}
				},
				() => streamingQueryResult.DecRef()));
			}

			private DataAdapterMethodResult<DataAdapterQueryResultContent> GetQueryResult(StreamingQueryResult streamingQueryResult, CancellationToken cancellationToken)
			{
				// A SharedStreamingQueryResult is given the write step as a delegate instead of
				// being written here directly.
				if (streamingQueryResult is SharedStreamingQueryResult sharedStreamingQueryResult)
				{
					return sharedStreamingQueryResult.GetQueryResult(() => GetAndWriteQueryResult(streamingQueryResult, cancellationToken));
				}

				return GetAndWriteQueryResult(streamingQueryResult, cancellationToken);
			}

			DataAdapterMethodResult<DataAdapterQueryResultContent> GetAndWriteQueryResult(StreamingQueryResult streamingQueryResult, CancellationToken cancellationToken)
			{
				// Direct writing is tried only when the setting is on. If TryWriteResultDirect
				// returns false, the using block ends and control falls through to the fallback
				// below.
				if(ExternalQueryExecutionUtilities.EnableDirectWrite)
				{
					using(var resultWriter = new DataEngineQueryResultWriter(cxxSession))
					{
						DataAdapterMethodError error;
						if(streamingQueryResult.TryWriteResultDirect(resultWriter, cancellationToken, out error))
						{
							CxxTable table = null;
							try
							{
								table = resultWriter.Table;

								// Throws when progress was canceled. The finally block then
								// removes the written table.
								ProgressService.CurrentProgress.CheckCancel();

								if(error != null)
								{
									return new DataAdapterMethodResult<DataAdapterQueryResultContent>(error);
								}

								StdfTableMetadata metadata = resultWriter.SbdfTableMetadata;
								if(metadata == null)
								{
									// A direct write must supply metadata and a real table id.
									// Either missing throws, and the finally block removes the
									// table.
									throw new InvalidOperationException("Adapter did not provide metadata for the result.");
								}
								if(table.Id == CxxTableId.None)
								{
									throw new InvalidOperationException("Failed to import SBDF data.");
								}

								var content = new DataAdapterQueryResultContent(cxxSession, table, metadata);
								// Clearing the local hands table ownership to the content, so the
								// finally block leaves the table in place. Every earlier return or
								// throw removes it.
								table = null;
								return new DataAdapterMethodResult<DataAdapterQueryResultContent>(content);
							}
							finally
							{
								if(table != null)
								{
									cxxSession.ColumnManager.Tables.Remove(table.Id);
								}
							}
						}
					}
				}

				// The fallback path lets the streaming result write through the writer supplied by
				// CreateTableForQueryResult.
				return DataAccessDataSourceLink.CreateTableForQueryResult(sqlQuery, cxxSession, (resultWriter) => streamingQueryResult.WriteResult(resultWriter, cancellationToken), null);
			}
		}

		/// <summary>
		/// Builds the text CREATE VIEW v AS q from view name v and query q. The text is then
		/// typechecked against dataTable and its table group, with dataTable.Name as the default
		/// table.
		/// </summary>
		private static CreateViewExpressionTypeChecked CreateTypecheckedCreateViewQuery(string viewName, string query, DataTable dataTable)
		{
			CreateViewExpressionParsed createViewExpression = CreateViewExpressionParsed.Create(FormattableString.Invariant($"CREATE VIEW {viewName} AS {query}"));

			var context = new QualifiedTypeCheckContext(dataTable, null);
			context.Add(dataTable.TableGroup);

			return createViewExpression.CreateTypecheckedExpression(context, dataTable.Name);
		}

		/// <summary>
		/// Resolves the DataManager from the table's context and runs the query synchronously,
		/// without notifications for unimportant errors.
		/// </summary>
		public static ViewHandle ExecuteViewQuery(string viewName, string query, DataTable dataTable, IDictionary<string, string> logContext, CancellationToken? cancellationToken = null)
		{
			var dataManager = dataTable.Context.GetService<DataManager>();

			var createViewQuery = CreateTypecheckedCreateViewQuery(viewName, query, dataTable);
			return ExecuteQuery(dataManager, createViewQuery, logContext, cancellationToken);
		}

		/// <summary>
		/// Streaming variant. Results are delivered through resultCallback instead of being
		/// returned.
		/// </summary>
		public static StreamingQueryInitializationResult<ViewHandle> ExecuteStreamingViewQuery(string viewName, string query, DataTable dataTable, bool triggeredByUser, Action<StreamingPropertyQueryValue<ViewHandle>> resultCallback, IDictionary<string, string> logContext, CancellationToken? cancellationToken = null)
		{
			var dataManager = dataTable.Context.GetService<DataManager>();

			var createViewQuery = CreateTypecheckedCreateViewQuery(viewName, query, dataTable);
			return ExecuteStreamingQuery(dataManager, createViewQuery, triggeredByUser, resultCallback, logContext, cancellationToken);
		}

		/// <summary>
		/// Executes a query that is to be converted to D2 table.
		/// </summary>
		/// <param name="query">The query string</param>
		/// <param name="dataTable">The data table referenced in the query.</param>
		/// <param name="operation">The currently performed operation.</param>
		public static ViewHandle ExecuteViewQuery(string query, DataTable dataTable, string operation)
		{
			// A new GUID in N format, 32 hex digits with no hyphens, gives every call a distinct
			// view name. The name is escaped as an identifier.
			var logContext = LogHelper.CreateQueryLogContextFromDocument(operation, DataManager.GetDocumentPath(dataTable));
			return ExecuteViewQuery(ExpressionUtilities.EscapeIdentifier(Guid.NewGuid().ToString("N")), query, dataTable, logContext);
		}

		/// <summary>
		/// Executes a query that returns a single column of data.
		/// </summary>
		/// <param name="query">The query expression to execute.</param>
		/// <param name="dataTable">The DataTable in which the query is executed.</param>
		/// <param name="operation">The currently performed operation.</param>
		public static IEnumerable<DataValue> CalculateSingleColumnValues(string query, DataTable dataTable, string operation)
		{
			// An iterator, so the query runs only when enumeration starts. Only the first column
			// is read, one value per row.
			ViewHandle view = ExecuteViewQuery(query, dataTable, operation);
			if(view == null)
			{
				yield break;
			}
			// The collection owns objects the reader creates, and both are disposed when
			// enumeration ends or is abandoned.
			using (var toDispose = new DisposableCollection())
			using (DataRowReader reader = view.CreateReader(toDispose))
			{
				DataValueCursor cursor = reader.Columns[0].Cursor;
				while(reader.MoveNext())
				{
					DataValue v = cursor.CurrentDataValue;
					yield return v;
				}
			}
		}

		/// <summary>
		/// Executes a query that returns a single row with multiple columns of data.
		/// </summary>
		public static IEnumerable<DataValue> CalculateSingleRowMultipleColumns(string query, DataTable dataTable, string operation)
		{
			// Yields every column of every row in row order. For a single row with 3 columns this
			// gives 3 values.
			ViewHandle view = ExecuteViewQuery(query, dataTable, operation);
			if(view == null)
			{
				yield break;
			}
			using (var toDispose = new DisposableCollection())
			using (DataRowReader reader = view.CreateReader(toDispose))
			{
				while(reader.MoveNext())
				{
					foreach(DataRowReaderColumn col in reader.Columns)
					{
						DataValue v = col.Cursor.CurrentDataValue;
						yield return v;
					}
				}
			}
		}

		/// <summary>
		/// The caller supplies the typecheck context, and every adapter error adds a notification.
		/// Each row is yielded as a new list, so callers may keep it.
		/// </summary>
		public static IEnumerable<IList<DataValue>> CreateAndExecuteQueryForExternalTable(string viewName, string query, DataTable dataTable, DataManager dataManager, QualifiedTypeCheckContext typeCheckContext, IDictionary<string, string> logContext)
		{
			CreateViewExpressionParsed expressionParsed = CreateViewExpressionParsed.Create(Localization.FormatInvariant("CREATE VIEW {0} AS {1}", viewName, query));

			CreateViewExpressionTypeChecked expression = expressionParsed.CreateTypecheckedExpression(typeCheckContext, dataTable.Name);
			ViewHandle view = ExecuteQuery(dataManager, expression, logContext, true);

			using (DataRowReader reader = view.CreateReader(null))
			{
				// Cursors are taken once. On each MoveNext their current values are read in column
				// order.
				List<DataValueCursor> cursors = reader.Columns.Select(c => c.Cursor).ToList();
				while (reader.MoveNext())
				{
					List<DataValue> rows = cursors.Select(c => c.CurrentDataValue).ToList();
					yield return rows;
				}
			}
		}

		/// <summary>
		/// Returns true when the table has no prompts. It returns false when on-demand assigns no
		/// parameters at all. Otherwise it counts the prompts covered by assignments of the
		/// matching kind. Example: 3 prompts, 2 where-type prompts assigned as filters and 1 named
		/// prompt assigned gives 3 &gt;= 3, true.
		/// </summary>
		private static bool ArePromptDefinitionsDefinedByOnDemand(IConnectorInDbColumnProducer producer, DataOnDemandSettings onDemandSettings)
		{
			if (!producer.TableSchema.PromptDefinitions.Any())
			{
				return true;
			}

			if (onDemandSettings.AssignedFilterParameters.Count == 0 &&
				onDemandSettings.AssignedNamedParameters.Count == 0)
			{
				return false;
			}

			ISet<string> filterParameters = onDemandSettings.AssignedFilterParameters;
			ISet<string> namedParameters = onDemandSettings.AssignedNamedParameters;

			var promptDefinitions = producer.TableSchema.PromptDefinitions.ToList();

			int filterParameterCount = promptDefinitions.Count(p => p.IsWhereParameterType && filterParameters.Contains(p.Name));
			int namedParameterCount = promptDefinitions.Count(p => p.IsNamedParameterType && namedParameters.Contains(p.Name));

			return (filterParameterCount + namedParameterCount) >= promptDefinitions.Count;
		}

		/// <summary>
		/// Picks as mainTable the first table named in the query that exists in the data manager,
		/// and uses it for property and column rewriting. It then applies the three creators. The
		/// out table is whatever RenameTables recorded, which may differ from mainTable or be null.
		/// </summary>
		private static TypecheckedSelectStatement TransformQuery(DataManager dataManager, TypecheckedSelectStatement query, IDictionary<string, string> logContext, UsedPreprocessorVariables usedPreprocessorVariables, out DataTable dataTable)
		{
			var allTablesFinder = new AllTablesFinder();
			query.Parsed.Accept(allTablesFinder);
			DataTable mainTable = null;
			// TryGetValue leaves mainTable null on each miss, so when no name matches, mainTable
			// ends up null.
			foreach(string t in allTablesFinder.Tables)
			{
				if(dataManager.Tables.TryGetValue(t, out mainTable))
				{
					break;
				}
			}

			var propertyReplacer = new ReplaceProperty(dataManager, mainTable, usedPreprocessorVariables);
			var columnRenamer = new RenameColumns(mainTable, usedPreprocessorVariables);
			var referencedDataTable = new ReferencedDataTable();
			var tableRenamer = new RenameTables(dataManager.Tables, referencedDataTable, usedPreprocessorVariables);
			// The creators are listed in this order: property replacement, column renaming, table
			// renaming. This order is passed as is to ApplyReplacers.
			var creators = new List<TypecheckedCreator>
				{
					propertyReplacer,
					columnRenamer,
					tableRenamer,
				};
			TypecheckedSelectStatement q = TypecheckedCreator.ApplyReplacers(query, creators);

			LogQueryTransformation(q, "ExecuteQuery (rewritten): ", logContext);

			dataTable = referencedDataTable.DataTable;
			return q;
		}

		/// <summary>
		/// Pretty-printing happens only when debug or transformation logging is on. Failures are
		/// caught and logged as warnings, so logging never stops execution.
		/// </summary>
		private static void LogQueryTransformation(TypecheckedSelectStatement query, string logStatementPrefix, IDictionary<string, string> logContext)
		{
			if(Log.IsDebugEnabled || QueryLogHelper.IsQueryTransformationLoggingEnabled)
			{
				try
				{
					// Uses the invariant culture so the logged text does not depend on the user's
					// locale.
					var pc = new PrettyPrintContext(CultureInfo.InvariantCulture, false, null, false);
					var sb = new StringBuilder();
					query.Parsed.PrettyPrint(pc, sb);

					string logStatement = sb.ToString();
					Log.Debug(logStatementPrefix + logStatement);
					QueryLogHelper.LogQueryTransformation(logStatementPrefix, logStatement, logContext);
				}
				catch(Exception e)
				{
					Log.Warn("Failed to construct a string representation of typechecked syntax tree (used for debugging only, execution continues)", e);
				}
			}
		}

		/// <summary>
		///  Executes a sql-query.
		/// </summary>
		/// <param name="dataManager">The data manager where query is executed.</param>
		/// <param name="createViewQuery">The query expression to execute.</param>
		/// <param name="logContext">Context for debug log.</param>
		/// <param name="cancellationToken">CancellationToken.</param>
		public static ViewHandle ExecuteQuery(DataManager dataManager, CreateViewExpressionTypeChecked createViewQuery, IDictionary<string, string> logContext, CancellationToken? cancellationToken = null)
		{
			// Defaults to adding notifications only for errors with important details.
			return ExecuteQuery(dataManager, createViewQuery, logContext, false, cancellationToken);
		}

		public static ViewHandle ExecuteQuery(DataManager dataManager, CreateViewExpressionTypeChecked createViewQuery, IDictionary<string, string> logContext, bool addNotificationForAllErrors, CancellationToken? cancellationToken = null)
		{
			using (BlockTimer timer = Timing.BeginBlock("ExternalQuery.ExecuteQuery"))
			{
				// A non-null result is a finished view, either empty or carrying an error, and
				// nothing is sent to the connection.
				var result = TransformAndConvertQuery(dataManager, createViewQuery, logContext, out QueryExecuter queryExecuter, out ViewCreator viewCreator);
				if(result != null)
				{
					return result;
				}

				var executionContext = new DataAdapterExecutionContext(dataManager);
				var queryResult = queryExecuter.ExecuteQuery(logContext, executionContext, cancellationToken);

				// The notification service receives detailed error notifications from the
				// ViewCreator.
				var notificationService = dataManager.Context.GetService<NotificationService>();

				return viewCreator.CreateView(queryResult, notificationService, addNotificationForAllErrors);
			}
		}

		public static StreamingQueryInitializationResult<ViewHandle> ExecuteStreamingQuery(DataManager dataManager, CreateViewExpressionTypeChecked createViewQuery, bool triggeredByUser, Action<StreamingPropertyQueryValue<ViewHandle>> resultCallback, IDictionary<string, string> logContext, CancellationToken? cancellationToken = null)
		{
			return ExecuteStreamingQuery(dataManager, createViewQuery, triggeredByUser, resultCallback, logContext, false, cancellationToken);
		}

		public static StreamingQueryInitializationResult<ViewHandle> ExecuteStreamingQuery(DataManager dataManager, CreateViewExpressionTypeChecked createViewQuery, bool triggeredByUser, Action<StreamingPropertyQueryValue<ViewHandle>> resultCallback, IDictionary<string, string> logContext, bool addNotificationForAllErrors, CancellationToken? cancellationToken = null)
		{
			using (BlockTimer timer = Timing.BeginBlock("ExternalQuery.ExecuteStreamingQuery"))
			{
				// Same short-circuit as ExecuteQuery. A finished view is wrapped as a static
				// initialization result.
				var result = TransformAndConvertQuery(dataManager, createViewQuery, logContext, out QueryExecuter queryExecuter, out ViewCreator viewCreator);

				if(result != null)
				{
					return new StaticStreamingQueryInitializationResult<ViewHandle>(result);
				}

				// Started before dispatch and stopped by the callback on the first evaluated
				// result.
				Stopwatch queryTimer = new Stopwatch();
				queryTimer.Start();

				var executionContext = new DataAdapterExecutionContext(dataManager);

				var cxxSession = dataManager.Context.GetService<CxxSession>();
				var notificationService = dataManager.Context.GetService<NotificationService>();
				var streamingQueryCallback = new ViewCreatingStreamingQueryCallback(
					queryExecuter, queryTimer, executionContext, logContext, cxxSession, viewCreator, notificationService, addNotificationForAllErrors, resultCallback, cancellationToken ?? CancellationToken.None);

				StreamingQueryHandle queryHandle = queryExecuter.ExecuteStreamingQuery(logContext, executionContext, cancellationToken, triggeredByUser, streamingQueryCallback);
				// An error reported when the query starts is passed to the client at once as a
				// computed error view. The continuous result still wraps the handle.
				ViewHandle viewHandle = viewCreator.CreateFromError(queryHandle.Error, notificationService, addNotificationForAllErrors);
				if (viewHandle != null)
				{
					// Notify client of error.
					resultCallback(new ComputedStreamingPropertyQueryValue<ViewHandle>(viewHandle));
				}

				return new ContinuousStreamingQueryInitializationResult<ViewHandle>(queryHandle);
			}
		}

		/// <summary>
		/// Returns a non-null ViewHandle, with both outs null, in three cases: no connector-backed
		/// table was found, in-database import is not allowed, or an on-demand table has nothing to
		/// send. Otherwise it sets both outs and returns null.
		/// </summary>
		private static ViewHandle TransformAndConvertQuery(DataManager dataManager, CreateViewExpressionTypeChecked createViewQuery, IDictionary<string, string> logContext, out QueryExecuter queryExecuter, out ViewCreator viewCreator)
		{
			GlobalMethodRegistry methodRegistry = dataManager.Context.GetService<GlobalMethodRegistry>();
			CxxSession cxxSession = dataManager.Context.GetService<CxxSession>();

			TypecheckedSelectStatement query = createViewQuery.TypecheckedSyntaxTree.Query;
			LogQueryTransformation(query, "Before transformations", logContext);

			DataTable mainTable;
			TypecheckedSelectStatement typecheckedQuery = TransformQuery(dataManager, query, logContext, createViewQuery.UsedPreprocessorVariables, out mainTable);

			// The empty table is built from the view definition only when a short-circuit needs
			// it.
			Func<CxxCreateViewResult> create = () => CxxCreateViewResult.CreateEmptyTable(createViewQuery, cxxSession);

			if(mainTable == null)
			{
				queryExecuter = null;
				viewCreator = null;
				return new ViewHandle(create(), cxxSession, methodRegistry);
			}

			IConnectorInDbColumnProducer producer = (IConnectorInDbColumnProducer) mainTable.Producer;
			ManagedDataConnection dataConnection = producer.DataConnectionReference;

			VirtualJoinView virtualJoinView;
			dataConnection.TryGetVirtualJoinView(producer.VirtualJoinViewId, out virtualJoinView);

			// A virtual join view that does not allow in-database import gives an empty view
			// carrying a known runtime error that names the view.
			if(!virtualJoinView.AllowedImportModes.HasFlag(AllowedImportModes.InDatabase))
			{
				var error = DataAdapterMethodError.CreateKnownRuntimeError(Localization.Format(Resources.DataAdapter_InDatabaseNotAllowed, virtualJoinView.Name));
				queryExecuter = null;
				viewCreator = null;
				return new ViewHandle(create(), cxxSession, methodRegistry, new DataAdapterViewHandleError(error));
			}

			SqlQuery sqlQuery;
			try
			{
				// Conversion failures of these two kinds are logged as errors with their message,
				// then rethrown to the caller.
				sqlQuery = ExternalQueryConverter.Convert(typecheckedQuery);
			}
			catch(InvalidOperationException e)
			{
				QueryLogHelper.LogQueryExecutionResult(logContext, LogHelper.ExecutionStatus.Error, e.Message, 0);
				throw;
			}
			catch (NotImplementedException e)
			{
				QueryLogHelper.LogQueryExecutionResult(logContext, LogHelper.ExecutionStatus.Error, e.Message, 0);
				throw;
			}

			DataOnDemandSettings settings = null;
			ConnectorInDbDataOnDemandColumnProducer onDemandProducer = producer as ConnectorInDbDataOnDemandColumnProducer;
			if(onDemandProducer != null)
			{
				settings = onDemandProducer.DataOnDemand.Settings;
				SqlExpression onDemandWhereClause = onDemandProducer.WhereExpression;
				SqlParameterCollection onDemandParameters = onDemandProducer.Parameters;
				// True when the on-demand producer has a where clause or at least one parameter.
				bool hasNonEmptyProducerWhereClauseAndParameters = onDemandWhereClause != null || onDemandParameters.Count > 0;
				if(onDemandWhereClause != null)
				{
					// The on-demand where expression is added to the converted query's WHERE
					// clause.
					sqlQuery = AddWhereClauseVisitor.Execute(sqlQuery, onDemandWhereClause);
				}
				else if (!hasNonEmptyProducerWhereClauseAndParameters && ArePromptDefinitionsDefinedByOnDemand(onDemandProducer, settings))
				{
					viewCreator = null;
					queryExecuter = null;
					return new ViewHandle(create(), cxxSession, methodRegistry);
				}
				if(onDemandParameters.Count > 0)
				{
					// Rebuilds the query with every clause kept and the on-demand parameters
					// attached.
					sqlQuery = SqlQueryFactory.CreateQuery(sqlQuery.SelectClause, sqlQuery.FromClause, sqlQuery.WhereClause, sqlQuery.GroupByClause, sqlQuery.HavingClause, sqlQuery.OrderByClause, onDemandParameters);
				}
			}

			DataAccessColumnProducer dataAccessProducer = producer as DataAccessColumnProducer;
			if(dataAccessProducer != null)
			{
				SqlExpression tableStaticFilter = dataAccessProducer.StaticFilter;
				if(tableStaticFilter != null)
				{
					// A data-access table's static filter is also added to the WHERE clause.
					sqlQuery = AddWhereClauseVisitor.Execute(sqlQuery, tableStaticFilter);
				}
			}

			// The on-demand settings, or null for other producers, go to prompt appending. The
			// assigned named parameters go to the virtual join view's default-value step.
			sqlQuery = dataConnection.AppendPromptParameters(sqlQuery, producer.TableSchema, producer.PromptCollectionId, settings);
			sqlQuery = virtualJoinView.AppendNamedParametersDefaultValues(sqlQuery, settings == null ? null : settings.AssignedNamedParameters);

			Dictionary<string, string> columnNameMapping = null;

			// Both flags below come from this adapter capability, so normalization always gets
			// aggregated equal to failOnAggregation.
			bool performsImplicitAggregation =
				dataConnection.ManagedDataConnectionLink.ManagedDataSource.DataSourceLink.DataAdapter.Capabilities.PerformsImplicitAggregation;

			bool aggregated = !performsImplicitAggregation;
			bool failOnAggregation = !performsImplicitAggregation;
			// Normalization also fills columnNameMapping, which the ViewCreator uses to find
			// result columns.
			sqlQuery = NormalizationTransformation.Apply(sqlQuery, aggregated, failOnAggregation, out columnNameMapping);
			// The row limit applies only to adapters without implicit aggregation and to tables
			// that are not continuously streaming. In every other case it is 0, which turns the
			// limit off.
			int rowLimit = !performsImplicitAggregation && !mainTable.IsContinuousStreaming
							? dataManager.Context.GetService<DataImportSettings>().ConnectorExternalRowLimit
							: 0;
			// TOP becomes rowLimit + 1 when absent or larger than the limit, so a single extra row
			// shows an overflow. Example: limit 1000 turns TOP 5000 into TOP 1001, while TOP 500
			// is kept.
			if(rowLimit > 0 && (!sqlQuery.SelectClause.TopClause.HasValue || sqlQuery.SelectClause.TopClause > rowLimit))
			{
				sqlQuery = SqlQueryFactory.CreateQuery(
					SqlQueryFactory.CreateSelectClause(sqlQuery.SelectClause.Columns, sqlQuery.SelectClause.Distinct, rowLimit + 1),
					sqlQuery.FromClause, sqlQuery.WhereClause, sqlQuery.GroupByClause, sqlQuery.HavingClause, sqlQuery.OrderByClause, sqlQuery.Parameters);
			}

			queryExecuter = new QueryExecuter(dataConnection, producer.TableSchema, sqlQuery);
			// The ViewCreator gets the same rowLimit, so it can tell an overflow row from a full
			// result.
			viewCreator = new ViewCreator(cxxSession, methodRegistry, createViewQuery, columnNameMapping, rowLimit);

			return null;
		}
	}
}
