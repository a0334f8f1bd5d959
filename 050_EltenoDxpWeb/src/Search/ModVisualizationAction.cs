/*
 * Search entry for adding a mod visualization; it cannot be invoked directly and only carries the
 * mod visual type name and the mod's id in its bundle for the page to act on.
 */
using System;

using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data.Search;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Web.Search
{
	internal class ModVisualizationAction : SearchableCommand
	{
		private readonly string modId;

		public ModVisualizationAction(string name, string modId) : base(name)
		{
			this.modId = modId;
		}

		public override string Category => WebControlResources.MainFormAddVisualization;

		public override void Invoke(IServiceProvider serviceProvider)
		{
			// Invoking it directly always throws.
			throw new NotImplementedException("Menu actions are not implemented.");
		}

		public override JsonBundle ToBundle()
		{
			var bundle = base.ToBundle();
			bundle.Add("visualizationType", VisualTypeIdentifiers.Mod.Name);
			bundle.Add("modId", modId);
			return bundle;
		}
	}

}
