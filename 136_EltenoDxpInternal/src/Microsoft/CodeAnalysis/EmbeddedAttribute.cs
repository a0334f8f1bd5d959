/*
 * Declares an empty internal sealed attribute class that serves only as a marker.
 */
namespace Microsoft.CodeAnalysis
{
    using System;

    internal sealed class EmbeddedAttribute : Attribute
    {
    }
}
