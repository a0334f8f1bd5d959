/*
 * A data column whose values come from a named column of the owning table's column producer,
 * optionally rewritten by an ordered chain of conversion expressions. The runtime property
 * convertedColumn is computed on demand. Each conversion expression is parsed, qualified against a
 * fake table named "Table" and typechecked to find the type it outputs. The expressions that
 * survive are nested as SELECT subqueries inside a create-view expression, and the added-column
 * result of that view becomes the core column. When none survive, the core column is the
 * producer's own column. Triggers recompute it when the producer name, the conversion list, or the
 * table's producer or its columns change.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using log4net;
using Elteno.Dxp.Data.Access.QueryExecution;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.ConversionExpressions;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.Preprocessing;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Data.Transformations;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
namespace Elteno.Dxp.Data
{
	/// <summary>
	/// Persistence version 21 is the one that added ConversionExpressions, so older streams lack
	/// that entry and the deserializing constructor creates an empty list for them.
	/// </summary>
	[Serializable]
	[PersistenceVersion(21, 0)]
	[PersistenceCompatibilityFieldAdded(21, 0, "ConversionExpressions", typeof(ConversionExpression))]
	internal sealed class SourceColumnImpl : DataColumnImpl
	{
		#region PropertyNames

		/// <summary>
		/// Public names let triggers and property containers refer to the conversion list and the
		/// computed converted column.
		/// </summary>
		public abstract new class PropertyNames : DataColumnImpl.PropertyNames
		{
			protected PropertyNames()
			{
			}

			public static readonly PropertyName ConversionExpressions = 
				DocumentNode.PropertyNames.CreatePropertyName("ConversionExpressions");
			public static readonly PropertyName ConvertedColumn = 
				DocumentNode.PropertyNames.CreatePropertyName("ConvertedColumn");
		}

		/// <summary>
		/// Private names for the producer column name and the column type, used as keys in
		/// serialization.
		/// </summary>
		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			protected PrivatePropertyNames()
			{
			}

			public static readonly PropertyName ColumnProducerName =
				DocumentNode.PropertyNames.CreatePropertyName("ColumnProducerName");
			public static readonly PropertyName ColumnType = 
				DocumentNode.PropertyNames.CreatePropertyName("ColumnType");
		}

		#endregion

		private static readonly log4net.ILog Logger = LogManager.GetLogger(typeof(SourceColumnImpl));

		/// <summary>
		/// Name of the column inside the producer, looked up by GetBaseColumn; changed through
		/// SetColumnProducerName.
		/// </summary>
		private readonly UndoableProperty<string> columnProducerName;
		/// <summary>
		/// Optional fixed column type; when null, DataColumnType_ derives the type from the kind of
		/// producer.
		/// </summary>
		private readonly DataColumnType? columnType;
		/// <summary>
		/// Ordered chain in which each expression is applied to the output of the previous one.
		/// </summary>
		private readonly UndoableList<ConversionExpression> conversionExpressions;
		/// <summary>
		/// Not serialized; both constructors recreate it through InitRuntimeProperties so it is
		/// recomputed from its trigger.
		/// </summary>
		[NonSerialized]
		private readonly RuntimeProperty<ProducerResult> convertedColumn;

		/// <summary>
		/// Convenience constructor with no registry, no fixed column type and no assigned
		/// properties.
		/// </summary>
		internal SourceColumnImpl(string columnProducerName)
			: this(null, columnProducerName, null, new Dictionary<string, object>())
		{
		}

		internal SourceColumnImpl(DataPropertyRegistry propertyRegistry,
		                          string columnProducerName,
		                          DataColumnType? columnType,
		                          IEnumerable<KeyValuePair<string, object>> assignedProperties)
			: base(propertyRegistry, assignedProperties)
		{
			CreateProperty(PrivatePropertyNames.ColumnProducerName, out this.columnProducerName, columnProducerName);
			CreateProperty(PropertyNames.ConversionExpressions, out conversionExpressions);
			this.columnType = columnType;
			InitRuntimeProperties(out convertedColumn);
		}

		private SourceColumnImpl(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// The persisted version decides whether the stream carries ConversionExpressions.
			var version = GetPersistedVersion(info, context, typeof(SourceColumnImpl));

			DeserializeProperty(info, context, PrivatePropertyNames.ColumnProducerName, out columnProducerName);
			// Streams older than 21 have no conversion list, so an empty one is created instead of
			// read.
			if (version.IsLessThan(21, 0))
			{
				CreateProperty(PropertyNames.ConversionExpressions, out conversionExpressions);
			}
			else
			{
				DeserializeProperty(info, context, PropertyNames.ConversionExpressions, out conversionExpressions);
			}
			// The column type is stored as a plain read-only value, matching
			// SerializeReadOnlyProperty in GetObjectData.
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.ColumnType, out columnType);
			InitRuntimeProperties(out convertedColumn);
		}

		#region Standard column overrides

		public override TOutput Accept<TOutput>(IDataColumnImplVisitor<TOutput> visitor)
		{
			return visitor.Visit(this);
		}

		public override IList<ConversionExpression> ConversionExpressions
		{
			get { return conversionExpressions; }
		}

		internal override string ColumnProducerColumnName
		{
			get { return this.columnProducerName.Value; }
		}

		internal override DataColumnProducer Producer
		{
			// Resolved through the ancestor DataTable on each access rather than stored on the
			// column.
			get { return this.Context.GetAncestor<DataTable>().Producer; }
		}

		internal override bool IsSourceColumn
		{
			get { return true; }
		}
		#endregion

		internal override DataType OriginalDataType
		{
			// Reads the producer's column directly, so conversion expressions do not affect the
			// original type or formatter.
			get { return GetBaseColumn().Properties.DataType; }
		}

		internal override IDataFormatter OriginalFormatter
		{
			get { return GetBaseColumn().Properties.Formatter; }
		}

		[DoNotUseOutsideAssembly]
		internal override bool IsDerivedColumn
		{
			get { return false; }
		}

		#region Overridden (re-declared) DataColumn methods and properties

		public override DataHistoryBuilder GenerateDataHistory(bool includeChildProducers)
		{
			// History is delegated to the whole producer, passing includeChildProducers through.
			return this.Producer.GenerateDataHistory(includeChildProducers);
		}
		#endregion

		#region Trigger/Compute members for static properties and defaults

		/// <summary>
		/// Used by IsValidTrigger, so validity is re-evaluated when the current producer's Columns
		/// property changes.
		/// </summary>
		private static readonly ReferenceTriggerDeclarer<DataColumnProducer> IsValidReferenceTrigger =
			IsValidReferenceTrigger_;

		private static Trigger IsValidReferenceTrigger_(DataColumnProducer columnProducer)
		{
			return Trigger.CreatePropertyTrigger(columnProducer, DataColumnProducer.PropertyNames.Columns);
		}


		/// <summary>
		/// Compute function for the ColumnType override: a fixed type wins; otherwise a
		/// CalculationColumnProducer gives Result and any other producer gives Imported.
		/// </summary>
		private static DataColumnType DataColumnType_(DocumentNode node)
		{
			var thisNode = (SourceColumnImpl)node;
			if (thisNode.columnType != null)
			{
				return thisNode.columnType.Value;
			}
			return thisNode.Producer is CalculationColumnProducer ? DataColumnType.Result : DataColumnType.Imported;
		}

		private static readonly DataPropertyContainerOverrides PropertyOverrides = CreateOverridesStatic();

		private static DataPropertyContainerOverrides CreateOverridesStatic()
		{
			var propertyOverrides = GetDefaultPropertyOverridesStatic();

			// Registered with a trigger that never fires, so changes to other properties do not
			// recompute this value.
			propertyOverrides["ColumnType"] =
				new DataPropertyOverride<DataColumnType>(DataColumnType_, Trigger.StatelessNeverTrigger);

			return new DataPropertyContainerOverrides(GetValuePropertyOverridesStatic(), propertyOverrides, containerOverrides);
		}

		private static readonly StatelessDependencyDeclarer ConvertedColumnTrigger = ConvertedColumnTrigger_;

		/// <summary>
		/// Recomputes the converted column when this column's producer name or conversion list
		/// changes, or when the table's producer or that producer's columns change.
		/// </summary>
		private static Trigger ConvertedColumnTrigger_(DocumentNode node)
		{
			var dependency = Trigger.CreatePropertyTrigger(node.Context.GetAncestor<DataTable>(),
			                                               DataTable.PropertyNames.ColumnProducer,
			                                               DataTable.PropertyNames.ColumnProducerColumns);
			return Trigger.CreateCompositeTrigger(
					Trigger.CreatePropertyTrigger((SourceColumnImpl)node, PrivatePropertyNames.ColumnProducerName, PropertyNames.ConversionExpressions), 
					dependency);
		}

		private static readonly StatelessPropertyComputer<ProducerResult> ConvertedColumnCompute = ConvertedColumnCompute_;

		/// <remarks>
		/// Typecheck the conversion expressions and execute them to get the new data.
		/// </remarks>
		private static ProducerResult ConvertedColumnCompute_(DocumentNode node)
		{
			var thisColumn = (SourceColumnImpl)node;

			var table = node.Context.GetAncestor<DataTable>();
			var session = node.Context.GetService<CxxSession>();
			var globalMethodRegistry = node.Context.GetService<GlobalMethodRegistry>();
			var propertyRegistry = node.Context.GetService<IDataPropertyRegistry>();

			// dataType follows the type flowing through the chain, starting from the producer
			// column's type.
			var originalColumn = DataColumn.GetImplementationColumn(thisColumn.GetBaseColumn());
			var originalColumnProperties = originalColumn.Properties;
			var dataType = originalColumnProperties.DataType;

			var parsedExpressions = new List<ColumnExpressionParsed>();
			foreach (var conversionExpression in thisColumn.ConversionExpressions)
			{
				// The expression text is generated for the current input type, so each step sees
				// the output type of the previous valid step.
				string expression = conversionExpression.GetExpression(dataType);

				try
				{
					var parsedExpression = ColumnExpressionParsed.Create(expression, PreprocessorContext.Empty);
					// An expression that parses as invalid is skipped rather than reported.
					if (!parsedExpression.IsValid)
					{
						if (SourceColumnImpl.Logger.IsDebugEnabled)
						{
							SourceColumnImpl.Logger.DebugFormat("Ignoring invalid conversion expression '{0}'.", expression);
						}	
						continue;
					}

					// Names are qualified with "Table" so they resolve against the fake table
					// added below.
					parsedExpression = parsedExpression.QualifyNames("Table");

					var context = new QualifiedTypeCheckContext(globalMethodRegistry, propertyRegistry, session);
					// The fake table holds a single column "Value" of the current type, which the
					// expression is checked against.
					context.AddFakeTableWithDefaults("Table", "Value", dataType,
					                                 originalColumn.ColumnOrigin, table.Capabilites.MethodRegistry.TypeCheckMethodRegistry);
					// Example: if the first expression turns an integer into a string, the second
					// is generated and typechecked with a string input.
					dataType = parsedExpression.CreateTypecheckedExpression(context, "Table").ReturnType.DataType;

					parsedExpressions.Add(parsedExpression);

					// Column properties are carried forward so the final extra column reflects
					// every applied conversion.
					originalColumnProperties = conversionExpression.ModifyInitialColumnProperties(originalColumnProperties);
				}
				catch (ExpressionException)
				{
					if (SourceColumnImpl.Logger.IsDebugEnabled)
					{
						SourceColumnImpl.Logger.DebugFormat("Ignoring invalid conversion expression '{0}'.", expression);
					}	
				}
			}

			// Null means no conversion applies; GetCoreColumn then falls back to the base column.
			if (parsedExpressions.Count == 0)
			{
				return null;
			}

			// Each expression selects "Value" from the previous statement used as a subquery named
			// "Table". With three expressions: SELECT e3 AS Value FROM (SELECT e2 AS Value FROM
			// (SELECT e1 AS Value FROM Table)).
			var statement1 = ParsedSelectStatement.SelectNotAggregated(parsedExpressions[0].WithAlias("Value").SyntaxTree).From("Table");
			for (int i = 1; i < parsedExpressions.Count; i++)
			{
				statement1 = ParsedSelectStatement.SelectNotAggregated(parsedExpressions[i].WithAlias("Value").SyntaxTree)
				                                  .From(statement1.AsSubQuery("Table"));
			}

			var createViewExpression = new CreateViewExpressionParsed(new ParsedCreateViewExpression("Table", statement1), UsedPreprocessorVariables.None);

			try
			{
				var context2 = new QualifiedTypeCheckContext(globalMethodRegistry, propertyRegistry, session);
				// The whole view is typechecked again against an empty fake table that carries
				// only "Value", using the accumulated properties.
				context2.AddEmptyFakeTable("Table", table.Capabilites.MethodRegistry.TypeCheckMethodRegistry);
				context2.AddAdditionalColumn("Table", "Value",
				                             originalColumnProperties, originalColumn.ColumnOrigin);
				var typecheckedResult = createViewExpression.CreateTypecheckedExpression(context2, "Table");

				var metadataBuilder = new MetadataBuilder(propertyRegistry);
				// Metadata ties "Value" to the original column's id within the table's low-level
				// id.
				metadataBuilder.AddEmpty("Table", table.LowLevelId).AddExtraColumn("Value", originalColumnProperties, originalColumn.Id);

				var result = CxxCreateViewResult.Create(typecheckedResult, metadataBuilder.Build(), session, false);

				// The view result is turned into an added-column result, and CreateAndRemoveView
				// removes the view again.
				return CxxAddedColumnsResult.CreateAndRemoveView(table, result, new ResultProperties(), session,
				                                                 globalMethodRegistry);
			}
			catch (ExpressionException)
			{
				// Unlike a failure in a single expression, a failure of the combined view is
				// logged as an internal error and rethrown.
				var pretty = createViewExpression.PrettyPrint();

				Logger.ErrorFormat("Internal error typechecking '{0}'", pretty);
				throw;
			}
		}
		#endregion

		#region Overloadable non-property getters

		/// <summary>
		/// Get a preview of the result as a DataRowReader holding the original
		/// column next to the current column.
		/// </summary>
		/// <param name="maxRows">Maximum number of rows to return.</param>
		/// <returns>A <see cref="DataRowReader"/> </returns>
		internal override DataRowReader GetPreviewReader(int maxRows) 
		{
			// The preview shows the base column and the core column side by side under localized
			// names, capped at maxRows rows.
			var table = this.Context.GetAncestor<DataTable>();
			var session = this.Context.GetService<CxxSession>();
			var globalMethodRegistry = this.Context.GetService<GlobalMethodRegistry>();
			var propertyRegistry = this.Context.GetService<IDataPropertyRegistry>();

			var originalColumn = DataColumn.GetImplementationColumn(this.GetBaseColumn()).WithNewName(Resources.SourceColumn_Preview_Original);
			var newColumn = DataColumn.GetImplementationColumn(this.GetCoreColumn()).WithNewName(Resources.SourceColumn_Preview_Current);

			return new FirstNRowsReader(new DataColumnDataRowReader(new CxxDataColumn[] { originalColumn, newColumn },
			                                                        globalMethodRegistry, propertyRegistry, session,
			                                                        table.LowLevelId, false),
			                            maxRows, true);
		}
		#endregion

		#region Getters

		protected override CachedHierarchyColumn CloneAndUpdateProperties(CachedHierarchyColumn coreColumn)
		{
			// Source columns never represent hierarchies, so this path always throws.
			throw ExceptionHelper
				.InvalidOperation("Source columns are not hierarchies");
		}

		/// <returns>
		///	  Converted column if there is one,
		///	  the original otherwise.
		/// </returns>
		protected override IDataColumn GetCoreColumn()
		{
			var convProd = this.convertedColumn.Value;
			if(convProd != null)
			{
				// The converted column is the first column of the producer result.
				return new CachedDataColumn(convProd.Columns[0]);
			}

			return GetBaseColumn();
		}

		protected override Trigger GetCoreColumnTrigger()
		{
			// This trigger also includes ConvertedColumn, so the core column refreshes after the
			// runtime property recomputes.
			var otherProducerTrigger = Trigger.CreatePropertyTrigger(this.Context.GetAncestor<DataTable>(),
			                                                         DataTable.PropertyNames.ColumnProducer,
			                                                         DataTable.PropertyNames.ColumnProducerColumns);
			return Trigger.CreateCompositeTrigger(
					Trigger.CreatePropertyTrigger(this, PrivatePropertyNames.ColumnProducerName, PropertyNames.ConvertedColumn, PropertyNames.ConversionExpressions), 
					otherProducerTrigger);
		}

		protected override DataColumnType? GetColumnType()
		{
			return columnType;
		}

		protected override DataPropertyContainerOverrides GetOverrides()
		{
			return PropertyOverrides;
		}
		#endregion

		#region Serialization

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			SerializeProperty(info, context, columnProducerName);
			SerializeProperty(info, context, conversionExpressions);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.ColumnType, columnType);
		}
		#endregion

		#region Non-public members
		internal override Trigger IsValidTrigger()
		{
			// The mutable trigger follows replacement of the table's producer and then watches the
			// new producer's Columns through IsValidReferenceTrigger.
			return Trigger.CreateMutablePropertyTrigger(Context.GetAncestor<DataTable>(), DataTable.PropertyNames.ColumnProducer, IsValidReferenceTrigger);
		}

		internal void SetColumnProducerName(string newName)
		{
			columnProducerName.Value = newName;
		}

		internal override ValidationResult IsValidCompute()
		{
			// An invalid producer makes the column invalid; otherwise the implementation column's
			// own validity decides, and a missing column counts as invalid.
			var producerResult = Producer.IsValid;
			if(!producerResult.IsValid)
			{
				return producerResult;
			}
			var column = ImplementationColumn;

			return column != null
				   ? ValidationResult.Create(column.Properties.IsValid)
				   : ValidationResult.Invalid;
		}
		#endregion

		private IDataColumn GetBaseColumn()
		{
			IDataColumn column;
			// Throws when the producer has no column with the stored name.
			if (!Producer.TryGetColumn(ColumnProducerColumnName, out column))
			{
				throw ExceptionHelper.InvalidOperation("Failed to get column from producer.");
			}
			return column;
		}

		/// <summary>
		/// Takes an out parameter so constructors can assign the readonly field.
		/// </summary>
		private void InitRuntimeProperties(out RuntimeProperty<ProducerResult> convertedColumn)
		{
			CreateRuntimeProperty(PropertyNames.ConvertedColumn, out convertedColumn,
			                      ConvertedColumnTrigger, ConvertedColumnCompute);
		}
	}
}
