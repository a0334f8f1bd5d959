/*
 * Four web analysis states: executing, idle, canceled or error.
 */
namespace Elteno.Dxp.Web
{
    internal enum WebAnalysisStatus
    {
        Executing,
        Idle,
        Canceled,
        Error
    }
}
