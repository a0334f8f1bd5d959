/*
 * Lookup point for calculation methods: by name, by category, or as aggregations for a data type.
 * It also exposes a nested registry used for type checking.
 */
using System.Collections.Generic;

using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.Computations.Internals;

namespace Elteno.Dxp.Data.Computations
{
	internal interface IMethodRegistry
	{
		ITypeCheckMethodRegistry TypeCheckMethodRegistry { get; }
		IEnumerable<IPublicMethod> FindAggregationMethods(DataType dataType);
		IEnumerable<IPublicMethod> GetPublicMethods(params DataMethodCategory[] categories);
		bool HasMethod(string methodName);
	}
}
