using System;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Application.Layout;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application
{
	/// <summary>
	/// Base class for all panel implementations.
	/// </summary>
	[Serializable]
	[ApiVersion("2.0")]
	[PersistenceVersion(15, 0)]
	[ExtensionBase(typeof(PanelStandIn))]
	public abstract class Panel : DocumentNode
	{
		private TypeIdentifier typeId;
		//
		// Dynamic properties
		//
		private readonly UndoableProperty<bool> visible;
		private readonly UndoableProperty<DockingPlacement> dockingPlacement;
		private readonly UndoableProperty<PanelState> panelState;
		private readonly UndoableProperty<Rectangle> poppedBounds;
		
		/// <summary>
		/// Provides the name string for all properties (and events) of <see cref="Elteno.Dxp.Application.Panel" />
		/// </summary>
		[ApiVersion("2.0")]
		public new abstract class PropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// Protected constructor so that derived classes can override properties.
			/// </summary>
			protected PropertyNames()
				: base()
			{
			}
			
			/// <summary>
			/// Gets the property name for the <see cref="Elteno.Dxp.Application.Panel.DockingPlacement"/> property.
			/// </summary>
			[ApiVersion("4.0.0")]
			public static readonly PropertyName DockingPlacement = CreatePropertyName("DockingPlacement");
			/// <summary>
			/// Gets the property name for the <see cref="Elteno.Dxp.Application.Panel.PanelState"/> property.
			/// </summary>
			[ApiVersion("4.0.0")]
			public static readonly PropertyName PanelState = CreatePropertyName("PanelState");
			/// <summary>
			/// Gets the property name for the <see cref="Elteno.Dxp.Application.Panel.Visible"/> property.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName Visible = CreatePropertyName("Visible");
			/// <summary>
			/// Gets the property name for the <see cref="Elteno.Dxp.Application.Panel.Placement"/> property.
			/// This is a read-only property.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName Placement = CreatePropertyName("Placement");
			/// <summary>
			/// Gets the property name for the floating bounds.
			/// </summary>
			internal static readonly PropertyName FloatingBounds = CreatePropertyName("FloatingBounds");
			/// <summary>
			/// Gets the property name for the <see cref="Elteno.Dxp.Application.Panel.PoppedBounds"/> property.
			/// </summary>
			internal static readonly PropertyName PoppedBounds = CreatePropertyName("PoppedBounds");
		}

		private new abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// Protected constructor so that derived classes can override properties.
			/// </summary>
			protected PrivatePropertyNames()
				: base()
			{
			}
			
			/// <summary>
			/// Gets the property name for the <see cref="Elteno.Dxp.Application.Panel.TypeId"/> property.
			/// This is a read-only property.
			/// </summary>
			public static readonly PropertyName TypeId = CreatePropertyName("TypeId");
		}

		#region Construction / destruction

		/// <summary>
		/// Initializes the protected constructor.
		/// </summary>
		[Protected]
		internal Panel()
		{
			CreateProperty(PropertyNames.Visible, out this.visible, true);
			CreateProperty(PropertyNames.DockingPlacement, out this.dockingPlacement, null as DockingPlacement);
			CreateProperty(PropertyNames.PanelState, out this.panelState, null as PanelState);
			CreateProperty(PropertyNames.PoppedBounds, out this.poppedBounds, Rectangle.Empty);
		}

		#endregion

		/// <summary>
		/// Gets the unique identifier used to refer to the panel in all dialogs.
		/// </summary>
		/// <exception cref="InvalidOperationException">
		/// Thrown if the TypeId property has not been set.
		/// </exception>
		public TypeIdentifier TypeId {
			[ApiVersion("2.0")]
			get {
				// Reading before the id is resolved throws instead of returning null;
				// ResolveTypeId sets it during configuration and at transaction completion.
				if (typeId == null) {
					throw new InvalidOperationException("The TypeId property has not yet been set.");
				}
				return typeId;
			}
			internal set {
				Robustness.ValidateArgumentNotNull("TypeId", value);
				// The id can be set only once through this setter; ResolveTypeId writes the field
				// directly and can still replace it.
				if (typeId != null) {
					throw new InvalidOperationException("The TypeId property can only be set once.");
				}
				typeId = value;
			}
		}

		/// <summary>
		/// Gets or sets if the panel is visible when the document is not in editing mode.
		/// </summary>
		[CallConstraint(AllowedAtRuntime = true)]
		public Boolean Visible {
			[ApiVersion("2.0")]
			get { return visible.Value; }
			[ApiVersion("2.0")]
			set { visible.Value = value; }
		}
		
		/// <summary>
		/// Gets or sets the placement of the panel when the document is in editing mode.
		/// </summary>
		[ApiVersion("2.0")]
		[CallConstraint(AllowedAtRuntime=true)]
		public PanelPlacement Placement {
			[ApiVersion("2.0")]
			get {
				// A null stored placement means none was ever set; the value is then derived, not
				// stored, so saving keeps null.
				if (dockingPlacement.Value == null) {
					//this is a stand-in.
					if (this is PanelStandIn) {
						return new PanelPlacement(PanelRegion.Bottom, 0, PanelState.Docked);
					}
					return new PanelPlacement(Factory.PreferredDockingPlacement.Region, Factory.PreferredDockingPlacement.Index, PanelState);
				}
				return new PanelPlacement(dockingPlacement.Value.Region, dockingPlacement.Value.Index, PanelState);
			}
			internal set {
				// Both values are set in one transaction, so a single undo restores placement and
				// state together.
				this.Transactions.ExecuteTransaction(() => {
					dockingPlacement.Value = DockingPlacement.CreateBackwardCompatibility3_3_0DockingPlacement(value);
					panelState.Value = PanelState.CreateBackwardCompatibility3_3_0PanelState(value);
				});
			}
		}
		
		/// <summary>
		/// Gets or sets the docking placement of the panel when the document is in editing mode.
		/// </summary>
		[CallConstraint(AllowedAtRuntime=true)]
		[ConstraintCollectionVersionAttribute(7, 15, "ShellSetting", "Panels", "Change")]
		public DockingPlacement DockingPlacement {
			[ApiVersion("4.0.0")]
			get {
				if (dockingPlacement.Value == null) {
					//this is a stand-in.
					if (this is PanelStandIn) {
						return new DockingPlacement(PanelRegion.Bottom, 0);
					}
					return Factory.PreferredDockingPlacement;
				}
				return dockingPlacement.Value;
			}
			[ApiVersion("4.0.0")]
			set { dockingPlacement.Value = value; }
		}
		
		/// <summary>
		/// Gets or sets the state of the panel when the document is in editing mode.
		/// </summary>
		[CallConstraint(AllowedAtRuntime=true)]
		[ConstraintCollectionVersionAttribute(7, 15, "ShellSetting", "Panels", "Change")]
		public PanelState PanelState {
			[ApiVersion("4.0.0")]
			get {
				// Panels that do not support popover are always reported as Docked, whatever state
				// is stored.
				if (!SupportPopover) {
					return PanelState.Docked;
				} else if (panelState.Value == null) {
					//this is a stand-in.
					if (this is PanelStandIn) {
						return PanelState.Docked;
					}
					return Factory.PreferredPanelState;
				}
				return panelState.Value;
			}
			[ApiVersion("4.0.0")]
			set { panelState.Value = value; }
		}
		
		internal virtual bool SupportPopover {
			get { return false; }
		}
		
		internal virtual bool IsVisibleInViewing {
			get { return true; }
		}
		
		internal Rectangle PoppedBounds {
			get { return this.poppedBounds.Value; }
			set {
				// Last location is not something the user chooses, so this change should be
				// invisible to the user; don't set DocumentHasChanges and don't allow undo
				this.Transactions.ExecuteInvisibleTransaction(() => {
					this.poppedBounds.Value = value;
				});
			}
		}

		/// <summary>
		/// Gets the display name of this panel.
		/// </summary>
		[ApiVersion("2.0")]
		public string Title {
			[ApiVersion("2.0")]
			get { return TypeId.DisplayName; }
		}

		/// <summary>
		/// Auto-configures this panel, using the state from the specified panel as a template.
		/// This is used instead of a copy constructor.
		/// <para>Override <see cref="AutoConfigureCore"/> in derived types for custom behavior.</para>
		/// </summary>
		internal void InternalAutoConfigure(Panel source)
		{
			AutoConfigureCore(source);
		}
		
		internal Executor GetDockCommand() {
			// The document is captured when the command is created, so the command runs its
			// transaction on that document even if called later.
			var document = Context.GetAncestor<Document>();
			return () => {
				document.Transactions.ExecuteTransaction(() => {
					PanelState = PanelState.Docked;
					Visible = true;
				});
			};
		}
		
		internal PanelFactory Factory {
			get {
				var result = Context.GetService<PanelRegistry>().FindFactory(this.GetType());
				
				if (result == null) {
					throw new InvalidOperationException(Localization.Format("The PanelFactory for type \"{0}\" could not be found.", this.GetType().FullName));
				}
				return result;
			}
		}

		#region Validation

		/// <summary>
		/// Called by internal and external event handler registration code so that any internal event handlers
		/// (which are invoked before any external event handlers) can be declared.
		/// </summary>
		/// <seealso cref="Elteno.Dxp.Internal.DoNotUseOutsideAssemblyAttribute"/>
		protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
		{
			base.DeclareInternalEventHandlers(eventManager);
		}
		
		/// <summary>
		/// Called by internal and external event handler registration code so that any internal event handlers
		/// (which are invoked before any external event handlers) can be declared.
		/// </summary>
		/// <seealso cref="Elteno.Dxp.Internal.DoNotUseOutsideAssemblyAttribute"/>
		internal override void InternalDeclareInternalEventHandlers(InternalEventManager eventManager)
		{
			base.InternalDeclareInternalEventHandlers(eventManager);
			// Resolving again whenever a transaction completes picks up a factory id once a
			// registry becomes available or the node is moved.
			this.AddTransactionCompletingCallback(ResolveTypeId);
		}
		#endregion

		#region Framework
		
		/// <summary>
		/// Called when the node is configured.
		/// </summary>
		protected override void OnConfigure() {
			base.OnConfigure();
			ResolveTypeId();
		}

		/// <summary>
		/// Resolve a type ID.
		/// </summary>
		private void ResolveTypeId() {
			if (this is PanelStandIn) {
				if (typeId == null) {
					typeId = PanelTypeIdentifiers.PanelStandIn;
				}
			} else {
				//Try to resolve a valid unique ID from the factory
				var registry = Context.GetService<PanelRegistry>();
				if (registry != null) {
					// An existing id is looked up first so a persisted id maps to its factory;
					// without one the runtime type is used. If no factory is found, the id stays
					// as it was.
					var factory = typeId != null ? registry.FindFactory(typeId) : registry.FindFactory(this.GetType());
					if (factory != null) typeId = factory.TypeId;
				}
			}
		}

		#endregion
		
		#region Configuration

		/// <summary>
		/// Auto-configures this panel, using the state from the specified panel as a template.
		/// Override this method in derived types for custom behavior.
		/// This method is called from <see cref="InternalAutoConfigure"/>.
		/// </summary>
		[ApiVersion("2.0")]
		protected virtual void AutoConfigureCore(Panel source)
		{
			// A null source leaves every property at its current value.
			if (source != null) {
				this.Visible = source.Visible;
				this.DockingPlacement = source.DockingPlacement;
				this.PanelState = source.PanelState;
				this.PoppedBounds = source.PoppedBounds;
			}
		}

		#endregion

		#region Persistance

		/// <summary>
		/// Deserialization constructor.
		/// </summary>
		protected Panel(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			PersistenceVersionAttribute version = GetPersistedVersion(info, context, typeof(Panel));

			// A null persisted version gives a fresh panel with constructor defaults; TypeId is
			// not read, so it stays unset until resolved.
			if (version == null) { // Run-time failsafe
				CreateProperty(PropertyNames.Visible, out this.visible, true);
				CreateProperty(PropertyNames.PoppedBounds, out this.poppedBounds, Rectangle.Empty);
				CreateProperty(PropertyNames.DockingPlacement, out this.dockingPlacement, null as DockingPlacement);
				CreateProperty(PropertyNames.PanelState, out this.panelState, null as PanelState);
				return;
			}

			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.TypeId, out this.typeId);
			DeserializeProperty(info, context, PropertyNames.Visible, out this.visible);
			
			// PoppedBounds is stored only from version 8 on; older files get Rectangle.Empty.
			if (version.GreaterThanOrEqual(8, 0))
				DeserializeProperty(info, context, PropertyNames.PoppedBounds, out this.poppedBounds);
			else
				CreateProperty(PropertyNames.PoppedBounds, out this.poppedBounds, Rectangle.Empty);

			if (version.GreaterThanOrEqual(9, 0)) {
				DeserializeProperty(info, context, PropertyNames.DockingPlacement, out this.dockingPlacement);
				DeserializeProperty(info, context, PropertyNames.PanelState, out this.panelState);
			} else {
				// Before version 9, placement and state were stored together in one Placement
				// value, which is split here; a null value gives null for both, so the factory
				// defaults apply.
				UndoableProperty<PanelPlacement> placement;
				DeserializeProperty(info, context, PropertyNames.Placement, out placement);
				var value = placement.Value;
				CreateProperty(PropertyNames.DockingPlacement, out this.dockingPlacement, value == null ? null : new DockingPlacement(value.Region, value.Index));
				CreateProperty(PropertyNames.PanelState, out this.panelState, value == null ? null : value.State);
			}

			// Files older than version 15 are flagged so ResolveCompatibility can deal with their
			// floating panels once loading is complete.
			if (version.IsLessThan(15, 0)) {
				AddCompatibilityItem(context, "HandleFloatingPanels", true);
			}
		}

		/// <summary>
		/// Gets the data needed to serialize the target object.
		/// </summary>
		/// <param name="info">Stores the data needed for serialization. This parameter is passed uninitialized.</param>
		/// <param name="context">Describes the source and destination of a given serialized stream.</param>
		/// <seealso cref="M:System.Runtime.Serialization.IObjectReference.GetRealObject(System.Runtime.Serialization.StreamingContext)"/>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.TypeId, this.typeId);
			SerializeProperty(info, context, visible);
			
			SerializeProperty(info, context, dockingPlacement);
			SerializeProperty(info, context, panelState);
			SerializeProperty(info, context, poppedBounds);
		}
		
		internal override void ResolveCompatibility(CompatibilityItemCollection compatibilityItems, CompatibilityCallbackCollection compatibilityCallbacks) {
			base.ResolveCompatibility(compatibilityItems, compatibilityCallbacks);
			
			var handleFloating = compatibilityItems.Get(this, "HandleFloatingPanels");
			// In files older than version 15, floating panels are docked and hidden. The stored
			// value is tested, so a null state is left alone.
			if (handleFloating != null && this.panelState.Value == Elteno.Dxp.Application.Layout.PanelState.Floating) {
				this.PanelState = Elteno.Dxp.Application.Layout.PanelState.Docked;
				this.Visible = false;
			}
		}
		
		#endregion
	}
}
