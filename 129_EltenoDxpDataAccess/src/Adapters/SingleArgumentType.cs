using System;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Adapters;

/// <summary>
/// This class represents the argument type of a single argument.
/// </summary>
[DataAccessApi]
public abstract class SingleArgumentType : ArgumentType
{
    /// <summary>
    /// Implicitly converts a <see cref="DataValueType"/> to a <see cref="SingleArgumentType"/>.
    /// </summary>
    /// <param name="valueType">The value type to convert.</param>
    /// <returns>The argument type.</returns>
    public static implicit operator SingleArgumentType(DataValueType valueType) => Single(valueType);
}
