using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Application.AnalyticItems {
	/// <summary>
	/// This class defines a node for adding a sub-panel in an <see cref="AnalysisAnalyticIssuePanel"/>.
	/// </summary>
	[Serializable]
	[PersistenceVersion(8, 0)]
	internal sealed class AnalysisBookmarkPanelNode : Panel {
		/// <summary>
		/// Initializes an instance of the <see cref="AnalysisBookmarkPanelNode"/> class.
		/// </summary>
		public AnalysisBookmarkPanelNode() {}

		/// <summary>
		/// Deserialization constructor used by the persistence framework.
		/// </summary>
		private AnalysisBookmarkPanelNode(SerializationInfo info, StreamingContext context) : base(info, context) { }

		/// <summary>
		/// Property names.
		/// </summary>
		public abstract class PropertyNames : Panel.PropertyNames {
			protected PropertyNames() { }
		}

		/// <summary>
		/// This panel node opts in to popover display.
		/// </summary>
		internal override bool SupportPopover => true;
	}

}
