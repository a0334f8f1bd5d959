using System;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;

namespace Elteno.Dxp.Data.Expressions
{    
    /* A delegate that received the item of type T as well as a 
     * property name. It should return true if the T item contains
     * this property, in which case the value is supplied through
     * the 'value' out parameter.
     */
    internal delegate bool TryGetProperty<T>(T item, string propertyName, out Object value);
}
