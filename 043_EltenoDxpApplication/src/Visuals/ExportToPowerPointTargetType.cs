/*
 * Choice between a new and an already open presentation as export target.
 */
namespace Elteno.Dxp.Application.Visuals
{
    internal enum ExportToPowerPointTargetType
    {
        NewPresentation, OpenPresentation
    }
}
