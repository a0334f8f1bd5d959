/*
 * Declares two converter delegates: an untyped object-to-object form, and a generic form whose
 * input is contravariant and whose result is covariant.
 */
namespace Elteno.Dxp.Data.Adapters.Internals.TypeMapping
{
    internal delegate object ValueConverter(object value);

    internal delegate TResult ValueConverter<in TValue, out TResult>(TValue value);
}
