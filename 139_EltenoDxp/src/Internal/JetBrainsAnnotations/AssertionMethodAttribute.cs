using System;

namespace Elteno.Dxp.Internal.JetBrainsAnnotations
{
    /// <summary>
    /// Indicates that the marked method unconditionally terminates control flow execution when evaluated to true.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    internal sealed class AssertionMethodAttribute : Attribute
    {
    }
}
