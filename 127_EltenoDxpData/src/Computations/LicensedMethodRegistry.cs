/*
 * Builds read-only lists of public, non-obsolete data methods from the global registry once, at
 * construction. The lists are split by category and by whether the license manager enables each
 * method's required feature. The lookup methods answer queries from these cached lists.
 * Aggregation searches keep each method whose return type, for at least one candidate data type,
 * passes a validation predicate; they drop repeated names and sort by a preferred name order.
 * Expression functions are not cached: each GetLicensedMethods call fetches them from the global
 * registry and appends them, so results can change between calls while the cached lists stay
 * fixed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Computations
{
    /// <summary>
    /// Registry for data methods that are available for computations in a certain context.
    /// All columnar methods that the license system deems possible to use are considered available. In areas where
    /// only a subset of all the available columnar methods is to be used, methods from that subset are for example returned by
    /// <see cref="GetPublicMethods"/> and <see cref="FindAggregationMethods"/>.
    /// <para>
    /// To retrieve a specific method, you can use the <see cref="GetMethod"/> method.
    /// Adding of new data methods is done using the <see cref="GlobalMethodRegistry"/>.
    /// </para>
    /// </summary>
    /// <seealso cref="IMethodRegistry"/>
    /// <remarks>
    /// <para>
    /// The whole library of methods is immutable.
    /// </para>
    /// </remarks>
    internal sealed class LicensedMethodRegistry : IMethodRegistry
    {
        private readonly GlobalMethodRegistry globalMethodRegistry;
        /// <summary>
        /// Holds aggregation methods whether or not they are licensed;
        /// GetBoxPlotReferencePointMethod reads it when checkLicense is false.
        /// </summary>
        private readonly IList<IPublicMethod> publicAggregationMethods;
        private readonly IList<IPublicMethod> publicLicensedAggregationMethods;
        private readonly IList<IPublicMethod> publicLicensedColumnMethods;
        private readonly IList<IPublicMethod> publicLicensedNavigationMethods;

        /// <summary>
        /// Preferred name order that OrderAggregationMethods passes to its comparer when sorting
        /// aggregation methods by name.
        /// </summary>
        private static readonly IList<string> DefaultMethodOrder = new List<string>()
        {
            "Sum", "Avg", "Count", "UniqueCount", "Min", "Max", "Median", "StdDev", "StdErr", "Var",
            "L95", "U95", "Q1", "Q3", "LAV", "UAV", "WeightedAverage", "Covariance", "UniqueConcatenate", "Concatenate"
        };

        [DoNotUseOutsideAssembly]
        internal LicensedMethodRegistry(
            GlobalMethodRegistry globalMethodRegistry,
            LicenseManager licenseManager)
        {
            this.globalMethodRegistry = globalMethodRegistry;
            var publicAggregationMethods = new List<IPublicMethod>();
            var publicLicensedAggregationMethods = new List<IPublicMethod>();
            var publicLicensedColumnMethods = new List<IPublicMethod>();
            var publicLicensedNavigationMethods = new List<IPublicMethod>();
            // Expression functions are left out here because GetLicensedMethods adds the current
            // ones at call time.
            foreach (var m in globalMethodRegistry.GetAllMethodsExceptExpressionFunctions())
            {
                // Methods that are obsolete or not IPublicMethod are skipped. An aggregation
                // method goes into the unlicensed list first, then also into the licensed list if
                // its feature is enabled. Licensed methods of any other category are not stored.
                if (m is IPublicMethod m2 && !m.IsObsolete)
                {
                    if (m.MethodCategory == DataMethodCategory.AggregationMethod)
                    {
                        publicAggregationMethods.Add(m2);
                    }
                    if (licenseManager.IsEnabled(m.RequiredLicensedFeatureCore))
                    {
                        if (m.MethodCategory == DataMethodCategory.AggregationMethod)
                        {
                            publicLicensedAggregationMethods.Add(m2);
                        }
                        else if (m.MethodCategory == DataMethodCategory.ColumnMethod)
                        {
                            publicLicensedColumnMethods.Add(m2);
                        }
                        else if(m.MethodCategory == DataMethodCategory.NavigationMethod)
                        {
                            publicLicensedNavigationMethods.Add(m2);
                        }
                    }
                }
            }
            // Read-only wrappers stop callers from changing the cached lists, which
            // GetLicensedMethods can return directly.
            this.publicAggregationMethods = publicAggregationMethods.AsReadOnly();
            this.publicLicensedAggregationMethods = publicLicensedAggregationMethods.AsReadOnly();
            this.publicLicensedColumnMethods = publicLicensedColumnMethods.AsReadOnly();
            this.publicLicensedNavigationMethods = publicLicensedNavigationMethods.AsReadOnly();
        }

        // Order of methods when there is more than one option
        private static IList<string> MethodNamesOrder
        {
            get { return DefaultMethodOrder; }
        }

        /// <inheritdoc select="member[@name='FindLicensedAggregationMethods(Elteno.Dxp.Data.DataType[])']" />    
        public IList<IPublicMethod /*IAggregationMethod*/> FindLicensedAggregationMethods(IList<DataType> columnTypes)
        {
            Robustness.ValidateArgumentNotNull("columnTypes", columnTypes);
            // Candidates are the given types plus every type that all of them cast to without
            // precision loss, with no duplicates. For example, inputs A and B that both cast
            // losslessly to C give the candidates A, B, C.
            IList<DataType> possibleDataTypes = new List<DataType>(columnTypes);
            foreach (DataType dataType in FindPossibleCasts(columnTypes))
            {
                if (!possibleDataTypes.Contains(dataType))
                {
                    possibleDataTypes.Add(dataType);
                }
            }
            // A method is accepted when its return type for some candidate is non-null.
            return FindAggregationMethodsCore(possibleDataTypes, ValidateCalculationTypeNotNull);
        }

        /// <inheritdoc select="member[@name='FindLicensedAggregationMethodsWithNoCast(Elteno.Dxp.Data.DataType[])']" />    
        public IList<IPublicMethod> FindLicensedAggregationMethodsWithNoCast(IList<DataType> columnTypes)
        {
            Robustness.ValidateArgumentNotNull("columnTypes", columnTypes);
            // Same search, but only the exact given types are tried.
            return FindAggregationMethodsCore(columnTypes, ValidateCalculationTypeNotNull);
        }

        internal IList<IPublicMethod> FindBoxPlotNumericAggregationMethods()
        {
            // Used with ValidateCalculationTypeIsNumeric, so a method is kept only if its result
            // for one of these types is numeric.
            DataType[] allowedDataTypes = new DataType[]
            {
                DataType.Integer,
                DataType.Real,
                DataType.Currency,
                DataType.LongInteger,
                DataType.SingleReal
            };
            return FindAggregationMethodsCore(allowedDataTypes, ValidateCalculationTypeIsNumeric);
        }

        static IList<DataType> FindPossibleCasts(IList<DataType> types)
        {
            // Computes the intersection of the lossless cast lists. Null means no type has been
            // seen yet, so the first type's list is taken as-is and later lists narrow it, keeping
            // its order. With one type, that type's own list is returned; with no types, an empty
            // list.
            IList<DataType> result = null;
            foreach (DataType type in types)
            {
                IList<DataType> possibleTypes = type.CastsWithoutPrecisionLoss;
                if (result == null)
                {
                    result = possibleTypes;
                }
                else
                {
                    IList<DataType> newResult = new List<DataType>();
                    foreach (DataType toType in result)
                    {
                        if (possibleTypes.Contains(toType))
                        {
                            newResult.Add(toType);
                        }
                    }
                    result = newResult;
                }
            }
            return result ?? new List<DataType>();
        }

        /// <summary>
        /// Special ordering function that tries to maintain the older Elteno UI ordering.
        /// </summary>
        /// <param name="publicMethods">Source aggregation methods.</param>
        /// <returns>Source aggregation methods ordered in our usually preferred order which matches the order shown in
        /// older Elteno versions.</returns>
        public static IList<IPublicMethod> OrderAggregationMethods(IEnumerable<IPublicMethod> publicMethods)
        {
            // Copies the input first, so the caller's sequence is not reordered.
            List<IPublicMethod> orderedMethods = new List<IPublicMethod>(publicMethods);
            orderedMethods.Sort(new ConvertingOrderedListComparer<IPublicMethod, string>(new OrderedListComparer<string>(MethodNamesOrder), method => method.Name));
            return orderedMethods;
        }

        /// <inheritdoc select="member[@name='GetMethod(System.String)']" />    
        public IPublicMethod GetMethod(string name)
        {
            IList<DataMethod> methods;
            // Returns the first method registered under the name. It returns null if there is none
            // or the first one is not IPublicMethod. No license check is made here.
            if (!globalMethodRegistry.TryGetMethods(name, out methods))
                return null;
            if (methods.Count == 0)
                return null;
            return methods[0] as IPublicMethod;
        }

        internal IPublicMethod GetBoxPlotReferencePointMethod(string name, bool checkLicense)
        {
            // checkLicense chooses between the licensed and the full aggregation lists; names
            // match ignoring case, and the first match wins.
            foreach (IPublicMethod aggregationMethod in checkLicense ? publicLicensedAggregationMethods : publicAggregationMethods)
            {
                if (aggregationMethod.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
                {
                    return aggregationMethod;
                }
            }
            return null;
        }

        static bool ValidateCalculationTypeIsNumeric(CalculationType calculationType)
        {
            // A null return type means the method does not accept that argument type.
            return calculationType != null && calculationType.DataType.IsNumeric;
        }

        static bool ValidateCalculationTypeNotNull(CalculationType calculationType)
        {
            return calculationType != null;
        }

        IList<IPublicMethod> FindAggregationMethodsCore(IList<DataType> possibleTypes, Predicate<CalculationType> validateCalculationType)
        {
            IList<IPublicMethod> methodList = new List<IPublicMethod>();
            // Compares names ignoring case, so once a name is accepted, later methods whose names
            // differ only in case are skipped.
            HashSet<string> methodNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // Includes current aggregation-category expression functions, but only methods that
            // implement IAggregationMethod are tested.
            foreach (IPublicMethod m in GetLicensedMethods(DataMethodCategory.AggregationMethod))
            {
                if (m is IAggregationMethod method)
                {
                    if (!methodNames.Contains(m.Name))
                    {
                        foreach (DataType dataType in possibleTypes)
                        {
                            // Each candidate type is tried alone as a one-argument call. The first
                            // type that passes accepts the method, and the break stops testing the
                            // rest.
                            IList<CalculationType> calculationTypes = new List<CalculationType>(1);
                            calculationTypes.Add(dataType.CalculationType);
                            if (validateCalculationType(method.GetReturnType(calculationTypes)))
                            {
                                methodNames.Add(m.Name);
                                methodList.Add(m);
                                break;
                            }
                        }
                    }
                }
            }
            return OrderAggregationMethods(methodList);
        }

        /// <inheritdoc />
        public ITypeCheckMethodRegistry TypeCheckMethodRegistry
        {
            get { return globalMethodRegistry; }
        }

        /// <inheritdoc />
        public GlobalMethodRegistry GlobalMethodRegistry
        {
            get { return globalMethodRegistry; }
        }

        /// <inheritdoc />
        public IEnumerable<IPublicMethod /*IAggregationMethod*/> FindAggregationMethods(DataType dataType)
        {
            // The type's lossless cast list becomes the column types, so the candidates are those
            // types plus their common casts. GroupBy keeps the first method per exact name, in
            // order of first appearance.
            return FindLicensedAggregationMethods(dataType.CastsWithoutPrecisionLoss).GroupBy(m => m.Name).Select(g => g.First());
        }

        public IList<IPublicMethod> GetLicensedMethods(DataMethodCategory category)
        {
            Robustness.ValidateArgumentNotNull("category", category);
            IList<IPublicMethod> workFlowExtensionMethods;
            if (category == DataMethodCategory.AggregationMethod)
            {
                workFlowExtensionMethods = publicLicensedAggregationMethods;
            }
            else if (category == DataMethodCategory.ColumnMethod)
            {
                workFlowExtensionMethods = publicLicensedColumnMethods;
            }
            else if (category == DataMethodCategory.NavigationMethod)
            {
                workFlowExtensionMethods = publicLicensedNavigationMethods;
            }
            else
            {
                // Any category other than the three handled above throws an argument exception.
                throw ExceptionHelper.Argument("Only AggregationMethod and ColumnMethod are allowed as arguments for FindAllPublicMethods.");
            }

            // Fetched on every call, converted with AsDataMethod, and appended after the cached
            // methods of the same category.
            var expressionMethods = GetCurrentExpressionFunctions().Where(f => f.MethodCategory == category)
                .Select(f => f.AsDataMethod()).ToList();

            if (expressionMethods.Count > 0)
            {
                // Concat builds a new list, so the cached read-only list is left unchanged. When
                // there are no expression functions, the cached list itself is returned.
                workFlowExtensionMethods = workFlowExtensionMethods.Concat(expressionMethods).ToList();
            }

            return workFlowExtensionMethods;
        }

        private ImmutableList<DataFunctionExpressionFunction> GetCurrentExpressionFunctions()
        {
            return globalMethodRegistry.GetCurrentExpressionFunctions();
        }

        /// <inheritdoc />
        public IEnumerable<IPublicMethod> GetPublicMethods(params DataMethodCategory[] categories)
        {
            // With no arguments, all three categories are used, in the order aggregation, column,
            // navigation. Because this is an iterator, nothing runs until enumeration, and an
            // unsupported category throws only when it is reached.
            if (categories.Length == 0)
                categories = new DataMethodCategory[] { DataMethodCategory.AggregationMethod, DataMethodCategory.ColumnMethod, DataMethodCategory.NavigationMethod };
            foreach (DataMethodCategory category in categories)
            {
                foreach (IPublicMethod method in GetLicensedMethods(category))
                    yield return method;
            }
        }

        /// <summary>
        /// Checks whether a method exists in the method registry.
        /// </summary>
        /// <param name="methodName">The name of the method.</param>
        /// <returns><code>true</code> if the method exists, <code>false</code> if not.</returns>
        public bool HasMethod(string methodName)
        {
            // Searches every method the global registry enumerates, ignoring case, with no license
            // or obsolete filter.
            return globalMethodRegistry.Any(method => method.Name.Equals(methodName, StringComparison.OrdinalIgnoreCase));
        }
    }
}
