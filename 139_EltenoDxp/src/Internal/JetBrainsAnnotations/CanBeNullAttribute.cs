using System; 
using System.Diagnostics; 

namespace Elteno.Dxp.Internal.JetBrainsAnnotations 
{ 
    /// <summary> 
    /// Indicates that the value of the marked element could be <c>null</c> sometimes, 
    /// so checking for <c>null</c> is required before its usage. 
    /// <example><code> 
    /// [CanBeNull] public object Test() { return null; } 
    /// public void UseTest() { 
    ///   var p = Test(); 
    ///   var s = p.ToString(); // Warning: Possible 'System.NullReferenceException' 
    /// } 
    /// </code></example> 
    /// </summary> 
    [Conditional("DEBUG"), Conditional("RELEASE")] 
    [EltenoInternal]
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field |
    AttributeTargets.Parameter | AttributeTargets.Delegate, AllowMultiple = false, Inherited = true)] 
    public sealed class CanBeNullAttribute : Attribute 
    { 
    } 
} 
