/*
 * Marker shapes numbered 1 to 45 with no zero member, so default(PreferenceMarkerType), which is
 * 0, matches no named shape.
 */
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Application.UserPreferences
{
    [PersistenceVersion(2, 0)]
    internal enum PreferenceMarkerType
    {
        /// <summary>
        /// Filled shapes take 1 to 14.
        /// </summary>
        Square = 1,
        Circle = 2,
        Diamond = 3,
        TriangleUp = 4,
        TriangleDown = 5,
        TriangleLeft = 6,
        TriangleRight = 7,
        StarFour = 8,
        StarFive = 9,
        Pentagon = 10,
        HorizontalRectangle = 11,
        VerticalRectangle = 12,
        Plus = 13,
        Cross = 14,
        /// <summary>
        /// 15 to 28 are outline forms of the filled shapes, but Plus and Cross outlines come before
        /// the rectangle outlines here.
        /// </summary>
        SquareOutline = 15,
        CircleOutline = 16,
        DiamondOutline = 17,
        TriangleUpOutline = 18,
        TriangleDownOutline = 19,
        TriangleLeftOutline = 20,
        TriangleRightOutline = 21,
        StarFourOutline = 22,
        StarFiveOutline = 23,
        PentagonOutline = 24,
        PlusOutline = 25,
        CrossOutline = 26,
        HorizontalRectangleOutline = 27,
        VerticalRectangleOutline = 28,
        /// <summary>
        /// 29 to 33 are line shapes.
        /// </summary>
        HorizontalLine = 29,
        VerticalLine = 30,
        PlusLine = 31,
        CrossLine = 32,
        StarSixLine = 33,
        RightPointingArrow = 34,
        LeftPointingArrow = 35,
        UpPointingArrow = 36,
        DownPointingArrow = 37,
        RightPointingArrowOutline = 38,
        LeftPointingArrowOutline = 39,
        UpPointingArrowOutline = 40,
        DownPointingArrowOutline = 41,
        RightPointingArrowLine = 42,
        LeftPointingArrowLine = 43,
        UpPointingArrowLine = 44,
        DownPointingArrowLine = 45
    }
}
