/*
 * Base for transparency settings on any document node. Get and Set delegate to the abstract
 * GetTransparency and SetTransparency. A subclass therefore needs only those two accessors plus
 * its change trigger to reuse the settings shape, invariant name and search terms.
 */
using System.Collections.Generic;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Visuals.Configuration.Transparency
{
	internal abstract class TransparencyConfiguration<TNode> : ConfigurableProperty<TNode, TransparencySettings> where TNode : DocumentNode
	{
		protected abstract double GetTransparency(TNode node);

		protected abstract void SetTransparency(double transparency);

		protected TransparencyConfiguration(TNode node)
			: base(node)
		{
		}

		public override PropertyInvariantName InvariantName => PropertyInvariantName.Transparency;

		public override TransparencySettings Get(TNode documentNode)
		{
			return new TransparencySettings
			{
				Value = GetTransparency(documentNode)
			};
		}

		public override IEnumerable<string> GetSearchStrings(TNode modelSnapshot)
		{
			yield return Resources.VisualizationPropertiesPanel_Tab_Appearance;
			yield return Resources.VisualizationPropertiesPanel_Transparency_Label;
			yield return Resources.VisualizationPropertiesPanel_Transparency_alternative;
		}

		/// <summary>
		/// A null Value leaves the node untouched. Either way, the incoming settings are returned
		/// with overwrite false.
		/// </summary>
		public override (TransparencySettings, bool) Set(TransparencySettings transparencySettings)
		{
			if (transparencySettings.Value.HasValue)
			{
				SetTransparency(transparencySettings.Value.Value);
			}
			return (setting: transparencySettings, overwrite: false);
		}
	}
}
