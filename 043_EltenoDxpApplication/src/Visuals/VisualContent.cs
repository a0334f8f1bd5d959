using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using Elteno.Dxp.Application.Export;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Application.Visuals.Configuration.ConfigurableNode;
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Drawing.Compatibility;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Json;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Configuration;
using Elteno.Dxp.Application.Tools;
using Elteno.Dxp.Data;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Defines metadata and contains serialized content for a visual.
	/// </summary>
	[Serializable]
	[ExtensionBase(typeof(VisualStandIn))]
	[PersistenceVersion(25, 0)]
	[PersistenceCompatibilityFieldAdded(25, 0, nameof(VisualContent.StyleOverridesJson), typeof(string))]
	[ToolContext]
	[ApiVersion("2.0")]
	public abstract class VisualContent : DocumentNode, IConfigurable
	{
		private TypeIdentifier typeId;
		private readonly UndoableProperty<bool> includeInBookmark;
		private readonly UndoableProperty<string> styleOverridesJson;
		[NonSerialized]
		private readonly RuntimeProperty<StyleSheet> styleSheet;

		internal abstract void Accept(IVisualizationVisitor visitor);

		/// <summary>
		/// Initializes a new instance of the <see cref="VisualContent"/> class.
		/// </summary>
		[ProtectedAttribute]
		internal VisualContent()
		{
			this.InitRuntimeNodes(out this.styleSheet);
			CreateProperty(PropertyNames.IncludeInBookmark, out this.includeInBookmark, true);
			CreateProperty(PropertyNames.StyleOverridesJson, out this.styleOverridesJson, string.Empty);
		}

#pragma warning disable 1591 // The XML comments below break the build

		#region Rendering API

		/// <summary>
		/// Paints the visualization using the specified <see cref="System.Drawing.Graphics"/> object within the specified bounding rectangle.
		/// </summary>
		/// <param name="graphics">The <see cref="System.Drawing.Graphics"/> object used for painting this visualization.</param>
		/// <param name="bounds">The bounding rectangle within which the visualization should be painted.<br/>
		/// Note that it is not possible to paint outside these bounds.</param>
		[ApiVersion("2.0")]
		[Obsolete("This API will not work on Linux. Please use Visual.RenderAsync(RenderResultSettings, VisualRenderSettings, CancellationToken) instead.")]
		public void Render(Graphics graphics, Rectangle bounds)
		{
			// Drawing is forced through the emulated backend and wrapped in a compatibility
			// graphics object limited to the given bounds. The caller's System.Drawing surface is
			// only reached through that wrapper.
			using (GraphicsFactory.UseImplementation(GraphicsBackend.Skia))
			using (var wrapper = graphics.CreateCompatibilityGraphics(bounds))
			{
				RenderObsoleteDoNotUse(wrapper.Graphics, bounds);
			}
		}

		//All painting is done through SfGraphics from now on (Elteno 6.5) , using System.Drawing.Graphics is considered obsolete
		//When porting to DD-next we would like to make these internal in one go
		internal void RenderObsoleteDoNotUse(SfGraphics graphics, Rectangle bounds)
		{
			// Annotations are painted after the content so they appear on top of it. They are
			// skipped when the content is not hosted in a Visual.
			this.DrawObsoleteDoNotUse(graphics, bounds, RenderPurpose.Export);

			if (this.Visual != null)
			{
				AnnotationsExport.RenderAnnotations(this.Visual, graphics, bounds, RenderPurpose.Export);
			}
		}

		/// <summary>
		/// Returns a <see cref="Trigger"/> for changes that should cause a new render.
		/// </summary>
		/// <returns>A <see cref="Trigger"/> for changes that should cause a new render.</returns>
		[ApiVersion("2.1.0")]
		public Trigger GetRenderTrigger()
		{
			var styleManager = Context.GetService<StyleManager>();

			return Trigger.CreateCompositeTrigger(
				// Style of visuals may change.
				Trigger.CreatePropertyTrigger(styleManager, StyleManager.PropertyNames.StyleSheet),
				// Render triggers of the derived visual.
				GetRenderTriggerCore());
		}

		#endregion

		#region Other public API

		/// <summary>
		/// Gets an unique identifier of the type of this visual.
		/// </summary>
		public TypeIdentifier TypeId
		{
			[ApiVersion("2.0")]
			get
			{
				// Reading the id before it is resolved is treated as an error rather than
				// returning null.
				if (typeId == null)
				{
					throw new InvalidOperationException("The TypeId property has not yet been set.");
				}
				return typeId;
			}
			internal set
			{
				Robustness.ValidateArgumentNotNull("value", value);

				if (typeId != null)
				{
					throw new InvalidOperationException("The TypeId property can only be set once.");
				}
				typeId = value;
			}
		}

		/// <summary>
		/// Gets or sets the visual content's title.
		/// </summary>
		public string Title
		{
			[ApiVersion("2.0")]
			get
			{
				// For map layers the title belongs to the data layer and not to the visual
				// container, so both reading and writing are sent there.
				LayerVisualization mapVisual = this as LayerVisualization;
				if (mapVisual != null)
				{
					return mapVisual.DataLayer.Title;
				}

				// Reading the title returns an empty string when there is no container. Setting
				// the title without a container goes through IVisual, which throws.
				if (Context.GetService<IVisual>() == null)
					return string.Empty;

				return ((ITitledItem)IVisual).Title;
			}
			[ApiVersion("2.0")]
			set
			{
				LayerVisualization mapVisual = this as LayerVisualization;
				if (mapVisual != null)
				{
					mapVisual.DataLayer.Title = value;
					return;
				}

				((ITitledItem)IVisual).Title = value;
			}
		}

		/// <summary>
		/// Gets the visual associated with this container, if any.
		/// </summary>
		public Visual Visual
		{
			[ApiVersion("2.0")]
			get { return Context.GetService<IVisual>() as Visual; }
		}

		#region Internal Methods

		internal IVisual IVisual
		{
			get
			{
				var visual = Context.GetService<IVisual>();

				if (visual == null)
					throw new InvalidOperationException("No visual container.");

				return visual;
			}
		}

#pragma warning restore 1591 // The XML comments above break the build

		internal bool IncludeInBookmark
		{
			get { return includeInBookmark.Value; }
			set { includeInBookmark.Value = value; }
		}

		/// <summary>
		/// Gets a value indicating if the visual should be possible to exclude from the WYHBM actions.
		/// </summary>
		internal virtual bool EnableIncludeInBookmarkCheckbox
		{
			get { return false; }
		}

		/// <summary>
		/// Gets or sets style overrides defined for this visual content.
		/// </summary>
		internal string StyleOverridesJson
		{
			get { return styleOverridesJson.Value; }
			set { styleOverridesJson.Value = value; }
		}

		/// <summary>
		/// Gets the style sheet for the visual content.
		/// </summary>
		internal StyleSheet StyleSheet { get { return styleSheet.Value; } }

		/// <summary>
		/// Takes the appliable settings from the user preferences and sets them as default.
		/// </summary>
		/// <remarks>
		/// The exact settings that are applied is specific to each visual type. In general, the settings common to
		/// several visual types - for instance color settings - are applied.
		/// </remarks>
		[ApiVersion("2.0")]
		public void ApplyUserPreferences()
		{
			PreferenceManager preferenceManager = Context.GetService<PreferenceManager>();
			Robustness.ValidateServiceAvailable(preferenceManager);
			ApplyUserPreferencesCore(preferenceManager);
		}

		/// <summary>
		/// Configures the visual with the visual specific default configuration.
		/// </summary>
		[ApiVersion("2.0")]
		public void AutoConfigure()
		{
			// Preferences and registry configuration run in one transaction, so they become a
			// single change. Preferences are applied first, and the registry configuration can
			// then override them.
			Transactions.ExecuteTransaction(() =>
			{
				VisualRegistry visualRegistry = Context.GetService<VisualRegistry>();
				Robustness.ValidateServiceAvailable(visualRegistry);

				ApplyUserPreferences();

				visualRegistry.ConfigureVisual(this);
			});
		}

		#endregion

		#region Internal API

		/// <summary>
		/// Returns an enumeration of strings indicating different <see cref="T:System.Type"/>s supported by the VisualContent's Factory.
		/// </summary>
		internal IEnumerable<string> EnumerateClasses()
		{
			return EnumerateClassesCore();
		}

		/// <summary>
		/// Returns an enumeration of strings indicating different <see cref="T:System.Type"/>s supported by the VisualContent's Factory.
		/// </summary>
		internal virtual IEnumerable<string> EnumerateClassesCore()
		{
			yield break;
		}

		/// <summary>
		/// Configures the visual with the visual specific default configuration for data.
		/// </summary>
		internal virtual void AutoConfigureWithProgress()
		{
		}

		#endregion

		#region Protected Methods

		/// <summary>
		/// Returns a <see cref="Trigger"/> for changes that should cause a new render.
		/// </summary>
		/// <returns>A <see cref="Trigger"/> for changes that should cause a new render.</returns>
		[ApiVersion("2.1.0")]
		protected virtual Trigger GetRenderTriggerCore()
		{
			return Trigger.NeverTrigger;
		}

		/// <summary>
		/// Takes the appliable settings from the user preferences and sets them as default.
		/// </summary>
		/// <remarks>
		/// This method is called polymorphically by <see cref="ApplyUserPreferences">ApplyUserPreferences</see> which takes care of
		/// acquiring the <see cref="PreferenceManager">PreferenceManager</see> and validating that it is available.
		/// </remarks>
		[ApiVersion("2.0")]
		[SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "0#", Justification = "We now make obsolite the Titled item and the VisualContent, while we still need to VisualContent to implement the ITitledItem interface.")]
		protected virtual void ApplyUserPreferencesCore(PreferenceManager preferenceManager)
		{
			// empty default implementation
		}

		#endregion

		#region Serialization

		/// <summary>
		/// Initializes a new instance of the <see cref="VisualContent"/> class.
		/// Constructor for deserialization, called by derived classes.
		/// </summary>
		/// <param name="info">Serialization info.</param>
		/// <param name="context">Streaming context.</param>
		[ApiVersion("2.0")]
		protected VisualContent(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			var persistedVersion = GetPersistedVersion(info, context, typeof(VisualContent));

			this.DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.TypeId, out this.typeId);
			// Files persisted before major version 8 carry no IncludeInBookmark entry, so the
			// property is created with its constructor default of true instead of being read from
			// the stream.
			if (persistedVersion.MajorVersion < 8)
			{
				CreateProperty(PropertyNames.IncludeInBookmark, out this.includeInBookmark, true);
			}
			else
			{
				DeserializeProperty(info, context, PropertyNames.IncludeInBookmark, out includeInBookmark);
			}

			// Files older than 25.0 have no StyleOverridesJson entry; such content starts with an
			// empty override string, which is the same value a newly constructed instance gets.
			if (persistedVersion.IsLessThan(25, 0))
			{
				CreateProperty(PropertyNames.StyleOverridesJson, out this.styleOverridesJson, string.Empty);
			}
			else
			{
				this.DeserializeProperty(info, context, PropertyNames.StyleOverridesJson, out this.styleOverridesJson);
			}

			// The style sheet is a runtime property and is not serialized, so it has to be created
			// again here; the deserialization path never runs the parameterless constructor.
			this.InitRuntimeNodes(out this.styleSheet);
		}

		/// <summary>
		/// Called when a <see cref="VisualContent"/> is serialized by <see cref="VisualizationSerializer"/>.
		/// </summary>
		/// <remarks>
		/// This method is called by the <see cref="VisualizationSerializer"/> when a <see cref="VisualContent"/>
		/// is serialized. <see cref="VisualContent"/>s should never be serialize other ways then using the
		/// interface. A new instance will be deserialized and added to the visual by the visual, so returned
		/// object will be lost.
		/// To handle serialization/deserialization explicitly in <see cref="VisualContentExtension"/>, use
		/// a custom serialization structure.
		/// </remarks>
		/// <param name="info">Serialization info.</param>
		/// <param name="context">Streaming context.</param>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			this.SerializeReadOnlyProperty(info, context, PrivatePropertyNames.TypeId, this.typeId);
			this.SerializeProperty(info, context, this.includeInBookmark);

			var persistedVersion = context.GetPersistingVersion();
			// From persistence version 46.0 the overrides are written unchanged. For older target
			// versions the JSON first goes through TransformStyleOverrides and is written under
			// the same property name, so a file saved for an older reader keeps the key that
			// reader expects.
			if (persistedVersion.IsGreaterThanOrEqual(46, 0))
			{
				SerializeProperty(info, context, styleOverridesJson);
			}
			else
			{
				string sanitizedJson = TransformStyleOverrides(persistedVersion, styleOverridesJson.Value);
				info.AddValue(PropertyNames.StyleOverridesJson.Internals.Name, sanitizedJson);
			}
		}

		/// <summary>
		/// This hook is only used when saving for a persistence version below 46.0. The base
		/// returns the input unchanged, so derived types only override it when their overrides need
		/// reshaping for older readers.
		/// </summary>
		internal virtual string TransformStyleOverrides(PersistenceVersionAttribute persistenceVersion, string styleOverridesJson)
		{
			return styleOverridesJson;
		}
#pragma warning restore 1591 // The XML comments above break the build

		#endregion

		#region Overrides

		/// <summary>
		/// Retrieve the specified service instance in the context of this document.
		/// </summary>
		/// <param name="serviceType">The type of the service to retrieve.</param>
		/// <returns>The service instance, or null in case no such service instance was available.</returns>
		protected override object GetService(Type serviceType)
		{
			if (serviceType == typeof(VisualContent))
			{
				return this;
			}
			else
			{
				return base.GetService(serviceType);
			}
		}

		/// <summary>
		/// Declares event handlers so that the document node may track internal changes in attached document nodes.
		/// </summary>
		/// <param name="eventManager">The internal event manager.</param>
		protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
		{
			base.DeclareInternalEventHandlers(eventManager);
		}

		internal override void InternalDeclareInternalEventHandlers(InternalEventManager eventManager)
		{
			base.InternalDeclareInternalEventHandlers(eventManager);
			// The type id is resolved again each time a transaction completes, so content created
			// or changed inside a transaction has an id before other code reads TypeId.
			AddTransactionCompletingCallback(new Executor(ResolveTypeId));
		}

		internal virtual StreamingSubscriptionHandle SubscribeToStreamingData()
		{
			return new DummyStreamingSubscriptionHandle();
		}

		/// <summary>
		/// Called once when the document node is added to a document.
		/// </summary>
		/// <remarks>
		/// Clients may optionally use a transaction.
		/// </remarks>
		protected override void OnConfigure()
		{
			base.OnConfigure();

			ResolveTypeId();
		}

		#endregion

		#region Private Methods

		private static readonly StatelessPropertyComputer<StyleSheet> StyleSheetComputer = node => ((VisualContent)node).BuildOverrideStyleSheet();
		private static readonly StatelessDependencyDeclarer StyleSheetTrigger = StyleSheetTrigger_;

		private StyleSheet BuildOverrideStyleSheet()
		{
			// The override sheet is rebuilt from StyleOverridesJson whenever the StyleSheetTrigger
			// fires. A null bundle from the deserializer produces an empty StyleSheet, not null.
			var bundle = JsonBundle.Deserialize(StyleOverridesJson);

			return GetOverrideStyleSheet(bundle);
		}

		///<summary>
		/// Converts a JsonBundle of style overrides to a <see cref="StyleSheet"/>
		///</summary>
		///<param name="styleOverrideBundle"></param>
		///<returns></returns>
		internal virtual StyleSheet GetOverrideStyleSheet(JsonBundle styleOverrideBundle)
		{
			if (styleOverrideBundle != null)
			{
				StringBuilder overridesBuilder = new StringBuilder();

				Document.GetCustomStylesAsStyleSheet(styleOverrideBundle, overridesBuilder);

				return StyleSheet.Parse(overridesBuilder.ToString());
			}
			return new StyleSheet(new StyleStatement[0]);
		}

		private static Trigger StyleSheetTrigger_(DocumentNode node)
		{
			var visualContent = (VisualContent)node;

			// The style sheet is recomputed when either the derived trigger fires or
			// StyleOverridesJson changes.
			return Trigger.CreateCompositeTrigger(
				visualContent.GetStyleSheetTrigger(),
				Trigger.CreatePropertyTrigger(node, PropertyNames.StyleOverridesJson));
		}

		internal virtual Trigger GetStyleSheetTrigger()
		{
			return Trigger.NeverTrigger;
		}

		private void InitRuntimeNodes(out RuntimeProperty<StyleSheet> styleSheet)
		{
			CreateRuntimeProperty(PropertyNames.StyleSheet, out styleSheet, StyleSheetTrigger, StyleSheetComputer);

			// Title change notifications are relayed from the ancestor Visual's title trigger.
			// Content with no Visual ancestor never raises them.
			CreateEventRelay(PropertyNames.Title, node =>
			{
				var visual = ((VisualContent)node).Context.GetAncestor<Visual>();
				if (visual == null)
				{
					return Trigger.NeverTrigger;
				}

				return ((IVisual)visual).GetTitleTrigger();
			});
		}

		private void ResolveTypeId()
		{
			if (this is VisualStandIn)
			{
				if (typeId == null)
				{
					typeId = VisualTypeIdentifiers.VisualStandIn;
				}
				return;
			}

			VisualRegistry visualRegistry = Context.GetService<VisualRegistry>();

			if (visualRegistry != null)
			{
				VisualFactory factory = null;

				if (typeId != null)
				{
					factory = visualRegistry.LookupFactory(typeId);
				}
				if (factory == null)
				{
					factory = visualRegistry.LookupFactory(GetType());
				}

				if (factory != null)
				{
					// This overwrites any id that was already stored with the factory's own id. It
					// writes the field directly, so the set-once check in the TypeId setter does
					// not apply here.
					typeId = factory.TypeId;
				}
				else
				{
					throw ExceptionHelper.InvalidOperation("Could not resolve type id.");
				}
			}
		}

		/// <summary>
		/// This is true only for a Visualization whose markings are combined by union and that is
		/// limited by more than one marking. For example, two markings combined by union make this
		/// true, while a single marking or an intersection makes it false.
		/// CanCreateDetailsVisualization refuses in that case.
		/// </summary>
		private bool IsLimitedByMarkingsCombinedWithUnion()
		{
			var visualization = this as Visualization;

			return visualization != null &&
			       visualization.Data.MarkingCombinationMethod == DataSelectionCombinationMethod.Union &&
			       new List<DataSelection>(visualization.Data.Filterings.Markings).Count > 1;
		}
		#endregion

		#endregion


#pragma warning disable 1591 // The XML comments for maintenance below breaks the build

		#region Maintenance Methods

		/// <summary>
		/// Closes the visual content: removes it from the page.
		/// </summary>
		internal void Close()
		{
			// Content whose type is not licensed is left in place silently and no error is raised.
			// IsLicensed itself throws if the node is detached or no LicenseManager is available.
			if (!IsLicensed())
				return;

			Page page = Context.GetAncestor<Page>();

			if (page == null)
			{
				throw ExceptionHelper.InvalidOperation("The visual content '{0}' is not located on any page and cannot be closed.",
					Title);
			}

			page.RemoveVisualContent(this);
		}

		#region Internal Methods

		internal VisualFactory GetFactory()
		{
			VisualRegistry visualRegistry = Context.GetService<VisualRegistry>();

			// TypeId throws if it was never set, and this method assumes a VisualRegistry service
			// is present. If no factory is found by id, the runtime type is tried before failing.
			VisualFactory factory = visualRegistry.LookupFactory(TypeId);
			if (factory == null)
			{
				factory = visualRegistry.LookupFactory(GetType());
			}

			if (factory == null)
			{
				throw new InvalidOperationException(Localization.Format("The VisualFactory for the identifier \"{0}\" could not be found.",
					TypeId));
			}

			return factory;
		}

		//All painting is done through SfGraphics from now on (Elteno 6.5) , using System.Drawing.Graphics is considered obsolete
		//When porting to DD-next we would like to make these internal in one go
		[DoNotUseOutsideAssembly]
		internal void DrawObsoleteDoNotUse(SfGraphics graphics, RectangleF layoutRectangle, RenderPurpose renderPurpose)
		{
			// Saving and restoring the graphics state in a finally block keeps any transforms or
			// clips set by the derived drawing code from leaking to the caller, even if that code
			// throws.
			var graphicsState = graphics.Save();
			try
			{
				DrawVisualizationCore(graphics, layoutRectangle, renderPurpose);
			}
			finally
			{
				graphics.Restore(graphicsState);
			}
		}
		#endregion

		#region Protected Methods

		[ProtectedAttribute]
		[DoNotUseOutsideAssembly]
		internal abstract void DrawVisualizationCore(SfGraphics graphics, RectangleF layoutRectangle, RenderPurpose renderPurpose);

		#endregion

		#region licencing

		/// <summary>
		/// Determines whether the visual content type is licensed when using the current license manager
		/// which is the license of the running script/TIBCO Elteno instance.
		/// </summary>
		internal bool IsLicensed()
		{
			// The factory is looked up before the attachment check. A detached node with an
			// unresolvable type therefore fails on the factory lookup, not with the detached-node
			// message.
			VisualFactory factory = GetFactory();

			if (Context == null || !IsAttached)
				throw ExceptionHelper.InvalidOperation("Cannot retrieve license information about a detached node.");

			LicenseManager licenseManager = Context.GetService<LicenseManager>();

			if (licenseManager == null)
				throw ExceptionHelper.InvalidOperation("No LicenseManager instance found. Cannot retrieve any license information.");

			return factory.IsLicensed(licenseManager);
		}

		#endregion
		#endregion

		#region Specialization Methods

		/// <summary>
		/// Returns a <see cref="Trigger"/> for title updates that should trigger a recalculation of the auto title of the content. 
		/// </summary>
		/// <returns>A <see cref="Trigger"/> for title updates that should trigger a recalculation of the auto title of the content.</returns>
		internal virtual Trigger GetAutoTitleTrigger()
		{
			return Trigger.NeverTrigger;
		}

		#endregion
		#region Details output

		/// <summary>
		/// Detects if the visualization is the source of a details visualization.
		/// </summary>
		/// <returns>true if this visualization is the source of a details visualization,
		/// otherwise false.</returns>
		internal bool CanCreateDetailsVisualization()
		{
			// All three conditions are needed: a data table, a marking, and not the case of
			// several markings combined by union.
			return GetDataTable(this) != null && GetMarking(this) != null && !IsLimitedByMarkingsCombinedWithUnion();
		}

		/// <summary>
		/// Creates a new details visualization based on this visualization's data.
		/// </summary>
		/// <param name="dataTable">The data table the new visualization will be based on.</param>
		/// <param name="typeId">Type id of the visual the details visualization will contain.</param>
		/// <param name="innerVisualTypeId">Type id that will be used for any other new forms/controls.</param>
		/// <param name="configureAction">Action that will be executed after the type of visual is created
		/// within the details visualization</param>
		/// <returns>The new details visualization.</returns>
		internal Visualization CreateDetailsVisualization(DataTable dataTable, TypeIdentifier typeId, TypeIdentifier innerVisualTypeId, Action<Visual> configureAction = null)
		{
			Visualization newVisualization = null;
			bool needsAutoConfig = true;
			// Page setup and the caller's configure action run in one transaction. The
			// auto-configuration afterwards runs outside it, because it reports progress and may
			// be long-running.
			Transactions.ExecuteTransaction(() =>
				{
					var page = Context.GetAncestor<Page>();
					// This assumes the content sits on a Page; if there is no Page ancestor, this
					// line throws.
					page.InnerVisualizationType = innerVisualTypeId;
					newVisualization = page.Visuals.SetupDetailsVisualization(dataTable, typeId, this, out needsAutoConfig);
					if(newVisualization != null)
					{
						configureAction?.Invoke(newVisualization.Visual);
					}
				});
			// The log call reads typeId.Name, so a null typeId throws here, after the transaction
			// has already committed.
			AnalysisApplication.LogAction(AnalysisAction.CreateDetailsVisualization, 
				true, TypeId.Name, typeId.Name, newVisualization?.Title);

			if (needsAutoConfig && newVisualization != null)
			{
				newVisualization.AutoConfigureWithProgress();
			}
			return newVisualization;
		}

		/// <summary>
		/// Gets the <see cref="DataTable"/> from a visual, if there is one.
		/// </summary>
		/// <remarks>
		///	This method only supports the built-in visualizations at the moment, if support for
		///	visualization extension is desired the VisualContent must implement GetDataTable.
		/// </remarks>
		/// <param name="visual">The visual from which to get the <see cref="DataTable"/>.</param>
		/// <returns>The <see cref="DataTable"/> for the visual, or null if there is none.</returns>
		internal static DataTable GetDataTable(Visual visual)
		{
			return GetDataTable(visual.As<VisualContent>());
		}

		/// <summary>
		/// The checks run in a fixed order: layered first, then Visualization, then custom. A type
		/// that matches more than one is answered by the first match. Any other content returns
		/// null.
		/// </summary>
		internal static DataTable GetDataTable(VisualContent visualContent)
		{
			var layeredVisualization = visualContent as ILayeredVisualization;
			if (layeredVisualization != null)
			{
				return layeredVisualization.ActiveDataTableReference;
			}

			var visualization = visualContent as Visualization;
			if (visualization != null)
			{
				return visualization.Data.DataTableReference;
			}

			var customVisualization = visualContent as CustomVisualization;
			if (customVisualization != null)
			{
				return customVisualization.ActiveDataTableReference;
			}
			return null;
		}

		/// <summary>
		/// Gets the <see cref="DataMarkingSelection"/> from a VisualContent, if there is one.
		/// </summary>
		/// <remarks>
		///	This method only supports the built-in visualizations at the moment, if support for
		///	visualization extension is desired the VisualContent must implement GetMarking.
		/// </remarks>
		/// <param name="visualContent">The visual from which to get the <see cref="DataMarkingSelection"/>.</param>
		/// <returns>The <see cref="DataMarkingSelection"/> for the visual, or null if there is none.</returns>
		internal static DataMarkingSelection GetMarking(VisualContent visualContent)
		{
			var layeredVisualization = visualContent as ILayeredVisualization;
			if (layeredVisualization != null)
			{
				return layeredVisualization.ActiveMarkingReference;
			}

			var visualization = visualContent as Visualization;
			if (visualization != null)
			{
				return visualization.Data.MarkingReference;
			}

			var customVisualization = visualContent as CustomVisualization;
			if (customVisualization != null)
			{
				return customVisualization.ActiveMarkingReference;
			}
			return null;
		}

		internal static VisualizationFilteringCollection GetFilterings(VisualContent visualContent)
		{
			if (visualContent is Visualization)
			{
				return ((Visualization)visualContent).Data.Filterings;
			}
			// Content that is not a Visualization gets a new empty collection rather than null, so
			// callers can enumerate without a null check.
			return new VisualizationFilteringCollection();
		}
		#endregion

		#region IConfigurable Members

		Guid IConfigurable.Id
		{
			get { return DocumentNodeId; }
		}

		IEnumerable<IConfigurableNode> IConfigurable.GetConfigurableNodes()
		{
			return GetConfigurableNodes();
		}

		Trigger IConfigurable.GetNodeTrigger()
		{
			return GetNodeTrigger();
		}

		/// <summary>
		/// Returns a <see cref="Trigger"/> that should trigger an update of which configurable nodes that are available.
		/// </summary>
		/// <returns>A <see cref="Trigger"/> that should trigger an update of which configurable nodes that are available.</returns>
		internal virtual Trigger GetNodeTrigger()
		{
			return Trigger.NeverTrigger;
		}

		internal virtual IEnumerable<IConfigurableNode> GetConfigurableNodes()
		{
			// The base always yields exactly one empty node, so the enumeration is never empty.
			yield return new EmptyConfigurableNode(this);
		}

		#endregion

		#region PropertyNames
		/// <summary>
		/// Provides static property names for dynamic access to the properties.
		/// </summary>
		[ApiVersion("2.0")]
		public abstract new class PropertyNames : DocumentNode.PropertyNames
		{
			#region Properties

			/// <summary>
			/// Gets the title shown to the user.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName Title = CreatePropertyName("Title");

			/// <summary>
			/// Whether the visual content is included in bookmarks.
			/// </summary>
			internal static readonly PropertyName IncludeInBookmark = CreatePropertyName(nameof(VisualContent.IncludeInBookmark));

			/// <summary>
			/// Style overrides
			/// </summary>
			internal static readonly PropertyName StyleOverridesJson = CreatePropertyName(nameof(VisualContent.StyleOverridesJson));

			/// <summary>
			/// The style sheet
			/// </summary>
			internal static readonly PropertyName StyleSheet = CreatePropertyName(nameof(VisualContent.StyleSheet));
			#endregion
		}

		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			public static readonly PropertyName TypeId = CreatePropertyName(nameof(TypeId));
		}
		#endregion
#pragma warning restore 1591 // The XML comments above break the build
	}
}
