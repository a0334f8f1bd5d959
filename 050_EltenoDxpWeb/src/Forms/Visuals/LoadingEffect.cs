/*
 * Two loading display modes, None or Fading, limited to this assembly.
 */
namespace Elteno.Dxp.Web.Forms.Visuals
{
    [Internal.DoNotUseOutsideAssembly]
    internal enum LoadingEffect
    {
        None,
        Fading
    }
}
