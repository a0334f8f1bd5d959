/*
 * Declares an attribute that may appear once per module and stores a single integer version,
 * supplied at construction, in a public field.
 */
namespace System.Runtime.CompilerServices
{
  [global::System.AttributeUsage(AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
  [global::Microsoft.CodeAnalysis.Embedded]
  [global::System.Diagnostics.DebuggerNonUserCode]
  [global::System.Runtime.CompilerServices.CompilerGenerated]
  [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
  internal sealed class RefSafetyRulesAttribute : global::System.Attribute
  {
    public int Version;

    public RefSafetyRulesAttribute(int version)
      : base()
    {
      // The version is stored exactly as given, with no range check.
      this.Version = version;
      return;
    }
  }
}
