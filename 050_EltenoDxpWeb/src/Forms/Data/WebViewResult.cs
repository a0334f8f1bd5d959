/*
 * Three possible results of a web view: Ok, Cancel or None.
 */
namespace Elteno.Dxp.Web.Forms.Data
{
    internal enum WebViewResult
    {
        Ok,
        Cancel,
        None,
    }
}
