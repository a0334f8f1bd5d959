using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed
{
    /*
     * The IParsedConstant interface is used specifically for constants of
     * the ParsedConstant<T> derived class, since we need a non-generic way to
     * work with constants. Perhaps with C# version 4.0, dynamic type would work,
     * but I haven't tested it.
     */
    [DoNotUseOutsideAssembly]
    internal interface IParsedConstant
    {
        /// <summary>
        /// Non-generic access to the constant's type and value.
        /// </summary>
        DataType DataType { get; }
        object   Value    { get; }

        /// <summary>
        /// Returns a new select item with the value converted to newType.
        /// </summary>
        ParsedSelectItem Cast(DataType newType);
    }
}
