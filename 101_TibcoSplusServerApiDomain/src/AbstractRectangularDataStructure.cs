/*
 * Default rectangular data structure whose shape comes from its column list: the column count is
 * the number of columns, and the row count is the item count of the first column. Subclasses
 * record shape and labels as .Dim and .Dimnames entries in the shared Attrs list through the two
 * protected helpers. The Dim and Dimnames properties read those entries back through AttrFinder,
 * so they return null until the helpers have run. RowNames is built lazily and brought in line
 * with the row count on every read.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Tibco.SplusServer.Api.Domain
{
    /// <summary>
    /// Provides default implementation of the <code>RectangularDataStructure</code>
    /// </summary>
    public class AbstractRectangularDataStructure : SplusObject, IRectangularDataStructure
    {
        /// <summary>
        /// Sets the row/column names in the <code>.Dimnames</code> attribute
        /// </summary>
        /// <param name="rowNames">row names</param>
        /// <param name="colNames">column names</param>
        protected void AddDimnamesAttribute(string[] rowNames, string[] colNames)
        {
            // Nothing is added when both arrays are null. If only one is null, its slot keeps a
            // Null placeholder, so the list always has two entries. Example: rowNames null and
            // colNames {"a","b"} give List(Null, Vector of "a","b").
            if (rowNames != null || colNames != null)
            {
                SplusObject[] dimnames = { new Null(), new Null() };

                if (rowNames != null)
                {
                    dimnames[0] = new Vector(rowNames);
                }

                if (colNames != null)
                {
                    dimnames[1] = new Vector(colNames);
                }

                // This appends a new entry rather than replacing one, and AttrFinder returns the
                // first match, so a second call's .Dimnames entry is never seen by Dimnames.
                Attrs.Add(new Attr(".Dimnames", new List(dimnames)));
            }
        }

        /// <summary>
        /// Sets the <code>.Dim</code> attribute
        /// </summary>
        /// <param name="rowCount">number of rows</param>
        /// <param name="colCount">number of columns</param>
        protected void AddDimAttribute(int rowCount, int colCount)
        {
            // This also appends, so Dim keeps returning the first .Dim entry. Example: 3 rows and
            // 2 columns store the integer vector {3, 2}.
            Attrs.Add(new Attr(".Dim", new Vector(new int[] { rowCount, colCount })));
        }

        /// <summary>
        /// <see cref="RectangularDataStructure#getAttrs()"/
        /// </summary>
        /// <returns></returns>
        public List<Attr> Attrs
        {
            get
            {
                return attrs;
            }
            set
            {
                attrs = value;
            }
        }

        /// <summary>
        /// <see cref="RectangularDataStructure#getRowNames()"/
        /// </summary>
        /// <returns></returns>
        public RowNames RowNames
        {
            get
            {
                // The names object is created on first read, so an object with no names set yields
                // an empty instance instead of null.
                if (rowNames == null)
                {
                    rowNames = new RowNames();
                    rowNames.Items = new List<Item>();
                }

                // Stored names whose count differs from NumRows are discarded, including names
                // assigned through the setter, and replaced with the row indices as strings.
                // Example: three rows and no names yield "0", "1", "2"; zero rows leave the list
                // empty.
                if (rowNames.Length != NumRows)
                {
                    rowNames.Items.Clear();

                    for (int i = 0; i < NumRows; i++)
                    {
                        rowNames.Items.Add(new Item("" + i));
                    }
                }

                return rowNames;
            }
            set
            {
                rowNames = value;
            }
        }

        /// <summary>
        /// <see cref="RectangularDataStructure#getColumns()"/
        /// </summary>
        /// <returns></returns>
        public List<Column> Columns
        {
            get
            {
                return columns;
            }
            set
            {
                columns = value;
            }
        }

        /// <summary>
        /// <see cref="RectangularDataStructure#getNumCols()"/
        /// </summary>
        /// <returns></returns>
        [XmlAttribute("numCols")]
        public int NumCols
        {
            get
            {
                int numCols = 0;
                if (Columns != null)
                {
                    numCols = Columns.Count;
                }
                return numCols;
            }
            // The value is ignored and the count is always recomputed from Columns, so a numCols
            // read back from XML has no effect. XmlSerializer only writes properties that have
            // both accessors.
            set
            {
                /* Not needed */
            }
        }

        /// <summary>
        /// <see cref="RectangularDataStructure#getNumRows()"/
        /// </summary>
        /// <returns></returns>
        [XmlAttribute("numRows")]
        public int NumRows
        {
            get
            {
                int numRows = 0;
                // Only the first column is counted; other columns are not checked. A null or empty
                // column list gives 0.
                if (Columns != null && Columns.Count > 0)
                {
                    numRows = Columns[0].Items.Count;
                }
                return numRows;
            }
            set
            {
                /* Not needed */
            }
        }

        /// <summary>
        /// <see cref="RectangularDataStructure#getDim()"/
        /// </summary>
        /// <returns>a vector object</returns>
        public Vector Dim
        {
            get
            {
                // A null Attrs makes AsReadOnly throw here.
                return AttrFinder.FindDimAttrVector(Attrs.AsReadOnly());
            }            
        }

        /// <summary>
        /// <see cref="RectangularDataStructure#getDimnames()"/
        /// </summary>
        /// <returns></returns>
        public List Dimnames
        {
            get
            {
                return AttrFinder.FindDimnamesAttrList(Attrs.AsReadOnly());
            }            
        }
                
        /// <summary>
        /// <see cref="RectangularDataStructure#setAttrs()"/
        /// </summary>
        private List<Attr> attrs = new List<Attr>();
        
        /// <summary>
        /// <see cref="RectangularDataStructure#getRowNames()"/
        /// </summary>       
        private RowNames rowNames;
        
        /// <summary>
        /// <see cref="RectangularDataStructure#getColumns()"/
        /// </summary>
        private List<Column> columns = new List<Column>();       
    }
}
