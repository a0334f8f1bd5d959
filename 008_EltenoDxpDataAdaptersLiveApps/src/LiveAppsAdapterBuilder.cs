/*
 * Mutable holder for the three adapter settings: LoadCore copies them from an existing adapter,
 * and BuildTypedCore makes a new adapter from whatever values are set, with unset ones passed
 * through as null.
 */
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Internals;

namespace Elteno.Dxp.Data.Adapters.LiveApps
{
    internal sealed class LiveAppsAdapterBuilder : DataAdapterBuilder<LiveAppsAdapter>
    {
        public string SandboxId { get; set; }

        public string Region { get; set; }

        public string AccountName { get; set; }

        protected override LiveAppsAdapter BuildTypedCore()
        {
            return new LiveAppsAdapter(Region, SandboxId, AccountName);
        }

        protected override void LoadCore(LiveAppsAdapter adapter)
        {
            Region = adapter.Region;
            SandboxId = adapter.SandboxId;
            AccountName = adapter.AccountName;
        }
    }
}
