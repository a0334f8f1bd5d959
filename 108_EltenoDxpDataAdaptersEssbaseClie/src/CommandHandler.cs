using System.Diagnostics.CodeAnalysis;
using Elteno.Dxp.Data.Adapters.Essbase.Client.Log;
using Elteno.Dxp.Data.Adapters.Essbase.Internal.Transfer;

namespace Elteno.Dxp.Data.Adapters.Essbase.Client
{
    /// <summary>
    /// Base class for the handlers that run a command and produce its response.
    /// </summary>
    internal abstract class CommandHandler
    {
        /// <summary>
        /// Produces the response for one command. Implementations report failures as responses
        /// rather than by throwing.
        /// </summary>
        internal abstract Response Run();
    }
}
