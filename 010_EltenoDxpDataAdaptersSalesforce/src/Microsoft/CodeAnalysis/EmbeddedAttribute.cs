/*
 * Defines an internal, sealed marker attribute that holds no data and does nothing when
 * constructed. It may appear once per target on assemblies, modules, types, members, parameters
 * and return values, and it is not inherited by derived types. It is applied to itself and to the
 * attribute in RefSafetyRulesAttribute.cs.
 */
namespace Microsoft.CodeAnalysis
{
  /// <summary>
  /// ExcludeFromCodeCoverage keeps this type out of coverage reports, and DebuggerNonUserCode lets
  /// the debugger step over it.
  /// </summary>
  [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
  [global::System.Diagnostics.DebuggerNonUserCode]
  [global::System.Runtime.CompilerServices.CompilerGenerated]
  [global::Microsoft.CodeAnalysis.Embedded]
  [global::System.AttributeUsage(global::System.AttributeTargets.Assembly | global::System.AttributeTargets.Class | global::System.AttributeTargets.Delegate | global::System.AttributeTargets.Enum | global::System.AttributeTargets.Event | global::System.AttributeTargets.Field | global::System.AttributeTargets.Interface | global::System.AttributeTargets.Method | global::System.AttributeTargets.Module | global::System.AttributeTargets.Parameter | global::System.AttributeTargets.Property | global::System.AttributeTargets.ReturnValue | global::System.AttributeTargets.Struct, AllowMultiple = false, Inherited = false)]
  internal sealed class EmbeddedAttribute : global::System.Attribute
  {
    #pragma warning disable SA1649 // SA1649FileNameMustMatchTypeName
    #pragma warning disable SA1204 // StaticElementsMustAppearBeforeInstanceElements
    #pragma warning disable SA1402 // FileMayOnlyContainASingleType
    #pragma warning disable SA1502 // ElementMustNotBeOnASingleLine
    /// <summary>
    /// There are no parameters, so every use of the attribute takes no arguments.
    /// </summary>
    public EmbeddedAttribute()
      : base()
    {
      return;
    }
    #pragma warning restore SA1649 // SA1649FileNameMustMatchTypeName
    #pragma warning restore SA1204 // StaticElementsMustAppearBeforeInstanceElements
    #pragma warning restore SA1402 // FileMayOnlyContainASingleType
    #pragma warning restore SA1502 // ElementMustNotBeOnASingleLine
  }
}
