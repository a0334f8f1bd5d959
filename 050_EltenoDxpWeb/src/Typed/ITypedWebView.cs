/*
 * Typed web view contract: an initialization function name, its class-typed covariant argument,
 * and a mapping from exceptions to TypedWebViewException.
 */
namespace Elteno.Dxp.Web.Typed
{
    internal interface ITypedWebView<out TInitializationArg>
        where TInitializationArg : class
    {
        string InitializationFunction { get; }
        TInitializationArg InitializationArg { get; }
        TypedWebViewException TransformException(System.Exception ex);
    }
}
