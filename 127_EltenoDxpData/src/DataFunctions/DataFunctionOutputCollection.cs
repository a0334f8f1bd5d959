using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;

using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Transformations;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Utilities;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.DataFunctions
{
	/// <summary>
	/// A collection of <see cref="DataFunctionOutput"/> that defines the
	/// outputs that are made available from a <see cref="DataFunction"/>.
	/// </summary>
	[Serializable]
	[PersistenceVersion(6, 0)]
	[ApiVersion("3.1.0")]
	public sealed class DataFunctionOutputCollection : DocumentNode, IEnumerable<DataFunctionOutput>
	{
		/// <summary>
		/// The public wrapper collection and the impl collection it refers to are kept keyed by the
		/// same output parameter names; every change below updates both inside one transaction so
		/// undo restores them together.
		/// </summary>
		private readonly UndoableCrossReferenceProperty<DataFunctionOutputCollectionImpl> implCollection;
		/// <summary>
		/// Keyed by OutputParameter.Name, so two parameters with the same name share one entry and
		/// setting either replaces the other's output.
		/// </summary>
		private readonly UndoableDictionary<string, DataFunctionOutput> outputParameterNameToOutputMapping;

		[DoNotUseOutsideAssembly]
		internal DataFunctionOutputCollection(DataFunctionOutputCollectionImpl impl)
		{
			// The impl reference is created before the items dictionary because the loop below
			// reads ImplCollection to fill it.
			CreateProperty(PrivatePropertyNames.Impl, out this.implCollection, impl);

			CreateProperty(PropertyNames.Items, out this.outputParameterNameToOutputMapping);

			// add the dependent <see cref="DataFunctionOutput"/>-objects
			foreach (KeyValuePair<string, DataFunctionOutputImpl> nameMap in ImplCollection.GetKeyValuePairs())
			{
				// Each wrapper is built from its impl at construction time; later changes to the
				// impl collection made without going through this class are not mirrored here.
				outputParameterNameToOutputMapping.Add(nameMap.Key, nameMap.Value.CreateOutputMapping());
			}
		}

		#region Deserialization Constructor

		/// <summary>
		/// Items and Impl are read back under the same property names they were written with in
		/// GetObjectData; renaming either breaks loading saved documents.
		/// </summary>
		private DataFunctionOutputCollection(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			DeserializeProperty(info, context, PropertyNames.Items, out this.outputParameterNameToOutputMapping);
			DeserializeProperty(info, context, PrivatePropertyNames.Impl, out this.implCollection);
		}

		#endregion

		/// <summary>
		/// Counts the impl entries, not the wrappers, so it only matches the enumerated items while
		/// both dictionaries are kept in step.
		/// </summary>
		internal int Count => ImplCollection.Count;

		private DataFunctionOutputCollectionImpl ImplCollection => implCollection.Value;

		/// <summary>
		/// Determines whether the <see cref="DataFunctionOutput"/> for the given base <paramref name="outputParameter"/> exists in the collection.
		/// </summary>
		/// <param name="outputParameter">
		/// The <see cref="OutputParameter"/> whose <see cref="DataFunctionOutput"/> to locate in the collection.
		/// </param>
		/// <returns><c>true</c> if the item is found in the <see cref="DataFunctionOutputCollection"/>; otherwise, <c>false</c>.</returns>
		[ApiVersion("3.1.0")]
		public bool ContainsKey(OutputParameter outputParameter)
		{
			Robustness.ValidateArgumentNotNull("outputParameter", outputParameter);

			// Lookup is by name only, so any parameter object carrying the same name matches.
			return outputParameterNameToOutputMapping.ContainsKey(outputParameter.Name);
		}

		/// <summary>
		/// Gets the <see cref="DataFunctionOutput"/> associated with the given base <paramref name="outputParameter"/>.
		/// </summary>
		/// <param name="outputParameter">The <see cref="OutputParameter"/> whose <see cref="DataFunctionOutput"/> to get.</param>
		/// <param name="dataFunctionOutput">
		/// When this method returns, the value associated with the specified <paramref name="outputParameter"/>,
		/// if the <paramref name="outputParameter"/> is found; otherwise, null, is returned.
		/// </param>
		/// <returns>
		/// <c>true</c> if the collection contains a <see cref="DataFunctionOutput"/> for the given base <paramref name="outputParameter"/>; otherwise, <c>false</c>.
		/// </returns>
		[ApiVersion("3.1.0")]
		public bool TryGetValue(OutputParameter outputParameter, out DataFunctionOutput dataFunctionOutput)
		{
			Robustness.ValidateArgumentNotNull("outputParameter", outputParameter);

			return outputParameterNameToOutputMapping.TryGetValue(outputParameter.Name, out dataFunctionOutput);
		}

		/// <summary>
		/// Removes and returns the <see cref="DataFunctionOutput"/> associated with the given base <see cref="OutputParameter"/>.
		/// When this method returns, the collection contains no <see cref="DataFunctionOutput"/> for the
		/// given <paramref name="outputParameter"/>, regardless of whether it contained a <see cref="DataFunctionOutput"/>
		/// for the given <paramref name="outputParameter"/> when the method was called.
		/// </summary>
		/// <param name="outputParameter">The <see cref="OutputParameter"/> whose <see cref="DataFunctionOutput"/> to remove.</param>
		/// <returns>
		/// <c>true</c> if the collection contained a <see cref="DataFunctionOutput"/> for the given <paramref name="outputParameter"/>
		/// when the method was called; otherwise, <c>false</c>.
		/// </returns>
		[ApiVersion("3.1.0")]
		public bool Remove(OutputParameter outputParameter)
		{
			Robustness.ValidateArgumentNotNull("outputParameter", outputParameter);

			// Public entry points log through an API log context; internal callers pass their own
			// context to the overloads that take one.
			var logContext = DataFunctionActionLogContext.Api(
				Context.GetService<ServerLoggerManager>(),
				Context.GetService<ApplicationThread>());

			return Remove(outputParameter, logContext);
		}

		/// <summary>
		/// No null check here; callers of this overload must have validated outputParameter
		/// already.
		/// </summary>
		internal bool Remove(OutputParameter outputParameter, DataFunctionActionLogContext logContext)
		{
			bool success = false;

			// Both removals run in one transaction so an undo puts back the wrapper and its impl
			// together.
			InternalTransaction(() =>
			{
				// The result reflects only the wrapper dictionary; removing from the impl
				// collection is done even when no wrapper existed.
				success = outputParameterNameToOutputMapping.Remove(outputParameter.Name);

				ImplCollection.Remove(outputParameter);
			});

			// Log
			logContext.LogRemoveOutput(
								Context.GetAncestor<DataFunction>(),
								outputParameter.Name,
								success);
			return success;
		}

		#region SetRowsOutput

		/// <summary>
		/// Adds rows to a <see cref="DataTable"/> starting at the current rowcount and leaving all existing rows intact.
		/// Mappings are created by copying the columns' names and datatypes.
		/// </summary>
		/// <param name="outputParameter">The <see cref="OutputParameter"/> to which an output should be set.</param>
		/// <param name="table">The <see cref="DataTable"/> to be appended to the <see cref="DataTable"/> specified by <paramref name="outputParameter"/>.</param>
		/// <returns>A <see cref="RowsOutput"/></returns>
		[ApiVersion("3.1.0")]
		public RowsOutput SetRowsOutput(OutputParameter outputParameter, DataTable table)
		{
			Robustness.ValidateArgumentNotNull("outputParameter", outputParameter);
			Robustness.ValidateArgumentNotNull("table", table);

			// The builder built from a plain table copies its column names and data types into the
			// mappings, as the summary describes.
			return SetRowsOutput(outputParameter, new RowsOutputBuilder(table));
		}

		/// <summary>
		/// The <see cref="RowsOutputBuilder"/> allows you to control how the rows from a <see cref="DataTable"/> is added to a new or existing <see cref="DataTable"/>.
		/// </summary>
		/// <param name="outputParameter">The <see cref="OutputParameter"/> to which an output should be set.</param>
		/// <param name="addRowsOutputBuilder">A <see cref="RowsOutputBuilder"/>.</param>
		/// <returns>A <see cref="RowsOutput"/></returns>
		[ApiVersion("3.1.0")]
		public RowsOutput SetRowsOutput(OutputParameter outputParameter, RowsOutputBuilder addRowsOutputBuilder)
		{
			Robustness.ValidateArgumentNotNull("outputParameter", outputParameter);
			Robustness.ValidateArgumentNotNull("addRowsOutputBuilder", addRowsOutputBuilder);

			var logContext = DataFunctionActionLogContext.Api(
				Context.GetService<ServerLoggerManager>(),
				Context.GetService<ApplicationThread>());
			return SetRowsOutput(outputParameter, addRowsOutputBuilder, logContext);
		}

		internal RowsOutput SetRowsOutput(OutputParameter outputParameter, RowsOutputBuilder addRowsOutputBuilder, DataFunctionActionLogContext logContext)
		{
			return CreateMapping<RowsOutput>(outputParameter, addRowsOutputBuilder.Build(), logContext);
		}

		#endregion SetRowsOutput

		#region SetPropertyOutput

		/// <summary>
		/// Sets a <see cref="PropertyOutput"/> mapped to a <see cref="DataColumn"/> to a <see cref="DataFunction"/>'s <see cref="DataFunctionOutput"/> specified in <paramref name="outputParameter"/>.
		/// This <see cref="DataFunctionOutput"/> will provide an output property to the <see cref="DataFunction"/>'s function.
		/// </summary>
		/// <param name="outputParameter">The <see cref="OutputParameter"/> to which an output should be set.</param>
		/// <param name="propertyName">The name of the property.</param>
		/// <param name="dataColumn">The <see cref="DataColumn"/> to map the <see cref="PropertyOutput"/> to.</param>
		/// <returns><see cref="PropertyOutput"/> that <paramref name="outputParameter"/> is mapped to.</returns>
		[ApiVersion("3.1.0")]
		public PropertyOutput SetDataColumnPropertyOutput(OutputParameter outputParameter, string propertyName, DataColumn dataColumn)
		{
			// The name is checked before the other arguments, so with several bad arguments the
			// property name is reported first.
			Robustness.ValidateArgumentNotNullOrEmptyString("propertyName", propertyName);
			Robustness.ValidateArgumentNotNull("outputParameter", outputParameter);
			Robustness.ValidateArgumentNotNull("dataColumn", dataColumn);

			return SetPropertyOutput(outputParameter,
				PropertyOutputBuilder.CreateDataColumnPropertyOutput(propertyName, dataColumn));
		}

		/// <summary>
		/// Sets a <see cref="PropertyOutput"/> mapped to a <see cref="DataTable"/> to a <see cref="DataFunction"/>'s <see cref="DataFunctionOutput"/> specified in <paramref name="outputParameter"/>.
		/// This <see cref="DataFunctionOutput"/> will provide an output property to the <see cref="DataFunction"/>'s function.
		/// </summary>
		/// <param name="outputParameter">The <see cref="OutputParameter"/> to which an output should be set.</param>
		/// <param name="propertyName">The name of the property.</param>
		/// <param name="dataTable">The <see cref="DataTable"/> to map the <see cref="PropertyOutput"/> to.</param>
		/// <returns>A <see cref="PropertyOutput"/> that <paramref name="outputParameter"/> is mapped to.</returns>
		[ApiVersion("3.1.0")]
		public PropertyOutput SetDataTablePropertyOutput(OutputParameter outputParameter, string propertyName, DataTable dataTable)
		{
			Robustness.ValidateArgumentNotNullOrEmptyString("propertyName", propertyName);
			Robustness.ValidateArgumentNotNull("outputParameter", outputParameter);
			Robustness.ValidateArgumentNotNull("dataTable", dataTable);

			return SetPropertyOutput(outputParameter,
				PropertyOutputBuilder.CreateDataTablePropertyOutput(propertyName, dataTable));
		}

		/// <summary>
		/// Sets a <see cref="PropertyOutput"/> mapped to a document property to a <see cref="DataFunction"/>'s <see cref="DataFunctionOutput"/> specified in <paramref name="outputParameter"/>.
		/// This <see cref="DataFunctionOutput"/> will provide an output property to the <see cref="DataFunction"/>'s function.
		/// </summary>
		/// <param name="outputParameter">The <see cref="OutputParameter"/> to which an output should be set.</param>
		/// <param name="propertyName">The name of the document property.</param>
		/// <returns>A <see cref="PropertyOutput"/> that <paramref name="outputParameter"/> is mapped to.</returns>
		[ApiVersion("3.1.0")]
		public PropertyOutput SetDocumentPropertyOutput(OutputParameter outputParameter, string propertyName)
		{
			Robustness.ValidateArgumentNotNullOrEmptyString("propertyName", propertyName);
			Robustness.ValidateArgumentNotNull("outputParameter", outputParameter);

			return SetPropertyOutput(outputParameter,
				PropertyOutputBuilder.CreateDocumentPropertyOutput(propertyName, Context.GetService<DataManager>()));
		}

		/// <summary>
		/// Sets a <see cref="PropertyOutput"/> to <see cref="DataFunction"/>'s <see cref="DataFunctionOutput"/> specified in <paramref name="outputParameter"/>.
		/// This <see cref="DataFunctionOutput"/> will provide an output property to the <see cref="DataFunction"/>'s function.
		/// </summary>
		/// <param name="outputParameter">The <see cref="OutputParameter"/> to which an output should be set.</param>
		/// <param name="propertyOutputBuilder">The builder used to define the <see cref="PropertyOutput"/> that maps to the <see cref="DataFunction"/>'s property to be set.</param>
		/// <returns>A <see cref="PropertyOutput"/> that <paramref name="outputParameter"/> is mapped to.</returns>
		[ApiVersion("3.1.0")]
		public PropertyOutput SetPropertyOutput(OutputParameter outputParameter, PropertyOutputBuilder propertyOutputBuilder)
		{
			Robustness.ValidateArgumentNotNull("outputParameter", outputParameter);
			Robustness.ValidateArgumentNotNull("propertyOutputBuilder", propertyOutputBuilder);

			var logContext = DataFunctionActionLogContext.Api(
				Context.GetService<ServerLoggerManager>(),
				Context.GetService<ApplicationThread>());

			return SetPropertyOutput(outputParameter, propertyOutputBuilder, logContext);
		}

		internal PropertyOutput SetPropertyOutput(OutputParameter outputParameter, PropertyOutputBuilder propertyOutputBuilder, DataFunctionActionLogContext logContext)
		{
			return CreateMapping<PropertyOutput>(outputParameter, propertyOutputBuilder.Build(), logContext);
		}

		#endregion SetPropertyOutput

		#region SetJoinOutput

		/// <summary>
		/// Sets a <see cref="JoinOutput"/> created by matching names of old and new columns, mappings are created by copying the
		/// scalarparameters.
		/// </summary>
		/// <param name="outputParameter">The <see cref="OutputParameter"/> to which an output should be set.</param>
		/// <param name="dataTable">The <see cref="DataTable"/> to join with the <see cref="DataTable"/> specified by <paramref name="outputParameter"/>.</param>
		/// <param name="joinType">The <see cref="JoinType"/> that describes how <paramref name="dataTable"/> should be joined.</param>
		/// <returns>A <see cref="JoinOutput"/></returns>
		[ApiVersion("3.1.0")]
		public JoinOutput SetJoinOutput(OutputParameter outputParameter, DataTable dataTable, JoinType joinType)
		{
			Robustness.ValidateArgumentNotNull("outputParameter", outputParameter);
			Robustness.ValidateArgumentNotNull("dataTable", dataTable);
			// Rejects values outside the defined JoinType members, which a cast integer could
			// otherwise carry.
			Robustness.ValidateEnum("joinType", typeof (JoinType), joinType);

			return SetJoinOutput(outputParameter, new JoinOutputBuilder(dataTable, joinType));
		}

		/// <summary>
		/// Sets a <see cref="JoinOutput"/> created by a <see cref="JoinOutputBuilder"/>.
		/// </summary>
		/// <param name="outputParameter">The <see cref="OutputParameter"/> to which an output should be set.</param>
		/// <param name="joinColumnsOutputBuilder">The <see cref="JoinOutputBuilder"/> used to specify which <see cref="DataTable"/> columns to be used in the join along with additional configuration options for the join operation</param>
		/// <returns>A <see cref="JoinOutput"/></returns>
		[ApiVersion("3.1.0")]
		public JoinOutput SetJoinOutput(OutputParameter outputParameter, JoinOutputBuilder joinColumnsOutputBuilder)
		{
			Robustness.ValidateArgumentNotNull("outputParameter", outputParameter);
			Robustness.ValidateArgumentNotNull("joinColumnsOutputBuilder", joinColumnsOutputBuilder);

			var logContext = DataFunctionActionLogContext.Api(
				Context.GetService<ServerLoggerManager>(),
				Context.GetService<ApplicationThread>());

			return SetJoinOutput(outputParameter, joinColumnsOutputBuilder, logContext);
		}

		internal JoinOutput SetJoinOutput(OutputParameter outputParameter, JoinOutputBuilder joinColumnsOutputBuilder, DataFunctionActionLogContext logContext)
		{
			return CreateMapping<JoinOutput>(outputParameter, joinColumnsOutputBuilder.Build(), logContext);
		}

		#endregion SetJoinOutput

		#region SetColumnsOutput

		/// <summary>
		/// Adds columns to a <see cref="DataTable"/>, mappings are created by copying the columns' names
		/// and datatypes.
		/// </summary>
		/// <param name="outputParameter">The <see cref="OutputParameter"/> to which an output should be set.</param>
		/// <param name="dataTable">The <see cref="DataTable"/> to be added as new columns to the <see cref="DataTable"/> specified by <paramref name="outputParameter"/>.</param>
		/// <returns>A <see cref="ColumnsOutput"/></returns>
		[ApiVersion("3.1.0")]
		public ColumnsOutput SetColumnsOutput(OutputParameter outputParameter, DataTable dataTable)
		{
			Robustness.ValidateArgumentNotNull("outputParameter", outputParameter);
			Robustness.ValidateArgumentNotNull("dataTable", dataTable);

			return SetColumnsOutput(outputParameter, new ColumnsOutputBuilder(dataTable));
		}

		/// <summary>
		/// The <see cref="ColumnsOutputBuilder"/> allows you to control how the columns from a <see cref="DataTable"/> is added to a new or existing <see cref="DataTable"/>.
		/// </summary>
		/// <param name="outputParameter">The <see cref="OutputParameter"/> to which an output should be set.</param>
		/// <param name="addColumnsOutputBuilder">A <see cref="ColumnsOutputBuilder"/>.</param>
		/// <returns>A <see cref="ColumnsOutput"/></returns>
		[ApiVersion("3.1.0")]
		public ColumnsOutput SetColumnsOutput(OutputParameter outputParameter, ColumnsOutputBuilder addColumnsOutputBuilder)
		{
			Robustness.ValidateArgumentNotNull("outputParameter", outputParameter);
			Robustness.ValidateArgumentNotNull("addColumnsOutputBuilder", addColumnsOutputBuilder);

			var logContext = DataFunctionActionLogContext.Api(
				Context.GetService<ServerLoggerManager>(),
				Context.GetService<ApplicationThread>());

			return SetColumnsOutput(outputParameter, addColumnsOutputBuilder, logContext);
		}

		internal ColumnsOutput SetColumnsOutput(OutputParameter outputParameter, ColumnsOutputBuilder addColumnsOutputBuilder, DataFunctionActionLogContext logContext)
		{
			return CreateMapping<ColumnsOutput>(outputParameter, addColumnsOutputBuilder.Build(), logContext);
		}

		#endregion SetColumnsOutput

		#region SetTableOutput

		/// <summary>
		/// Sets a <see cref="TableOutput"/> to a function's <see cref="DataFunctionOutput"/> specified in <paramref name="outputParameter"/>.
		/// This <see cref="DataFunctionOutput"/> will return a <see cref="DataTable"/> from the Elteno function when the <see cref="DataFunction"/> has finished running.
		/// The suggested table name defines the name of the new table that will result from the operation.
		/// </summary>
		/// <param name="outputParameter">The <see cref="OutputParameter"/> to which an output should be set.</param>
		/// <param name="suggestedName">The suggested name of the new table.</param>
		/// <returns>A <see cref="TableOutput"/></returns>
		[ApiVersion("3.1.0")]
		public TableOutput SetTableOutput(OutputParameter outputParameter, string suggestedName)
		{
			// Arguments are not checked here; null outputParameter is caught by the overload
			// below, but suggestedName goes to the builder as given.
			return SetTableOutput(outputParameter, new TableOutputBuilder(suggestedName));
		}

		/// <summary>
		/// Sets a <see cref="TableOutput"/> to a function's <see cref="DataFunctionOutput"/> specified in <paramref name="outputParameter"/>.
		/// This <see cref="DataFunctionOutput"/> will return a <see cref="DataTable"/> from the Elteno function when the <see cref="DataFunction"/> has finished running.
		/// The <see cref="TableOutputBuilder"/> will define how the resulting <see cref="DataTable"/> will be built.
		/// </summary>
		/// <param name="outputParameter">The <see cref="OutputParameter"/> to which an output should be set.</param>
		/// <param name="newTableOutputBuilder">The builder used to define the <see cref="TableOutput"/>.</param>
		/// <returns>A <see cref="TableOutput"/></returns>
		[ApiVersion("3.1.0")]
		public TableOutput SetTableOutput(OutputParameter outputParameter, TableOutputBuilder newTableOutputBuilder)
		{
			Robustness.ValidateArgumentNotNull("outputParameter", outputParameter);
			Robustness.ValidateArgumentNotNull("newTableOutputBuilder", newTableOutputBuilder);

			var logContext = DataFunctionActionLogContext.Api(
				Context.GetService<ServerLoggerManager>(),
				Context.GetService<ApplicationThread>());

			return SetTableOutput(outputParameter, newTableOutputBuilder, logContext);
		}

		internal TableOutput SetTableOutput(OutputParameter outputParameter, TableOutputBuilder newTableOutputBuilder, DataFunctionActionLogContext logContext)
		{
			return CreateMapping<TableOutput>(outputParameter, newTableOutputBuilder.Build(), logContext);
		}

		#endregion SetTableOutput

		#region SetReplaceDataOutput

		/// <summary>
		/// Replaces a single <see cref="DataTable"/> to a <see cref="DataFunction"/>'s <see cref="DataFunctionOutput"/> with the <paramref name="dataTable"/> rows and columns.
		/// </summary>
		/// <param name="outputParameter">The <see cref="OutputParameter"/> to which an output should be set.</param>
		/// <param name="dataTable">The <see cref="DataTable"/> containing a new DataTable that will replace the one specified by <paramref name="outputParameter"/>.</param>
		/// <returns><see cref="ReplaceDataOutput"/> that <paramref name="outputParameter"/> is mapped to.</returns>
		[ApiVersion("3.1.0")]
		public ReplaceDataOutput SetReplaceDataOutput(OutputParameter outputParameter, DataTable dataTable)
		{
			Robustness.ValidateArgumentNotNull("outputParameter", outputParameter);
			Robustness.ValidateArgumentNotNull("dataTable", dataTable);

			return SetReplaceDataOutput(outputParameter, new ReplaceDataOutputBuilder(dataTable));
		}

		/// <summary>
		/// Sets a <see cref="ReplaceDataOutput"/> to a <see cref="DataFunction"/>'s function's <see cref="DataFunctionOutput"/> specified in <paramref name="outputParameter"/>.
		/// This <see cref="DataFunctionOutput"/> will return a <see cref="DataTable"/> from the Elteno function when the <see cref="DataFunction"/> has finished running.
		/// The <see cref="ReplaceDataOutputBuilder"/> defines how the resulting <see cref="DataTable"/> will be built.
		/// </summary>
		/// <param name="outputParameter">The <see cref="OutputParameter"/> to which an output should be set.</param>
		/// <param name="mappingBuilder">The builder used to define the <see cref="ReplaceDataOutput"/>.</param>
		/// <returns>A <see cref="ReplaceDataOutput"/></returns>
		[ApiVersion("3.1.0")]
		public ReplaceDataOutput SetReplaceDataOutput(OutputParameter outputParameter, ReplaceDataOutputBuilder mappingBuilder)
		{
			Robustness.ValidateArgumentNotNull("outputParameter", outputParameter);
			Robustness.ValidateArgumentNotNull("mappingBuilder", mappingBuilder);

			var logContext = DataFunctionActionLogContext.Api(Context.GetService<ServerLoggerManager>(), Context.GetService<ApplicationThread>());

			return SetReplaceDataOutput(outputParameter, mappingBuilder, logContext);
		}

		internal ReplaceDataOutput SetReplaceDataOutput(OutputParameter outputParameter, ReplaceDataOutputBuilder mappingBuilder, DataFunctionActionLogContext logContext)
		{
			return CreateMapping<ReplaceDataOutput>(outputParameter, mappingBuilder.Build(), logContext);
		}

		#endregion SetReplaceDataOutput

		/// <summary>
		/// Enumeration yields wrappers in the order the underlying dictionary returns its values.
		/// </summary>
		[ApiVersion("3.1.0")]
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

		[ApiVersion("3.1.0")]
		public IEnumerator<DataFunctionOutput> GetEnumerator() => outputParameterNameToOutputMapping.Values.GetEnumerator();

		/// <summary>
		/// Removes by name for callers that no longer hold the OutputParameter; behaves like the
		/// overload taking the parameter.
		/// </summary>
		internal bool Remove(string outputParameterName, DataFunctionActionLogContext logContext)
		{
			Robustness.ValidateArgumentNotNull("outputParameterName", outputParameterName);

			bool success = false;

			InternalTransaction(() =>
			{
				// Success reflects only the wrapper dictionary, as in the other Remove overload.
				success = outputParameterNameToOutputMapping.Remove(outputParameterName);
				ImplCollection.Remove(outputParameterName);
			});
			logContext.LogRemoveOutput(
								Context.GetAncestor<DataFunction>(),
								outputParameterName,
								success);
			return success;
		}

		#region Serialization

		/// <summary>
		/// Writes the same two properties the deserialization constructor reads; both must change
		/// together.
		/// </summary>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			SerializeProperty(info, context, outputParameterNameToOutputMapping);
			SerializeProperty(info, context, implCollection);
		}

		#endregion Serialization

		/// <summary>
		/// Defines the name of smart workflow properties that can be retrieved via <see cref="DataFunctionOutputCollection"/>.
		/// </summary>
		[ApiVersion("3.1.0")]
		public new abstract class PropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// Not used.
			/// </summary>
			[ApiVersion("3.1.0")]
			public static readonly PropertyName Items = CreatePropertyName("Items");

			/// <summary>
			/// Hidden constructor.
			/// </summary>
			protected PropertyNames()
			{
			}
		}

		/// <summary>
		/// Shared by all Set* methods: resolves transformation type ids, then replaces any existing
		/// output for the parameter's name with a new wrapper and impl.
		/// </summary>
		private T CreateMapping<T>(OutputParameter outputParameter, DataFunctionOutputImpl impl, DataFunctionActionLogContext logContext) where T : DataFunctionOutput
		{
			// When the registry service is missing, type ids are not resolved or checked at all.
			LicensedDataTransformationRegistry dataTransformationRegistry = Context.GetService<LicensedDataTransformationRegistry>();
			if (dataTransformationRegistry != null)
			{
				// Every transformation must end with a TypeId; one without a matching registered
				// factory stops the whole call before anything changes.
				foreach (DataTransformation dataTransformation in impl.Transformations)
				{
					if (dataTransformation.TypeId == null)
					{
						foreach (DataTransformationFactory factory in dataTransformationRegistry.DataTransformations)
						{
							// Only an exact runtime type match counts; a subclass of a registered
							// transformation type does not match its factory.
							if (factory.DataTransformationType == dataTransformation.GetType())
							{
								dataTransformation.TypeId = factory.TypeId;
								break;
							}
						}
					}

					if (dataTransformation.TypeId == null)
					{
						// Thrown before the transaction starts, so a failed lookup leaves both
						// dictionaries untouched, though ids already filled in on earlier
						// transformations stay set.
						throw new InvalidOperationException("Could not resolve TypeId for the added transformation");
					}
				}
			}

			T mapping = null;
			InternalTransaction(() =>
			{
				// The impl is stored first so the wrapper created next refers to an impl already
				// in the collection.
				ImplCollection[outputParameter] = impl;
				// The cast fails if the builder produced an impl whose wrapper is not of type T.
				mapping = (T)impl.CreateOutputMapping();
				// Indexer assignment replaces an earlier output with the same name instead of
				// throwing as Add would.
				outputParameterNameToOutputMapping[outputParameter.Name] = mapping;
			});
			logContext.LogSetOutput(Context.GetAncestor<DataFunction>(), outputParameter);
			return mapping;
		}

		/// <summary>
		/// Kept private so the Impl property name is not part of the public property names.
		/// </summary>
		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			public static readonly PropertyName Impl = CreatePropertyName("Impl");

			protected PrivatePropertyNames()
			{
			}
		}
	}
}
