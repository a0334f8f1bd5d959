/*
 * Computes where a visual goes within the free space on a PDF page. One method scales the visual
 * to fit while keeping its aspect ratio; the other gives it the whole space.
 */
using System;
using System.Drawing;
using Elteno.Dxp.Internal;


namespace Elteno.Dxp.Application.Export.Pdf.ExportLogic.Operations
{
    [DoNotUseOutsideAssembly]
    internal static class OperationHelper
    {
        /// <summary>
        /// Takes the smaller scale factor so that neither side overflows. A 600x300 space and a
        /// 400x400 visual give factors 1.5 and 0.75, so the size is 300x300, X = 300 - 150 = 150
        /// and Y = 0.
        /// </summary>
        public static void GetVisualSizeAndLocation(Size spaceOnPdfPage, Size visualSize, out Size size, out Point location)
        {
            // Scale exactly (no cropping)
            var aspectWidth = (double)spaceOnPdfPage.Width / visualSize.Width;
            var aspectHeight = (double)spaceOnPdfPage.Height / visualSize.Height;
            var aspect = Math.Min(aspectWidth, aspectHeight);

            size = new Size((int)(aspect * visualSize.Width), (int)(aspect * visualSize.Height));
            location = new Point { X = (spaceOnPdfPage.Width / 2) - (size.Width / 2), Y = 0 };
        }

        public static void GetVisualSizeAndLocationWithFitting(Size spaceOnPdfPage, out Size size, out Point location)
        {
            size = spaceOnPdfPage;
            // Because the size equals the space, both terms cancel and the location is always (0,
            // 0).
            location = new Point { X = (spaceOnPdfPage.Width / 2) - (size.Width / 2), Y = (spaceOnPdfPage.Height / 2) - (size.Height / 2) };
        }
    }
}
