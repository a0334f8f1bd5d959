/*
 * An empty, sealed attribute, applied as a marker to RefSafetyRulesAttribute.
 */
namespace Microsoft.CodeAnalysis
{
    internal sealed class EmbeddedAttribute : global::System.Attribute
    {
    }
}
