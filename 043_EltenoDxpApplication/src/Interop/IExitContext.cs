namespace Elteno.Dxp.Application.Interop
{
    using System.Runtime.InteropServices;

    using Elteno.Dxp.Internal;

    /// <summary>
    /// The COM interface of the context handed to the controller callback when the application has exited.
    /// </summary>
    [ApiVersion("2.0")]
    [Guid("d61165f3-4c7b-4de3-bcf4-8c5e3f31cf7d")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IExitContext
    {
    }
}
