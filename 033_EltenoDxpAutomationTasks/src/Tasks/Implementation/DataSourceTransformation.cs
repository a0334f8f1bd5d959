using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Automation.Tasks.Tasks.Implementation
{
    /// <summary>
    /// A data source transformation. Wrapper class to avoid leaking API details.
    /// </summary>
    [EltenoInternal]
    public sealed class DataSourceTransformation
    {
        /// <summary>
        /// Default constructor, sets up an empty transformation.
        /// </summary>
        internal DataSourceTransformation()
        {
        }

        /// <summary>
        /// Constructor that initializes the path of the data source to be changed.
        /// </summary>
        /// <param name="source">The data source.</param>
        /// <param name="target">The new data source.</param>
        internal DataSourceTransformation(DataSourceTransformationSource source, DataSourceTransformationTarget target)
        {
            // Both parts are held by reference, so later changes to source or target show through
            // this wrapper.
            DataSource = source;
            Transformation = target;
        }

        /// <summary>
        /// Gets the filter for the data source the transformation applies to.
        /// </summary>
        public DataSourceTransformationSource DataSource
        {
            // The property has a public setter so that the XML serializer can fill it through the
            // parameterless constructor.
            get;
            set;
        }

        /// <summary>
        /// Gets the target of the transformation, i.e. the new properties of the data source.
        /// </summary>
        public DataSourceTransformationTarget Transformation
        {
            get;
            set;
        }
    }
}
