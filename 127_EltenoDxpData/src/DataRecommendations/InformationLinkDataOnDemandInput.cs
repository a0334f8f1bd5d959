/*
 * Add-data input for an information link loaded on demand. Create builds metadata from the link,
 * registers the link with the data manager's on-demand registry using default settings and caching
 * allowed, and wraps the result with manual refresh. A restart registers a fresh on-demand entry
 * with the current metadata, settings and caching flag. Switching to Import builds a regular data
 * source input.
 */
using Elteno.Dxp.Data.AsyncImport;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.OnDemand;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Data.Transformations;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal.Utilities;
using System;
using System.Linq;

namespace Elteno.Dxp.Data.DataRecommendations
{
	internal class InformationLinkDataOnDemandInput : DataOnDemandInput
	{
		private readonly InformationLinkDataSource dataSource;

		private InformationLinkDataOnDemandInput(DataOnDemand dataOnDemand,
			DataOnDemandMetadata metadata,
			DataTableRefreshMode refreshMode,
			string suggestedTableName,
			InformationLinkDataSource dataSource,
			DataManager dataManager,
			CxxSession session,
			GlobalMethodRegistry globalMethodRegistry)
			: base(dataOnDemand, metadata, refreshMode, dataSource.GetDataOverviewDataSourceNode().DisplayName, suggestedTableName,
				  dataManager,
				  session,
				  globalMethodRegistry,
				  dataSource.SupportedImportCapabilities)
		{
			this.dataSource = dataSource;
		}

		public static InformationLinkDataOnDemandInput Create(InformationLinkDataSource dataSource, DataManager dataManager, CxxSession session, GlobalMethodRegistry globalMethodRegistry, string suggestedTableName)
		{
			var metadata = DataOnDemandMetadata.CreateFromInformationLink(dataSource.InformationLink);
			var dataOnDemand = dataManager.DataOnDemand.AddInformationLink(metadata, dataSource.InformationLink, new DataOnDemandSettings(), allowCaching: true);
			return new InformationLinkDataOnDemandInput(dataOnDemand, metadata, DataTableRefreshMode.Manual, suggestedTableName, dataSource, dataManager, session, globalMethodRegistry);
		}

		public override bool TryGetSuggestedPropertyName(out string name)
		{
			name = null;
			return false;
		}

		protected override IDataOnDemandDistinctValuesLoader CreateDistinctValuesLoader()
		{
			return new InformationLinkDistinctValuesLoader(dataSource.InformationLink);
		}

		protected override AddDataInput CreateWithNewImportModeCore(AddDataInput.ImportMode newImportMode, bool isRestart)
		{
			if (isRestart)
			{
				// The restart must keep the current mode and reuses the current settings, so
				// parameters already applied carry over to the new on-demand entry.
				Robustness.Validate(newImportMode == this.CurrentImportMode, "Expected current import mode for restart");
				return new InformationLinkDataOnDemandInput(this.DataManager.DataOnDemand.AddInformationLink(
					this.Metadata, dataSource.InformationLink, this.DataOnDemand.Settings,
					this.DataOnDemand.Implementation.FunctionDefinition.AllowCaching), Metadata, this.RefreshMode, this.SuggestedTableName, this.dataSource, this.DataManager,
					this.Session, this.GlobalMethodRegistry);
			}

			if (newImportMode == AddDataInput.ImportMode.Import)
			{
				// The session and method registry are taken from the data manager's context here,
				// not from this input's stored ones.
				return DataSourceInput.CreateFromDataSource(this.DataManager, dataSource, this.SuggestedTableName,
					this.DataManager.Context.GetService<CxxSession>(),
					this.DataManager.Context.GetService<GlobalMethodRegistry>());
			}
			throw new NotImplementedException();
		}

		public override bool TryGetOnDemandWarning(out string warning)
		{
			// The missing-required-parameter warning takes precedence. A required parameter with a
			// null setting produces it even when other settings are present.
			if (Metadata.Parameters.Any(
				p => p.Required && DataOnDemand.Settings[p] == null))
			{
				warning = Resources.LoadOnDemandWarning_MissingRequiredParameters;
				return true;
			}
			// With nothing applied at all, the input warns that no parameters were applied.
			if (DataOnDemand.Settings.Count == 0)
			{
				warning = Resources.LoadOnDemandWarning_NoParametersApplied;
				return true;
			}
			warning = null;
			return false;
		}
	}
}
