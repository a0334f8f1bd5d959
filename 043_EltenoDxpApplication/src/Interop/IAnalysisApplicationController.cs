/*
 * COM-visible interface through which a client starts the application with a callback object,
 * optionally with a command line, and asks it to exit.
 */
namespace Elteno.Dxp.Application.Interop
{
    using System.Runtime.InteropServices;

    using Elteno.Dxp.Internal;

    /// <summary>
    /// Declared as IUnknown-only, so COM callers reach methods by vtable slot in declaration order;
    /// reordering or inserting methods breaks existing callers.
    /// </summary>
    [ApiVersion("2.0")]
    [Guid("8b9a5de1-deb8-11db-97f1-0011d8b1a5f4")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IAnalysisApplicationController
    {
        [ApiVersion("2.0")]
        void Start([MarshalAs(UnmanagedType.IUnknown)] object callback);
        
        [ApiVersion("3.1.0")]
        void StartWithCommandLine([MarshalAs(UnmanagedType.IUnknown)] object callback, string commandLine);

        [ApiVersion("2.0")]
        void Exit();
    }
}
