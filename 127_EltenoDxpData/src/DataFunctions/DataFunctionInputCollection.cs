using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Utilities;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.DataFunctions
{
	/// <summary>
	/// Holds the implementation-side input expressions, keyed by parameter name; the public
	/// collection below keeps a second map with the same keys, which it updates together with this
	/// one.
	/// </summary>
	[Serializable]
	[PersistenceVersion(6, 0)]
	internal sealed class DataFunctionInputCollectionImpl : DocumentNode, IEnumerable<DataFunctionInputImpl>
	{
		public abstract class PropertyNames : DocumentNode.PropertyNames
		{
			protected PropertyNames()
			{
			}

			public static readonly PropertyName Inputs = DocumentNode.PropertyNames.CreatePropertyName("Inputs");

			[DoNotUseOutsideAssembly]
			internal static readonly PropertyName AnyInputChanged = DocumentNode.PropertyNames.CreatePropertyName("AnyInputChanged");
		}

		private readonly UndoableDictionary<string, DataFunctionInputImpl> argumentNameToInputMap;

		[DoNotUseOutsideAssembly]
		internal DataFunctionInputCollectionImpl()
		{
			CreateProperty(PropertyNames.Inputs, out argumentNameToInputMap);

			InitializeRuntimeProperties();
		}

		private DataFunctionInputCollectionImpl(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			DeserializeProperty(info, context, PropertyNames.Inputs, out argumentNameToInputMap);

			InitializeRuntimeProperties();
		}

		private static readonly StatelessDependencyDeclarer AnyInputChangedTrigger = AnyInputChangedTrigger_;

		/// <summary>
		/// Fires when the set of inputs changes, and when any input below this node reports a
		/// change in its values, including a change of input type. Adding or removing an input and
		/// editing one both raise AnyInputChanged.
		/// </summary>
		private static Trigger AnyInputChangedTrigger_(DocumentNode node)
		{
			// subtree = all input collections
			// property = only changes from adding a new input collection
			var parametersChanged = Trigger.CreatePropertyTrigger(node,
				PropertyNames.Inputs);

			// subtree = all inputs
			// property = only changes in which input's values have changed, including DataFunctionInputType
			var inputChanged = Trigger.CreateSubTreeTrigger(node,
				typeof(DataFunctionInputImpl),
				DataFunctionInputImpl.PropertyNames.AnyInputChanged);

			return Trigger.CreateCompositeTrigger(
				parametersChanged,
				inputChanged
			);
		}

		/// <summary>
		/// Called from both constructors, because the event relay is runtime state that is not
		/// serialized and must be recreated after loading.
		/// </summary>
		private void InitializeRuntimeProperties()
		{
			CreateEventRelay(PropertyNames.AnyInputChanged, AnyInputChangedTrigger);
		}

		public int Count
		{
			get { return argumentNameToInputMap.Count; }
		}

		/// <summary>
		/// The getter indexes the dictionary directly, so a missing name fails rather than
		/// returning null; use TryGetValue when the input may be absent.
		/// </summary>
		public DataFunctionInputImpl this[string inputArgument]
		{
			get
			{
				return argumentNameToInputMap[inputArgument];
			}
			set
			{
				argumentNameToInputMap[inputArgument] = value;
			}
		}

		/// <summary>
		/// Both overloads key by parameter name, so two parameter objects that share a name address
		/// the same entry.
		/// </summary>
		public DataFunctionInputImpl this[InputParameter inputArgument]
		{
			get
			{
				return this[inputArgument.Name];
			}
			set
			{
				this[inputArgument.Name] = value;
			}
		}

		public void Clear()
		{
			argumentNameToInputMap.Clear();
		}

		public bool Remove(string inputArgument)
		{
			return argumentNameToInputMap.Remove(inputArgument);
		}

		public bool Remove(InputParameter inputArgument)
		{
			return argumentNameToInputMap.Remove(inputArgument.Name);
		}

		public bool TryGetValue(string inputArgument, out DataFunctionInputImpl inputMapping)
		{
			return argumentNameToInputMap.TryGetValue(inputArgument, out inputMapping);
		}

		public bool TryGetValue(InputParameter inputArgument, out DataFunctionInputImpl inputMapping)
		{
			return argumentNameToInputMap.TryGetValue(inputArgument.Name, out inputMapping);
		}

		public IEnumerator<DataFunctionInputImpl> GetEnumerator()
		{
			return argumentNameToInputMap.Values.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// Yields lazily over the live map, so changing the collection while the sequence is being
		/// iterated goes through the map's own enumerator.
		/// </summary>
		internal IEnumerable<KeyValuePair<string, DataFunctionInputImpl>> GetAsKeyValuePairs()
		{
			foreach (var inputMap in argumentNameToInputMap)
			{
				yield return inputMap;
			}
		}

		/// <summary>
		/// Only the map is written; the event relay is rebuilt on load by
		/// InitializeRuntimeProperties.
		/// </summary>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			SerializeProperty(info, context, argumentNameToInputMap);
		}
	}

	/// <summary>
	/// A collection of inputs belonging to a <see cref="DataFunction"/>.
	/// </summary>
	[Serializable]
	[PersistenceVersion(52, 0)]
	[ApiVersion("3.1.0")]
	public sealed class DataFunctionInputCollection : DocumentNode, IEnumerable<DataFunctionInput>
	{
		/// <summary>
		/// Abstract class defining string constants available for <see cref="PropertyName"/>
		/// </summary>
		[ApiVersion("3.1.0")]
		public abstract class PropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// Constructor
			/// </summary>
			protected PropertyNames() { }

			/// <summary>
			/// Contains all input mappings for a data function.
			/// </summary>
			[ApiVersion("3.1.0")]
			public static readonly PropertyName Items = CreatePropertyName("Items");
		}

		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			protected PrivatePropertyNames() { }

			public static readonly PropertyName Impl = CreatePropertyName("Impl");
		}

		/// <summary>
		/// Both maps are keyed by parameter name. Every public change goes through a transaction
		/// that updates this map and the implementation map together.
		/// </summary>
		private readonly UndoableDictionary<string, DataFunctionInput> parameterNameToInputMap;
		private readonly UndoableCrossReferenceProperty<DataFunctionInputCollectionImpl> impl;

		[DoNotUseOutsideAssembly]
		internal DataFunctionInputCollection(DataFunctionInputCollectionImpl impl)
		{
			CreateProperty(PropertyNames.Items, out parameterNameToInputMap);

			// The implementation collection is held as a cross reference, not as a child, and it
			// is serialized alongside the public map.
			CreateProperty(PrivatePropertyNames.Impl, out this.impl, impl);
		}

		private DataFunctionInputCollection(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			DeserializeProperty(info, context, PropertyNames.Items, out parameterNameToInputMap);

			DeserializeProperty(info, context, PrivatePropertyNames.Impl, out impl);

			// Documents written before version 52.0 get a compatibility marker here, because the
			// parent data function and its definition are not reachable while deserializing; the
			// upgrade runs later from the configure callback.
			if (GetPersistedVersion(info, context, typeof(DataFunctionInputCollection)).IsLessThan(52, 0))
			{
				AddCompatibilityItem(context, "LoadingPre52.0", true);
			}
		}

		/// <summary>
		/// Runs once the document tree is complete, so the ancestor data function and the data
		/// manager can be resolved. Inputs whose key matches no current parameter name are skipped
		/// and left as loaded.
		/// </summary>
		private static void Pre52CompatibilityCallback(CompatibilityItemCollection items, DocumentNode thisNode)
		{
			var inputs = (DataFunctionInputCollection)thisNode;
			var parameters = inputs.Context.GetAncestor<DataFunction>().DataFunctionDefinition;

			// Ordinal comparison keeps matching case sensitive, the same as lookups elsewhere use
			// the exact parameter name. Add throws if the definition lists two parameters with the
			// same name.
			var parametersByName = new Dictionary<string, InputParameter>(StringComparer.Ordinal);
			var dataManager = thisNode.Context.GetService<DataManager>();
			foreach (var param in parameters.InputParameters)
			{
				parametersByName.Add(param.Name, param);
			}
			foreach (var inputKV in inputs.parameterNameToInputMap)
			{
				InputParameter param;
				if (parametersByName.TryGetValue(inputKV.Key, out param))
				{
					inputKV.Value.Pre52CompatibilityCallback(param, dataManager);
				}
			}
		}

		internal override void ResolveCompatibility(CompatibilityItemCollection compatibilityItems, CompatibilityCallbackCollection compatibilityCallbacks)
		{
			base.ResolveCompatibility(compatibilityItems, compatibilityCallbacks);
			// The callback is registered only when the constructor flagged this node, so current
			// documents pay no upgrade cost.
			if (compatibilityItems.Get(this, "LoadingPre52.0") != null)
			{
				compatibilityCallbacks.AddCompatibilityConfigureCallback(this, Pre52CompatibilityCallback, false);
			}
		}

		/// <summary>
		/// A parameter counts when its input has at least one selection or includes active
		/// filtering. The order follows the definition's parameter list, not the map, and
		/// parameters without an input are left out.
		/// </summary>
		internal IList<InputParameter> InputParametersWithSelections
		{
			get
			{
				DataFunctionDefinition thisDataFunction = Context.GetAncestor<DataFunction>().DataFunctionDefinition;
				List<InputParameter> parametersWithSelections = new List<InputParameter>();
				foreach (var param in thisDataFunction.InputParameters)
				{
					DataFunctionInput input = null;
					if (TryGetValue(param, out input))
					{
						if (input.Selections.Count > 0 || input.IncludeActiveFiltering)
						{
							parametersWithSelections.Add(param);
						}
					}
				}
				return parametersWithSelections;
			}
		}

		private DataFunctionInputCollectionImpl Impl
		{
			get
			{
				return impl.Value;
			}
		}

		/// <summary>
		/// Returns a boolean representing if an Input with a <paramref name="inputParameter"/> exists.
		/// </summary>
		/// <param name="inputParameter">The input parameter to be queried for mapping.</param>
		[ApiVersion("3.1.0")]
		public bool ContainsKey(InputParameter inputParameter)
		{
			return parameterNameToInputMap.ContainsKey(inputParameter.Name);
		}

		/// <summary>
		/// Returns an Input and represents if an Input with a <paramref name="inputParameter"/> exists.
		/// </summary>
		/// <param name="inputParameter">The input parameter to be queried for mapping.</param>
		/// <param name="dataFunctionInput"></param>
		[ApiVersion("3.1.0")]
		public bool TryGetValue(InputParameter inputParameter, out DataFunctionInput dataFunctionInput)
		{
			return parameterNameToInputMap.TryGetValue(inputParameter.Name, out dataFunctionInput);
		}

		/// <summary>
		/// Removes input associated with an aggregation <paramref name="inputParameter"/> exists within the collection.
		/// </summary>
		/// <param name="inputParameter">The input to remove from the collection.</param>
		[ApiVersion("3.1.0")]
		public bool Remove(InputParameter inputParameter)
		{
			// Public calls log against the API log context; internal callers pass their own
			// context.
			var serverLoggerManager = Context.GetService<ServerLoggerManager>();
			var applicationThread = Context.GetService<ApplicationThread>();
			var logContext = DataFunctionActionLogContext.Api(serverLoggerManager, applicationThread);
			return Remove(inputParameter, logContext);
		}

		internal bool Remove(InputParameter inputParameter, DataFunctionActionLogContext logContext)
		{
			bool success = false;
			InternalTransaction(delegate
			{
				// The result reported to the caller comes from the implementation map only; the
				// public map entry is removed regardless, so a name present in just one map is
				// still dropped from both.
				success = Impl.Remove(inputParameter);
				parameterNameToInputMap.Remove(inputParameter.Name);
			});
			logContext.LogRemoveInput(Context.GetAncestor<DataFunction>(), inputParameter.Name, success);
			return success;
		}
		/// <summary>
		/// Set an input using the expression, which is the name of a table or column whose data will be sent to the data function.
		/// If the input is a column and the data function hasn't been run through, then assume that the column input should be directly copied back to the DataFunction, overriding DataFunctionInputType.
		/// </summary>
		/// <param name="inputParameter">Used to identify the input to override.</param>
		/// <param name="expression">The table or column name whose data will be sent to the data function.</param>
		[ApiVersion("3.1.0")]
		public DataFunctionInput SetInput(InputParameter inputParameter, string expression)
		{
			return SetInput(inputParameter, expression, false);
		}

		/// <summary>
		/// Set an input using the expression, which is the name of a table or column whose data will be sent to the data function.
		/// If the input is a column and the data function hasn't been run through, then assume that the column input should be directly copied back to the DataFunction, overriding DataFunctionInputType.
		/// </summary>
		/// <param name="inputParameter">Used to identify the input to override.</param>
		/// <param name="expression">The table or column name whose data will be sent to the data function.</param>
		/// <param name="selections">Used to filter the the data referenced by the input expression.</param>
		[ApiVersion("3.1.0")]
		public DataFunctionInput SetInput(InputParameter inputParameter, string expression, params DataSelection[] selections)
		{
			return SetInput(inputParameter, expression, false, selections);
		}

		/// <summary>
		/// Set an input using the expression, which is the name of a table or column whose data will be sent to the data function.
		/// If the input is a column and the data function hasn't been run through, then assume that the column input should be directly copied back to the DataFunction, overriding DataFunctionInputType.
		/// </summary>
		/// <param name="inputParameter">Used to identify the input to override.</param>
		/// <param name="expression">The table or column name whose data will be sent to the data function.</param>
		/// <param name="includeActiveFiltering">If active filtering for the medata reference is included in the input, then set <paramref name="includeActiveFiltering"/> to true.</param>
		/// <param name="selections">Used to filter the the data referenced by the input expression.</param>
		[ApiVersion("3.1.0")]
		public DataFunctionInput SetInput(InputParameter inputParameter, string expression, bool includeActiveFiltering, params DataSelection[] selections)
		{
			// The input type is inferred from the expression and the parameter, so the public
			// overloads never choose a column type for a table parameter themselves.
			var dataManager = Context.GetService<DataManager>();
			var chosenInputType = DataFunctionInput.GetInputType(dataManager, expression, inputParameter);
			var serverLoggerManager = Context.GetService<ServerLoggerManager>();
			var applicationThread = Context.GetService<ApplicationThread>();
			var logContext = DataFunctionActionLogContext.Api(serverLoggerManager, applicationThread);
			return SetInput(inputParameter, expression, includeActiveFiltering, chosenInputType, logContext, selections);
		}

		/// <summary>
		/// Set an input using the expression, which is the name of a table or column whose data will be sent to the data function.
		/// If the input is a column and the data function hasn't been run through, then assume that the column input should be directly copied back to the DataFunction, overriding DataFunctionInputType.
		/// </summary>
		/// <param name="inputParameter">Used to identify the input to override.</param>
		/// <param name="expression">The table or column name whose data will be sent to the data function.</param>
		/// <param name="includeActiveFiltering">If active filtering for the medata reference is included in the input, then set <paramref name="includeActiveFiltering"/> to true.</param>
		/// <param name="chosenInputType">The input type for the expression. This will determine whether a data function copies the input entire table or a single column back to the elteno document.</param>
		/// <param name="logContext">Log context for the action.</param>
		/// <param name="selections">Used to filter the the data referenced by the input expression.</param>
		internal DataFunctionInput SetInput(InputParameter inputParameter, string expression, bool includeActiveFiltering, DataFunctionInputType chosenInputType, DataFunctionActionLogContext logContext, params DataSelection[] selections)
		{
			// An empty grouping expression means the input is not grouped.
			return SetInput(inputParameter, expression, string.Empty, includeActiveFiltering, chosenInputType, logContext, selections);
		}

		/// <summary>
		/// Sets an input using the <paramref name="expression"/>, which is the name of a table or column whose data will be sent to the data function.
		/// If the input is a column and the data function hasn't been run through, then assume that the column input should be directly copied back to the data function, overriding <paramref name="chosenInputType"/>.
		/// </summary>
		/// <param name="inputParameter">Used to identify the input to override.</param>
		/// <param name="expression">The table or column name whose data will be sent to the data function.</param>
		/// <param name="groupingExpression">The column name whose unique values are used as a filter to the input table.</param>
		/// <param name="includeActiveFiltering">If active filtering for the medata reference is included in the input, then set <paramref name="includeActiveFiltering"/> to <see langword="true"/>.</param>
		/// <param name="chosenInputType">The input type for the expression. This will determine whether a data function copies the input entire table or a single column back to the elteno document.</param>
		/// <param name="logContext">Log context for the action.</param>
		/// <param name="selections">Used to filter the the data referenced by the input expression.</param>
		internal DataFunctionInput SetInput(InputParameter inputParameter, string expression, string groupingExpression, bool includeActiveFiltering, DataFunctionInputType chosenInputType, DataFunctionActionLogContext logContext, params DataSelection[] selections)
		{
			// A column input type is rejected for a table parameter, before any service lookup or
			// transaction, so a bad call leaves both maps untouched and nothing is logged.
			if (chosenInputType == DataFunctionInputType.Column)
			{
				Robustness.ValidateArgumentSatisfiesCondition(inputParameter.ParameterType != ParameterType.Table,
					"chosenInputType",
					"Cannot set column type for a table parameter");
			}

			DataManager dataManager = Context.GetService<DataManager>();

			DataTable inputTable = DataFunctionInput.GetTable(dataManager, expression);

			DataFunctionInput input = null;
			// Both maps change inside one transaction, so an undo restores the implementation
			// entry and the public entry together and they stay keyed by the same parameter names.
			InternalTransaction(delegate
			{
				// Each call builds a fresh input expression, so setting a parameter that already
				// has an input replaces it rather than merging selections or grouping into the old
				// one.
				var inputExpressionImpl = new DataFunctionInputExpressionImpl(expression, groupingExpression, includeActiveFiltering, 0, false, selections, inputTable);

				Impl[inputParameter] = inputExpressionImpl;

				input = new DataFunctionInput(inputExpressionImpl, chosenInputType);
				parameterNameToInputMap[inputParameter.Name] = input;
			});
			// Logging happens after the transaction has been committed, so the log reflects the
			// state the document actually reached; if the transaction throws, nothing is logged.
			logContext.LogSetInput(Context.GetAncestor<DataFunction>(), inputParameter);
			return input;
		}

		/// <summary>
		/// Returns an enumerator for the collection.
		/// </summary>
		[ApiVersion("3.1.0")]
		public IEnumerator<DataFunctionInput> GetEnumerator()
		{
			return parameterNameToInputMap.Values.GetEnumerator();
		}

		[ApiVersion("3.1.0")]
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// Same paired removal as the parameter overload, for callers that only have the name, for
		/// example when the parameter no longer exists in the definition.
		/// </summary>
		internal bool Remove(string inputParameterName, DataFunctionActionLogContext logContext)
		{
			bool success = false;
			InternalTransaction(delegate
			{
				success = Impl.Remove(inputParameterName);
				parameterNameToInputMap.Remove(inputParameterName);
			});
			logContext.LogRemoveInput(Context.GetAncestor<DataFunction>(), inputParameterName, success);
			return success;
		}

		/// <summary>
		/// The public map is written before the cross reference; deserialization reads them back by
		/// property name.
		/// </summary>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			SerializeProperty(info, context, parameterNameToInputMap);
			SerializeProperty(info, context, impl);
		}
	}
}
