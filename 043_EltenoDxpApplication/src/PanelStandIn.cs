/*
 * Keeps a panel in the document model when its extension is not available, carrying the missing
 * extension's name and data so they survive saving, loading and cloning. An instance built in code
 * holds only a name string, while a deserialized one gets its MissingExtension from StandInHelper,
 * which GetObjectData writes back; cloning and reference updates also go through StandInHelper and
 * that object.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application {
	/// <summary>
	/// An instance of an IPanel replacing a missing IPanel.
	/// </summary>
	/// <remarks><see cref="PanelStandIn"/> SDK internal usage only.</remarks>
	[Serializable]
	[ExtensionStandIn]
	[DoNotUseOutsideAssembly]
	[PersistenceVersion(2, 0)]
	internal sealed class PanelStandIn : Panel, IExplicitlyClonable {
		private readonly MissingExtension missingExtension;

		/// <summary>
		/// Not serialized, so the deserializing constructor resets it to empty and the name must
		/// then come from missingExtension.
		/// </summary>
		[NonSerialized] private string missingPanelName = string.Empty;

		[DoNotUseOutsideAssembly]
		internal PanelStandIn(string missingPanelName) {
			this.missingPanelName = missingPanelName;
		}

		internal string MissingExtensionName {
			// Prefers the deserialized extension's name and falls back to the constructor's name
			// when there is no missingExtension.
			get { return missingExtension == null ? missingPanelName : missingExtension.MissingExtensionName; }
		}

		private PanelStandIn(SerializationInfo info, StreamingContext context)
			: base(info, context) {
			missingPanelName = string.Empty;
			missingExtension = StandInHelper.Deserialize(info, context, base.GetObjectData);
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context) {
			base.GetObjectData(info, context);
			StandInHelper.Serialize(info, context, missingExtension);
		}

		#region IExplicitlyClonable Members

		object IExplicitlyClonable.Clone(CloneDict dict, PersistenceContextState targetState, StreamingContext sContext, StreamingContext dContext) {
			return StandInHelper.Clone(this, dict, targetState, sContext, dContext);
		}

		void IExplicitlyClonable.UpdateReferences(CloneDict dict) {
			if (missingExtension != null) {
				missingExtension.UpdateReferences(dict);
			}
		}

		#endregion
	}
}
