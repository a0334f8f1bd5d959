/*
 * Reports an image size and produces a RichImage from an argument string and a seed.
 */
using System.Drawing;

namespace Elteno.Dxp.Web.Forms.Visuals
{
    internal interface IImageSource
    {
        Size GetImageSize();

        RichImage GetImage(string arguments, long seed);
    }
}
