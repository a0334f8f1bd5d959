/*
 * Abstract base grouping numeric literals such as IntegerValue under ConstantValue, adding no
 * members.
 */
namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Query
{
    internal abstract class NumericConstant : ConstantValue
    {
    }
}
