/*
 * COM-visible IUnknown-based callback interface with three notifications, each handed a context
 * object: loading views, started and exited.
 */
namespace Elteno.Dxp.Application.Interop
{
    using System.Runtime.InteropServices;

    using Elteno.Dxp.Internal;

    /// <summary>
    /// The Guid is this interface's COM identifier, which callers use to query for it, so it must
    /// stay unchanged.
    /// </summary>
    [ApiVersion("2.0")]
    [Guid("8b9a5de2-deb8-11db-97f1-0011d8b1a5f4")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IAnalysisApplicationControllerCallback
    {
        [ApiVersion("2.0")]
        void LoadViews(ILoadViewsContext context);

        [ApiVersion("2.0")]
        void Started(IStartContext context);

        [ApiVersion("2.0")]
        void Exited(IExitContext context);
    }
}
