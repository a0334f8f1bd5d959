/*
 * Answers whether a registry holds an aggregation method of a given name taking one column of a
 * given type.
 */
namespace Elteno.Dxp.Data.Computations
{
    internal static class TypeCheckExtensionMethods
    {
        public static bool HasAggregationMethod(this ITypeCheckMethodRegistry registry, string name, DataType argumentType)
        {
            // The calculation type that FindMethod fills in through ref is discarded; only a
            // non-null result counts.
            CalculationType calculationType = null;
            return registry.FindMethod(name, CalculationType.Columns(argumentType), DataMethodCategory.AggregationMethod, ref calculationType) != null;
        }
    }
}
