/*
 * Keeps a registry of data methods and answers lookups against it. Methods are stored in lists
 * under case-insensitive names, so several methods can share a name and differ by category or
 * argument types. Every lookup and enumeration reads the registered methods first and then the
 * expression functions that GetCurrentExpressionFunctions supplies at call time. Register must run
 * while modification is allowed; reads call ValidateReadingAllowed first. OnClosedForModification
 * passes the registry to the session so that external methods get registered. Register also
 * records, per method name, the column and table properties that methods report using.
 */
namespace Elteno.Dxp.Data.Computations
{
	using global::log4net;
	using Elteno.Dxp.Data.Cxx;
	using Elteno.Dxp.Data.DataFunctions;
	using Elteno.Dxp.Data.DataProperties;
	using Elteno.Dxp.Data.Hierarchies.Navigation;
	using Elteno.Dxp.Framework.ApplicationModel;
	using Elteno.Dxp.Framework.DocumentModel;
	using Elteno.Dxp.Framework.ImmutableCollections;
	using Elteno.Dxp.Framework.Services;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Utilities;
	using Elteno.Dxp.Internal.Utilities.Collections;
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;

	internal sealed class GlobalMethodRegistry : ReadOnlyService, ITypeCheckMethodRegistry, IEnumerable<DataMethod>
	{
		private static readonly ILog log = LogManager.GetLogger(typeof(GlobalMethodRegistry));

		/// <summary>
		/// Keys ignore case, so "sum" and "SUM" share one list. FindMethod tries the methods in a
		/// list in the order they were registered.
		/// </summary>
		private readonly Dictionary<string, List<DataMethod>> nameToMethod;
		/// <summary>
		/// Built with the default case-sensitive comparer, unlike nameToMethod, so names that
		/// differ only in case get separate entries. Filled only by Register, from methods that
		/// implement IMetadataUsageProvider.
		/// </summary>
		private readonly Dictionary<string, HashSet<string>> nameToColumnPropertiesUsed;
		private readonly Dictionary<string, HashSet<string>> nameToTablePropertiesUsed;
		private readonly CxxSession session;

		private readonly RegisteredDataPropertyRegister registeredDataPropertyRegister;

		[DoNotUseOutsideAssembly]
		internal GlobalMethodRegistry(CxxSession session, RegisteredDataPropertyRegister registeredDataPropertyRegister)
		{
			log.Debug("Initializing the global method registry.");
			this.session = session;
			this.registeredDataPropertyRegister = registeredDataPropertyRegister;
			this.nameToMethod = new Dictionary<string, List<DataMethod>>(StringComparer.OrdinalIgnoreCase);
			this.nameToColumnPropertiesUsed = new Dictionary<string, HashSet<string>>();
			this.nameToTablePropertiesUsed = new Dictionary<string, HashSet<string>>();
		}

		bool ITypeCheckMethodRegistry.SupportsNestedAggregations
		{
			get
			{
				return true;
			}
		}

		public Dictionary<string, HashSet<string>> NameToColumnPropertiesUsed
		{
			get
			{
				return this.nameToColumnPropertiesUsed;
			}
		}

		public Dictionary<string, HashSet<string>> NameToTablePropertiesUsed
		{
			get
			{
				return this.nameToTablePropertiesUsed;
			}
		}

		/// <summary>
		/// Returns false for an unknown name or an empty list; otherwise returns true as soon as
		/// any method under the name is both public and an aggregation method.
		/// </summary>
		public bool IsAggregationMethodForRulesOnly(string methodName)
		{
			IList<DataMethod> methods;
			if (!this.TryGetMethods(methodName, out methods) || methods.Count == 0)
			{
				return false;
			}
			foreach (var method in methods)
			{
				if (method is IPublicMethod && method.MethodCategory == DataMethodCategory.AggregationMethod)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// A registered name always wins here: expression functions are searched only when the
		/// dictionary has no entry for the name. Only the first expression function whose name
		/// matches is returned, wrapped as a one-element list.
		/// </summary>
		public bool TryGetMethods(string methodName, out IList<DataMethod> methods)
		{
			this.ValidateReadingAllowed();

			List<DataMethod> result;
			if (!this.nameToMethod.TryGetValue(methodName, out result))
			{
				foreach (var f in GetCurrentExpressionFunctions())
				{
					if (f.Name.Equals(methodName, StringComparison.OrdinalIgnoreCase))
					{
						result = new List<DataMethod>();
						result.Add(f.AsDataMethod());
						methods = result.AsReadOnly();
						return true;
					}
				}
				methods = null;
				return false;
			}
			else
			{
				methods = result.AsReadOnly();
				return true;
			}
		}

		public DataMethod FindMethod(string name, IList<CalculationType> argumentTypes, DataMethodCategory category)
		{
			CalculationType resultType = null;
			return FindMethod(name, argumentTypes, category, ref resultType);
		}

		bool ITypeCheckMethodRegistry.TryGetMethods(string methodName, out IList<IDataMethodSignature> methods)
		{
			IList<DataMethod> nativeMethods;
			if (this.TryGetMethods(methodName, out nativeMethods))
			{
				// Builds a new read-only list of the same methods, typed as signatures.
				methods = nativeMethods.Cast<IDataMethodSignature>().ToList().AsReadOnly();
				return true;
			}
			else
			{
				methods = null;
				return false;
			}
		}

		IDataMethodSignature ITypeCheckMethodRegistry.FindMethod(string name, IList<CalculationType> argumentTypes, DataMethodCategory category, ref CalculationType resultType)
		{
			return FindMethod(name, argumentTypes, category, ref resultType);
		}

		bool ITypeCheckMethodRegistry.TryGetStandInMessage(out string errorMessage)
		{
			errorMessage = null;
			return false;
		}

		/// <summary>
		/// Yields the public registered methods first, then every current expression function.
		/// </summary>
		IEnumerable<IPublicMethod> ITypeCheckMethodRegistry.GetPublicMethods()
		{
			this.ValidateReadingAllowed();
			foreach (var list in this.nameToMethod.Values)
			{
				foreach (var method in list)
				{
					var publicDataMethod = method as IPublicMethod;
					if (publicDataMethod != null)
					{
						yield return publicDataMethod;
					}
				}
			}
			foreach (var f in GetCurrentExpressionFunctions())
			{
				yield return f.AsDataMethod();
			}
		}

		/// <summary>
		/// Candidates are tried in list order, and the first one with the requested category and a
		/// non-null return type is returned. For example, if "Sum" holds an aggregation method and
		/// a column method, a ColumnMethod request skips the aggregation one. resultType is
		/// overwritten by each candidate that is checked, including rejected ones.
		/// </summary>
		public DataMethod FindMethod(string name, IList<CalculationType> argumentTypes, DataMethodCategory category, ref CalculationType resultType)
		{
			// Make sure the arguments are valid.
			Robustness.ValidateArgumentNotNull("name", name);
			Robustness.ValidateArgumentNotNull("argumentTypes", argumentTypes);

			IList<DataMethod> methods;
			if (this.TryGetMethods(name, out methods))
			{
				foreach (var method in methods)
				{
					// Check if we've found the method with correct category.
					if (method.MethodCategory == category)
					{
						// Check if this method has the correct return type
						Internals.IAggregationMethod aggregateMethod = method as Internals.IAggregationMethod;
						if (aggregateMethod != null)
						{
							resultType = aggregateMethod.GetReturnType(argumentTypes);
							if (resultType == null)
							{
								continue;
							}
							return method;
						}
						Internals.INcfeMethod row = method as Internals.INcfeMethod;
						if (row != null)
						{
							resultType = row.GetReturnType(argumentTypes);
							if (resultType == null)
							{
								continue;
							}
							else
							{
								return method;
							}
						}

						// This is the last check, so a null return type simply moves on to the
						// next candidate.
						NavigationMethodBase nShellHierarchy = method as NavigationMethodBase;
						if (nShellHierarchy != null)
						{
							resultType = nShellHierarchy.GetReturnType(argumentTypes);

							if (resultType != null)
							{
								return method;
							}
						}
					}
				}
			}

			// Expression functions are tried only for column methods, and also when the registered
			// methods under the name exist but none matched.
			if (category == DataMethodCategory.ColumnMethod)
			{
				foreach (var f in GetCurrentExpressionFunctions())
				{
					if (f.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
					{
						var expressionFunctionDataMethod = f.AsDataMethod();
						resultType = expressionFunctionDataMethod.GetReturnType(argumentTypes);
						if (resultType == null)
						{
							// Stops at the first function with a matching name; later functions
							// with the same name are never tried.
							break; // Not found
						}

						return expressionFunctionDataMethod;
					}
				}
			}

			// When no candidate had the right category, resultType keeps the value the caller
			// passed in; otherwise it holds the last rejected candidate's null.
			return null; // Not found - not an allowed method for this name with that number of arguments and category.
		}

		public IEnumerable<DataMethod> GetAllMethodsExceptExpressionFunctions()
		{
			this.ValidateReadingAllowed();
			foreach (var list in this.nameToMethod.Values)
			{
				foreach (var method in list)
				{
					yield return method;
				}
			}
		}

		/// <summary>
		/// Same order as GetPublicMethods, but includes methods that are not public.
		/// </summary>
		public IEnumerator<DataMethod> GetEnumerator()
		{
			this.ValidateReadingAllowed();

			foreach (var list in this.nameToMethod.Values)
			{
				foreach (var method in list)
				{
					yield return method;
				}
			}
			foreach (var f in GetCurrentExpressionFunctions())
			{
				yield return f.AsDataMethod();
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		internal override void OnClosedForModification()
		{
			// External methods are registered only when both a session and a property register
			// were given to the constructor.
			if (this.session != null && this.registeredDataPropertyRegister != null)
			{
				CxxSessionUtilities.RegisterExternalMethods(this.session, this, this.registeredDataPropertyRegister);
			}
		}

		internal void Register(DataMethod method)
		{
			// Make sure registration is allowed.
			this.ValidateModificationAllowed();

			string name = method.Name;
			// Runs before the lock, so the method's argument types are set up before it becomes
			// visible in the registry.
			method.InitCustomArgumentTypes();

			lock (this)
			{
				Internals.IMetadataUsageProvider metadataUsageProvider = method as Internals.IMetadataUsageProvider;
				if (metadataUsageProvider != null)
				{
					// Names go into the usage maps only when a method reports at least one
					// property. Sets from several methods with the same name are merged.
					if (metadataUsageProvider.ColumnPropertiesUsed.Count > 0)
					{
						HashSet<string> props;
						if (!this.nameToColumnPropertiesUsed.TryGetValue(name, out props))
						{
							props = new HashSet<string>();
							this.nameToColumnPropertiesUsed[name] = props;
						}
						props.AddRange(metadataUsageProvider.ColumnPropertiesUsed);
					}

					if (metadataUsageProvider.DataTablePropertiesUsed.Count > 0)
					{
						HashSet<string> props;
						if (!this.nameToTablePropertiesUsed.TryGetValue(name, out props))
						{
							props = new HashSet<string>();
							this.nameToTablePropertiesUsed[name] = props;
						}
						props.AddRange(metadataUsageProvider.DataTablePropertiesUsed);
					}
				}

				List<DataMethod> list;
				if (!this.nameToMethod.TryGetValue(name, out list))
				{
					list = new List<DataMethod>();
					this.nameToMethod.Add(name, list);
				}
				// A custom method that shares its name with a built-in Elteno method is only
				// logged. Both stay in the list, so FindMethod prefers whichever was registered
				// first.
				if (!method.MethodNamespace.EqualsOrdinal(DataMethod.EltenoNamespace))
				{
					foreach (DataMethod existing in list)
					{
						if (existing.MethodNamespace.EqualsOrdinal(DataMethod.EltenoNamespace))
						{
							if (log.IsDebugEnabled)
							{
								log.DebugFormat("Possibly overriding custom method {0}::{1} registered.", method.MethodNamespace, name);
							}
							break;
						}
					}
				}
				// Duplicates are not rejected; registering the same method twice lists it twice.
				list.Add(method);
			}
		}

		/// <summary>
		/// The order of precedence is: a session override for this registry on an application
		/// thread, then the application service if it provides data functions, and otherwise an
		/// empty list. It is evaluated on every call, so lookups follow the current state.
		/// </summary>
		internal ImmutableList<DataFunctionExpressionFunction> GetCurrentExpressionFunctions()
		{
			IDataFunctionProvider app;
			DataManager overridenDataManager;
			if (ApplicationThread.ApplicationThreadOfCurrentThread != null && SessionOverrides.CurrentOverrides.TryGetValue(this, out overridenDataManager))
			{
				return new ImmutableList<DataFunctionExpressionFunction>(overridenDataManager.ExpressionFunctions);
			}
			else if ((app = AnalysisServices.GetServiceSafe<IAnalysisApplication>() as IDataFunctionProvider) != null)
			{
				return app.GetExpressionFunctions();
			}
			else
			{
				return new ImmutableList<DataFunctionExpressionFunction>(new DataFunctionExpressionFunction[] { });
			}
		}
	}
}
