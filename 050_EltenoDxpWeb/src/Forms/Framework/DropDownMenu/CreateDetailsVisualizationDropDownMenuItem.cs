/*
 * Menu entry that creates a details visualization from a visual's content, either of a built-in
 * visual type, with an optional inner type, or of an available mod, depending on which constructor
 * was used.
 */
using Elteno.Dxp.Application.Mods;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Web.Mods;

namespace Elteno.Dxp.Web.Forms.Framework.DropDownMenu
{
	[DoNotUseOutsideAssembly]
	internal class CreateDetailsVisualizationDropDownMenuItem : DropDownMenuItem
	{
		private readonly TypeIdentifier innerVisualTypeId;
		private readonly AvailableMod mod;
		private readonly VisualContent visualContent;
		private readonly TypeIdentifier visualTypeId;

		public CreateDetailsVisualizationDropDownMenuItem(VisualContent visualContent, TypeIdentifier visualTypeId,
			TypeIdentifier innerVisualTypeId = null)
			: base(visualTypeId.Name,
				VisualTypeIdentifiers.GetLocalizedDisplayName(visualTypeId, innerVisualTypeId))
		{
			this.visualContent = visualContent;
			this.visualTypeId = visualTypeId;
			this.innerVisualTypeId = innerVisualTypeId;
		}

		public CreateDetailsVisualizationDropDownMenuItem(VisualContent visualContent, AvailableMod availableMod)
			: base(availableMod.Definition.Id, availableMod.Definition.Name)
		{
			this.visualContent = visualContent;
			this.mod = availableMod;
			// Mod entries get an image reference built from the mod's definition id.
			ImageUrl = "EltenoMod=" + availableMod.Definition.Id;
		}

		public override bool OnClicked()
		{
			// The mod constructor leaves both type ids null and the type constructor leaves mod
			// null, so mod alone picks the path.
			if (mod != null)
			{
				ModManagementWebView.CreateDetailsVisualization(visualContent, mod);
			}
			else
			{
				// The built-in path passes the content's data table along with both type ids.
				var dataTable = VisualContent.GetDataTable(visualContent);
				visualContent.CreateDetailsVisualization(dataTable, visualTypeId, innerVisualTypeId);
			}
			return true;
		}
	}
}
