using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.AsyncImport;
using Elteno.Dxp.Data.ConversionExpressions;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.DataOperations;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.OnDemand;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Data.Producers.Visitors;
using Elteno.Dxp.Data.Transformations;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data
{
	/// <summary>
	/// A data manipulation view for source data columns. Use this class to analyze and manipulate preparation operations for a data table.
	/// </summary>
	/// <remarks>
	/// <para>
	/// The returned operations are represented as a tree, rooted at the <see cref="LastOperation"/> property. That operation can have any number of input operations, each of which can have any number of inputs.
	/// </para>
	/// <para>
	/// As an example, suppose that an original data table was created from SQLite table "Products" by joining some columns from SQLite table "Deliveries", by filtering out some rows, by removing a column, and finally by applying two data function preparation steps to the result. The source view for that data column would then have the following tree structure:
	/// </para>
	/// <para>
	/// The root operation has type <see cref="DataFunctionOperation"/> and corresponds to the last preparation step.
	/// </para>
	/// <para>
	/// The root operation has one input operation with type <see cref="DataFunctionOperation"/> that corresponds to the second last preparation step.
	/// </para>
	/// <para>
	/// The root operation has one input operation with type <see cref="DataTransformationsOperation"/> that corresponds to the row filtering.
	/// </para>
	/// <para>
	/// The data transformations operation has one input operation with type <see cref="JoinOperation"/> that corresponds to the combination of the two SQLite tables "Products" and "Deliveries".
	/// </para>
	/// <para>
	/// The join operation has two input operations, one with type <see cref="InputOperation"/> that represents the first table ("Products"), and one input operation with type <see cref="RestructureOperation"/> that corresponds to the second table ("Deliveries") after some column filtering.
	/// </para>
	/// <para>
	/// If the SourceView instance is subsequently modified (such as by calling RemoveOperation(DataOperation), AddColumnsAfter(DataOperation, DataSource, AddColumnsSettings) or AddRowsAfter(DataOperation, DataSource, AddRowsSettings)) it will no longer be valid and the SourceView instance must be re-generated. In some cases an <see cref="InvalidOperationException"/> may be thrown when accessing <see cref="LastOperation"/>, in other cases an inconsistent result will be delivered.
	/// </para>
	/// </remarks>
	[ApiVersion("7.10.0")]
	public sealed class SourceView
	{
		/// <summary>
		/// The table whose producer chain this view mirrors. Every mutating method changes this
		/// table and then builds a fresh view from it.
		/// </summary>
		private readonly DataTable dataTable;

		/// <summary>
		/// A snapshot taken at construction. It is never rebuilt, so after the table changes it no
		/// longer matches the table.
		/// </summary>
		private readonly DataOperation lastOperation;

		private readonly IReadOnlyList<DataOperationSupportingTransformations> operationsSupportingTransformations;

		private readonly InternalMethods internals;

		/// <summary>
		/// Set only by MarkInstanceAsInvalid after this instance has changed the table. Most public
		/// members check it, so a stale view throws instead of returning outdated operations.
		/// </summary>
		private bool knownToBeInvalid;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="dataTable">Data table.</param>
		[DoNotUseOutsideAssembly]
		internal SourceView(DataTable dataTable)
		{
			this.dataTable = dataTable;

			// Converts the producer chain into the DataOperation tree once. Identity checks such
			// as Contains later compare against these exact objects, so operations from another
			// SourceView instance are not found here.
			lastOperation = this.dataTable.Producer.Accept(new DataOperationCreator());
			// Computed from the same snapshot, in the post-order of GetAllOperations: inputs come
			// before the operations that consume them.
			operationsSupportingTransformations = GetAllOperations(LastOperation).OfType<IHasTransformations>().Select(op => new DataOperationSupportingTransformations(op)).ToList().AsReadOnly();
			internals = new InternalMethods(this);
		}

		#region Public stuff

		/// <summary>
		/// The last operation on the source data columns. Corresponds to the most recently added operation.
		/// </summary>
		[ApiVersion("7.10.0")]
		public DataOperation LastOperation
		{
			get
			{
				ThrowIfKnownToBeInvalid();
				return lastOperation;
			}
		}

		/// <summary>
		/// The source columns that corresponds to columns that have been added as data table columns.
		/// </summary>
		[ApiVersion("7.10.0")]
		public IReadOnlyList<DataColumn> AdditionalDataColumns
		{
			get
			{
				ThrowIfKnownToBeInvalid();
				// Keeps only the table columns whose source is not a source column. The list is
				// rebuilt on every call.
				return dataTable.Columns.Where(c => !c.Source.IsSourceColumn).ToList().AsReadOnly();
			}
		}

		#endregion

		#region Internal helpers

		/// <summary>
		/// Internal helpers.
		/// </summary>
		internal InternalMethods Internals
		{
			get
			{
				ThrowIfKnownToBeInvalid();
				return internals;
			}
		}

		#endregion

		#region Public methods 7.10

		/// <summary>
		/// Returns all operations of the specified type.
		/// </summary>
		/// <typeparam name="T">Operation type.</typeparam>
		/// <returns>All operations.</returns>
		[ApiVersion("7.10.0")]
		public IReadOnlyList<T> GetAllOperations<T>() where T : DataOperation
		{
			ThrowIfKnownToBeInvalid();
			// Filters the post-order list by type, so the root is last if it matches T. A node
			// reachable through two paths appears once per path.
			return GetAllOperations(LastOperation).OfType<T>().ToList().AsReadOnly();
		}

		/// <summary>
		/// Returns all operations that support transformations.
		/// </summary>
		/// <returns>All operations.</returns>
		[ApiVersion("7.10.0")]
		public IReadOnlyList<DataOperationSupportingTransformations> OperationsSupportingTransformations
		{
			get
			{
				ThrowIfKnownToBeInvalid();
				return operationsSupportingTransformations;
			}
		}

		#endregion

		#region Public methods 7.12

		/// <summary>
		/// Returns a value indicating if the operation given may be removed.
		/// </summary>
		/// <param name="operation">Operation to remove.</param>
		/// <returns>Value indicating if the operation given may be removed.</returns>
		[ApiVersion("7.12.0")]
		public bool CanRemoveOperation(DataOperation operation)
		{
			ThrowIfKnownToBeInvalid();
			// A null or empty reason means removal is allowed. Any other text is the message
			// RemoveOperation would throw.
			return string.IsNullOrEmpty(Internals.RemoveOperationNotAllowedReason(operation));
		}

		/// <summary>
		/// Removes an operation. If the operation have inputs, this means that all these inputs are removed as well.
		/// The given operation and its inputs needs to be a sub graph of the documents data source operations gotten from
		/// a call to the SourceView property on the document. This needs to be done for each modification. Removing
		/// an operation that has input operations will remove all those input operations.
		/// </summary>
		/// <param name="operation">Operation to remove.</param>
		[ApiVersion("7.12.0")]
		public SourceView RemoveOperation(DataOperation operation)
		{
			ThrowIfKnownToBeInvalid();
			// The same check as CanRemoveOperation, so both always agree on what is allowed.
			string notAllowedReason = Internals.RemoveOperationNotAllowedReason(operation);

			if (!string.IsNullOrEmpty(notAllowedReason))
			{
				throw new InvalidOperationException(notAllowedReason);
			}

			// Removes the producer and, through the visitor, the inputs beneath it. This changes
			// the table, so this instance is marked invalid before the new view is built.
			operation.Producer.Accept(new StructuralOverviewRemoveProducerVisitor());
			MarkInstanceAsInvalid();
			// A new view is built from the changed table. Callers must continue with the returned
			// instance.
			return dataTable.GenerateSourceView();
		}

		#endregion

		#region Public methods 7.14

		/// <summary>
		/// Returns a value indicating if adding rows is possible after the given operation.
		/// </summary>
		/// <param name="operation">Operation before added operation.</param>
		/// <returns>Value indicating if adding rows is possible after the given operation.</returns>
		[ApiVersion("7.14.0")]
		public bool CanAddRowsAfter(DataOperation operation)
		{
			ThrowIfKnownToBeInvalid();
			// Rows and columns share one rule, so CanAddRowsAfter and CanAddColumnsAfter always
			// give the same answer.
			return string.IsNullOrEmpty(Internals.InsertRowsColumnsOperationNotAllowedReason(operation));
		}

		/// <summary>
		/// Places a new rows operation after the given operation using the data source and settings given.
		/// </summary>
		/// <param name="operation">Operation before added rows.</param>
		/// <param name="dataSource">Data source to be used for added rows.</param>
		/// <param name="settings">Settings for added rows.</param>
		/// <returns>Source view regenerated to reflect the change in the given table.</returns>
		[ApiVersion("7.14.0")]
		public SourceView AddRowsAfter(DataOperation operation, DataSource dataSource, AddRowsSettings settings)
		{
			ThrowIfKnownToBeInvalid();
			// Checked before SourceColumnProducerFactory.Create runs, so a rejected operation
			// creates no producer for the data source.
			Internals.ThrowIfNotAllowedToInsertRowsOrColumns(operation);
			// Inserts after the producer of the given operation, not at the table's top.
			dataTable.AddRows(operation.Producer, SourceColumnProducerFactory.Create(dataSource), settings);
			MarkInstanceAsInvalid();
			return dataTable.GenerateSourceView();
		}

		/// <summary>
		/// Returns a value indicating if adding columns is possible after the given operation.
		/// </summary>
		/// <param name="operation">Operation before added operation.</param>
		/// <returns>Value indicating if adding columns is possible after the given operation.</returns>
		[ApiVersion("7.14.0")]
		public bool CanAddColumnsAfter(DataOperation operation)
		{
			ThrowIfKnownToBeInvalid();
			return string.IsNullOrEmpty(Internals.InsertRowsColumnsOperationNotAllowedReason(operation));
		}

		/// <summary>
		/// Places a new columns operation after the given operation using the data source and settings given.
		/// </summary>
		/// <param name="operation">Operation before added columns.</param>
		/// <param name="dataSource">Data source to be used for added columns.</param>
		/// <param name="settings">Settings for added columns.</param>
		/// <returns>Source view regenerated to reflect the change in the given table.</returns>
		[ApiVersion("7.14.0")]
		public SourceView AddColumnsAfter(DataOperation operation, DataSource dataSource, AddColumnsSettings settings)
		{
			ThrowIfKnownToBeInvalid();
			Internals.ThrowIfNotAllowedToInsertRowsOrColumns(operation);
			// Works the same way as AddRowsAfter, but joins columns instead of appending rows.
			dataTable.AddColumns(operation.Producer, SourceColumnProducerFactory.Create(dataSource), settings);
			MarkInstanceAsInvalid();
			return dataTable.GenerateSourceView();
		}

		/// <summary>
		/// Returns a value indicating if adding transformations is possible after the given operation.
		/// </summary>
		/// <param name="operation">Operation before added transformations.</param>
		/// <returns>Value indicating if adding transformations is possible after the given operation.</returns>
		[ApiVersion("7.14.0")]
		public bool CanAddTransformationsAfter(DataOperation operation)
		{
			// There is no direct validity check here, but reading Internals throws on a stale
			// instance anyway.
			return string.IsNullOrEmpty(Internals.InsertTransformationsOperationNotAllowedReason(operation));
		}

		/// <summary>
		/// Places a new transformations operation after the given operation using the transformations given.
		/// </summary>
		/// <param name="operation">Operation before added transformations.</param>
		/// <param name="transformations">Transformations to be added.</param>
		/// <returns>Source view regenerated to reflect the change in the given table.</returns>
		[ApiVersion("7.14.0")]
		public SourceView AddTransformationsAfter(DataOperation operation, IEnumerable<DataTransformation> transformations)
		{
			ThrowIfKnownToBeInvalid();
			Internals.ThrowIfNotAllowedToInsertTransformations(operation);
			// The sequence is read once, so a lazy enumerable is evaluated a single time, after
			// the permission check.
			List<DataTransformation> transformationList = transformations.ToList();

			// An empty list is rejected so that the table never holds an empty transformations
			// step.
			if (transformationList.Count == 0)
			{
				throw new InvalidOperationException("DataTransformationsOperation can not have an empty list of transformations.");
			}

			DataColumnProducer producerThatShouldHaveTheTransformations = operation.Producer;
			// The new flow reads from the chosen producer and carries the table name. The table
			// then places the flow after that producer.
			dataTable.AddTransformations(producerThatShouldHaveTheTransformations, new DataFlow(new DataColumnProducerDataSource(producerThatShouldHaveTheTransformations), transformationList, dataTable.Name));
			MarkInstanceAsInvalid();
			return dataTable.GenerateSourceView();
		}

		/// <summary>
		/// Places a new transformations operation after the given operation using the transformation given.
		/// </summary>
		/// <param name="operation">Operation before added transformation.</param>
		/// <param name="transformation">One transformation to be added.</param>
		/// <returns>Source view regenerated to reflect the change in the given table.</returns>
		[ApiVersion("7.14.0")]
		public SourceView AddTransformationAfter(DataOperation operation, DataTransformation transformation)
		{
			// A one-element array, so this never reaches the empty-list error.
			return AddTransformationsAfter(operation, new[] { transformation });
		}

		/// <summary>
		/// Post-order recursion: every input subtree comes before its consumer, so the given
		/// operation is last. Shared inputs are not removed, so a node can appear more than once.
		/// </summary>
		private static List<DataOperation> GetAllOperations(DataOperation operation)
		{
			List<DataOperation> ret = new List<DataOperation>();

			foreach (DataOperation op in operation.Inputs)
			{
				ret.AddRange(GetAllOperations(op));
			}

			ret.Add(operation);
			return ret;
		}

		private void MarkInstanceAsInvalid()
		{
			knownToBeInvalid = true;
		}

		private void ThrowIfKnownToBeInvalid()
		{
			if (knownToBeInvalid)
			{
				throw new InvalidOperationException("This SourceView instance is no longer valid.");
			}
		}

		#endregion

		/// <summary>
		/// Assembly-internal operations on the same snapshot. Most of them change the table and
		/// return a regenerated view.
		/// </summary>
		internal class InternalMethods
		{
			private readonly SourceView sourceView;

			internal InternalMethods(SourceView sourceView)
			{
				this.sourceView = sourceView;
			}

			internal IEnumerable<DataColumn> ModifiedDataColumns
			{
				get
				{
					// A column counts as modified if it has at least one conversion expression.
					return sourceView.dataTable.Columns.Where(c => c.ConversionExpressions.Any());
				}
			}

			internal IEnumerable<DataColumn> HiddenColumns
			{
				get
				{
					return sourceView.dataTable.Columns.Where(c => c.ExplicitlyHidden);
				}
			}

			internal DataOperation GetOperation(DataColumnProducer producer)
			{
				// Matches on DocumentNodeId rather than on the reference. First throws if no
				// operation in the view has that producer's id.
				return sourceView.GetAllOperations<DataOperation>().First(op => op.Producer.DocumentNodeId == producer.DocumentNodeId);
			}

			#region RemoveOperation

			[DoNotUseOutsideAssembly]
			internal string RemoveOperationNotAllowedReason(DataOperation operation)
			{
				// Membership is checked against this view's own snapshot, so operations from an
				// earlier view are rejected.
				if (!sourceView.GetAllOperations<DataOperation>().Contains(operation))
				{
					return "The operation to remove does not exist in the source view.";
				}

				if (DataOperation.IsTopEmbedded(operation.Producer))
				{
					return DataOperation.IsTopEmbeddedExceptionMessage;
				}

				// The visitor's text is the reason. Null or empty means removal is allowed.
				return operation.Producer.Accept(new SupportsRemovalInvestigator());
			}

			#endregion

			#region ReplaceSourceOperation

			internal bool CanReplaceSourceOperation(DataOperation operationToReplace)
			{
				return string.IsNullOrEmpty(ReplaceSourceOperationNotAllowedReason(operationToReplace));
			}

			internal SourceView ReplaceSourceOperation(DataOperation operationToReplace, DataOnDemand dataOnDemand, DataTableRefreshMode refreshMode)
			{
				string notAllowedReason = ReplaceSourceOperationNotAllowedReason(operationToReplace);

				if (!string.IsNullOrEmpty(notAllowedReason))
				{
					throw new InvalidOperationException(notAllowedReason);
				}

				IList<DataTransformation> previousTransformations = null;

				// Transformations from the replaced source are passed to the new producer so they
				// survive the swap. Without any, null is passed.
				if (operationToReplace is IHasTransformations hasTransformations)
				{
					previousTransformations = hasTransformations.GetTransformations();
				}

				DataColumnProducer producer = dataOnDemand.CreateProducer(previousTransformations);
				sourceView.dataTable.ReplaceSourceProducer(operationToReplace.Producer, producer);
				// The refresh mode is applied after the producer is in the table. With Condition
				// mode this also executes.
				SetDataOnDemandRefreshMode(dataOnDemand, refreshMode);
				return sourceView.dataTable.GenerateSourceView();
			}

			internal SourceView ReplaceSourceOperation(DataOperation operationToReplace, DataFlowBuilder dataFlowToReplaceWith, bool suppressDataSourcePrompting = false)
			{
				string notAllowedReason = ReplaceSourceOperationNotAllowedReason(operationToReplace);

				if (!string.IsNullOrEmpty(notAllowedReason))
				{
					throw new InvalidOperationException(notAllowedReason);
				}

				// The builder must start with no transformations, so the ones copied below from
				// the replaced source are the only ones it holds.
				Robustness.Validate(dataFlowToReplaceWith.ClonedTransformations.Count == 0, "Should not have transformations on the data flow builder.");

				if (operationToReplace is IHasTransformations hasTransformations)
				{
					foreach (DataTransformation transformation in hasTransformations.GetTransformations())
					{
						dataFlowToReplaceWith.AddTransformation(transformation);
					}
				}

				sourceView.dataTable.ReplaceSourceProducer(operationToReplace.Producer, SourceColumnProducerFactory.Create(dataFlowToReplaceWith.Build()), suppressDataSourcePrompting);
				return sourceView.dataTable.GenerateSourceView();
			}

			internal SourceView ReplaceSourceOperation(DataOperation operationToReplace, DataFunction dataFunctionToReplaceWith, bool updateAutomatically)
			{
				string notAllowedReason = ReplaceSourceOperationNotAllowedReason(operationToReplace);

				if (!string.IsNullOrEmpty(notAllowedReason))
				{
					throw new InvalidOperationException(notAllowedReason);
				}

				var replaceDataOutputBuilder = new ReplaceDataOutputBuilder(sourceView.dataTable, operationToReplace.Producer);

				if (operationToReplace is IHasTransformations hasTransformations)
				{
					foreach (DataTransformation transformation in hasTransformations.GetTransformations())
					{
						replaceDataOutputBuilder.Transformations.Add(transformation);
					}
				}

				// Requires the function definition to have at least one output parameter. The
				// first one receives the replace-data output.
				dataFunctionToReplaceWith.Outputs.SetReplaceDataOutput(dataFunctionToReplaceWith.DataFunctionDefinition.OutputParameters[0], replaceDataOutputBuilder, DataFunctionActionLogContext.NoLog);
				// Runs synchronously, so the table has already changed when the view is
				// regenerated below.
				dataFunctionToReplaceWith.ImplementationFunction.ExecuteSynchronously(true);

				if (updateAutomatically)
				{
					// Applied after the execution above and without starting another one, so the
					// function does not run twice.
					dataFunctionToReplaceWith.SetUpdateBehaviorWithoutExecution(DataFunctionUpdateBehavior.Automatic);
				}

				return sourceView.dataTable.GenerateSourceView();
			}

			private string ReplaceSourceOperationNotAllowedReason(DataOperation operationToReplace)
			{
				if (!sourceView.GetAllOperations<DataOperation>().Contains(operationToReplace))
				{
					return "The operation to replace does not exist in the source view.";
				}

				if (sourceView.dataTable.IsExternal)
				{
					return "Not possible to replace operation in an external DataTable.";
				}

				// Only leaf operations, meaning those with no inputs, count as sources.
				if (operationToReplace.Inputs.Count > 0)
				{
					return "The operation to replace is not a source operation";
				}

				if (DataOperation.IsTopEmbedded(operationToReplace.Producer))
				{
					return DataOperation.IsTopEmbeddedExceptionMessage;
				}

				// A producer path that cannot be refreshed cannot be given a new source.
				if (!DataOperation.CanProducerPathBeRefreshed(operationToReplace.Producer))
				{
					return DataOperation.CanProducerPathBeRefreshedExceptionMessage;
				}

				return null;
			}

			#endregion

			#region AddRows and AddColumns

			[DoNotUseOutsideAssembly]
			internal string InsertRowsColumnsOperationNotAllowedReason(DataOperation operationBefore)
			{
				if (!sourceView.GetAllOperations<DataOperation>().Contains(operationBefore))
				{
					return "The operation to insert after does not exist in the source view.";
				}

				SupportsInsertAfterInvestigator invest = SupportsInsertAfterInvestigator.Investigate(operationBefore.Producer);

				// NotSupportedReason is only returned when insertion is rejected. Null means
				// insertion is allowed.
				if (!invest.SupportsInsertRowsOrColumns)
				{
					return invest.NotSupportedReason;
				}

				return null;
			}

			[DoNotUseOutsideAssembly]
			internal void ThrowIfNotAllowedToInsertRowsOrColumns(DataOperation operationBefore)
			{
				string errorMessage = InsertRowsColumnsOperationNotAllowedReason(operationBefore);

				if (!string.IsNullOrEmpty(errorMessage))
				{
					throw new InvalidOperationException(errorMessage);
				}
			}

			internal SourceView InsertAddRowsOperation(DataOperation operationBefore, DataOnDemand dataOnDemand, IList<DataTransformation> transformations, Action<DataColumnProducer> afterProducerCreation, DataTableRefreshMode refreshMode, AddRowsSettings settings)
			{
				sourceView.ThrowIfKnownToBeInvalid();
				ThrowIfNotAllowedToInsertRowsOrColumns(operationBefore);
				DataColumnProducer producer = dataOnDemand.CreateProducer(transformations);
				// The callback sees the producer before it is attached to the table.
				afterProducerCreation(producer);
				sourceView.dataTable.AddRows(operationBefore.Producer, producer, settings);
				// With Condition mode the data-on-demand executes immediately, after the rows have
				// been added.
				SetDataOnDemandRefreshMode(dataOnDemand, refreshMode);
				sourceView.MarkInstanceAsInvalid();

				return sourceView.dataTable.GenerateSourceView();
			}

			internal SourceView InsertAddRowsOperation(DataOperation operationBefore, DataFunction dataFunction, IList<DataTransformation> transformations, AddRowsSettings settings, bool updateAutomatically)
			{
				sourceView.ThrowIfKnownToBeInvalid();
				ThrowIfNotAllowedToInsertRowsOrColumns(operationBefore);

				// Inserting after the table's top producer is passed to the builder as null, not
				// as that producer.
				bool isDataTableTop = operationBefore.Producer == sourceView.dataTable.Producer;
				var rowsOutputBuilder = new RowsOutputBuilder(sourceView.dataTable, isDataTableTop ? null : operationBefore.Producer, settings);

				foreach (DataTransformation transformation in transformations)
				{
					rowsOutputBuilder.Transformations.Add(transformation);
				}

				dataFunction.Outputs.SetRowsOutput(dataFunction.DataFunctionDefinition.OutputParameters[0], rowsOutputBuilder, DataFunctionActionLogContext.NoLog);
				dataFunction.ImplementationFunction.ExecuteSynchronously(true);

				if (updateAutomatically)
				{
					dataFunction.SetUpdateBehaviorWithoutExecution(DataFunctionUpdateBehavior.Automatic);
				}

				// The view is invalidated only after the function has run. If execution throws,
				// this instance stays usable.
				sourceView.MarkInstanceAsInvalid();
				return sourceView.dataTable.GenerateSourceView();
			}

			internal SourceView InsertAddRowsOperation(DataOperation operationBefore, DataColumnProducer producer, AddRowsSettings settings)
			{
				sourceView.ThrowIfKnownToBeInvalid();
				ThrowIfNotAllowedToInsertRowsOrColumns(operationBefore);
				sourceView.dataTable.AddRows(operationBefore.Producer, producer, settings);
				sourceView.MarkInstanceAsInvalid();
				return sourceView.dataTable.GenerateSourceView();
			}

			internal SourceView InsertAddColumnsOperation(DataOperation operationBefore, DataOnDemand dataOnDemand, IList<DataTransformation> transformations, Action<DataColumnProducer> afterProducerCreation, DataTableRefreshMode refreshMode, AddColumnsSettings settings)
			{
				sourceView.ThrowIfKnownToBeInvalid();
				ThrowIfNotAllowedToInsertRowsOrColumns(operationBefore);
				DataColumnProducer producer = dataOnDemand.CreateProducer(transformations);
				afterProducerCreation(producer);
				sourceView.dataTable.AddColumns(operationBefore.Producer, producer, settings);
				SetDataOnDemandRefreshMode(dataOnDemand, refreshMode);
				sourceView.MarkInstanceAsInvalid();

				return sourceView.dataTable.GenerateSourceView();
			}

			internal SourceView InsertAddColumnsOperation(DataOperation operationBefore, DataFunction dataFunction, IList<DataTransformation> transformations, AddColumnsSettings settings, bool updateAutomatically)
			{
				sourceView.ThrowIfKnownToBeInvalid();
				ThrowIfNotAllowedToInsertRowsOrColumns(operationBefore);

				bool isDataTableTop = operationBefore.Producer == sourceView.dataTable.Producer;
				// The same top-producer rule as for rows, this time for a join output.
				var joinOutputBuilder = new JoinOutputBuilder(sourceView.dataTable, isDataTableTop ? null : operationBefore.Producer, settings);

				foreach (DataTransformation transformation in transformations)
				{
					joinOutputBuilder.Transformations.Add(transformation);
				}

				dataFunction.Outputs.SetJoinOutput(dataFunction.DataFunctionDefinition.OutputParameters[0], joinOutputBuilder, DataFunctionActionLogContext.NoLog);
				dataFunction.ImplementationFunction.ExecuteSynchronously(true);

				if (updateAutomatically)
				{
					dataFunction.SetUpdateBehaviorWithoutExecution(DataFunctionUpdateBehavior.Automatic);
				}

				sourceView.MarkInstanceAsInvalid();
				return sourceView.dataTable.GenerateSourceView();
			}

			internal SourceView InsertAddColumnsOperation(DataOperation operationBefore, DataColumnProducer producer, AddColumnsSettings settings)
			{
				sourceView.ThrowIfKnownToBeInvalid();
				ThrowIfNotAllowedToInsertRowsOrColumns(operationBefore);
				sourceView.dataTable.AddColumns(operationBefore.Producer, producer, settings);
				sourceView.MarkInstanceAsInvalid();
				return sourceView.dataTable.GenerateSourceView();
			}

			#endregion

			#region AddTransformation

			[DoNotUseOutsideAssembly]
			internal string InsertTransformationsOperationNotAllowedReason(DataOperation operationBefore)
			{
				if (!sourceView.GetAllOperations<DataOperation>().Contains(operationBefore))
				{
					return "The operation to insert after does not exist in the source view.";
				}

				SupportsInsertAfterInvestigator invest = SupportsInsertAfterInvestigator.Investigate(operationBefore.Producer);

				if (!invest.SupportsInsertTransformations)
				{
					return invest.NotSupportedReason;
				}

				return null;
			}

			[DoNotUseOutsideAssembly]
			internal void ThrowIfNotAllowedToInsertTransformations(DataOperation operationBefore)
			{
				string errorMessage = InsertTransformationsOperationNotAllowedReason(operationBefore);

				if (!string.IsNullOrEmpty(errorMessage))
				{
					throw new InvalidOperationException(errorMessage);
				}
			}

			internal SourceView InsertDataTransformationsOperation(DataOperation operationBefore, ProducerReadyResult result)
			{
				sourceView.ThrowIfKnownToBeInvalid();
				ThrowIfNotAllowedToInsertTransformations(operationBefore);

				// Gives the same rule as AddTransformationsAfter: an empty transformations step is
				// never inserted.
				if (!result.HasTransformations)
				{
					throw new InvalidOperationException("DataTransformationsOperation can not have an empty list of transformations.");
				}

				DataColumnProducer producerThatShouldHaveTheTransformations = operationBefore.Producer;
				sourceView.dataTable.AddTransformations(producerThatShouldHaveTheTransformations, result);
				sourceView.MarkInstanceAsInvalid();
				return sourceView.dataTable.GenerateSourceView();
			}

			#endregion

			private static void SetDataOnDemandRefreshMode(DataOnDemand dataOnDemand, DataTableRefreshMode refreshMode)
			{
				dataOnDemand.RefreshMode = refreshMode;

				// Only Automatic mode runs the data-on-demand at this point. Other modes leave
				// execution to their own triggers.
				if (dataOnDemand.RefreshMode == DataTableRefreshMode.Automatic)
				{
					dataOnDemand.Execute();
				}
			}
		}
	}
}
