/*
 * Lists the two rendering backends, which GraphicsFactory.IsRunning is asked about.
 */
namespace Elteno.Dxp.Drawing
{
    internal enum GraphicsBackend
    {
        SystemDrawing,
        Skia
    }
}
