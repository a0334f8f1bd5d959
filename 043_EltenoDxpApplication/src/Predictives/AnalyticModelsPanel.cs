/*
 * Defines a dockable panel for predictive models. The factory hands its base the identifier,
 * lazily read resource strings for the title and menu item, bottom docking and a licensed feature,
 * plus a creation delegate. Deserialization goes through the base constructor.
 */
using System;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Application.Layout;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
namespace Elteno.Dxp.Application.Predictives {
	[Serializable]
	[PersistenceVersionAttribute(11, 0)]
	internal class AnalyticModelsPanel : Panel {
		public AnalyticModelsPanel() {
		}
		/// <summary>
		/// Serialization constructor: the Panel base restores all state from info, since this class
		/// adds no fields.
		/// </summary>
		private AnalyticModelsPanel(SerializationInfo info, StreamingContext context) : base(info, context) {
		}
	}
	[DoNotUseOutsideAssemblyAttribute]
	internal class AnalyticModelsPanelFactory : PanelFactory<AnalyticModelsPanel> {
		/// <summary>
		/// Each call of the creation delegate ignores the service provider and returns a new empty
		/// panel.
		/// </summary>
		public AnalyticModelsPanelFactory() : base(AnalyticModelsPanelIdentifiers.AnalyticModelsPanel, () => Resources.AnalyticModelsPanelTitle, () => Resources.AnalyticModelsPanelMenuItem, null, new DockingPlacement(PanelRegion.Bottom, 0), PanelState.Docked, LicensedFeatures.PredictiveModeling, null, (IServiceProvider a) => new AnalyticModelsPanel()) {
		}
	}
	internal class AnalyticModelsPanelIdentifiers : TypeIdentifiers {
		public AnalyticModelsPanelIdentifiers() {
		}
		public static readonly TypeIdentifier AnalyticModelsPanel = TypeIdentifiers.CreateEltenoTypeIdentifier("Elteno.Predictives.AnalyticModelsPanel", Resources.AnalyticModelsPanelDisplayName, "Analytic models panel.");
	}
}
