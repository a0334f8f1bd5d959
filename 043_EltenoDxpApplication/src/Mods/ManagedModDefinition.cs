/*
 * Holds a mod definition and its origin as undoable properties of a document node, and adds
 * visualizations that reference it to pages. The mod id is stored apart from the definition and
 * kept equal to its Id. This matters because persistence serialization writes only the origin and
 * the id, so after a load from persistence ModDefinition is null until the setter or Replace
 * supplies one. The definition and the id change inside one transaction, so undo restores them
 * together. Adding a visualization checks licensing through the origin before any page changes.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Framework.SignatureTrust;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Mods {

	/// <summary>
	/// A managed mod definition is an extension mod registered as a property on the document. Management is required
	/// to run the mod code.
	/// </summary>
	[Serializable]
	[PersistenceVersion(47)]
	[PersistenceCompatibilityTypeAdded(47)]
	internal sealed class ManagedModDefinition : DocumentNode {

		private readonly UndoableProperty<ModDefinition> modDefinition;
		/// <summary>
		/// Persisted copy of the definition Id, so Id works even while the definition is not
		/// loaded.
		/// </summary>
		private readonly UndoableProperty<string> modId; // ModDefinition.Id shortcut
		private readonly UndoableProperty<ModOrigin> modOrigin;

		public ManagedModDefinition(ModDefinition modDefinition, ModOrigin modOrigin) {
			CreateProperty(PropertyNames.ModDefinition, out this.modDefinition, modDefinition.ValidateNotNull());
			CreateProperty(PropertyNames.ModOrigin, out this.modOrigin, modOrigin.ValidateNotNull());
			// Runs after the definition was validated, so reading its Id cannot hit a null.
			CreateProperty(PropertyNames.ModId, out modId, modDefinition.Id);
		}

		[SuppressMessage("SAUCE", "CA2002: Method 'ManagedModDefinition.ManagedModDefinition(SerializationInfo, StreamingContext)' is protected. Change accessibility to private or internal.", Justification = "NamedMembers")]
		private ManagedModDefinition(SerializationInfo info, StreamingContext context) : base(info, context) {
			DeserializeProperty(info, context, PropertyNames.ModOrigin, out modOrigin);
			DeserializeProperty(info, context, PropertyNames.ModId, out modId);
			// Persistence serialization carries no definition, so an empty property is created
			// here and filled later. Other serialization contexts restore the definition from the
			// stream.
			if (context.IsPersistenceSerialization()) {
				CreateProperty(PropertyNames.ModDefinition, out modDefinition, null);
			} else {
				DeserializeProperty(info, context, PropertyNames.ModDefinition, out modDefinition);
			}
		}

		public string Id => modId.Value;

		public ModDefinition ModDefinition {
			get {
				return modDefinition.Value;
			}
			set {
				Robustness.ValidateArgumentNotNull(nameof(value), value);
				// Definition and id change in one transaction, so they stay equal and undo as a
				// unit.
				InternalTransaction(() => {
					modDefinition.Value = value;
					modId.Value = value.Id;
				});
			}
		}

		public ModOrigin ModOrigin {
			get {
				return modOrigin.Value;
			}
			set {
				Robustness.ValidateArgumentNotNull(nameof(value), value);
				modOrigin.Value = value;
			}
		}

		public bool IsTrusted(SignatureTrustService signatureTrustService) {
			return ModDefinition.SignatureInfo.IsTrusted(signatureTrustService);
		}

		public Visual AddModVisualizationToActivePage(string origin = null) {
			Visual visual = null;
			var document = Context.GetAncestor<Document>();
			// Creating a page when none is active and adding the visualization share one
			// transaction, so a single undo removes both.
			document.Transactions.ExecuteTransaction(() => {
				var page = document.ActivePageReference;
				if (page == null) {
					page = document.Pages.AddNewAutoConfigured();
				}

				var newModVisualization = AddModVisualizationToPage(page);
				visual = newModVisualization.Visual;
			});
			// Only calls that pass an origin are logged as a visualization-creation action.
			if (origin != null) {
				AnalysisApplication.LogAction(AnalysisAction.CreateVisualization, true, VisualTypeIdentifiers.Mod.Name, ModDefinition.Description, origin);
			}

			return visual;
		}

		public ModVisualization AddModVisualizationToPage(Page page) {
			var licenseManager = page.ValidateNotNull().RequireService<LicenseManager>();
			// Throws before the transaction starts, so an unlicensed attempt leaves the page
			// unchanged.
			if (!ModOrigin.IsLicensedToOpen(licenseManager)) {
				throw ExceptionHelper.InvalidOperation("Attempt to add mod to the page without sufficient licenses");
			}
			ModVisualization modVisualization = null;
			page.Transactions.ExecuteTransaction(() => {
				using (Timing.BeginBlock("Add and configure Plot")) {
					modVisualization = page.Visuals.AddNew<ModVisualization>();
					// The new visualization points back to this node rather than holding its own
					// copy of the definition.
					modVisualization.ModReference = this;
				}
			});

			return modVisualization;
		}

		public new abstract class PropertyNames : DocumentNode.PropertyNames {

			protected PropertyNames() {
			}

			/// <remarks><para>Type: <see cref="ModDefinition"/></para></remarks>
			/// <remarks><para>Serialized: <c>false</c></para></remarks>
			public static readonly PropertyName ModDefinition = CreatePropertyName(nameof(ModDefinition));
			/// <remarks><para>Type: <see cref="String"/></para></remarks>
			/// <remarks><para>Serialized: <c>true</c></para></remarks>
			public static readonly PropertyName ModId = CreatePropertyName(nameof(ModId));
			/// <remarks><para>Type: <see cref="ModOrigin"/></para></remarks>
			/// <remarks><para>Serialized: <c>true</c></para></remarks>
			public static readonly PropertyName ModOrigin = CreatePropertyName(nameof(ModOrigin));
			public static readonly PropertyName UseDevelopmentServer = CreatePropertyName(nameof(UseDevelopmentServer));
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context) {
			base.GetObjectData(info, context);
			SerializeProperty(info, context, modOrigin);
			SerializeProperty(info, context, modId);

			// Mirrors the deserializing constructor: the definition is written only outside
			// persistence serialization.
			if (!context.IsPersistenceSerialization()) {
				SerializeProperty(info, context, modDefinition);
			}
		}

		public void Replace(ModDefinition modDefinition, ModOrigin modOrigin) {
			// Both values are set in one outer transaction, so replacing a mod is a single undo
			// step.
			Transactions.ExecuteTransaction(() => {
				ModDefinition = modDefinition;
				ModOrigin = modOrigin;
			});
		}
	}
}
