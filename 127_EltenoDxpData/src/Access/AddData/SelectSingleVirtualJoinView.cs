/*
 * Carries the candidate virtual join views and the allowed import modes, and leaves SelectedView
 * for a caller to set once one view is chosen.
 */
namespace Elteno.Dxp.Data.Access.AddData
{
	using System.Collections.Generic;

    using Elteno.Dxp.Data.Access.Modeling;

    internal sealed class SelectSingleVirtualJoinView
    {
        public SelectSingleVirtualJoinView(IEnumerable<VirtualJoinView> virtualJoinViews, SupportedImportCapabilities allowedImportModes)
        {
            this.VirtualJoinViews = virtualJoinViews;
            this.AllowedImportModes = allowedImportModes;
        }

        public IEnumerable<VirtualJoinView> VirtualJoinViews { get; }

        public SupportedImportCapabilities AllowedImportModes { get; }

        public VirtualJoinView SelectedView { get; set; }
    }
}
