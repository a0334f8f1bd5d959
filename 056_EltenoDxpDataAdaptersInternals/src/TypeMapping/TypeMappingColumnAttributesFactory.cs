/*
 * Delegate that receives a mutable column schema and returns nothing.
 */
namespace Elteno.Dxp.Data.Adapters.Internals.TypeMapping
{
    using Elteno.Dxp.Data.Access;

    internal delegate void TypeMappingColumnAttributesFactory(MutableDataColumnSchema column);
}
