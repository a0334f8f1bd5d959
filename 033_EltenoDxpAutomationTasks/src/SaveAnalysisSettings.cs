/*
 * Exposes one boolean from the saveAnalysis configuration section, which reads as true when the
 * attribute is absent.
 */
using System.Configuration;

namespace Elteno.Dxp.Automation.Tasks
{
	internal class SaveAnalysisSettings : ConfigurationSection
	{
		private SaveAnalysisSettings()
		{
		}

		[ConfigurationProperty("forceUpdateBehaviorManualWhenEmbeddingData", DefaultValue = true)]
		public bool ForceUpdateBehaviorManualWhenEmbeddingData => (bool)this["forceUpdateBehaviorManualWhenEmbeddingData"];
	}
}
