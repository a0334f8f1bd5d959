using log4net;
using Elteno.Dxp.Data.Adapters.Mdolap;

namespace Elteno.Dxp.Data.Adapters.SapBw
{
    /// <summary>
    /// Helper class to help with debug logging for SAP BW
    /// </summary>
    internal class SapBwDebugLogger : MdolapDebugLogger
    {
        /// <summary>
        /// Constructs a new debug logger.
        /// </summary>
        /// <param name="logger">The logger to write debug information to.</param>
        /// <param name="operationDescription">A description of the operation.</param>
        internal SapBwDebugLogger(ILog logger, string operationDescription)
            : base(logger, "SAPBW", operationDescription)
        {
        }
    }
}
