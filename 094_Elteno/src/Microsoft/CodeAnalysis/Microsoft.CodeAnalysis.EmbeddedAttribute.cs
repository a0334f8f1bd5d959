/*
 * Declares EmbeddedAttribute, an empty internal sealed attribute with default usage rules.
 */
namespace Microsoft.CodeAnalysis
{
    internal sealed class EmbeddedAttribute : System.Attribute
    {
    }
}
