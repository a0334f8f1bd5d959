/*
 * Merges CEF dirty rectangles into one bounding rectangle; the array must hold at least one
 * element, because index 0 is read first. For example, (0,0,10,10) and (20,5,5,5) give
 * (0,0,25,10).
 */
using System.Drawing;
using Xilium.CefGlue;

namespace Elteno.Dxp.Cef
{
    internal static class RectangleMerge
    {
        internal static Rectangle MergeDirty(CefRectangle[] dirtyRects)
        {
            CefRectangle cefRect = dirtyRects[0];
            var result = new Rectangle(cefRect.X, cefRect.Y, cefRect.Width, cefRect.Height);
            for (int i = 1; i < dirtyRects.Length; i++)
            {
                cefRect = dirtyRects[i];
                result = Rectangle.Union(result, new Rectangle(cefRect.X, cefRect.Y, cefRect.Width, cefRect.Height));
            }

            return result;
        }
    }
}
