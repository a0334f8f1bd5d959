namespace Microsoft.CodeAnalysis
{
    using System;

    // ReSharper disable once UnusedType.Global
    // ReSharper disable once MemberCanBeInternal
    // ReSharper disable once IdentifierTypo
    /// <summary>
    /// EmbeddedAttribute required by C# 8.0 compiler.
    /// </summary>
    internal sealed class EmbeddedAttribute : Attribute
    {
    }
}
