namespace Elteno.Dxp.Application {
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Diagnostics.CodeAnalysis;
	using System.Drawing;
	using System.Drawing.Drawing2D;
	using System.IO;
	using System.Runtime.Serialization;
	using System.Threading;
	using System.Threading.Tasks;

	using Elteno.Dxp.Application.Visuals;
	using Elteno.Dxp.Application.Visuals.Styles;
	using Elteno.Dxp.Application.Actions;
	using Elteno.Dxp.Application.Export;
	using Elteno.Dxp.Application.Extension;
	using Elteno.Dxp.Data;
	using Elteno.Dxp.Data.Columns;
	using Elteno.Dxp.Data.DataProperties;
	using Elteno.Dxp.Data.Expressions;
	using Elteno.Dxp.Drawing;
	using Elteno.Dxp.Drawing.Compatibility;
	using Elteno.Dxp.Framework.DocumentModel;
	using Elteno.Dxp.Framework.Persistence;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Utilities;
	using Elteno.Dxp.Framework.ApplicationModel;

/// <summary>
/// Represents a visualization with its title, displayed on a <see cref="Page"/>.
/// </summary>
[Serializable]
[ApiVisibility(ApiVisibility.Public)]
[ApiVersion("2.0")]
[PersistenceVersion(56, 0)]
[PersistenceCompatibilityFieldAdded(20, 0, "Annotations", typeof(AnnotationCollection))]
[PersistenceCompatibilityFieldAdded(20, 0, "ShowAnnotations", typeof(Boolean))]	
[PersistenceCompatibilityFieldAdded(56, 0, "ActionTriggers", typeof(ActionTriggerCollection))]	
public sealed class Visual : DocumentNode, IVisual {
	/// <summary>Abstract base class of the property change declarer class for <see cref="Visual"/></summary>
	[ApiVisibility(ApiVisibility.Public)]
	[ApiVersion("2.0")]
	public abstract new class PropertyNames : DocumentNode.PropertyNames {
		/// <summary>Required property change declarer class instance for class initialization purposes</summary>
		protected PropertyNames() {}
		/// <summary>Provides a property change declarer object that is used to detect changes of the <see cref="Title"/> property</summary>
		[ApiVersion("2.0")]
		[ApiVisibility(ApiVisibility.Public)]
		public static readonly PropertyName Title = DocumentNode.PropertyNames.CreatePropertyName("Title");
		/// <summary>Provides a property change declarer object that is used to detect changes of the <see cref="ShowTitle"/> property</summary>
		[ApiVersion("2.0")]
		[ApiVisibility(ApiVisibility.Public)]
		public static readonly PropertyName ShowTitle = DocumentNode.PropertyNames.CreatePropertyName("ShowTitle");
		/// <summary>Provides a property change declarer object that is used to detect changes of the <see cref="TypeId"/> property</summary>
		[ApiVersion("2.0")]
		[ApiVisibility(ApiVisibility.Public)]
		public static readonly PropertyName TypeId = DocumentNode.PropertyNames.CreatePropertyName("TypeId");
		internal static readonly PropertyName TitleExpression = DocumentNode.PropertyNames.CreatePropertyName("TitleExpression");
		internal static readonly PropertyName InternalContent = DocumentNode.PropertyNames.CreatePropertyName("InternalContent");
		internal static readonly PropertyName TempContent = DocumentNode.PropertyNames.CreatePropertyName("TempContent");

		internal static readonly PropertyName Annotations=DocumentNode.PropertyNames.CreatePropertyName("Annotations");
		internal static readonly PropertyName ShowAnnotations=DocumentNode.PropertyNames.CreatePropertyName("ShowAnnotations");

	}

	private abstract new class PrivatePropertyNames : DocumentNode.PropertyNames {
		protected PrivatePropertyNames() {}
		public static readonly PropertyName AutoTitle = DocumentNode.PropertyNames.CreatePropertyName("AutoTitle");
		public static readonly PropertyName Id = DocumentNode.PropertyNames.CreatePropertyName("Id");
		public static readonly PropertyName CustomNodes = DocumentNode.PropertyNames.CreatePropertyName("CustomNodes");
		public static readonly PropertyName StyleOverrides = DocumentNode.PropertyNames.CreatePropertyName("StyleOverrides");
		public static readonly PropertyName ActionTriggers = DocumentNode.PropertyNames.CreatePropertyName("ActionTriggers");
	}

	private static readonly StatelessDependencyDeclarer TypeIdTrigger = TypeIdTrigger_;
	private static Trigger TypeIdTrigger_(DocumentNode node) {
		return Trigger.CreatePropertyTrigger(node, PropertyNames.InternalContent);
	}

	private static readonly StatelessDependencyDeclarer TitleTrigger = TitleTrigger_;
	private static Trigger TitleTrigger_(DocumentNode node) {
		return Trigger.CreatePropertyTrigger(((Visual) node).title, PreprocessorNode.PropertyNames.PreProcessedExpression);
	}

	private static readonly ReferenceTriggerDeclarer<VisualContent> AutoTitleTrigger = AutoTitleTrigger_;
	private static Trigger AutoTitleTrigger_(VisualContent content) {
		return content.GetAutoTitleTrigger();
	}

	private static readonly ReferenceTriggerDeclarer<VisualContent> RenderReferenceTrigger = RenderReferenceTrigger_;
	private static Trigger RenderReferenceTrigger_(VisualContent content) {
		return content.GetRenderTrigger();
	}

	#region Members

	private readonly Guid id;
	private readonly PreprocessorNode title;
	private readonly UndoableProperty<Boolean> showTitle;
	private readonly UndoableProperty<VisualContent> internalContent;
	private readonly UndoableProperty<VisualContent> tempContent;
	private readonly CustomNodes customNodes;
	private readonly AnnotationCollection annotations;
	private readonly UndoableProperty<Boolean> showAnnotations;
	private readonly ActionTriggerCollection actionTriggers;
	#endregion

	#region Internal constructors

	internal Visual() : this(null) { }
	internal Visual(VisualContent content) {
		// Each new visual gets a fresh Guid; the deserializing constructor keeps the stored one
		// only when node IDs are part of the stream.
		this.CreateReadOnlyProperty(PrivatePropertyNames.Id, Guid.NewGuid(), out this.id);
		// The title begins as an empty expression, so Title reads as an empty string until it is
		// set.
		this.CreateReadOnlyProperty(PropertyNames.TitleExpression, new PreprocessorNode(string.Empty, string.Empty), out this.title);
		this.CreateProperty(PropertyNames.ShowTitle, out this.showTitle, true);
		this.CreateProperty(PropertyNames.ShowAnnotations, out this.showAnnotations, true);
		this.CreateProperty(PropertyNames.InternalContent, out this.internalContent, content);
		this.CreateProperty(PropertyNames.TempContent, out this.tempContent, null);
		this.CreateReadOnlyProperty(PrivatePropertyNames.CustomNodes, new CustomNodes(), out this.customNodes);
		this.CreateReadOnlyProperty(PrivatePropertyNames.StyleOverrides, new StyleOverrides(), out this.styleOverrides);
		this.CreateReadOnlyProperty(PropertyNames.Annotations, new AnnotationCollection(), out this.annotations);
		this.CreateReadOnlyProperty(PrivatePropertyNames.ActionTriggers, new ActionTriggerCollection(), out this.actionTriggers);
		this.InitRuntimeProperties();
	}

	void InitRuntimeProperties() {
		this.CreateEventRelay(PropertyNames.TypeId, Visual.TypeIdTrigger);
		this.CreateEventRelay(PropertyNames.Title, Visual.TitleTrigger);
	}

	#endregion

	#region Event handling

	/// <summary>Initializes a new instance with the specified data.</summary>
	/// <param name="info">The <see cref="SerializationInfo"/> with data.</param>
	/// <param name="context">The source <see cref="StreamingContext"/> for this serialization.</param>
	private Visual(SerializationInfo info, StreamingContext context) : base(info, context) {
		// Read twice in this constructor (again as persistedVersion below); both lookups use the
		// same arguments, so the two names hold the same version and the checks against 12, 15, 20
		// and 56 agree with each other.
		PersistenceVersionAttribute persistenceVersion = GetPersistedVersion(info, context, typeof (Visual));
		// When the stream carries no node IDs, a new Guid is made, so the restored visual does not
		// share the Id of its source.
		if (context.AreDocumentNodeIDsDeserialized(info)) {
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Id, out this.id);
		} else {
			CreateReadOnlyProperty(PrivatePropertyNames.Id, Guid.NewGuid(), out this.id);
		}
		DeserializeProperty(info, context, PropertyNames.ShowTitle, out this.showTitle);

		DeserializeProperty(info, context, PropertyNames.InternalContent, out this.internalContent);

		// Persisting and cloning never carry tempContent; it starts out null. Only other
		// serialization kinds restore it, matching GetObjectData, which writes it only in those
		// cases.
		if (context.IsPersistenceOrCloneSerialization()) {
			// If we're just creating a duplicate here we don't want to duplicate the temp content.
			// Calling CreateProperty here will initialize the plot with GetDefaultValue() (null)
			// as the default value then.
			CreateProperty(PropertyNames.TempContent, out this.tempContent, null);
		} else {
			DeserializeProperty(info, context, PropertyNames.TempContent, out this.tempContent);
		}

		PersistenceVersionAttribute persistedVersion = GetPersistedVersion(info, context, typeof(Visual));
		DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.CustomNodes, out this.customNodes);
		// Data saved before version 12 stored the title as a plain string under the Title name; it
		// becomes the input expression of a new title node.
		if (persistedVersion == null || persistedVersion.IsLessThan(12, 0)) {
			var titleText = info.GetString(PropertyNames.Title.Internals.Name);
			CreateReadOnlyProperty(PropertyNames.TitleExpression, new PreprocessorNode(titleText, string.Empty), out this.title);
		} else {
			DeserializeReadOnlyProperty(info, context, PropertyNames.TitleExpression, out this.title);
		}
		// Style overrides are stored from version 15 on; older data starts with an empty set.
		if (persistedVersion == null || persistedVersion.IsLessThan(15, 0)) {
			CreateReadOnlyProperty(PrivatePropertyNames.StyleOverrides, new StyleOverrides(), out this.styleOverrides);
		} else {
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.StyleOverrides, out this.styleOverrides);
		}

		// Annotations and ShowAnnotations are stored from version 20 on; older data starts with no
		// annotations and ShowAnnotations set to true, the same defaults the normal constructor
		// uses.
		if(persistenceVersion == null || persistenceVersion.IsLessThan(20,0)) {
			CreateReadOnlyProperty(PropertyNames.Annotations, new AnnotationCollection(), out this.annotations);
			CreateProperty(PropertyNames.ShowAnnotations, out this.showAnnotations, true);
		} else {
			DeserializeReadOnlyProperty(info, context, PropertyNames.Annotations, out this.annotations);
			DeserializeProperty(info, context, PropertyNames.ShowAnnotations, out this.showAnnotations);
		}
		// Action triggers are stored from version 56 on, and GetObjectData writes them only when
		// the target version is 56 or later, so both sides use the same cut-off.
		if (persistenceVersion == null || persistenceVersion.IsLessThan(56, 0)) {
			CreateReadOnlyProperty(PrivatePropertyNames.ActionTriggers, new ActionTriggerCollection(), out this.actionTriggers);
		} else {
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.ActionTriggers, out this.actionTriggers);
		}
		// Event relays are not serialized and must be set up again after restoring, just as in the
		// normal constructor.
		this.InitRuntimeProperties();
	}

	/// <summary>Stores the data for serialization.</summary>
	/// <param name="info">The <see cref="SerializationInfo"/> to be populated with data.</param>
	/// <param name="context">The destination <see cref="StreamingContext"/> for this serialization.</param>
	[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "context is never null, we receive it as a parameter from our caller")]
	protected override void GetObjectData(SerializationInfo info, StreamingContext context) {
		base.GetObjectData(info, context);
		SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Id, this.id);
		SerializeReadOnlyProperty(info, context, PropertyNames.TitleExpression, this.title);
		SerializeProperty(info, context, this.showTitle);
		SerializeProperty(info, context, this.internalContent);
		SerializeReadOnlyProperty(info, context, PrivatePropertyNames.CustomNodes, this.customNodes);
		SerializeReadOnlyProperty(info, context, PrivatePropertyNames.StyleOverrides, this.styleOverrides);
		SerializeProperty(info, context, this.showAnnotations);

		SerializeReadOnlyProperty(info, context, PropertyNames.Annotations, this.Annotations);
		if (!context.IsPersistenceOrCloneSerialization()) {
			// Don't store temp contents when persisting, only when copying.
			SerializeProperty(info,context, this.tempContent);
		}
		// Writing to an older format leaves the action triggers out, because readers of that
		// version do not expect the field.
		if (context.GetPersistingVersion().IsGreaterThanOrEqual(56, 0)) {
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.ActionTriggers, this.actionTriggers);
		}
	}

	/// <summary>
	/// Declares the internal event handlers of this node.
	/// </summary>
	protected override void DeclareInternalEventHandlers(InternalEventManager eventManager) {
		base.DeclareInternalEventHandlers(eventManager);

		// Invariant keeper
		eventManager.AddInvariantKeeper(this.UpdateTitleFromExpression, PrivatePropertyNames.AutoTitle, Trigger.CreateMutablePropertyTrigger(this, PropertyNames.InternalContent, Visual.AutoTitleTrigger));
	}

	/// <summary>
	/// Setting an empty expression and then the old one forces the title node to see a change and
	/// reprocess the expression, even though the final text is unchanged; assigning the same value
	/// once might not trigger a refresh.
	/// </summary>
	private void UpdateTitleFromExpression() {
		var expression = TitleExpression;
		TitleExpression = string.Empty;
		TitleExpression = expression;
	}
	#endregion

	#region Public properties

	/// <summary>
	/// Gets the <see cref="Guid"/> that uniquely identifies this instance.
	/// </summary>
	[ApiVisibility(ApiVisibility.Public)]
	public Guid Id {
		[ApiVersion("2.0")]
		get { return this.id; }
	}

	/// <summary>
	/// Gets or sets the static title of this instance. To use an expression, use the <see cref="ITitledItem.TitleExpression"/> property instead.
	/// When read, returns the expression evaluated to a String.
	/// When set, the expression is replaced by the new String.
	/// </summary>
	[ApiVisibility(ApiVisibility.Public)]
	[ApiMemberDefaultValue("")]
	public string Title {
		[ApiVersion("2.0")]
		get { return this.title.PreProcessedExpression; }
		[ApiVersion("2.0")]
		set { TitleExpression = value; }
	}
	string ITitledItem.TitleExpression {
		get { return TitleExpression; }
		set {TitleExpression = value; }
	}
	internal string TitleExpression {
		get { return this.title.InputExpression; }
		set {
			// An empty string is a valid title; null is rejected with an argument exception.
			Robustness.ValidateArgumentNotNull("Title", value);
			this.title.SetExpression(value);
		}
	}

	/// <summary>
	/// Gets or sets whether this visualization shows a title.
	/// </summary>
	[ApiVisibility(ApiVisibility.Public)]
	[ApiMemberDefaultValue("true")]
	public bool ShowTitle {
		[ApiVersion("2.0")]
		get {
			return this.showTitle.Value;
		}
		[ApiVersion("2.0")]
		set {
			this.showTitle.Value = value;
		}
	}

	/// <summary>
	/// Gets the collection of custom nodes for this visual.
	/// </summary>
	[ApiVisibility(ApiVisibility.Public)]
	public CustomNodes CustomNodes {
		[ApiVersion("2.1.0")]
		get { return this.customNodes; }
	}

	/// <summary>
	/// Gets or sets whether this visual should show annotations.
	/// </summary>
	[ApiVisibility(ApiVisibility.Internal)]
	internal bool ShowAnnotations {
		get {
			return this.showAnnotations.Value;
		}
		set {
			this.showAnnotations.Value = value;
		}
	}

	/// <summary>
	/// Gets the collection of annotations for this visual.
	/// </summary>
	[ApiVisibility(ApiVisibility.Internal)]
	internal AnnotationCollection Annotations {
		get { return this.annotations; }
	}

	///<summary>
	/// Get the collection of <see cref="ActionTrigger"/>s for this visual.
	///</summary>
	[ApiVisibility(ApiVisibility.Internal)]
	internal ActionTriggerCollection ActionTriggers { get { return this.actionTriggers; } }

	/// <summary>
	/// Default iteration method for the <see cref="Annotations"/> collection.
	/// Use instead of calling method in the collection directly
	/// It avoids duplication of logic when iterating through all existing annotations,
	/// Especially during persisting.
	/// </summary>
	/// <param name="action">Callback delegate to call for the duration of the iteration.</param>
	internal void ForEachAnnotation(Action<Annotation> action) {
		// The sort runs on a copy, so the collection keeps its own order and the callback works
		// from a fixed list. Annotations are visited oldest LastModified first.
		var annotations = new List<Annotation>(Annotations);
		annotations.Sort((annotation1, annotation2)=>annotation1.LastModified.CompareTo(annotation2.LastModified));
		foreach (Annotation annotation in annotations) {
			action(annotation);
		}
	}

	/// <summary>
	/// Gets the <see cref="VisualContent"/> instance as the specified type.
	/// </summary>
	/// <returns> The instance or null if this <see cref="Visual"/> is not of the specified type.</returns>
	/// <typeparam name="T"> The type of visual content.</typeparam>
	/// <example>Getting the Title of a MapChart:
	/// <code language="cs">
	/// var titledItem = visual.As&lt;Elteno.Dxp.Application.Visuals.MapChart&gt;() as Elteno.Dxp.Framework.ApplicationModel.ITitledItem;
	/// if (titledItem != null) {
	///	    AnalysisApplication.AddInfoMessage(titledItem.Title);
	/// }
	/// </code>
	/// </example>
	[ApiVersion("2.0")]
	[ApiVisibility(ApiVisibility.Public)]
	public T As<T>() where T : class {
		return this.InternalContent as T;
	}

	/// <summary>
	/// Gets or sets the <see cref="TypeIdentifier"/> string identifying the type of visual. Changing the value of <see cref="TypeId"/> will cause the visualization to be replaced with another visualization of the specified typeId.
	/// <br/><br/>
	/// Well-known type identifiers can be found in <see cref="VisualTypeIdentifiers"/>.
	/// </summary>
	[ApiVisibility(ApiVisibility.Public)]
	public TypeIdentifier TypeId {
		[ApiVersion("2.0")]
		get { return this.InternalContent.TypeId; }
		[ApiVersion("2.0")]
		set {
			Robustness.ValidateArgumentNotNull("TypeId", value);

			// The type id must be registered with the VisualRegistry; an unknown id throws before
			// anything in the document changes.
			VisualFactory factory = this.Context.GetService<VisualRegistry>().LookupFactory(value);

			if (factory == null) {
				throw new ArgumentException(Localization.Format("Unknown visual type id: \"{0}\".", value.Name), "value");
			}
			// A visual built with no content gets its first content directly, with no transaction,
			// no title handling and no configuration copied from a previous content.
			if (this.InternalContent == null) {
				VisualContent content = factory.Create(this);
				this.InternalContent = content;
				factory.Initialize(content);
			} else {
				// Switching an existing chart runs as one transaction, so the type change, title
				// carry-over and configuration undo together as a single step.
				this.Transactions.ExecuteTransaction(() => {

					string titleExpression = this.title.InputExpression;
					string defaultTitle=this.InternalContent.GetFactory().DefaultTitle;
					// A title counts as custom only when it differs from the old type's
					// DefaultTitle; for example a chart still titled with its type's default picks
					// up the new type's default instead of keeping the old one.
					bool hasCustomTitle = !string.Equals(titleExpression,defaultTitle);
					VisualContent newContent=factory.Create(this);
					// The new content is parked in tempContent while it is initialized and
					// configured, so the old InternalContent stays in place for ConfigurePlot to
					// copy settings from.
					this.tempContent.Value = newContent;

					factory.Initialize(newContent);

					// Reapplied after factory.Initialize, which runs first and may set the new
					// type's default title; writing the kept expression afterwards makes the
					// user's title win.
					if (hasCustomTitle) {
						this.Title = titleExpression;
					}

					// When the settings of the old content cannot be carried over to the new
					// content, the new content configures itself from scratch instead.
					if (!Visualization.ConfigurePlot(newContent, this.InternalContent)) {
						newContent.AutoConfigure();
					}


					// The swap into InternalContent happens only while tempContent still holds the
					// new content; if something inside the transaction has cleared it, the old
					// content stays in place.
					if(this.tempContent.Value!=null) {
						this.tempContent.Value = null;
						this.InternalContent = newContent;
					}
				});
			}
		}
	}
	#endregion

	#region Public methods

	/// <summary>
	/// Initializes the visualization using any existing user preferences from earlier runs.
	/// Do not call this explicitly unless you know you need to, the application framework
	/// will automatically call it when appropriate.
	/// </summary>
	[ApiVersion("2.0")]
	[ApiVisibility(ApiVisibility.Public)]
	public void ApplyUserPreferences() {
		this.InternalContent.ApplyUserPreferences();
	}

	/// <summary>
	/// Configures the visualization automatically. Do not call this base explicitly unless you
	/// know you need to, the application will framework will automatically call it when appropriate.
	/// </summary>
	[ApiVersion("2.0")]
	[ApiVisibility(ApiVisibility.Public)]
	public void AutoConfigure() {
		this.InternalContent.AutoConfigure();
	}

	/// <summary>
	/// Renders this instance into the given <see cref="Graphics"/> object.
	/// It fills the background with white, and then delegates to the visual content.
	/// </summary>
	///<remarks>Use <see cref="RenderAsync"/> to generate images. </remarks>
	/// <param name="graphics">The <see cref="Graphics"/> to draw upon. Cannot be null.</param>
	/// <param name="bounds">The bounds to draw within. Can be empty, which will render the visual in its default size.</param>
	[ApiVersion("2.0")]
	[ApiVisibility(ApiVisibility.Public)]
	[Obsolete("This API will not work on Linux. Please use Visual.RenderAsync(RenderResultSettings, VisualRenderSettings, CancellationToken) instead.")]
	public void Render(Graphics graphics, Rectangle bounds) {
		// Drawing is forced to the System.Drawing backend for the whole call, because the caller's
		// Graphics belongs to that backend.
		using (GraphicsFactory.UseImplementation(GraphicsBackend.SystemDrawing)) {
			using (SystemDrawingGraphicsWrapper wrapper = graphics.CreateCompatibilityGraphics(bounds)) {
				RenderObsoleteDoNotUse(wrapper.Graphics, bounds);
			}
		}
	}

	internal void RenderObsoleteDoNotUse(SfGraphics graphics, Rectangle bounds) {
		Robustness.ValidateArgumentNotNull("graphics", graphics);
		// Need to start with a white field:
		graphics.FillRectangle(SfBrushes.White, bounds);

		// Hand over to InternalContent:
		this.InternalContent.RenderObsoleteDoNotUse(graphics, bounds);
	}
	
	/// <summary>
	/// Renders the visual to the given result settings.
	/// </summary>
	/// <param name="resultSettings">The type of result and other settings.</param>
	/// <param name="visualSettings">The renderer type.</param>
	/// <param name="cancellationToken">A token for cancelling the task.</param>
	/// <returns>The result.</returns>
	[ApiVersion("7.12.0")]
	[ApiVisibility(ApiVisibility.Public)]
	public Task<RenderResult> RenderAsync(RenderResultSettings resultSettings, VisualRenderSettings visualSettings, CancellationToken cancellationToken) {
		var renderer = this.Context.GetService<IReportExporter>();
		if (renderer == null) {
			throw ExceptionHelper.InvalidOperation("Attempt to export with no exporter available.");
		}
		return renderer.Render(this, resultSettings, visualSettings, cancellationToken);
	}

	/// <summary>
	/// Gets a <see cref="Trigger"/> that toggles when the <see cref="DocumentNode.CreateRenderDependant"/> should be executed.
	/// </summary>
	/// <returns>A <see cref="Trigger"/>.</returns>
	[ApiVersion("2.1.0")]
	[ApiVisibility(ApiVisibility.Public)]
	[SuppressMessage("Microsoft.Usage", "CA2208:InstantiateArgumentExceptionsCorrectly", Justification = "FxCop bug with implied outer method parameters.")]
	public Trigger GetRenderTrigger() {
		return Trigger.CreateMutablePropertyTrigger(this, PropertyNames.InternalContent, Visual.RenderReferenceTrigger);
	}

	Visualization IVisual.Visualization {
		get { return As<Visualization>(); }
	}

	DocumentNode IVisual.NodeContext {
		get { return this; }
	}

	Trigger IVisual.GetTitleTrigger() {
		return Trigger.CreatePropertyTrigger(this, PropertyNames.Title);
	}

	Trigger IVisual.GetShowTitleTrigger() {
		return Trigger.CreatePropertyTrigger(this, PropertyNames.ShowTitle);
	}

	#endregion

	#region Internal methods

	/// <summary>
	/// Gets the bounds rectangle of this visual on its associated page.
	/// It is the rectangle as seen in the visual's rightclick menu option "Bounds and Properties" on the Details page.
	/// </summary>
	/// <returns>The bounds rectangle of this visual on its associated page.</returns>
	[DoNotUseOutsideAssembly]
	internal Rectangle GetBounds() {
		Page page = this.Context.GetAncestor<Page>();
		// A visual that is not placed on a page has an empty rectangle as its bounds.
		return page != null ? page.GetVisualBounds(this) : Rectangle.Empty;
	}

	/// <summary>
	/// Gets the service of the specified type from the parent object..
	/// Suggested use for overriding: return our own services first, fall under, then ask your parent.
	/// WARNING: If you want to throw a ServiceUnavailableException: DON'T! You'll regret it! Let the base class do that.
	/// </summary>
	/// <param name="serviceType">Type of service object to get.</param>
	/// <returns>A service object of type serviceType or null value.</returns>
	protected override object GetService(System.Type serviceType) {
		if(serviceType == typeof(IVisual)) {
			return this;
		}
		// Until the node is initialized, the request goes straight to the base class, so
		// InternalContent is not asked to add its data properties yet.
		if ((serviceType == typeof(IDataPropertyRegistry)) && (this.InternalNodeState != InternalNodeState.Uninitialized)) {
			IDataPropertyRegistry origin = (IDataPropertyRegistry) base.GetService(serviceType);
			Visualization visualization = this.InternalContent as Visualization;
			if (visualization != null) {
				// If the visualization supports data properties, allow it to register some as well, if not - nothing happens, but is allowed.
				return visualization.GetDataPropertyRegistry(origin);
			}
			return origin;
		}
		return base.GetService(serviceType);
	}

	/// <summary>Duplicates the <see cref="Visual"/> including all child nodes.</summary>
	[DoNotUseOutsideAssembly]
	internal Visual Clone() {
		return DuplicateSubtree<Visual>();
	}

	internal byte[] CopyBookmarkBytes() {
		// Assumes the visual sits on a Page; GetAncestor returning null here leads to a
		// NullReferenceException.
		return this.GetAncestor<Page>().CopyBookmarkBytes();
	}

	internal Stream CopyBookmarkStream() {
		return this.GetAncestor<Page>().CopyBookmarkStream();
	}

	internal VisualContent InternalContent {
		get { return this.internalContent.Value; }
		[DoNotUseOutsideAssembly] // Only used from LayoutManager
		set { this.internalContent.Value = value; }
	}

	internal Visual Duplicate() {
		return DuplicateSubtree<Visual>();
	}
	
	internal void SwitchVisualization(TypeIdentifier visualTypeId, TypeIdentifier innerVisualTypeId) {
		// Telemetry
		var prevVisualType = TypeId;

		// Switch visual type, but also switch *back* the (hidden!) attribute inner type as well.
		var page = this.Context.GetAncestor<Page>();
		// The page's inner type is set before TypeId, so it is already in place when the new
		// content is created and configured.
		page.InnerVisualizationType = innerVisualTypeId;
		TypeId = visualTypeId;

		// Telemetry
		AnalysisApplication.LogAction(
			AnalysisAction.SwitchVisualization,
			true,
			prevVisualType.Name,
			visualTypeId.Name,
			Title);

		// Issue a recomputation request (to fix scaling Pie and line charts, for instance), unless the visual
		// was a Map Chart already and still is one.
		var mapChart = this.As<MapChart>();
		// Auto-configuration is skipped only when the visual was a map chart before and is still
		// one; every other switch configures the content again.
		var isStayingMapChart = (mapChart != null && prevVisualType == VisualTypeIdentifiers.MapChart);
		if (!isStayingMapChart) {
			// The null-conditional call makes this a no-op when there is no content.
			this.As<VisualContent>()?.AutoConfigureWithProgress();
		}
	}

	/// <summary>
	/// Determines if this visual is in the details view or not.
	/// </summary>
	internal bool DetailsVisualization {
		[DoNotUseOutsideAssembly] get {
			bool b;
			// The flag lives in the TransactionContext rather than in a field, so it is not
			// serialized, and it reads false until it has been set.
			if (TransactionContext.TryGetInfo(this, "DetailsVisualization", out b)) {
				return b;
			}
			return false;
		}
		[DoNotUseOutsideAssembly] set { TransactionContext.SetInfo(this, "DetailsVisualization", value); }
	}

	/// <summary>
	/// Determines if this visual is the master or not.
	/// </summary>
	internal bool MasterVisualization {
		[DoNotUseOutsideAssembly] get {
			bool b;
			// Same storage as DetailsVisualization: kept in the TransactionContext and false until
			// set.
			if (TransactionContext.TryGetInfo(this, "MasterVisualization", out b)) {
				return b;
			}
			return false;
		}
		[DoNotUseOutsideAssembly] set { TransactionContext.SetInfo(this, "MasterVisualization", value); }
	}
	#endregion

	#region Member fields

	private readonly StyleOverrides styleOverrides;

	/// <summary>
	/// Gets the <see cref="StyleOverrides"/> for this visual.
	/// </summary>
	internal StyleOverrides StyleOverrides {
		get { return this.styleOverrides; }
	}

	#endregion
}
}
