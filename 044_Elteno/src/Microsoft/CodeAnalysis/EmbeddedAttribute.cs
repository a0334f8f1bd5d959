#pragma warning disable 436
// ReSharper disable once CheckNamespace
namespace Microsoft.CodeAnalysis
{
    /// <summary>
    /// Warning 436 is suppressed because a type with this name may also come from a referenced
    /// assembly.
    /// </summary>
    internal sealed class EmbeddedAttribute : System.Attribute
    {
    }
}
#pragma warning restore 436
