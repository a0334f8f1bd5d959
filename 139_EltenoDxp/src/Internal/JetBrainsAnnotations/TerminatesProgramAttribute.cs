using System;

namespace Elteno.Dxp.Internal.JetBrainsAnnotations
{
    /// <summary>
    /// Indicates that the marked method unconditionally terminates control flow execution.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    internal sealed class TerminatesProgramAttribute : Attribute
    {
    }
}
