/*
 * Read-only adapter that gives the export one table cell's text, geometry, styling, link, image
 * and merge range. Most members forward straight to the cell. CellType and BorderStyle are mapped
 * onto the export enums. Range creates a new range wrapper on every read. The TableCell property
 * hands the raw cell to code inside the assembly.
 */
using System.Drawing;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.Pdf.EltenoWrappers
{
    /// <summary>
    ///     Wraps <see cref="TableCell" />.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class EltenoTableCellWrapper : IEltenoTableCell
    {
        /// <summary>
        /// The single wrapped cell; every property reads from it live, so changes to the cell show
        /// through.
        /// </summary>
        private readonly TableCell tableCell;

        /// <summary>
        ///     Initializes a new instance of the <see cref="EltenoTableCellWrapper" /> class.
        /// </summary>
        /// <param name="tableCell">Cell to wrap.</param>
        public EltenoTableCellWrapper(TableCell tableCell)
        {
            this.tableCell = tableCell;
        }

        /// <inheritdoc />
        public SfStringAlignment HorizontalAlignment
        {
            get { return this.tableCell.HorizontalAlignmentInternal; }
        }

        /// <inheritdoc />
        public Rectangle Bounds
        {
            get { return this.tableCell.Bounds; }
        }

        /// <inheritdoc />
        public bool CanHaveImage
        {
            get { return this.tableCell.CanHaveImage; }
        }

        /// <inheritdoc />
        public string Text
        {
            get { return this.tableCell.Text; }
        }

        /// <inheritdoc />
        public bool WordWrap
        {
            get { return this.tableCell.WordWrap; }
        }

        /// <inheritdoc />
        public EltenoTableCellType CellType
        {
            get
            {
                // Only the Header cell type maps to Header.
                if (this.tableCell.CellType == TableCellType.Header)
                {
                    return EltenoTableCellType.Header;
                }

                // Every cell type other than Header, whatever it is, is exported as Value.
                return EltenoTableCellType.Value;
            }
        }

        /// <inheritdoc />
        public Color TextColor
        {
            get { return this.tableCell.TextColor; }
        }
        
        /// <inheritdoc />
        public string Link
        {
            get { return this.tableCell.Link; }
        }

        /// <inheritdoc />
        public SfFont Font
        {
            get { return this.tableCell.FontInternal; }
        }

        /// <inheritdoc />
        public EltenoTableCellBorderStyle BorderStyle
        {
            // Only Solid is kept; any other border style of the cell is exported as None, so no
            // border is drawn for it.
            get { return this.tableCell.BorderStyle == TableCellBorderStyle.Solid ? EltenoTableCellBorderStyle.Solid : EltenoTableCellBorderStyle.None; }
        }

        /// <inheritdoc />
        public Color BackgroundColor
        {
            get { return this.tableCell.BackgroundColor; }
        }

        /// <inheritdoc />
        public Color BorderColor
        {
            get { return this.tableCell.BorderColor; }
        }

        /// <inheritdoc />
        public bool IsUpperLeftInRange
        {
            get { return this.tableCell.IsUpperLeftInRange; }
        }

        /// <inheritdoc />
        public IEltenoCellRange Range
        {
            // A new EltenoCellRangeWrapper is built on every read, around the cell's current
            // range.
            get { return new EltenoCellRangeWrapper(this.tableCell.Range); }
        }

        /// <inheritdoc />
        public SfImage Image
        {
            // The image is fetched through the internal getter on each access and is not cached
            // here.
            get { return this.tableCell.GetImageInternal(); }
        }

        /// <summary>
        ///     Gets wrapped <see cref="TableCell" />.
        /// </summary>
        public TableCell TableCell
        {
            // Raw cell for code inside the assembly that needs members not mapped by this wrapper.
            get { return this.tableCell; }
        }
    }
}
