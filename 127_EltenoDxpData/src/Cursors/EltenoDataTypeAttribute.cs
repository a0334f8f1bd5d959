using System;

namespace Elteno.Dxp.Data.Cursors
{
    /// <summary>
    /// Marks a generic type parameter that must be one of the value types a data column can hold
    /// (int, long, double, string, DateTime, ...).
    /// </summary>
    [AttributeUsage(AttributeTargets.GenericParameter)]
    internal sealed class EltenoDataTypeAttribute : Attribute
    {
    }
}
