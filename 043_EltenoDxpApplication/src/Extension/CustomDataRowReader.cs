using Elteno.Dxp.Data;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Extension
{
    /// <summary>
    /// Used to create a <see cref="DataRowReader"/> for a custom <see cref="CustomDataSource"/>.
    /// Classes deriving from this one must implement the methods <see cref="DataRowReader.GetColumnsCore"/>, <see cref="DataRowReader.GetResultPropertiesCore"/>, 
    /// <see cref="DataRowReader.MoveNextCore"/> and <see cref="DataRowReader.ResetCore"/>.
    /// </summary>
    [ApiVersion(ApiVersions.Version210)]
    [ApiExtendable]
    public abstract class CustomDataRowReader : DataRowReader
    {
        /// <summary>
        /// Protected default constructor required for derived classes.
        /// </summary>
        [ApiVersion(ApiVersions.Version210)]
        protected CustomDataRowReader()
        { }
    }
}
