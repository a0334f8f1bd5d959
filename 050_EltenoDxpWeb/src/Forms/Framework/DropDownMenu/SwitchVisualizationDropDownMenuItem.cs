/*
 * Menu item that switches a visual to another visualization, which is either a built-in type given
 * by a type identifier with an optional inner type, or an available mod. Each constructor fills
 * one set of fields, and OnClicked picks the mod path when a mod was given and the type-identifier
 * path otherwise. Both forms are edit-mode only.
 */
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Web.Forms.Framework.DropDownMenu;
using Elteno.Dxp.Application.Mods;
using Elteno.Dxp.Web.Mods;

namespace Elteno.Dxp.Web.Forms.Framework.DropDownMenu
{
    [DoNotUseOutsideAssembly]
    internal class SwitchVisualizationDropDownMenuItem : DropDownMenuItem
    {
        private readonly TypeIdentifier innerVisualTypeId;
        private readonly AvailableMod mod;
        private readonly Visual plot;
        private readonly TypeIdentifier visualTypeId;

        /// <summary>
        /// The item's identifier is the type name, and its text is a localized name built from both
        /// the outer and the inner type identifier.
        /// </summary>
        public SwitchVisualizationDropDownMenuItem(Visual plot, TypeIdentifier visualTypeId, TypeIdentifier innerVisualTypeId = null)
                : base(visualTypeId.Name, VisualTypeIdentifiers.GetLocalizedDisplayName(visualTypeId, innerVisualTypeId))
        {
            this.plot = plot;
            this.visualTypeId = visualTypeId;
            this.innerVisualTypeId = innerVisualTypeId;
            this.EditOnly = true;
        }

        /// <summary>
        /// The mod's id is both the item identifier and, after the EltenoMod= prefix, the image
        /// reference; the type identifier fields stay null in this form.
        /// </summary>
        public SwitchVisualizationDropDownMenuItem(Visual plot, AvailableMod mod)
            : base(mod.Definition.Id, mod.Definition.Name)
        {
            this.plot = plot;
            this.mod = mod;
            this.EditOnly = true;
            this.ImageUrl = "EltenoMod=" + mod.Definition.Id;
        }

        public override bool OnClicked()
        {
            // Only the mod constructor sets mod, so its presence decides which switch runs.
            if (this.mod != null)
            {
                var visual = this.plot;
                var mod = this.mod;

                ModManagementWebView.SwitchVisualization(visual, mod);
                
                return true;
            }

            this.plot.SwitchVisualization(this.visualTypeId, this.innerVisualTypeId);
            return true;
        }
    }
}
