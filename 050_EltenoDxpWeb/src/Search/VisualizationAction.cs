using System;
using Elteno.Dxp.Data.Search;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Web.Search
{
	/// <summary>
	/// Action that allows a user to add or replace visualizations.
	/// </summary>
	internal sealed class VisualizationAction : SearchableCommand
	{
		private readonly string typeId;
		private readonly string description;

		/// <summary>
		/// Creates a new visualization action.
		/// </summary>
		public VisualizationAction(string name, string typeId, string description) : base(name)
		{
			this.typeId = typeId;
			this.description = description;
		}

		/// <inheritdoc/>
		public override string Category => WebControlResources.MainFormAddVisualization;

		/// <inheritdoc/>
		public override string DisplayDescription => description;

		/// <inheritdoc/>
		public override void Invoke(IServiceProvider serviceProvider)
		{
			// Invoking this action on the server always throws; the serialized bundle is meant to
			// carry the chosen visualization type to the client instead.
			throw new NotSupportedException("Menu actions are not implemented.");
		}

		/// <inheritdoc/>
		public override JsonBundle ToBundle()
		{
			JsonBundle bundle = base.ToBundle();
			// The client reads "visualizationType" to know which visualization to add or replace;
			// the base bundle supplies the shared command fields.
			bundle.Add("visualizationType", typeId);
			return bundle;
		}
	}
}
