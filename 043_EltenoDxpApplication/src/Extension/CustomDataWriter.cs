using Elteno.Dxp.Data.Export;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Extension
{
    /// <summary>
    /// A base implementation of a Data Writer that is a custom extension.
    /// </summary>
    [ApiVersion(ApiVersions.Version20)]
    [ApiExtendable]
    public abstract class CustomDataWriter : DataWriter
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CustomDataWriter"/> class.
        /// </summary>
        [ApiVersion(ApiVersions.Version20)]
        protected CustomDataWriter()
        {
        }
    }
}
