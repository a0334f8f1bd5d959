using Elteno.Dxp.Framework.ImmutableCollections;

namespace Elteno.Dxp.Data.DataProperties
{
    /// <summary>
    /// A read-only access to data properties of DataColumns
    /// 
    /// This extends the base IDataPropertiesAccessor with specific column information
    /// </summary>
    internal interface IDataColumnPropertiesAccessor : IDataPropertiesAccessor
    {
        /// <summary>
        /// The column's data type and name are added on top of the generic property access.
        /// </summary>
        DataType DataType { get; }
        string Name { get; }
    }
}
