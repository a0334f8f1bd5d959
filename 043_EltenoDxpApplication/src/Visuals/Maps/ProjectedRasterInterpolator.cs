/*
 * Reprojects a raster from one geographic projection to another by laying a triangle mesh over the
 * target image. Each mesh vertex is projected into the source image's pixel space, and each
 * triangle's pixels are copied by nearest-neighbour sampling from the matching source triangle.
 * GenerateTriangleStrips builds the vertices and strip indices. ProjectImage projects the vertices
 * and splits the triangles across four tasks. InterpolateTriangle fills one triangle using
 * GetPixel and SetPixel on the locked bitmap memory.
 */
using System.Drawing;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Elteno.Dxp.Application.Visuals.Components;
using System.Runtime.InteropServices;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Drawing.Enums;

namespace Elteno.Dxp.Application.Visuals.Maps;

/// <summary>
/// Methods for interpolating an image to a different projection
/// </summary>
internal static class ProjectedRasterInterpolator
{
    /// <summary>
    /// Caps the mesh at 100 rows and 100 columns, so at most 20,000 triangles, however large the
    /// target image is.
    /// </summary>
    private const int MaxNumberOfRowsColumns = 100;

    internal static SfBitmap ProjectImage(SfImage sourceImage,
        SfImage targetImage,
        GeographicExtent sourceExtent,
        GeographicExtent targetExtent)
    {
        // Aims for cells of roughly 250 pixels. For example, a 1000x600 target gives 3 rows and 4
        // columns.
        int rows = (int)Math.Ceiling(targetImage.Height / 250d);
        int columns = (int)Math.Ceiling(targetImage.Width / 250d);
        rows = Math.Min(rows, MaxNumberOfRowsColumns);
        columns = Math.Min(columns, MaxNumberOfRowsColumns);
        // Integer division; in the 1000x600 example each cell is 250x200 pixels.
        int triangleWidth = targetImage.Width / columns;
        int triangleHeight = targetImage.Height / rows;

        // A 250x200 cell has a diagonal of about 320.2 pixels, so the step is about 0.0031.
        // Sampling then advances roughly one pixel per step along the longest triangle edge, so
        // few target pixels are left unvisited.
        double triangleDiagonalLength = Math.Sqrt(Math.Pow(triangleWidth, 2) + Math.Pow(triangleHeight, 2));
        double interpolationIncrement = 1d / triangleDiagonalLength;

        using (SfBitmap sourceBitmap = new SfBitmap(sourceImage))
        {
            SfBitmap targetBitmap = new SfBitmap(targetImage.Width, targetImage.Height, SfPixelFormat.Format32bppArgb);
            SfBitmapData? sourceBitmapData;
            SfBitmapData? targetBitmapData;

            // Both bitmaps are locked as 32bpp ARGB, so GetPixel and SetPixel can treat every
            // pixel as one 4-byte integer.
            sourceBitmapData = sourceBitmap.LockBits(SfImageLockMode.ReadOnly, SfPixelFormat.Format32bppArgb);
            targetBitmapData = targetBitmap.LockBits(SfImageLockMode.ReadWrite, SfPixelFormat.Format32bppArgb);

            List<PointF> projectedPoints = [];

            try
            {
                // Scale factors between source pixels and source geographic units, used below to
                // place projected points into source pixel space.
                double widthGeographicExtentToImageFactor = sourceBitmapData.Width / sourceExtent.XRange.Span;
                double heightGeographicExtentToImageFactor = sourceBitmapData.Height / sourceExtent.YRange.Span;

                double imageToWidthGeographicExtentFactor = targetExtent.XRange.Span / targetImage.Width;
                double imageToHeightGeographicExtentFactor = targetExtent.YRange.Span / targetImage.Height;

                Matrix2D matrix = new Matrix2D();
                matrix.Scale(widthGeographicExtentToImageFactor, -heightGeographicExtentToImageFactor);
                matrix.Translate(-sourceExtent.XRange.Low, -sourceExtent.YRange.High);
                GenerateTriangleStrips(rows, columns, new RectangleF(0, 0, targetImage.Width, targetImage.Height),
                    out List<PointD> pointsToBeProjected,
                    out List<int> indeces);

                foreach (PointD p in pointsToBeProjected)
                {
                    // Converts a target pixel position into target geographic coordinates. The Y
                    // axis is flipped because pixel rows grow downward from the North edge.
                    double coordinateX = (p.X * imageToWidthGeographicExtentFactor) + targetExtent.West;
                    double coordinateY = -(p.Y * imageToHeightGeographicExtentFactor) + targetExtent.North;
                    PointD projectedPoint = targetExtent.Projection.ProjectTo(sourceExtent.Projection,
                        new PointD(coordinateX, coordinateY),
                        clampOutliers: true);
                    // Converts the projected geographic point into source pixel coordinates,
                    // measured from the source's West and North edges.
                    double projectedPointX = (projectedPoint.X - sourceExtent.West) * widthGeographicExtentToImageFactor;
                    double projectedPointY = (-projectedPoint.Y + sourceExtent.North) * heightGeographicExtentToImageFactor;
                    projectedPoints.Add(new PointF((float)projectedPointX, (float)projectedPointY));
                }

                // The triangles are split into four contiguous ranges, one per task, so the tasks
                // can run without sharing loop state.
                Task[] tasks = new Task[4];
                int numberOfTriangles = rows * columns * 2;
                int trianglesPerLine = columns * 2;
                for (int t = 0; t < tasks.Length; t++)
                {
                    int taskIndex = t;
                    tasks[t] = Task.Factory.StartNew(
                        () =>
                        {
                            int startTriangle = Convert.ToInt32((taskIndex * numberOfTriangles) / 4);
                            // Maps a triangle number to its position in the index list. Each row
                            // occupies columns*2+3 entries: two per vertex column plus a -1
                            // separator. In the 1000x600 example (24 triangles, stride 11), task 1
                            // covers triangles 6 to 12, giving indices 6 to 15.
                            int startIndex = Convert.ToInt32(((indeces.Count / rows) * Math.Floor(startTriangle / (double)trianglesPerLine)) + (startTriangle % trianglesPerLine));
                            double endTriangle = ((taskIndex + 1d) * numberOfTriangles) / 4d;
                            int endIndex = Convert.ToInt32(((indeces.Count / rows) * Math.Floor(endTriangle / trianglesPerLine)) + (endTriangle % trianglesPerLine));

                            // The last task's end lands on the list's length. Clamping it keeps
                            // i+2 inside the list.
                            if (endIndex >= indeces.Count)
                            {
                                endIndex = indeces.Count - 2;
                            }

                            for (int i = startIndex; i < endIndex; i++)
                            {
                                // skip -1 indexes
                                if (indeces[i + 2] == -1)
                                {
                                    // The third vertex is a row separator. Adding 2, plus the
                                    // loop's increment, moves i to the first index of the next
                                    // row's strip.
                                    i += 2;
                                    continue;
                                }

                                // In a triangle strip, every three consecutive indices form a
                                // triangle. The target-space vertices are the output and the
                                // projected source-space vertices are the input.
                                InterpolateTriangle(interpolationIncrement,
                                sourceBitmapData,
                                targetBitmapData,
                                new PointD(pointsToBeProjected[indeces[i]].X, pointsToBeProjected[indeces[i]].Y),
                                new PointD(pointsToBeProjected[indeces[i + 1]].X, pointsToBeProjected[indeces[i + 1]].Y),
                                new PointD(pointsToBeProjected[indeces[i + 2]].X, pointsToBeProjected[indeces[i + 2]].Y),
                                 new PointD(projectedPoints[indeces[i]].X, projectedPoints[indeces[i]].Y),
                                new PointD(projectedPoints[indeces[i + 1]].X, projectedPoints[indeces[i + 1]].Y),
                                new PointD(projectedPoints[indeces[i + 2]].X, projectedPoints[indeces[i + 2]].Y));
                            }

                            return;
                        });
                }

                // All tasks must finish before the finally block unlocks the bitmaps they read and
                // write.
                Task.WaitAll(tasks);
            }
            finally
            {
                sourceBitmap.UnlockBits(sourceBitmapData);
                targetBitmap.UnlockBits(targetBitmapData);
            }

            // The source bitmap is disposed by the using block. The returned target bitmap belongs
            // to the caller.
            return targetBitmap;
        }
    }

    private static void InterpolateTriangle(double interpolationIncrement,
        SfBitmapData inputBitmapData,
        SfBitmapData outputBitmapData,
        PointD outputVertexA,
        PointD outputVertexB,
        PointD outputVertexC,
        PointD inputVertexA,
        PointD inputVertexB,
        PointD inputVertexC)
    {
        // Walks the triangle in barycentric steps from vertex A along AB (i) and AC (j), with i+j
        // below 1. The same weights map each output sample to its input sample.
        for (double i = 0; i < 1; i += interpolationIncrement)
        {
            for (double j = 0; j < 1 - i; j += interpolationIncrement)
            {
                double outputX = Math.Round(outputVertexA.X + (i * (outputVertexB.X - outputVertexA.X)) + (j * (outputVertexC.X - outputVertexA.X)));
                double outputY = Math.Round(outputVertexA.Y + (i * (outputVertexB.Y - outputVertexA.Y)) + (j * (outputVertexC.Y - outputVertexA.Y)));

                double inputX = Math.Round(inputVertexA.X + (i * (inputVertexB.X - inputVertexA.X)) + (j * (inputVertexC.X - inputVertexA.X)));
                double inputY = Math.Round(inputVertexA.Y + (i * (inputVertexB.Y - inputVertexA.Y)) + (j * (inputVertexC.Y - inputVertexA.Y)));

                // Samples outside either image are dropped, for instance where projected points
                // fall beyond the source image.
                if (inputX < 0 || inputX >= inputBitmapData.Width || inputY < 0 || inputY >= inputBitmapData.Height || outputX < 0
                    || outputX >= outputBitmapData.Width || outputY < 0 || outputY >= outputBitmapData.Height)
                {
                    continue;
                }

                SetPixel(outputBitmapData, (int)outputX, (int)outputY, GetPixel(inputBitmapData, (int)inputX, (int)inputY));
            }
        }
    }

    private static void GenerateTriangleStrips(
        int rows,
        int columns,
        RectangleF destinationRectangle,
        out List<PointD> pointsToBeProjected,
        out List<int> indeces)
    {
        pointsToBeProjected = [];
        indeces = [];

        // Creates (rows+1)*(columns+1) grid vertices in row-major order across the destination
        // rectangle.
        for (int i = 0; i <= rows; i++)
        {
            for (int j = 0; j <= columns; j++)
            {
                pointsToBeProjected.Add(new PointD(
                    (j * (destinationRectangle.Width / columns)) + destinationRectangle.X,
                    (i * (destinationRectangle.Height / rows)) + destinationRectangle.Y));

                if (i >= rows)
                {
                    continue;
                }

                // Interleaves each vertex in row i with the one below it. The 2*(columns+1)
                // indices added per row form that row's strip of 2*columns triangles.
                indeces.Add(j + (i * (columns + 1)));
                indeces.Add(j + ((i + 1) * (columns + 1)));
            }

            // A -1 marks the end of each row's strip, and ProjectImage skips it. The last row of
            // vertices adds no strip indices, only an extra separator.
            indeces.Add(-1);
         }

        // Removes that extra separator, leaving exactly one -1 after every strip. The index count
        // is then rows*(columns*2+3), which ProjectImage relies on.
        indeces.RemoveAt(indeces.Count - 1);
    }

    private static int GetPixel(SfBitmapData data, int x, int y)
    {
        // Reads the 4-byte pixel at column x of row y, using Stride to step between rows.
        return Marshal.ReadInt32(data.Scan0 + (y * data.Stride) + (x * 4));
    }

    private static void SetPixel(SfBitmapData data, int x, int y, int color)
    {
        Marshal.WriteInt32(data.Scan0 + (y * data.Stride) + (x * 4), color);
    }
}
