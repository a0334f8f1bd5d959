/*
 * Capabilities for Pivotal HD, adding nothing to the Greenplum capabilities they are built from.
 */
using Elteno.Dxp.Data.Adapters.Greenplum;

namespace Elteno.Dxp.Data.Adapters.PivotalHd
{
    internal sealed class PivotalHdCapabilities : GreenplumCapabilities
    {
        public PivotalHdCapabilities(PivotalHdAdapter adapter)
            : base(adapter)
        {
        }
    }
}
