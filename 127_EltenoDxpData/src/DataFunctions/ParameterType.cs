namespace Elteno.Dxp.Data.DataFunctions
{
    /// <summary>
    /// Represents the type of parameter. This represents various ways to get data into an R-function from Elteno.
    /// </summary>
    [Elteno.Dxp.Internal.ApiVersion("3.1.0")]
    public enum ParameterType
    {
        /// <summary>
        /// A value parameter.
        /// 
        /// This parameter type enables you to retrieve the value of a column or data table property or a document property.
        /// </summary>
        [Elteno.Dxp.Internal.ApiVersion("3.1.0")]
        Value,

        /// <summary>
        /// A column parameter. 
        /// 
        /// This type indicates that if possible the column itself should be transferred instead of its values. 
        /// The column can then be retrived in an R-function using a SplusCursor class, which is modelled after the IEnumerator from .NET. 
        /// </summary>
        [Elteno.Dxp.Internal.ApiVersion("3.1.0")]
        Column,

        /// <summary>
        /// A table parameter.
        /// 
        /// This type indicates that if the whole table needs to be transferred.
        /// </summary>
        [Elteno.Dxp.Internal.ApiVersion("3.1.0")]
        Table
    }
}
