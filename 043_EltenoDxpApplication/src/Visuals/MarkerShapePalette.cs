/*
 * Holds an ordered, mutable list of marker shapes that starts empty and is filled by one of two
 * presets. One preset is the full 45-shape set of solid, outline and line markers; the other is
 * its first 14 solid shapes. Each preset clears the list first, and the static Default property
 * returns a new palette filled with the full set.
 */
using System.Collections.Generic;

namespace Elteno.Dxp.Application.Visuals
{
    /// <summary>
    /// Describes the set of marker shapes that are provided by default.
    /// </summary>
    internal sealed class MarkerShapePalette
    {
        /// <summary>
        /// Empty until SetDefault or SetShapeBy runs.
        /// </summary>
        private List<MarkerType> markerShapes;

        public MarkerShapePalette()
        {
            this.markerShapes = new List<MarkerType>();
        }

        /// <summary>
        /// Returns the live list, so caller edits change this palette, and a later preset call
        /// discards them.
        /// </summary>
        public IList<MarkerType> Shapes
        {
            get { return this.markerShapes; }
        }

        public void SetDefault()
        {
            // Clearing first keeps a repeated call at 45 entries instead of appending duplicates.
            this.markerShapes.Clear();
            MarkerType[] defaults = {MarkerType.Square, MarkerType.Circle, MarkerType.Diamond, MarkerType.TriangleUp,
                MarkerType.TriangleDown, MarkerType.TriangleLeft, MarkerType.TriangleRight, MarkerType.HorizontalRectangle,
                MarkerType.VerticalRectangle, MarkerType.Plus, MarkerType.Cross, MarkerType.StarFour, MarkerType.StarFive,
                MarkerType.Pentagon, MarkerType.UpPointingArrow, MarkerType.DownPointingArrow, MarkerType.LeftPointingArrow,
                MarkerType.RightPointingArrow, MarkerType.SquareOutline, MarkerType.CircleOutline, MarkerType.DiamondOutline,
                MarkerType.TriangleUpOutline, MarkerType.TriangleDownOutline, MarkerType.TriangleLeftOutline, MarkerType.TriangleRightOutline,
                MarkerType.HorizontalRectangleOutline, MarkerType.VerticalRectangleOutline, MarkerType.PlusOutline, MarkerType.CrossOutline,
                MarkerType.StarFourOutline, MarkerType.StarFiveOutline, MarkerType.PentagonOutline, MarkerType.UpPointingArrowOutline,
                MarkerType.DownPointingArrowOutline, MarkerType.LeftPointingArrowOutline, MarkerType.RightPointingArrowOutline,
                MarkerType.HorizontalLine, MarkerType.VerticalLine, MarkerType.PlusLine, MarkerType.CrossLine, 
                MarkerType.StarSixLine, MarkerType.UpPointingArrowLine, MarkerType.DownPointingArrowLine, 
                MarkerType.LeftPointingArrowLine, MarkerType.RightPointingArrowLine};

            this.markerShapes.AddRange(defaults);
        }

        /// <summary>
        /// These 14 shapes are the same, in the same order, as the first 14 of the full preset.
        /// </summary>
        public void SetShapeBy()
        {
            this.markerShapes.Clear();
            MarkerType[] defaults = {MarkerType.Square, MarkerType.Circle, MarkerType.Diamond, MarkerType.TriangleUp,
                MarkerType.TriangleDown, MarkerType.TriangleLeft, MarkerType.TriangleRight, MarkerType.HorizontalRectangle,
                MarkerType.VerticalRectangle, MarkerType.Plus, MarkerType.Cross, MarkerType.StarFour, MarkerType.StarFive,
                MarkerType.Pentagon};

            this.markerShapes.AddRange(defaults);
        }

        public static MarkerShapePalette Default
        {
            get
            {
                // A fresh instance is built on every read, so changes to one returned palette
                // never reach the next.
                MarkerShapePalette palette = new MarkerShapePalette();
                palette.SetDefault();
                return palette;
            }
        }

    }
}
