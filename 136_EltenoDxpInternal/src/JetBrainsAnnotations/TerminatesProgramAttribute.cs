#pragma warning disable 1591

using System;

namespace Elteno.Dxp.Internal.JetBrainsAnnotations
{
    /// <summary>
    /// Indicates that the marked method terminates the program.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    internal sealed class TerminatesProgramAttribute : Attribute
    {
    }
}
