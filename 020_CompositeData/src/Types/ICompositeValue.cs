using System;
using System.Data;
using Composite.Data.CompositeClient;

namespace Composite.Data.Types;

/// <summary>
/// Typed value paired with its database type, its ADO.NET DbType and its CLR type, plus a custom
/// type name where one applies.
/// </summary>
internal interface ICompositeValue
{
    /// <summary>
    /// Gets a value indicating whether this instance is a NULL
    /// value.
    /// </summary>
    bool IsNull { get; }

    /// <summary>
    /// Gets the Database type of this instance.
    /// </summary>
    CompositeDbType CompositeDbType { get; }
        
    /// <summary>
    /// Gets the ADO.NET data type of this instance.
    /// </summary>
    DbType DbType { get; }

    /// <summary>
    /// Gets the value of this instance.
    /// </summary>
    object Value { get; }

    /// <summary>
    /// Gets the System.Type data type of this instance.
    /// </summary>
    Type SystemType { get; }

    /// <summary>
    /// Gets the custom type name for SqlType.CompositeType
    /// and SqlType.Other.
    /// </summary>
    string CompositeTypeName { get; }
}
