/*
 * Holds a username and a site sequence for building a SharepointAdapter. Configure or LoadCore
 * fills them in, and BuildTypedCore copies the sites into an immutable array, so changes made to
 * the source sequence after building do not reach the adapter.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using Elteno.Dxp.Data.Adapters.Internals;
using Elteno.Dxp.Data.Adapters.Internals.JetBrainsAnnotations;

namespace Elteno.Dxp.Data.Adapters.Sharepoint;

internal sealed class SharepointAdapterBuilder : DataAdapterBuilder<SharepointAdapter>
{
    public string Username { get; private set; }
    public IEnumerable<SharepointSiteInfo> SharepointSites { get; private set; }

    public void Configure(string username, IEnumerable<SharepointSiteInfo> sharepointSites)
    {
        this.Username = username;
        this.SharepointSites = sharepointSites;
    }

    protected override SharepointAdapter BuildTypedCore()
    {
        return new SharepointAdapter(this.Username, this.SharepointSites.ToImmutableArray());
    }

    protected override void LoadCore(SharepointAdapter adapter)
    {
        this.Username = adapter.Username;
        // This copies the adapter's collection reference; each later build makes a new snapshot of
        // it.
        this.SharepointSites = adapter.SharepointSites;
    }
}
