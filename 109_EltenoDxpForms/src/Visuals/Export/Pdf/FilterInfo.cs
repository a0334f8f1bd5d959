using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.Export.Pdf
{
    /// <summary>
    /// Please do not use this object.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class FilterInfo
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="FilterInfo"/> class.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="name">The name.</param>
        /// <param name="valueCount">The value count.</param>
        public FilterInfo(int index, string name, int valueCount)
        {
            this.valueCount = valueCount;
            this.index = index;
            // Holds only the values given here; no range check is made on the index or the count.
            this.name = name;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the filter index.
        /// </summary>
        /// <value>The index.</value>
        public int Index
        {
            get { return index; }
        }

        /// <summary>
        /// Gets the filter name.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get { return name; }
        }

        /// <summary>
        /// Gets the filter value count.
        /// </summary>
        /// <value>The value count.</value>
        public int ValueCount
        {
            get { return valueCount; }
        }

        #endregion

        #region Data Members

        private readonly int index;
        private readonly string name;
        private readonly int valueCount;

        #endregion
    }
}
