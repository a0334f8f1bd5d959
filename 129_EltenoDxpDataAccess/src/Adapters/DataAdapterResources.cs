using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Adapters
{
    /// <summary>
    /// Defines resources provided by a data adapter implementation.
    /// </summary>
    [DataAccessApi]
    public abstract class DataAdapterResources
    {
        /// <summary>
        /// Gets the data adapter's translation of column category "Measures".
        /// </summary>
        public string ColumnCategoryMeasures
        {
            // Returns whatever the derived adapter provides; the base returns an empty string when
            // not overridden.
            get { return GetColumnCategoryMeasuresCore(); }
        }

        /// <summary>
        /// Gets the data adapter's translation of column category "Dimensions".
        /// </summary>
        public string ColumnCategoryDimensions
        {
            get { return GetColumnCategoryDimensionsCore(); }
        }

        /// <summary>
        /// Gets the data adapter's translation of column category "Measures".
        /// </summary>
        /// <returns></returns>
        protected virtual string GetColumnCategoryMeasuresCore()
        {
            // An empty string means the adapter supplies no translation of its own.
            return string.Empty;
        }

        /// <summary>
        /// Gets the data adapter's translation of column category "Dimensions".
        /// </summary>
        /// <returns></returns>
        protected virtual string GetColumnCategoryDimensionsCore()
        {
            return string.Empty;
        }
    }
}
