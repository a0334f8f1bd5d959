/*
 * Presents a data adapter's method catalogue through IMethodRegistry and builds a separate
 * type-checking view over the same adapter registry. Public lookups wrap each adapter method in a
 * DataAdapterMethodWrapper bound to the shared global registry. The nested type-check registry
 * resolves a name by merging three sources: the adapter's own methods, a fixed set of required
 * methods built once per process, and methods derived from the SQL query capabilities. A non-empty
 * error message supplied at construction is later surfaced through TryGetStandInMessage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data
{
	internal sealed class DataAdapterMethodRegistryWrapper : IMethodRegistry
	{
		/// <summary>
		/// May be null; every public lookup below then yields nothing or returns false instead of
		/// throwing.
		/// </summary>
		private readonly DataAdapterMethodRegistry registry;
		private readonly GlobalMethodRegistry globalMethodRegistry;
		private readonly TypeCheckRegistry typeCheckMethodRegistry;

		/// <summary>
		/// Takes the adapter's method registry and SQL capabilities and passes a null message, so
		/// TryGetStandInMessage reports false for wrappers built this way.
		/// </summary>
		public DataAdapterMethodRegistryWrapper(DataAdapterCapabilities capabilities, GlobalMethodRegistry globalMethodRegistry)
			: this(capabilities.MethodRegistry, globalMethodRegistry, null, capabilities.SqlQueryCapabilities)
		{
		}

		/// <summary>
		/// Uses an empty but non-null adapter registry, so name lookups in the type-check registry
		/// still find the required SDK methods. Default capabilities come from a fresh
		/// MutableSqlQueryCapabilities frozen with AsImmutable.
		/// </summary>
		private DataAdapterMethodRegistryWrapper(string errorMessage, GlobalMethodRegistry globalMethodRegistry)
			: this(new DataAdapterMethodRegistry(Array.Empty<DataAdapterMethod>()), globalMethodRegistry, errorMessage, new MutableSqlQueryCapabilities().AsImmutable())
		{
		}

		public DataAdapterMethodRegistryWrapper(DataAdapterMethodRegistry registry, GlobalMethodRegistry globalMethodRegistry, string standInErrorMessage, SqlQueryCapabilities queryCapabilities)
		{
			// Only the global registry is checked; a null adapter registry is allowed and handled
			// by the null checks below.
			Robustness.ValidateArgumentNotNull(nameof(globalMethodRegistry), globalMethodRegistry);

			this.registry = registry;
			this.globalMethodRegistry = globalMethodRegistry;
			// The type-check view gets the same registry and global registry, so both views wrap
			// identical adapter methods.
			typeCheckMethodRegistry = new TypeCheckRegistry(registry, globalMethodRegistry, standInErrorMessage, queryCapabilities);
		}

		public ITypeCheckMethodRegistry TypeCheckMethodRegistry =>
			typeCheckMethodRegistry;

		public IEnumerable<IPublicMethod> FindAggregationMethods(DataType dataType)
		{
			// The core query removes same-named duplicates first; LicensedMethodRegistry then
			// decides the order callers see.
			return LicensedMethodRegistry.OrderAggregationMethods(FindAggregationMethodsCore(dataType));
		}

		public IEnumerable<IPublicMethod> GetPublicMethods(params DataMethodCategory[] categories)
		{
			if (registry == null)
			{
				yield break;
			}

			// Wrapping is deferred by Select, so each enumeration creates new wrapper objects.
			foreach (var method in registry.GetMethods().Select(method => new DataAdapterMethodWrapper(method, globalMethodRegistry)))
			{
				yield return method;
			}
		}

		public bool HasMethod(string methodName)
		{
			if (registry == null)
			{
				return false;
			}

			return registry.HasMethod(methodName);
		}

		public static DataAdapterMethodRegistryWrapper CreateStandIn(StandInDataAdapter standIn, GlobalMethodRegistry globalMethodRegistry)
		{
			// The adapter's error message and reason are condensed into a short display text,
			// which then routes through the private message constructor.
			return new DataAdapterMethodRegistryWrapper(new DataAdapterNotAvailableError(standIn.ErrorMessage, standIn.ErrorReason).GetShortDisplayMessage(), globalMethodRegistry);
		}

		private IEnumerable<IPublicMethod> FindAggregationMethodsCore(DataType dataType)
		{
			if (registry == null)
			{
				yield break;
			}

			// Aggregations are searched for every type the column can be cast to without losing
			// precision, not just its own type.
			var types = dataType.CastsWithoutPrecisionLoss.Select(t => t.DataValueType);

			// In some cases the datasource MetaData returns the same aggregation method multiple times with different return types, e.g. Aster's SUM() is declared to return multiple types in its MetaData.
			// Here we pick the first method with any given name just to avoid similar methods popping up many times.
			foreach (var method in registry.FindAggregationMethods(types).GroupBy(m => m.Name).Select(g => g.First()))
			{
				yield return new DataAdapterMethodWrapper(method, globalMethodRegistry);
			}
		}


		private class TypeCheckRegistry : ITypeCheckMethodRegistry
		{
			/// <summary>
			/// Lazy with its default mode builds the required registry once, thread-safely, on
			/// first use, and every TypeCheckRegistry instance shares it.
			/// </summary>
			private static readonly Lazy<DataAdapterMethodRegistry> MandatoryRegistry = new Lazy<DataAdapterMethodRegistry>(CreateMandatoryMethodRegistry);

			private readonly DataAdapterMethodRegistry registry;
			private readonly GlobalMethodRegistry globalMethodRegistry;
			private readonly string standInErrorMessage;
			private readonly SqlQueryCapabilities queryCapabilities;

			/// <summary>
			/// Answered straight from the capabilities given at construction.
			/// </summary>
			bool ITypeCheckMethodRegistry.SupportsNestedAggregations => queryCapabilities.SupportsNestedAggregations;

			public TypeCheckRegistry(DataAdapterMethodRegistry registry, GlobalMethodRegistry globalMethodRegistry, string standInErrorMessage, SqlQueryCapabilities queryCapabilities)
			{
				this.registry = registry;
				this.globalMethodRegistry = globalMethodRegistry;
				this.standInErrorMessage = standInErrorMessage;
				this.queryCapabilities = queryCapabilities;
			}

			/// <summary>
			/// Candidates come from TryGetMethods, so the name match ignores case. A candidate is
			/// then kept only if its category matches and its argument list has the same length
			/// with each type equal in order; the first such candidate wins. resultType is written
			/// on every path and is null when nothing matches.
			/// </summary>
			public IDataMethodSignature FindMethod(string name, IList<CalculationType> argumentTypes, DataMethodCategory category, ref CalculationType resultType)
			{
				if (!TryGetMethods(name, out var methods))
				{
					resultType = null;
					return null;
				}

				bool IsMatch(IDataMethodSignature m)
				{
					// Zip pairs types position by position. Because the counts were already
					// compared, no trailing argument can go unchecked.
					return m.MethodCategory == category && m.ArgumentTypes.Count == argumentTypes.Count && m.ArgumentTypes.Zip(argumentTypes, (t1, t2) => t1.Equals(t2)).All(b => b);
				}

				var result = methods.FirstOrDefault(IsMatch);
				resultType = result?.ResultType.CalculationType;
				return result;
			}

			bool ITypeCheckMethodRegistry.TryGetStandInMessage(out string errorMessage)
			{
				errorMessage = standInErrorMessage;
				// Both null and an empty string count as having no message.
				return !string.IsNullOrEmpty(errorMessage);
			}

			IEnumerable<IPublicMethod> ITypeCheckMethodRegistry.GetPublicMethods()
			{
				var method = registry;
				if (method != null)
				{
					foreach (var m in method.GetMethods())
					{
						yield return new DataAdapterMethodWrapper(m, globalMethodRegistry);
					}
				}
			}

			/// <summary>
			/// Only the adapter methods are listed by GetPublicMethods; this lookup also sees the
			/// required and derived methods. Duplicates across the three sources are kept, and they
			/// are searched in that order, so FindMethod prefers an adapter method when signatures
			/// tie.
			/// </summary>
			public bool TryGetMethods(string methodName, out IList<IDataMethodSignature> methods)
			{
				List<IDataMethodSignature> result = new List<IDataMethodSignature>();

				// With a null adapter registry even the required methods are skipped, so the
				// lookup fails for every name.
				if (registry != null)
				{
					IEnumerable<DataAdapterMethod> methodsProvidedByAdapter = registry.GetMethods();
					IEnumerable<DataAdapterMethod> methodsAlwaysProvidedBySDK = MandatoryRegistry.Value.GetMethods();
					IEnumerable<DataAdapterMethod> methodsDerivedBySDK = GetDerivedMethods();

					IEnumerable<DataAdapterMethodWrapper> allMatches = methodsProvidedByAdapter.Concat(methodsAlwaysProvidedBySDK).Concat(methodsDerivedBySDK).Where(m => m.Name.Equals(methodName, StringComparison.OrdinalIgnoreCase)).Select(m => new DataAdapterMethodWrapper(m, globalMethodRegistry));
					result.AddRange(allMatches);
				}

				if (result.Count > 0)
				{
					methods = result;
					return true;
				}

				// An empty result is reported as null plus false rather than as an empty list.
				methods = null;
				return false;
			}

			private static DataAdapterMethodRegistry CreateMandatoryMethodRegistry()
			{
				var mandatoryRegistry = new DataAdapterMethodRegistrar();

				// Column-category section; most entries are Boolean logic, null tests and
				// comparisons that apply over DataValueType.AllTypes.
				var method = mandatoryRegistry.Section("Required", DataAdapterMethodCategory.Column);

				method.Method("Is Null")
					.UnaryOverloads(DataValueType.Bool, DataValueType.AllTypes);
				method.Method("Is Not Null")
					.UnaryOverloads(DataValueType.Bool, DataValueType.AllTypes);
				method.Method("And")
					.BinaryFunctions(DataValueType.Bool);
				method.Method("Or")
					.BinaryFunctions(DataValueType.Bool);
				method.Method("Xor")
					.BinaryFunctions(DataValueType.Bool);
				method.Method("Not")
					.UnaryFunctions(DataValueType.Bool);
				method.Method("=")
					.BinaryOverloads(DataValueType.Bool, DataValueType.AllTypes);
				method.Method("<>")
					.BinaryOverloads(DataValueType.Bool, DataValueType.AllTypes);
				method.Method(">")
					.BinaryOverloads(DataValueType.Bool, DataValueType.AllTypes);
				method.Method(">=")
					.BinaryOverloads(DataValueType.Bool, DataValueType.AllTypes);
				method.Method("<")
					.BinaryOverloads(DataValueType.Bool, DataValueType.AllTypes);
				method.Method("<=")
					.BinaryOverloads(DataValueType.Bool, DataValueType.AllTypes);
				method.Method("DateTime")
					.Overload(DataValueType.DateTime, DataValueType.Long);
				method.Method("Date")
					.Overload(DataValueType.Date, DataValueType.Long);
				method.Method("Time")
					.Overload(DataValueType.Time, DataValueType.Long);
				method.Method("TimeSpan")
					.Overload(DataValueType.TimeSpan, DataValueType.Long);
				method.Method("SN", "Substitute Null", string.Empty)
					.Overload(DataValueType.Bool, DataValueType.Bool, DataValueType.Bool);
				method.Method("_InternalBigAnd")
					.VariableNumberOfArgumentsOverload(DataValueType.Bool, DataValueType.Bool);
				method.Method("_InternalBigOr")
					.VariableNumberOfArgumentsOverload(DataValueType.Bool, DataValueType.Bool);
				method.Method("MATCH_TEXT")
					.Overload(DataValueType.Bool, DataValueType.String, DataValueType.String);

				// Reassigning to a second section puts the Boolean Max into the aggregation
				// category instead of the column one.
				method = mandatoryRegistry.Section("Required", DataAdapterMethodCategory.Aggregation);
				method.Method("Max")
					.UnaryFunctions(DataValueType.Bool);

				return mandatoryRegistry.Build();
			}


			/// <summary>
			/// Recomputed lazily on each call, so the derived methods always reflect the current
			/// capabilities object.
			/// </summary>
			private IEnumerable<DataAdapterMethod> GetDerivedMethods()
			{
				if (queryCapabilities.SupportsCaseExpressions)
				{
					// One If per value type. For a type T the arguments are a Bool condition, a T
					// value, a variable-count Bool/T pair group and a final T, and the result is
					// T.
					foreach (DataValueType queryType in DataValueType.AllTypes)
					{
						DataAdapterMethod method = new DataAdapterMethod(
							"If",
							"If",
							string.Empty,
							"Required",
							DataAdapterMethodCategory.Column,
							queryType,
							false,
							new ArgumentType[]
							{
								DataValueType.Bool.AsArgument(),
								queryType.AsArgument(),
								ArgumentType.VariableCount(DataValueType.Bool, queryType),
								queryType.AsArgument()
							});

						yield return method;
					}
				}

				// A null name disables this method. Otherwise it returns Bool from three DateTime
				// arguments and is registered under the name the capabilities supply.
				if (queryCapabilities.WhenBetweenMethodName != null)
				{
					DataAdapterMethod method = new DataAdapterMethod(
						queryCapabilities.WhenBetweenMethodName,
						queryCapabilities.WhenBetweenMethodName,
						string.Empty,
						"Required",
						DataAdapterMethodCategory.Column,
						DataValueType.Bool,
						false, false,
						DataValueType.DateTime,
						DataValueType.DateTime,
						DataValueType.DateTime);

					yield return method;
				}
			}
		}
	}
}
