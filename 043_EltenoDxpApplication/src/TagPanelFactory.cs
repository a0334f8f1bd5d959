/*
 * Describes how the tag panel is created and placed: docked in the left region, gated by the
 * RecordTagPanel licensed feature, and built as a new TagPanel when its creation callback runs.
 */
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Application.Layout;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application
{
	[DoNotUseOutsideAssemblyAttribute]
	internal class TagPanelFactory : PanelFactory<TagPanel>
	{
		public TagPanelFactory()
			: base(
				PanelTypeIdentifiers.TagPanel,
				() => Properties.Resources.TagPanelTitle,
				() => ((Framework.Utilities.UIPath.Entry)Framework.Utilities.UIPath.View.Tags).NameWithPossibleAccessKeys,
				null,
				new DockingPlacement(PanelRegion.Left, 0),
				PanelState.Docked,
				LicensedFeatures.RecordTagPanel,
				null,
				(serviceProvider) => new TagPanel())
		{
		}

		/// <summary>
		/// Limits this panel to author mode.
		/// </summary>
		internal override bool IsOnlyAvailableInAuthorMode => true;
	}
}
