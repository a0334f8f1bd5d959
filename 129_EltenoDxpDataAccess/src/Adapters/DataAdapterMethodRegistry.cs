using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Linq;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Adapters
{
    /// <summary>
    /// This is a collection of data adapter methods. It follows the immutable pattern.
    /// 
    /// You can look up methods by name and when doing so, it will return a
    /// signature indicating the set of input types the function takes, the
    /// output type it produces and a default name for the method.
    /// </summary>
    [DataAccessApi]
    [ImmutableObject(true)]
    public sealed class DataAdapterMethodRegistry
    {
        /// <summary>
        /// Keys compare without regard to case, so "len" and "Len" find the same overload list.
        /// </summary>
        private readonly System.Collections.Immutable.ImmutableDictionary<string, System.Collections.Immutable.ImmutableList<DataAdapterMethod>> registry;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="methods">The methods making up this registry.</param>
        public DataAdapterMethodRegistry(IEnumerable<DataAdapterMethod> methods)
        {
            // Methods are grouped by name ignoring case, and each method is renamed to its group
            // key, so overloads registered as "len" and "Len" all carry one spelling: the one seen
            // first.
            this.registry = methods
                .ToLookup(x => x.Name, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(m => m.Key, m => System.Collections.Immutable.ImmutableList.CreateRange(m.Select(o => WithName(o, m.Key))), StringComparer.OrdinalIgnoreCase)
                .ToImmutableDictionary(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="registries">The methods making up this registry.</param>
        public DataAdapterMethodRegistry(params DataAdapterMethodRegistry[] registries):this(registries.Aggregate(Enumerable.Empty<DataAdapterMethod>(), (acc, x) => acc.Concat(x.GetMethods())))
        {
        }

        /// <summary>
        /// Finds all aggregation methods applicable to the given data types.
        /// </summary>
        /// <param name="dataTypes"></param>
        /// <returns></returns>
        public IEnumerable<DataAdapterMethod> FindAggregationMethods(IEnumerable<DataValueType> dataTypes)
        {
            DataValueType[] types = dataTypes.ToArray();
            // Only aggregations with exactly one argument count; the method is yielded once even
            // if several of the given types match.
            foreach (DataAdapterMethod method in GetMethods().Where(m => m.Category == DataAdapterMethodCategory.Aggregation && m.ArgumentTypes.Count == 1))
            {
                foreach (DataValueType type in types)
                {
                    if (Unwrap(method.ArgumentTypes[0], type))
                    {
                        yield return method;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Gets all methods.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<DataAdapterMethod> GetMethods()
        {
            return registry.Values.SelectMany(methods => methods);
        }

        /// <summary>
        /// Returns whether a method with the given name exists.
        /// </summary>
        /// <param name="methodName"></param>
        /// <returns></returns>
        public bool HasMethod(string methodName)
        {
            return registry.ContainsKey(methodName);
        }

        /// <summary>
        /// Finds the method with the given name.
        /// </summary>
        /// <param name="methodName"></param>
        /// <param name="method"></param>
        /// <returns></returns>
        public bool TryGetMethod(string methodName, out DataAdapterMethod? method)
        {
            if (registry.TryGetValue(methodName, out var methods))
            {
                // Lists in the registry are never empty because each comes from a lookup group, so
                // index 0 exists; it is the first overload registered for that name.
                method = methods[0];
                return true;
            }
            method = null;
            return false;
        }

        /// <summary>
        /// Finds the methods with the given name.
        /// </summary>
        /// <param name="methodName"></param>
        /// <param name="methodOverloads"></param>
        /// <returns></returns>
        public bool TryGetMethodOverloads(string methodName, out IReadOnlyList<DataAdapterMethod>? methodOverloads)
        {
            if (registry.TryGetValue(methodName, out var methods))
            {
                methodOverloads = methods;
                return true;
            }
            methodOverloads = null;
            return false;
        }

        private static DataAdapterMethod WithName(DataAdapterMethod method, string newName)
        {
            return new DataAdapterMethod(newName, method.DisplayName, method.Description, method.Section, method.Category, method.ResultType, method.SupportsDistinct, method.ArgumentTypes);
        }

        private static bool Unwrap(ArgumentType argType, DataValueType callType)
        {
            // A single type must equal the call type, the middle case always matches, and a
            // variable-count argument matches only if it holds exactly one type that matches.
            return argType.Unwrap(t => t == callType, () => true, t => t.Count == 1 && Unwrap(t[0], callType));
        }
    }
}
