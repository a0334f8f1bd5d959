/*
 * Holds fixed color tables and helpers that pick and compare colors. The main palette is a flat
 * array of seven rows by nine columns, and the marking, table and default sets are taken from it
 * by index, so they change when its entries do. A nested class keeps an older seven-by-eight
 * palette with its own default order. SelectColors counts how often each color is already used and
 * returns unused palette colors first, then reuses palette colors from least to most used;
 * ToBundles turns colors into JSON bundles holding an rgb() string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using Elteno.Dxp.Framework.Styles;

namespace Elteno.Dxp.Framework.Drawing
{
    internal static class ColorPalette
    {

        /// <summary>
        /// Row width of PaletteColors: the color at row r and column c sits at index r * 9 + c, so
        /// index 24 is row 2, column 6.
        /// </summary>
        internal const int PaletteColumnCount = 9;
        /// <summary>
        /// The last column of each PaletteColors row holds the greys, from white in row 0 down to
        /// (35,35,35) in row 6; the derived sets below leave this column out.
        /// </summary>
        internal const int GreyPaletteColumnIndex = 8;

        /// <summary>
        /// Seven rows of nine colors, 63 in all. The other tables index into it, and static
        /// initializers run in textual order, so this array must stay declared above them or they
        /// would read a null array while the type initializes.
        /// </summary>
        internal static readonly Color[] PaletteColors = new[]
        {
            // Row 0
            Color.FromArgb(207, 219, 255),
            Color.FromArgb(255, 213, 207),
            Color.FromArgb(255, 249, 207),
            Color.FromArgb(207, 255, 207),
            Color.FromArgb(255, 207, 249),
            Color.FromArgb(207, 236, 255),
            Color.FromArgb(255, 227, 207),
            Color.FromArgb(236, 207, 255),
            Color.FromArgb(255, 255, 255),
            // Row 1
            Color.FromArgb(158, 182, 255),
            Color.FromArgb(255, 171, 158),
            Color.FromArgb(255, 236, 158),
            Color.FromArgb(158, 255, 200),
            Color.FromArgb(255, 158, 242),
            Color.FromArgb(158, 218, 255),
            Color.FromArgb(255, 198, 157),
            Color.FromArgb(216, 158, 255),
            Color.FromArgb(241, 241, 241),
            // Row 2
            Color.FromArgb(100, 137, 250),
            Color.FromArgb(250, 120, 100),
            Color.FromArgb(255, 222, 92),
            Color.FromArgb(114, 236, 166),
            Color.FromArgb(237, 114, 221),
            Color.FromArgb(114, 190, 237),
            Color.FromArgb(250, 162, 100),
            Color.FromArgb(188, 114, 237),
            Color.FromArgb(201, 201, 201),
            // Row 3
            Color.FromArgb(55, 95, 219),
            Color.FromArgb(219, 77, 55),
            Color.FromArgb(219, 186, 55),
            Color.FromArgb(55, 219, 126),
            Color.FromArgb(219, 55, 197),
            Color.FromArgb(55, 156, 219),
            Color.FromArgb(219, 123, 55),
            Color.FromArgb(154, 55, 219),
            Color.FromArgb(170, 170, 170),
            // Row 4
            Color.FromArgb(35, 65, 159),
            Color.FromArgb(158, 51, 35),
            Color.FromArgb(158, 133, 35),
            Color.FromArgb(35, 158, 88),
            Color.FromArgb(158, 35, 142),
            Color.FromArgb(35, 111, 158),
            Color.FromArgb(158, 86, 35),
            Color.FromArgb(109, 35, 158),
            Color.FromArgb(122, 122, 122),
            // Row 5
            Color.FromArgb(36, 55, 114),
            Color.FromArgb(115, 47, 37),
            Color.FromArgb(115, 99, 37),
            Color.FromArgb(37, 115, 71),
            Color.FromArgb(135, 0, 117),
            Color.FromArgb(37, 85, 115),
            Color.FromArgb(115, 69, 37),
            Color.FromArgb(84, 37, 115),
            Color.FromArgb(79, 79, 79),
            // Row 6
            Color.FromArgb(51, 51, 255),
            Color.FromArgb(255, 78, 51),
            Color.FromArgb(255, 214, 51),
            Color.FromArgb(51, 255, 139),
            Color.FromArgb(255, 51, 228),
            Color.FromArgb(51, 177, 255),
            Color.FromArgb(255, 136, 51),
            Color.FromArgb(173, 51, 255),
            Color.FromArgb(35, 35, 35)
        };

        /// <summary>
        /// Row 6, columns 0 to 7 (indices 54 to 61), leaving out the grey at index 62.
        /// </summary>
        internal static readonly Color[] MarkingPaletteColors = new[]
        {
            PaletteColors[54], PaletteColors[55], PaletteColors[56], PaletteColors[57],
            PaletteColors[58], PaletteColors[59], PaletteColors[60], PaletteColors[61]
        };

        /// <summary>
        /// Twenty colors: row 2 columns 0 to 7 (18 to 25), then row 1 columns 0 to 7 (9 to 16),
        /// then the first four of row 3 (27 to 30).
        /// </summary>
        internal static readonly Color[] TablePaletteColors = new[]
        {
            PaletteColors[18], PaletteColors[19], PaletteColors[20], PaletteColors[21],
            PaletteColors[22], PaletteColors[23], PaletteColors[24], PaletteColors[25],
            PaletteColors[9], PaletteColors[10], PaletteColors[11], PaletteColors[12],
            PaletteColors[13], PaletteColors[14], PaletteColors[15], PaletteColors[16],
            PaletteColors[27], PaletteColors[28], PaletteColors[29], PaletteColors[30]
        };

        /// <summary>
        /// The two ends equal PaletteColors[0] and PaletteColors[36], the first column of rows 0
        /// and 4, but they are separate literals, so editing the palette does not move them.
        /// </summary>
        internal static readonly Tuple<Color, Color> DefaultContinousColorRange = new Tuple<Color, Color>(Color.FromArgb(207, 219, 255), Color.FromArgb(35, 65, 159));

        /// <summary>
        /// Forty-eight colors taken a row at a time in the order 2, 1, 4, 0, 3, 5, each row giving
        /// columns 0 to 7; row 6 and the grey column are not used.
        /// </summary>
        internal static readonly Color[] DefaultColors = new[]
        {
            // Row 2
            PaletteColors[18], PaletteColors[19], PaletteColors[20], PaletteColors[21], PaletteColors[22],
            PaletteColors[23], PaletteColors[24], PaletteColors[25],
            // Row 1
            PaletteColors[9], PaletteColors[10], PaletteColors[11], PaletteColors[12],
            PaletteColors[13], PaletteColors[14], PaletteColors[15], PaletteColors[16],
            // Row 4
            PaletteColors[36], PaletteColors[37], PaletteColors[38], PaletteColors[39], 
            PaletteColors[40], PaletteColors[41], PaletteColors[42], PaletteColors[43],
            // Row 0
            PaletteColors[0], PaletteColors[1], PaletteColors[2], PaletteColors[3],
            PaletteColors[4], PaletteColors[5], PaletteColors[6], PaletteColors[7],
            // Row 3
            PaletteColors[27], PaletteColors[28], PaletteColors[29], PaletteColors[30],
            PaletteColors[31], PaletteColors[32], PaletteColors[33], PaletteColors[34],
            // Row 5
            PaletteColors[45], PaletteColors[46], PaletteColors[47], PaletteColors[48],
            PaletteColors[49], PaletteColors[50], PaletteColors[51], PaletteColors[52]
        };

        /// <summary>
        /// A standalone list of 35 colors, not drawn from PaletteColors.
        /// </summary>
        internal static readonly Color[] ClassicCategoricalColors = new[]
        {
            Color.FromArgb(253, 2, 108),
            Color.FromArgb(70, 130, 184),
            Color.FromArgb(165, 210, 45),
            Color.FromArgb(245, 204, 10),
            Color.FromArgb(254, 140, 1),
            Color.FromArgb(107, 148, 148),
            Color.FromArgb(185, 124, 70),
            Color.FromArgb(132, 172, 208),
            Color.FromArgb(194, 225, 115),
            Color.FromArgb(249, 221, 91),
            Color.FromArgb(254, 86, 157),
            Color.FromArgb(254, 179, 86),
            Color.FromArgb(156, 184, 184),
            Color.FromArgb(208, 168, 132),
            Color.FromArgb(58, 108, 154),
            Color.FromArgb(137, 175, 37),
            Color.FromArgb(204, 170, 9),
            Color.FromArgb(210, 2, 90),
            Color.FromArgb(211, 117, 1),
            Color.FromArgb(89, 123, 123),
            Color.FromArgb(154, 104, 58),
            Color.FromArgb(101, 151, 197),
            Color.FromArgb(180, 218, 80),
            Color.FromArgb(247, 213, 51),
            Color.FromArgb(253, 45, 133),
            Color.FromArgb(254, 159, 44),
            Color.FromArgb(132, 166, 166),
            Color.FromArgb(197, 147, 101),
            Color.FromArgb(46, 96, 114),
            Color.FromArgb(109, 140, 30),
            Color.FromArgb(164, 136, 6),
            Color.FromArgb(169, 1, 72),
            Color.FromArgb(169, 94, 1),
            Color.FromArgb(71, 99, 99),
            Color.FromArgb(123, 83, 47)
        };

        /// <summary>
        /// Seventeen colors, paired by position with CategoricalAccessibleDarkColors; the entries
        /// at positions 1, 4, 8, 9, 10 and 13 are identical in both lists.
        /// </summary>
        internal static readonly Color[] CategoricalAccessibleLightColors = new[]
        {
            Color.FromArgb(105,41,195),
            Color.FromArgb(17,145,231),
            Color.FromArgb(0,93,93),
            Color.FromArgb(158,24,83),
            Color.FromArgb(249,77,86),
            Color.FromArgb(82,4,8),
            Color.FromArgb(25,128,56),
            Color.FromArgb(0,45,155),
            Color.FromArgb(237,83,149),
            Color.FromArgb(177,133,0),
            Color.FromArgb(0,156,153),
            Color.FromArgb(1,39,73),
            Color.FromArgb(137,56,0),
            Color.FromArgb(164,110,254),
            Color.FromArgb(0,125,121),
            Color.FromArgb(208,39,113),
            Color.FromArgb(185,78,0)
        };

        /// <summary>
        /// Same length as the light list, so an index that is valid in one list is valid in the
        /// other.
        /// </summary>
        internal static readonly Color[] CategoricalAccessibleDarkColors = new[]
        {
            Color.FromArgb(183,160,215),
            Color.FromArgb(17,145,231),
            Color.FromArgb(79,178,178),
            Color.FromArgb(226,72,140),
            Color.FromArgb(249,77,86),
            Color.FromArgb(154, 124, 126),
            Color.FromArgb(34,158,71),
            Color.FromArgb(64,119,255),
            Color.FromArgb(237,83,149),
            Color.FromArgb(177,133,0),
            Color.FromArgb(0,156,153),
            Color.FromArgb(90, 133, 171),
            Color.FromArgb(215, 88, 0),
            Color.FromArgb(164,110,254),
            Color.FromArgb(2,144,139),
            Color.FromArgb(190, 97, 137),
            Color.FromArgb(174, 118, 77)
        };

        /// <summary>
        /// Inside this class the name PaletteColors resolves to the nested array, not the outer
        /// one, so the nested DefaultColors indexes the older palette.
        /// </summary>
        internal static class UsedBeforeElteno10
        {
            /// <summary>
            /// Seven rows of eight colors, 56 in all, so row r and column c sit at index r * 8 + c;
            /// column 7 holds the greys.
            /// </summary>
            internal static readonly Color[] PaletteColors = new[]
                                                                 {
                                                                     // Row 0
                                                                       Color.FromArgb(190, 227, 250),
                                                                       Color.FromArgb(198, 238, 213),
                                                                       Color.FromArgb(252, 243, 200),
                                                                       Color.FromArgb(251, 203, 203),
                                                                       Color.FromArgb(232, 227, 246),
                                                                       Color.FromArgb(253, 225, 185),
                                                                       Color.FromArgb(224, 238, 245),
                                                                       Color.FromArgb(255, 255, 255),

                                                                           // Row 1
                                                                       Color.FromArgb(114, 195, 243),
                                                                       Color.FromArgb(132, 217, 163),
                                                                       Color.FromArgb(248, 228, 135),
                                                                       Color.FromArgb(245, 141, 141),
                                                                       Color.FromArgb(205, 194, 236),
                                                                       Color.FromArgb(251, 190, 103),
                                                                       Color.FromArgb(188, 219, 232),
                                                                       Color.FromArgb(241, 241, 241),

                                                                           // Row 2
                                                                       Color.FromArgb(38, 162, 237),
                                                                       Color.FromArgb(65, 197, 114),
                                                                       Color.FromArgb(244, 214, 70),
                                                                       Color.FromArgb(240, 80, 80),
                                                                       Color.FromArgb(178, 161, 226),
                                                                       Color.FromArgb(249, 155, 21),
                                                                       Color.FromArgb(152, 199, 220),
                                                                       Color.FromArgb(201, 201, 201),

                                                                           // Row 3
                                                                       Color.FromArgb(29, 122, 178),
                                                                       Color.FromArgb(49, 148, 86),
                                                                       Color.FromArgb(183, 161, 53),
                                                                       Color.FromArgb(180, 60, 60),
                                                                       Color.FromArgb(134, 121, 170),
                                                                       Color.FromArgb(187, 116, 16),
                                                                       Color.FromArgb(114, 149, 165),
                                                                       Color.FromArgb(170, 170, 170),

                                                                           // Row 4
                                                                       Color.FromArgb(18, 78, 114),
                                                                       Color.FromArgb(31, 95, 55),
                                                                       Color.FromArgb(117, 103, 34),
                                                                       Color.FromArgb(115, 38, 38),
                                                                       Color.FromArgb(85, 77, 108),
                                                                       Color.FromArgb(120, 74, 10),
                                                                       Color.FromArgb(73, 96, 106),
                                                                       Color.FromArgb(122, 122, 122),

                                                                           // Row 5
                                                                       Color.FromArgb(13, 57, 83),
                                                                       Color.FromArgb(23, 69, 40),
                                                                       Color.FromArgb(85, 75, 25),
                                                                       Color.FromArgb(84, 28, 28),
                                                                       Color.FromArgb(62, 56, 79),
                                                                       Color.FromArgb(88, 54, 7),
                                                                       Color.FromArgb(53, 70, 77),
                                                                       Color.FromArgb(79, 79, 79),

                                                                           // Row 6
                                                                       Color.FromArgb(216, 24, 28),
                                                                       Color.FromArgb(80, 175, 40),
                                                                       Color.FromArgb(204, 28, 140),
                                                                       Color.FromArgb(121, 48, 148),
                                                                       Color.FromArgb(232, 96, 0),
                                                                       Color.FromArgb(64, 192, 192),
                                                                       Color.FromArgb(255, 255, 192),
                                                                       Color.FromArgb(35, 35, 35)
                                                                   };

            /// <summary>
            /// Thirty-five colors from rows 2, 1, 4, 0 and 3 of the nested palette, columns 0 to 6
            /// of each, with some neighbouring columns swapped: row 1 starts with index 9 then 8,
            /// while row 2 starts with 16 then 17. It must stay below the nested PaletteColors for
            /// the same initialization-order reason as the outer tables.
            /// </summary>
            internal static readonly Color[] DefaultColors =
                                                                    {
                                                                        PaletteColors[16],
                                                                        PaletteColors[17],
                                                                        PaletteColors[19],
                                                                        PaletteColors[18],
                                                                        PaletteColors[20],
                                                                        PaletteColors[21],
                                                                        PaletteColors[22],
                                                                        PaletteColors[9],
                                                                        PaletteColors[8],
                                                                        PaletteColors[11],
                                                                        PaletteColors[10],
                                                                        PaletteColors[12],
                                                                        PaletteColors[13],
                                                                        PaletteColors[14],
                                                                        PaletteColors[33],
                                                                        PaletteColors[32],
                                                                        PaletteColors[35],
                                                                        PaletteColors[34],
                                                                        PaletteColors[36],
                                                                        PaletteColors[37],
                                                                        PaletteColors[38],
                                                                        PaletteColors[1],
                                                                        PaletteColors[0],
                                                                        PaletteColors[3],
                                                                        PaletteColors[2],
                                                                        PaletteColors[4],
                                                                        PaletteColors[5],
                                                                        PaletteColors[6],
                                                                        PaletteColors[25],
                                                                        PaletteColors[24],
                                                                        PaletteColors[27],
                                                                        PaletteColors[26],
                                                                        PaletteColors[28],
                                                                        PaletteColors[29],
                                                                        PaletteColors[30]
                                                                    };
        }

        /// <summary>
        /// Row 2, column 6 of PaletteColors: 24 = 2 * 9 + 6, which gives (250, 162, 100).
        /// </summary>
        internal static Color DefaultColor => PaletteColors[24];

        /// <summary>
        /// Pairs a palette color with its use count for the fallback sort in SelectColors; the
        /// ordering looks at counts only.
        /// </summary>
        private class SortEntry : IComparable<SortEntry>
        {
            public Color color;

            public int count;

            #region IComparable<SortEntry> Members

            public int CompareTo(SortEntry other)
            {
                // A negative result puts this entry first, so fewer uses sort earlier; colors play
                // no part, so equal counts compare as equal.
                return count - other.count;
            }

            #endregion
        }
        /// <summary>
        /// Euclidean distance in RGB divided by the largest possible distance, 255 * √3 ≈ 441.7, so
        /// the result lies between 0 and 1; alpha is ignored. Black to white gives 1.0, and
        /// (255,0,0) to black gives 255 / 441.7 ≈ 0.577.
        /// </summary>
        internal static double ColorDistance(Color c1, Color c2)
        {
            double r = c1.R - c2.R;
            double g = c1.G - c2.G;
            double b = c1.B - c2.B;

            double cd = Math.Sqrt(r * r + g * g + b * b);
            return cd / (255.0 * Math.Sqrt(3.0));
        }

        /// <summary>
        /// Compares packed ARGB values, so a named color and an unnamed one with the same channels
        /// count as equal, unlike Color's own equality, which also compares names.
        /// </summary>
        internal static bool ColorsAreEqual(Color color, Color color2)
        {
            return (color.ToArgb() == color2.ToArgb());
        }

        /// <summary>
        /// GetBrightness returns HSL lightness between 0 and 1, (max + min) / 510 over the
        /// channels, and a value below 0.5 counts as a dark background. For (35,35,35) it is 70 /
        /// 510 ≈ 0.14, so lightColor; for white it is 1.0, so darkColor.
        /// </summary>
        internal static Color GetContrastColor(Color backgroundColor, Color lightColor, Color darkColor)
        {
            return (backgroundColor.GetBrightness() < 0.5 ? lightColor : darkColor);
        }

        /// <summary>
        /// Keys the usage dictionary by packed ARGB, so colors that differ only in name share one
        /// entry and one count.
        /// </summary>
        private class ColorComparer : IEqualityComparer<Color>
        {
            public bool Equals(Color x, Color y)
            {
                return x.ToArgb() == y.ToArgb();
            }

            public int GetHashCode(Color obj)
            {
                // The hash is the ARGB value itself, which matches the Equals above.
                return obj.ToArgb();
            }
        }

        /// <summary>
        /// Shortcut for one color: the first entry SelectColors returns for n = 1.
        /// </summary>
        internal static Color SelectColor(IEnumerable<Color> palette, IEnumerable<Color> usedColors)
        {
            return SelectColors(palette, usedColors, 1)[0];
        }

        /// <summary>
        /// Palette colors absent from usedColors are taken first, in palette order. Once none
        /// remain, palette colors are repeated from least to most used, cycling if more are needed
        /// than the palette holds. The palette is enumerated twice, so it must give the same
        /// sequence both times, and it must not be empty when the fallback is reached, because the
        /// index there is taken modulo its length. Example: palette A, B, C with used A, A, B and n
        /// = 4 gives C, B, C, A.
        /// </summary>
        internal static Color[] SelectColors(IEnumerable<Color> palette, IEnumerable<Color> usedColors, int n)
        {
            // The first sighting of a used color records 0 and each repeat adds 1, so a count is
            // one less than the number of appearances: used A, A, B gives A = 1 and B = 0.
            var usageList = new Dictionary<Color, int>(new ColorComparer());
            if (usedColors != null)
            {
                foreach (Color usedColor in usedColors)
                {
                    if (!usageList.ContainsKey(usedColor))
                    {
                        usageList[usedColor] = 0;
                    }
                    else
                    {
                        usageList[usedColor] = usageList[usedColor] + 1;
                    }
                }
            }

            var result = new Color[n];

            // A zero request returns the empty array before the palette is read; a negative n has
            // already failed when the array was created.
            if (n == 0)
            {
                return result;
            }

            // Use a color candidate at first occurence		
            int paletteColorCount = 0;
            int resultCount = 0;
            foreach (Color c in palette)
            {
                paletteColorCount++;
                // An unused palette color is taken and given a count of 1, so the fallback sort
                // sees it as used once. A color already counted, whether from usedColors or
                // repeated in the palette, has its count raised instead; in the example, A goes to
                // 2 and B to 1.
                if (!usageList.ContainsKey(c))
                {
                    usageList[c] = 1; // Update usage list
                    result[resultCount++] = c;
                    // Returns as soon as n colors are picked, leaving the rest of the palette
                    // unread.
                    if (resultCount >= n)
                    {
                        return result;
                    }
                }
                else
                {
                    // Increase use count
                    usageList[c] = usageList[c] + 1;
                }
            }

            // No more unused colors in palette
            // Sort palette from least used to most used
            var sortList = new SortEntry[paletteColorCount];
            int index = 0;
            // This is reached only after the first pass read the whole palette, so every palette
            // color has a usage entry and the lookup below cannot miss.
            foreach (Color c in palette)
            {
                var entry = new SortEntry();
                entry.color = c;
                entry.count = usageList[c];
                sortList[index++] = entry;
            }
            // Sorts by ascending count through SortEntry's ordering and requests a stable sort, so
            // equal counts keep palette order: in the example, B (1), C (1) and A (2) become B, C,
            // A.
            Sorter.Sort(sortList, 0, sortList.Length, null, SorterPolicy.Stable);

            // Use colors in the sorted order
            index = 0;
            // Continues from where the first pass stopped and fills the remaining slots from the
            // sorted list, wrapping around with the modulo when more colors are needed than the
            // palette has. Counts are not updated here, so the order stays fixed: palette A with
            // used A and n = 3 gives A, A, A.
            for (; resultCount < n; resultCount++)
            {
                result[resultCount] = sortList[index++%sortList.Length].color;
            }

            return result;
        }

        /// <summary>
        /// Extension that maps each color to a bundle with one "color" entry written as rgb(r,g,b);
        /// alpha is dropped, so a translucent (250,162,100) still becomes rgb(250,162,100).
        /// </summary>
        public static JsonBundle[] ToBundles(this Color[] colors)
        {
            return colors.Select(c =>
                                     {
                                         JsonBundle bundle = new JsonBundle();
                                         bundle.Add("color", Localization.FormatInvariant("rgb({0},{1},{2})", c.R, c.G, c.B));
                                         return bundle;
                                     }).ToArray();
        }

        /// <summary>
        /// 0xa0 is 160, so every channel is 160, a fully opaque mid grey.
        /// </summary>
        internal static Color DefaultEmptyColor => Color.FromArgb(0xa0,0xa0,0xa0);

        /// <summary>
        /// Built through ColorInfo rather than Color, and passes the same 160 level used by
        /// DefaultEmptyColor.
        /// </summary>
        internal static ColorInfo NeutralMarkerColor => ColorInfo.Gray(160);
    }
}
