namespace Elteno.Dxp.Internal.Search.SyntaxTree
{
    /// <summary>
    /// Looks up the property named <paramref name="propertyName"/> of <paramref name="item"/>;
    /// returns false when the item has no such property.
    /// </summary>
    internal delegate bool InternalTryGetProperty<T>(T item, string propertyName, out object value);
}
