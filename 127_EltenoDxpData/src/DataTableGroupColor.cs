using System;
using System.Drawing;
using Elteno.Dxp.Framework.Drawing;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data
{
    /// <summary>
    /// Stores a Color
    /// </summary>
    [Serializable]
    [PersistenceVersion(2, 0)]
    internal sealed class DataTableGroupColor
    {
        private static readonly Color[] palette = Framework.Drawing.ColorPalette.TablePaletteColors;

        private readonly Color color;
        private readonly int paletteIndex;
        
        /// <summary>
        /// Constructs from a given palette index.
        /// </summary>
        public DataTableGroupColor(int paletteIndex)
        {
            // The index must lie in 0 to PaletteColorCount minus 1; -1 is reserved to mean
            // user-defined.
            Robustness.ValidateArgumentIndex("paletteIndex", PaletteColorCount, paletteIndex);

            this.paletteIndex = paletteIndex;
        }

        /// <summary>
        /// Constructs from a given color.
        /// </summary>
        public DataTableGroupColor(Color color)
        {
            // Color is a struct, so this null check never fails.
            Robustness.ValidateArgumentNotNull("color", color);

            this.color = color;
            // The -1 marker is what makes IsUserDefined true and makes Color return the stored
            // value.
            this.paletteIndex = -1;
        }

        /// <summary>
        /// Gets the number of colors in the color palette.
        /// </summary>
        public static int PaletteColorCount
        {
            get { return palette.Length;  }
        }

        /// <summary>
        /// Gets the color stored in this instance
        /// </summary>
        public Color Color
        {
            // A palette index is looked up on every read, so the shared palette supplies the
            // color.
            get { return paletteIndex == -1 ? color : palette[paletteIndex];  }
        }

        /// <summary>
        /// Indicates if this particular instance stores a color rather than a palette index.
        /// </summary>
        public bool IsUserDefined
        {
            get { return paletteIndex == -1;  }
        }

        /// <summary>
        /// Gets the index of the color in the color palette. Returns -1 if the color is not in the color palette.
        /// </summary>
        public int PaletteIndex
        {
            get
            {
                if (IsUserDefined)
                {
                    // We have to search for the color in the palette.
                    for (int i = 0; i < palette.Length; i++)
                    {
                        // A user-defined color equal to a palette entry reports that entry's
                        // index, which lets used-color tracking count it.
                        if (ColorPalette.ColorsAreEqual(color, palette[i]))
                        {
                            return i;
                        }
                    }
                    return -1;
                }
                return paletteIndex;
            }
        }

    }
}
