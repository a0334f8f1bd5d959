/*
 * Declares an empty attribute type with only a parameterless constructor.
 */
using System;

namespace Microsoft.CodeAnalysis
{
    internal sealed class EmbeddedAttribute : Attribute
    {
        public EmbeddedAttribute() { }
        
    }
}
