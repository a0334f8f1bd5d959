namespace Elteno.Dxp.Application.Interop
{
    using System.Runtime.InteropServices;

    using Elteno.Dxp.Internal;

    /// <summary>
    /// The COM interface of the context handed to the controller callback when the application has started.
    /// </summary>
    [ApiVersion("2.0")]
    [Guid("6c2f475c-8113-45f9-be7c-118af129dadb")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IStartContext
    {
    }
}
