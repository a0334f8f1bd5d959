using System.Collections.ObjectModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations
{
    /// <summary>
    /// A typed list of argument data types.
    /// </summary>
    [ApiVersion("2.0")]
    public sealed class ArgumentTypeList : Collection<DataType>
    {
        /// <summary>
        /// Create an ArgumentTypeList
        /// </summary>
        [ApiVersion("2.0")]
        public ArgumentTypeList()
        {
        }
    }
}
