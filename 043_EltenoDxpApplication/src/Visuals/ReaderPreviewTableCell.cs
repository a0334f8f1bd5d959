/*
 * Immutable cell for a reader preview table, holding its text, its kind and a numeric flag, all
 * fixed at construction.
 */
namespace Elteno.Dxp.Application.Visuals
{
    internal class ReaderPreviewTableCell
    {
        /// <summary>
        /// Separates column header cells from value cells, with None as the default kind.
        /// </summary>
        internal enum Type
        {
            None,
            ValueCell,
            HeaderCol,
        }

        private readonly string value;
        private readonly Type cellType;
        private readonly bool isNumeric;

        internal ReaderPreviewTableCell(Type type, string value, bool isNumeric)
        {
            cellType = type;
            this.value = value;
            this.isNumeric = isNumeric;
        }

        public Type CellType
        {
            get { return cellType; }
        }

        public bool IsNumeric
        {
            get { return isNumeric; }
        }

        public string Value
        {
            get { return value; }
        }
    }
}
