using System;

namespace Elteno.Dxp.Cef
{
    /// <summary>
    /// An owner of a CEF browser that Instances tracks from creation until the browser closes, and
    /// that Instances.Shutdown disposes when it is still open.
    /// </summary>
    internal interface ICefDisposable : IDisposable
    {
    }
}
