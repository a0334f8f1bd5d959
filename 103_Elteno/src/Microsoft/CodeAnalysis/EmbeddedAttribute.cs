#if NETSTANDARD || NETFRAMEWORK

namespace Microsoft.CodeAnalysis
{
    /// <summary>
    /// Indicates that a type or a member is included in the assembly manifest of more than one assembly.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Class | System.AttributeTargets.Struct | System.AttributeTargets.Enum | System.AttributeTargets.Interface | System.AttributeTargets.Delegate)]
    internal sealed class EmbeddedAttribute : System.Attribute
    {
    }
}

#endif
