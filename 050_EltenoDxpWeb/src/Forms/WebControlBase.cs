using System;
using System.Drawing;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Web.HtmlControls;
using Elteno.Dxp.Web.Utilities;

namespace Elteno.Dxp.Web.Forms
{
	/// <summary>
	/// Represents a widget in a Elteno web client layout.
	/// </summary>
	internal abstract class WebControlBase : IDisposable, IServiceProvider
	{
		#region Variables and Properties

		#region Member Variables

		private readonly Layout layout;
		private Box box;
		private bool clientVisible;
		private DirtyFlag dirtyFlags;
		private DockStyle dockStyle;
		private ExternalEventManager eventManager;
		private string id;
		private WebControlBase parent;
		private Queue<RemoveControlChange> removeControlQueue;
		private Queue<KeyValuePair<string, Action<StringBuilder>>> scriptQueue;
		private DisposeTracker disposeTracker;
		private readonly List<WebControlBase> controls = new List<WebControlBase>();
		private readonly object disposeLock = new object();

		/// <summary>
		/// The control's bounds (location and size).
		/// </summary>
		public Rectangle Bounds
		{
			get
			{
				return this.layout.Bounds;
			}
			set
			{
				// Resize is flagged only on an actual change, but the boxes and absolute location
				// below are always refreshed because the parent's origin may have moved.
				if (!this.layout.Bounds.Equals(value))
				{
					this.dirtyFlags |= DirtyFlag.Resize;
				}
				var theValue = value;
				// Negative sizes are clamped to zero, so a control whose remaining area ran out,
				// e.g. a width of -5, is stored with a width of 0.
				if (theValue.Width < 0)
				{
					theValue.Width = 0;
				}
				if (theValue.Height < 0)
				{
					theValue.Height = 0;
				}
				this.layout.Bounds = theValue;
				this.CreateBoxesInSubTree(false);
				if (this.Box != null)
				{
					this.Box.SetBounds(theValue);
				}

				var absoluteLocation = System.Drawing.Point.Empty;
				if (this.parent != null)
				{
					absoluteLocation = this.parent.AbsoluteLocation;
					var parentBox = this.parent.Box;
					// The absolute location is the parent's absolute location plus the parent
					// box's children origin plus this control's offset. For example, parent at
					// (10,20), origin (2,2) and bounds at (5,0) give (17,22).
					var bounds = parentBox != null ? parentBox.ChildrenOrigin : System.Drawing.Point.Empty;
					absoluteLocation.Offset(bounds);
				}

				var boundsLocation = absoluteLocation;
				boundsLocation.Offset(this.layout.Bounds.X, this.layout.Bounds.Y);
				this.layout.AbsoluteLocation = boundsLocation;
			}
		}

		/// <summary>
		/// The box representing this control (may be null.)
		/// </summary>
		public Box Box
		{
			get
			{
				return this.box;
			}
		}

		/// <summary>
		/// Gets the size of the drawing area within the control (excluding any border or padding).
		/// </summary>
		/// <remarks>
		/// <para>
		/// To get outer area (including border and padding) use the Bounds property.
		/// </para><para>
		/// Note that both width and height are limited to be positive values.
		/// </para>
		/// </remarks>
		public Size ClientSize
		{
			get
			{
				this.ValidateOnApplicationThread();
				return this.CalculateContentSize();
			}
		}

		/// <summary>
		/// Gets a list with the controls this widget owns.
		/// </summary>
		public IList<WebControlBase> Controls
		{
			get
			{
				this.ValidateOnApplicationThread();
				return this.controls.AsReadOnly();
			}
		}

		/// <summary>
		/// Determines if the web control has been disposed.
		/// </summary>
		public bool Disposed { get; private set; }

		/// <summary>
		/// Specifies how this control should be docked within the available area in its parent layout.
		/// </summary>
		public DockStyle Dock
		{
			get
			{
				return this.dockStyle;
			}
			set
			{
				this.dockStyle = value;
			}
		}

		/// <summary>
		/// Gets whether or not remove changes are enqueued.
		/// </summary>
		public bool HasEnqueuedRemoveChanges
		{
			get
			{
				return this.removeControlQueue != null && this.removeControlQueue.Count > 0;
			}
		}

		/// <summary>
		/// Gets whether or not scripts are enqueued or not.
		/// </summary>
		public bool HasEnqueuedScripts
		{
			get
			{
				return this.scriptQueue != null && this.scriptQueue.Count > 0;
			}
		}

		/// <summary>
		/// Gets the widget's id.
		/// </summary>
		public string Id { get { return this.id; } }

		/// <summary>
		/// Gets a value indicating whether or not the client rendering needs to be updated.
		/// </summary>
		public bool Invalidated
		{
			get
			{
				return (this.dirtyFlags & DirtyFlag.Invalid) != 0;
			}
		}

		/// <summary>
		/// Returns true if the client-side node should be in author mode.
		/// </summary>
		public bool IsInAuthorMode
		{
			get { return this.GetService<IWebAnalysis>().IsInAuthorMode; }
		}

		/// <summary>
		/// Returns true if this web control is on a mobile device.
		/// </summary>
		public bool IsMobileTouch
		{
			get { return this.GetService<IWebAnalysis>().IsMobileTouch; }
		}

		/// <summary>
		/// Returns true if this web control is on a professional client.
		/// </summary>
		public bool IsProfessional
		{
			get { return this.GetService<IWebAnalysis>().IsProfessionalClient; }
		}

		/// <summary>
		/// Gets the parent or null if this is a root level parent.
		/// </summary>
		public WebControlBase Parent
		{
			get
			{
				this.ValidateOnApplicationThread();
				return this.parent;
			}
		}

		/// <summary>
		/// Gets a value indicating whether or not the client rendering needs to be updated to reflect changes in the size of
		/// the widget.
		/// </summary>
		public bool Resized
		{
			get
			{
				return (this.dirtyFlags & DirtyFlag.Resize) != 0;
			}
		}
		public virtual bool Visible
		{
			get
			{
				return true;
			}
			set
			{
				throw ExceptionHelper.NotImplemented("set_Visible not implemented");
			}
		}
		/// <summary>
		/// The absolute location of this control within the client.
		/// </summary>
		protected System.Drawing.Point AbsoluteLocation
		{
			get
			{
				return this.layout.AbsoluteLocation;
			}
		}

		/// <summary>
		/// The absolute bounds of this control within the client.
		/// </summary>
		internal Rectangle AbsoluteBounds
		{
			get
			{
				var bounds = this.Bounds;
				return new Rectangle(this.layout.AbsoluteLocation, new Size(bounds.Width, bounds.Height));
			}
		}

		#region EventHandling
		/// <summary>
		/// The event manager accessor.
		/// </summary>
		protected ExternalEventManager EventManager
		{
			get
			{
				return this.eventManager ?? (this.eventManager = new ExternalEventManager());
			}
		}
		#endregion


		#region sub-class support properties
		/// <summary>
		/// Gets a value indicating whether or not this element is to be referenced as a script (in page property request).
		/// </summary>
		protected virtual bool IsScriptNode
		{
			get { return false; }
		}

		/// <summary>
		/// Gets a value indicating whether or not the client node should receive <c>sf-resize</c> events when the box is resized.
		/// </summary>
		protected virtual bool TriggerClientResize
		{
			get { return false; }
		}
		#endregion

		#endregion
		#endregion

		#region Construction and Destruction

		/// <summary>
		/// Initializes a new instance of the <see cref="WebControlBase"/> class.
		/// </summary>
		protected WebControlBase()
			: this("NotYetSet")
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="WebControlBase"/> class.
		/// </summary>
		/// <param name="id">The control identifier.</param>
		protected WebControlBase(string id)
		{
			this.disposeTracker = DisposeTrackerLog<WebControlBase>.CreateDisposeTracker();

			// Validates the identifier
			this.SetId(id);
			this.layout = new Layout();
			this.dirtyFlags = DirtyFlag.Invalid;
		}
		#endregion

		#region Methods

		#region virtual Methods

		#region sub-class support methods
		/// <summary>
		/// Called after the scripts/content collection from the control tree.
		/// </summary>
		protected virtual void AfterChangesCollected_DONOTUSE()
		{

		}
		/// <summary>
		/// Called when controls local implementation is supposed to handle the action.
		/// </summary>
		/// <param name="callbackIdentifier">An identifier for what to do.</param>
		/// <param name="arguments">The arguments for the action, can be null or empty or whatever.</param>
		/// <returns>True if applied, false otherwise.</returns>
		protected virtual bool ApplyActionCore(string callbackIdentifier, string arguments)
		{
			return false;
		}

		/// <summary>
		/// Called to create a UI box in the client for this control.
		/// </summary>
		/// <param name="parentBox">The parent box.</param>
		/// <returns>The box.</returns>
		protected virtual Box CreateBoxCore(Box parentBox)
		{
			return null;
		}

		/// <summary>
		/// Releases the unmanaged resources used by the web control and optionally releases the managed resources.
		/// </summary>
		/// <param name="disposing"><b>true</b> to release both managed and unmanaged resources; <b>false</b>
		/// to releases only unmanaged resources.</param>
		protected virtual void Dispose(bool disposing)
		{
			if (!this.Disposed)
			{
				if (disposing)
				{
					// Children are disposed recursively; each is removed first, which also queues
					// a removal change on this control.
					DisposeTracker.DisposeAndClear(ref this.disposeTracker);

					// Be sure to dispose all children recursively as well
					this.DisposeChildren();

					if (this.eventManager != null)
					{
						this.eventManager.Dispose();
						this.eventManager = null;
					}
				}

				this.Disposed = true;
			}
		}

		/// <summary>
		/// Queues a client-side script to the client.
		/// </summary>
		/// <param name="identifier">A name that identifies the script, identical scripts must have the same name.</param>
		/// <param name="handler">Handler that is called to build the script.</param>
		/// <remarks>
		/// If a script with the same identifier is already enqueued it will not be enqueued again.
		/// </remarks>
		protected void EnqueueScript(string identifier, Action<StringBuilder> handler)
		{
			Robustness.ValidateArgumentNotNullOrEmptyString("identifier", identifier);
			Robustness.ValidateArgumentNotNull("handler", handler);
			this.ValidateOnApplicationThread();

			if (this.scriptQueue == null)
			{
				this.scriptQueue = new Queue<KeyValuePair<string, Action<StringBuilder>>>();
			}

			// Duplicate identifiers are ignored and the first handler wins; identifiers are
			// compared ordinally.
			foreach (var keyValuePair in this.scriptQueue)
			{
				if (identifier.EqualsOrdinal(keyValuePair.Key))
				{
					return;
				}
			}
			this.scriptQueue.Enqueue(new KeyValuePair<string, Action<StringBuilder>>(identifier, handler));
			this.OnControlChanged();
		}

		/// <summary>
		/// Generates a script to postback to the server.
		/// </summary>
		/// <param name="callbackIdentifier">The action identifier to pass as the first argument, must be a valid client script literal</param>
		/// <param name="argument">The argument to pass as the second argument, must already be a valid client script literal or null/empty for no argument</param>
		/// <returns>The script.</returns>
		protected string GenerateScriptForServerCall(string callbackIdentifier, string argument = null)
		{
			// The arguments are inserted as they are, inside single quotes, so callers must pass
			// values that are already valid script literals.
			return Localization.FormatInvariant("Ajax.enqueueRequest('{0}','{1}','{2}');", this.Id, callbackIdentifier, string.IsNullOrEmpty(argument) ? string.Empty : argument);
		}

		/// <summary>
		/// Gets the div representing the content of this widget.
		/// </summary>
		/// <returns>The builder.</returns>
		protected virtual HtmlDiv GetContent()
		{
			var theMarkUp = new HtmlDiv(this.id);

			if (this.Box != null)
			{
				theMarkUp.AddClasses(this.Box.GetHtmlCssClasses());
			}

			if (this.HideOverflow)
			{
				theMarkUp.Style[HtmlTextWriterStyle.OverflowX] = "hidden";
				theMarkUp.Style[HtmlTextWriterStyle.OverflowY] = "hidden";
			}

			return theMarkUp;
		}

		/// <summary>
		/// Gets a value indicating whether or not the control area is clipped to the content size.
		/// </summary>
		protected virtual bool HideOverflow
		{
			get { return true; }
		}

		/// <summary>
		/// Called to add ways of selecting this control when using <see cref="IWebAnalysisPage.GetNode"/>
		/// </summary>
		/// <param name="tags">for storing non-style class tags.</param>
		[System.Diagnostics.Conditional("UNIT_TEST")]
		protected virtual void AddDesktopClientTags(IDictionary<string, string> tags)
		{
		}

		/// <summary>
		/// Gets any necessary scripts to the client on creation.
		/// </summary>
		/// <param name="scripts">The scripts.</param>
		protected virtual void GetContentInitializationScripts(ScriptChanges scripts)
		{
		}

		/// <summary>
		/// Gets any necessary scripts to the client on creation.
		/// </summary>
		/// <param name="scriptBuilder">An existing string builder where the script can be added.</param>
		protected virtual void GetContentInitializationScripts(StringBuilder scriptBuilder)
		{
		}

		/// <summary>
		/// Gets a service from a parent.
		/// </summary>
		/// <param name="serviceType">The type of the service.</param>
		/// <returns>The service or null.</returns>
		protected virtual object GetService(Type serviceType)
		{
			// Services are resolved by walking to the root; subclasses override this to supply
			// services, and a control without a parent gets null.
			if (this.parent != null)
			{
				return this.parent.GetService(serviceType);
			}
			return null;
		}

		/// <summary>
		/// Invalidates the layout of this widget.
		/// </summary>
		protected void InvalidateLayout()
		{
			this.layout.SetDirty();
			this.OnControlChanged();
		}

		/// <summary>
		/// Called when the box has been created, primarily for sanity checking.
		/// </summary>
		/// <param name="closestBox">The closest box.</param>
		protected virtual void OnBoxCreated(Box closestBox)
		{

		}

		/// <summary>
		/// Called when the box has been locked for reading/writing.
		/// </summary>
		protected virtual void OnBoxLocked()
		{
		}

		/// <summary>
		/// Called when something changes in the layout causing the contents to be resized.
		/// It is only meaningful to resize the script trees, though some widgets like the plot image update their content here.
		/// </summary>
		/// <param name="availableArea">The available area</param>
		protected virtual void OnResize(Rectangle availableArea)
		{
			if (this.TriggerClientResize)
			{
				this.EnqueueScript("ClientResize", sb =>
				{
					sb.AppendFormat("$('#{0}').trigger('sf-resize');", this.Id);
				});
			}
		}

		/// <summary>
		/// Called to inform the object that its services are ready for use.
		/// </summary>
		/// <remarks>
		/// <para>
		/// When this method is called the services are guaranteed to be properly initialized and ready for use.
		/// </para>
		/// </remarks>
		protected virtual void ServicesAvailable()
		{
		}

		/// <summary>
		/// Syncs the CSS "pseudo classes" for child boxes.
		/// </summary>
		protected virtual void UpdatePseudoClasses()
		{
			foreach (var c in this.Controls)
			{
				var box = c.Box;
				if (box != null)
				{
					box.ClearPseudoClasses();
					switch (c.Dock)
					{
						case DockStyle.Left: box.AddPseudoClass("left"); break;
						case DockStyle.Top: box.AddPseudoClass("top"); break;
						case DockStyle.Right: box.AddPseudoClass("right"); break;
						case DockStyle.Bottom: box.AddPseudoClass("bottom"); break;
					}
				}
			}
		}
		#endregion
		#endregion

		/// <summary>
		/// Adds a child control to the widget, calls are in growing z-order, first added is on bottom.
		/// </summary>
		/// <typeparam name="TControl">The type of the control to add.</typeparam>
		/// <param name="control">The control to add.</param>
		/// <param name="dock">Specifies how the control should dock within its parent.</param>
		/// <returns>
		/// The control.
		/// </returns>
		/// <exception cref="ArgumentNullException">The control was null.</exception>
		public TControl AddControl<TControl>(TControl control, DockStyle dock = DockStyle.None) where TControl : WebControlBase
		{
			Robustness.ValidateArgumentNotNull("control", control);
			this.ValidateOnApplicationThread();
			control.Dock = dock;
			// The parent must be set before styling and registration, because both use service
			// lookup and box search through the parent chain.
			control.parent = this;
			control.InitializeStyling();
			this.controls.Add(control);
			// Registration throws when no WebControlRegistry is reachable through the parents, but
			// the control has already been added to this parent's list.
			control.Register();
			control.ServicesAvailable();
			control.AttachChildren();
			control.UpdatePseudoClasses();
			// Script nodes do not occupy layout space, so adding one does not force a relayout.
			if (!control.IsScriptNode)
			{
				this.layout.SetDirty();
			}
			return control;
		}

		/// <summary>
		/// Called when the client has received a notification about that this control should do something. Generally these are JQuery events.
		/// </summary>
		/// <param name="callbackIdentifier">An identifier for what to do.</param>
		/// <param name="arguments">The arguments for the action, can be null or empty or whatever.</param>
		/// <exception cref="ArgumentException">If the callbackIdentifier is not registered.</exception>
		public void ApplyAction(string callbackIdentifier, string arguments)
		{
			this.ValidateOnApplicationThread();
			if (!this.ApplyActionCore(callbackIdentifier, arguments))
			{
				throw ExceptionHelper.Argument("Unregistered callback '{0}' on control of type '{1}'.", callbackIdentifier, this.GetType().FullName);
			}
		}

		/// <summary>
		/// Releases the unmanaged resources used by the web control and all its child web controls.
		/// </summary>
		public void Dispose()
		{
			// The lock serializes concurrent Dispose calls so the Disposed check and children
			// teardown run once.
			lock (this.disposeLock)
			{
				this.Dispose(true);
			}
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Disposes of all children.
		/// </summary>
		public void DisposeChildren()
		{
			// Take the write lock before making changes
			var registry = this.GetService<WebControlRegistry>();
			// The registry write lock is held across the whole removal and is skipped when no
			// registry is found; using accepts null.
			using (registry == null ? null : registry.LockForWriting())
			{
				// Index 0 is removed on each pass because RemoveControl shrinks the list; a
				// foreach loop here would throw on modification.
				while (this.controls.Count > 0)
				{
					var control = this.controls[0];
					this.RemoveControl(control);
					control.Dispose();
				}
			}
		}

		/// <summary>
		/// Runs the <paramref name="action"/> for each child and their children.
		/// </summary>
		/// <param name="action">The action.</param>
		public void ForEachChild(Action<WebControlBase> action)
		{
			this.ValidateOnApplicationThread();
			foreach (var c in this.controls)
			{
				action.Invoke(c);
				c.ForEachChild(action);
			}
		}

		/// <summary>
		/// Returns the closest ancestor of type <typeparamref name="T"/>.
		/// </summary>
		/// <typeparam name="T">The object to look for, must be a <see cref="WebControlBase"/>.</typeparam>
		/// <returns>Returns the ancestor matching the <typeparamref name="T"/>.</returns>
		public T GetAncestor<T>() where T : class
		{
			this.ValidateOnApplicationThread();
			var p = this.parent;
			while (p != null)
			{
				var match = p as T;
				if (match != null)
				{
					return match;
				}
				p = p.parent;
			}
			return null;
		}

		/// <summary>
		/// Finds and returns the changes on the client.
		/// </summary>
		/// <param name="recursive">Specifies whether descendants should be included.</param>
		/// <returns>The client changes.</returns>
		public IEnumerable<WebControlChange> GetClientChanges(bool recursive = true)
		{
			this.ValidateOnApplicationThread();
			// Order matters: layout must run first so bounds are final, then boxes are locked, and
			// only then are changes collected from the locked state.
			this.PerformLayoutInSubtree(recursive);
			this.LockBoxesInSubTree();
			return this.CollectClientChangesInSubtree(recursive);
		}

		/// <summary>
		/// Gets a div element that contains the properly positioned content.
		/// </summary>
		/// <returns>A div.</returns>
		public HtmlDiv GetPositionedContainer()
		{
			var div = this.GetContent();
			div.Style[HtmlTextWriterStyle.Position] = "absolute";
			var relPos = this.layout.Bounds.Location;
			var contentSize = this.CalculateContentSize();
			div.Style[HtmlTextWriterStyle.Left] = Localization.FormatInvariant("{0}px", relPos.X);
			div.Style[HtmlTextWriterStyle.Top] = Localization.FormatInvariant("{0}px", relPos.Y);
			div.Style[HtmlTextWriterStyle.Width] = Localization.FormatInvariant("{0}px", contentSize.Width);
			div.Style[HtmlTextWriterStyle.Height] = Localization.FormatInvariant("{0}px", contentSize.Height);
			return div;
		}

		/// <summary>
		/// Invalidates the entire control tree.
		/// </summary>
		public void InvalidateContent()
		{
			this.ValidateOnApplicationThread();
			this.OnControlChanged();
			// This control is already invalid, so its subtree was invalidated earlier and the
			// recursion stops here. The change notification above still fires on every call.
			if (this.Invalidated)
			{
				return;
			}

			this.layout.SetDirty();
			this.dirtyFlags |= DirtyFlag.Invalid;
			foreach (var c in this.controls)
			{
				c.InvalidateContent();
			}
		}

		/// <summary>
		/// Removes a control from the widget and enqueues a remove instruction to the client.
		/// </summary>
		/// <param name="control">The control to remove.</param>
		public void RemoveControl(WebControlBase control)
		{
			this.ValidateOnApplicationThread();
			// Unregister walks the whole subtree, and it throws before the list is changed if no
			// registry is reachable.
			control.Unregister();
			this.controls.Remove(control);
			if (this.removeControlQueue == null)
			{
				this.removeControlQueue = new Queue<RemoveControlChange>();
			}
			this.removeControlQueue.Enqueue(new RemoveControlChange(control));
			this.layout.SetDirty();
		}

		/// <summary>
		/// Sets the id.
		/// </summary>
		/// <param name="newId">The new id.</param>
		/// <exception cref="InvalidOperationException">Id can only be set once.</exception>
		/// <exception cref="ArgumentException">Id must be a valid XML identifier.</exception>
		public void SetId(string newId)
		{
			// The placeholder id from the parameterless constructor may be replaced once; any
			// other non-empty id is final.
			if (!string.IsNullOrEmpty(this.id) && this.id != "NotYetSet")
			{
				throw ExceptionHelper.InvalidOperation("The id can only be set once.");
			}

			Identifier.ValidateIdentifier(newId);
			this.id = newId;
		}

		#region sub-class support methods

		/// <summary>
		/// Called once after stylecontrol/sheet/servies is in place and after controls were connected, always called on root even with no child.
		/// </summary>
		[Protected]
		internal virtual void AttachChildren()
		{
		}

		/// <summary>
		/// Gets the client representation of this control.
		/// </summary>
		/// <returns>A box.</returns>
		/// <exception cref="InvalidOperationException"></exception>
		[Protected]
		internal Box GetBox()
		{
			if (this.Box == null)
			{
				throw ExceptionHelper.InvalidOperation("Trying to get the box when it has not been created.");
			}
			return this.Box;
		}
		/// <summary>
		/// Gets the preferred inner size, called by <see cref="GetPreferredOuterSize(Size)"/> when a proposed outer size has been adjusted with layout and border.
		/// </summary>
		/// <param name="proposedInnerSize">The proposed size, but only what is available for the inner element.</param>
		/// <returns>The preferred inner size.</returns>
		[Protected]
		internal virtual Size GetPreferredInnerSize(Size proposedInnerSize)
		{
			return Size.Empty;
		}

		/// <summary>
		/// Gets the preferred outer size, including padding, border and margin.
		/// </summary>
		/// <param name="proposedOuterSize">The proposed outer size.</param>
		/// <returns>The preferred outer size.</returns>
		[Protected]
		internal Size GetPreferredOuterSize(Size proposedOuterSize)
		{
			var extra = Size.Empty;
			if (this.box != null)
			{
				extra = this.box.GetPaddingBorderMargin();
			}
			// Padding, border and margin are removed before asking for the inner size and added
			// back afterwards. For example, an outer size of 100 with 10 extra proposes 90; a
			// preferred inner size of 40 then returns 50.
			var proposedInnerSize = new Size(Math.Max(0, proposedOuterSize.Width - extra.Width), Math.Max(0, proposedOuterSize.Height - extra.Height));
			var preferred = this.GetPreferredInnerSize(proposedInnerSize);
			preferred.Height += extra.Height;
			preferred.Width += extra.Width;
			return preferred;
		}

		/// <summary>
		/// Gets the required size of the specific container type to be able to show everything without clipping.
		/// </summary>
		/// <returns>Always zero for non-container related controls.</returns>
		[Protected]
		internal virtual int GetRequiredHeight()
		{
			return 0;
		}
		#endregion
		#endregion

		internal void InitializeStyling()
		{
			this.CreateBoxesInSubTree(true);
		}

		#region sub-class support methods
		/// <summary>
		/// Method that userse must call as first statement in instance property access wrapped in a using block.
		/// </summary>
		protected IDisposable BeginUseDocumentView()
		{
			return DocumentView.BeginUse(this.GetService<DocumentView>());
		}

		/// <summary>
		/// Creates a <see cref="Box"/> in the client as needed.
		/// </summary>
		/// <param name="recomputeLayout">Specifies whether the layout should be recomputed.</param>
		protected void CreateBoxesInSubTree(bool recomputeLayout)
		{
			Box parentBox = null;
			// This searches up the ancestor chain for the first control that has a box; if none
			// has one, parentBox stays null and the subtree is built as a root.
			for (var p = this.Parent; p != null; p = p.Parent)
			{
				if (p.Box != null)
				{
					parentBox = p.Box;
					break;
				}
			}
			this.CreateBoxesInSubTree(parentBox, recomputeLayout);
		}

		/// <summary>
		/// Regenerates all the boxes in the subtree, any page level data will be reset!
		/// </summary>
		protected void ReCreateBoxesInSubTree()
		{
			this.box = null;
			this.CreateBoxesInSubTree(false);
		}

		/// <summary>
		/// Called when something changes in this object or a sub object. Primarily used to trigger option servers change token updates.
		/// </summary>
		private void OnControlChanged()
		{
			var analysis = this.GetService<IWebAnalysis>();
			if (analysis != null)
			{
				analysis.OnWebControlTreeChanged();
			}
		}

		/// <summary>
		/// Handles layout of this part of the control tree.
		/// </summary>
		/// <param name="recursive">Specifies whether descendants should be included.</param>
		private void PerformLayoutInSubtree(bool recursive = true)
		{

			var relayout = true;
			var visible = false;
			try
			{
				visible = this.Visible;
				if (!visible)
				{
					return;
				}

				// The argument is always true here because invisible controls have already
				// returned above.
				relayout = this.LayoutExpired(true);
				if (relayout)
				{
					this.CreateBoxesInSubTree(false);
					var remaining = this.PositionDockedChildren();
					this.OnResize(remaining);
					this.LockBox();
				}

				if (recursive)
				{
					foreach (var c in this.controls)
					{
						c.PerformLayoutInSubtree(true);
					}
				}
			}
			finally
			{
				// RefreshLayout runs in the finally block so dirty state is cleared even when a
				// child's layout throws; an invisible control keeps its dirty state and is laid
				// out again once it is visible.
				if (visible && relayout)
				{
					this.RefreshLayout();
				}
			}
		}


		/// <summary>
		/// Creates a script that moves and resizes a client node.
		/// </summary>
		/// <param name="nodeId">The id of the client node.</param>
		/// <param name="boundaries">The new position and size.</param>
		/// <returns>The script change.</returns>
		private static ScriptChange CreateResizeScript(string nodeId, Rectangle boundaries)
		{
			Identifier.ValidateIdentifier(nodeId);
			Robustness.ValidateArgumentNotNull("boundaries", boundaries);

			var sb = new StringBuilder();
			sb.AppendFormat("$(\"#{0}\").css(", nodeId);
			sb.Append('{');
			sb.AppendFormat("\"top\":\"{0}px\",", boundaries.Top);
			sb.AppendFormat("\"left\":\"{0}px\",", boundaries.Left);
			sb.AppendFormat("\"width\":\"{0}px\",", boundaries.Width);
			sb.AppendFormat("\"height\":\"{0}px\"", boundaries.Height);
			sb.Append("});");
			return new ScriptChange(sb.ToString());
		}

		#endregion

		/// <summary>
		/// Calculates the size inside padding, border and margin.
		/// </summary>
		private Size CalculateContentSize()
		{
			// Without a box there is no padding, border or margin; ClientSize,
			// GetPositionedContainer and PositionDockedChildren all go through this.
			var extra = this.Box != null ? this.Box.GetPaddingBorderMargin() : Size.Empty;
			var width = this.layout.Bounds.Width - extra.Width;
			var height = this.layout.Bounds.Height - extra.Height;
			// The content size is clamped at zero; for example, a width of 8 with 10 extra yields
			// 0.
			return new Size(Math.Max(0, width), Math.Max(0, height));
		}

		/// <summary>
		/// Collects the pending client changes of this part of the control tree.
		/// </summary>
		/// <param name="recursive">Specifies whether descendants should be included.</param>
		private IEnumerable<WebControlChange> CollectClientChangesInSubtree(bool recursive = true)
		{
			// This is a lazy iterator; nothing here runs, including state changes such as
			// dequeuing and clearing flags, until the caller enumerates the result.
			if (!this.Visible)
			{
				if (this.clientVisible)
				{
					// A control that turns invisible emits one removal and is then marked invalid,
					// so that when it becomes visible again its full content is rebuilt instead of
					// only resized.
					yield return new RemoveControlChange(this);
					this.InvalidateContent();
					this.clientVisible = false;
				}
				yield break;
			}

			this.clientVisible = true;
			// Invalid takes precedence over Resize: a full content change already carries the new
			// position and size, so no separate resize script is produced.
			if (this.Invalidated)
			{
				if (!this.IsScriptNode)
				{
					var container = this.GetPositionedContainer();
					yield return new ContentChange(this, container.GenerateHtml());
				}

				var scriptBuilder = new StringBuilder();
				this.GetContentInitializationScripts(scriptBuilder);
				if (scriptBuilder.Length > 0)
				{
					yield return new ScriptChange(scriptBuilder.ToString());
				}

				var initializationChanges = new List<WebControlChange>();
				this.GetContentInitializationScripts(new ScriptChanges(initializationChanges));
				foreach (var change in initializationChanges)
				{
					yield return change;
				}
			}
			else if (this.Resized && !this.IsScriptNode)
			{
				// The resize script uses the content size, i.e. bounds minus padding, border and
				// margin, matching the size written by GetPositionedContainer.
				var resizeBounds = new Rectangle(this.layout.Bounds.Location, this.CalculateContentSize());
				yield return CreateResizeScript(this.Id, resizeBounds);
			}

			var enqueuedScripts = this.GetEnqueuedScripts();
			if (enqueuedScripts != null)
			{
				yield return enqueuedScripts;
			}

			if (this.HasEnqueuedRemoveChanges)
			{
				// Removals are drained here, after this control's own content and scripts but
				// before any child changes, so the client drops old nodes before children add new
				// ones.
				while (this.removeControlQueue.Count > 0)
				{
					yield return this.removeControlQueue.Dequeue();
				}
			}

			if (recursive)
			{
				foreach (var c in this.controls)
				{
					foreach (var change in c.CollectClientChangesInSubtree(true))
					{
						yield return change;
					}
				}
			}

			// Flags are cleared only after every child has been enumerated; a caller that stops
			// enumerating early leaves this control dirty, and the same content is sent again on
			// the next collection.
			this.dirtyFlags = DirtyFlag.None;
			// Scripts queued by this hook or by children during collection are flushed in a second
			// pass below, so they still reach the client within the same batch.
			this.AfterChangesCollected_DONOTUSE();
			enqueuedScripts = this.GetEnqueuedScripts();
			if (enqueuedScripts != null)
			{
				yield return enqueuedScripts;
			}
		}

		/// <summary>
		/// Creates the boxes of this control and its descendants below the given parent box.
		/// </summary>
		/// <param name="parentBox">The parent box.</param>
		/// <param name="recomputeLayout">Specifies whether the layout should be recomputed.</param>
		private void CreateBoxesInSubTree(Box parentBox, bool recomputeLayout)
		{
			if (recomputeLayout)
			{
				this.layout.SetDirty();
				this.dirtyFlags |= DirtyFlag.Resize;
			}

			var oldBox = this.box;
			// An existing unlocked box under the same parent box is reused and the whole subtree
			// is left alone; a locked box, or a box whose parent box changed, causes a new box to
			// be created for this control and its children.
			if (oldBox != null && !oldBox.IsLocked && ReferenceEquals(parentBox, oldBox.Parent))
			{
				return;
			}

			// When CreateBoxCore returns null, children attach to the nearest ancestor box, so
			// controls without boxes are transparent in the box tree.
			var closestBox = parentBox;
			var newBox = this.CreateBoxCore(parentBox);
			if (newBox != null)
			{
				// Layout properties are copied from the previous box (possibly null) so a
				// recreated box keeps its earlier geometry.
				newBox.InitializeLayoutPropertiesFrom(oldBox);
				// This cast relies on DockingStyle having the same underlying values as DockStyle.
				newBox.DockingStyle = (DockingStyle)this.Dock;
				closestBox = newBox;
			}
			this.box = newBox;
			this.OnBoxCreated(closestBox);
			foreach (var c in this.controls)
			{
				c.CreateBoxesInSubTree(closestBox, recomputeLayout);
			}
		}

		/// <summary>
		/// Builds and removes the enqueued scripts.
		/// </summary>
		/// <returns>The script change, or null if there were no scripts.</returns>
		private ScriptChange GetEnqueuedScripts()
		{
			if (this.HasEnqueuedScripts)
			{
				var sb = new StringBuilder();
				// Handlers run in enqueue order into one builder, so all queued scripts reach the
				// client as a single change; if all produce nothing, null is returned.
				while (this.scriptQueue.Count > 0)
				{
					this.scriptQueue.Dequeue().Value.Invoke(sb);
				}
				if (sb.Length > 0)
				{
					return new ScriptChange(sb.ToString());
				}
			}
			return null;
		}

		object IServiceProvider.GetService(Type serviceType)
		{
			return this.GetService(serviceType);
		}

		/// <summary>
		/// Determines whether the layout of this control or its children must be redone.
		/// </summary>
		/// <param name="visible">The current visibility of this control.</param>
		private bool LayoutExpired(bool visible)
		{
			// Layout expires when this control or any direct child is dirty or changed visibility.
			// Grandchildren are checked in their own recursive pass.
			if (this.layout.Dirty || visible != this.layout.WasVisible)
			{
				return true;
			}
			foreach (var c in this.controls)
			{
				if (c.layout.Dirty || c.Visible != c.layout.WasVisible)
				{
					return true;
				}
			}
			return false;
		}

		private void LockBox()
		{
			if (this.box != null)
			{
				this.box.Lock();
			}
			this.OnBoxLocked();
		}

		private void LockBoxesInSubTree()
		{
			this.LockBox();
			foreach (var c in this.controls)
			{
				c.LockBoxesInSubTree();
			}
		}

		/// <summary>
		/// Places this control within the remaining area according to its dock style.
		/// </summary>
		/// <param name="remainingArea">The area still available in the parent.</param>
		/// <returns>The area left after this control has been placed.</returns>
		private Rectangle PositionControl(Rectangle remainingArea)
		{
			var preferredSize = this.GetPreferredOuterSize(remainingArea.Size);
			var visible = this.Visible;
			// The size is capped to the remaining area, so a control never claims more than is
			// left; only the axis across the dock direction is taken from the preferred size.
			var size = new Size(Math.Min(preferredSize.Width, remainingArea.Width), Math.Min(preferredSize.Height, remainingArea.Height));
			switch (this.Dock)
			{
				case DockStyle.Right:
					// For example, with a remaining area of (0,0,200,100) and a width of 50, the
					// control gets (150,0,50,100) and (0,0,150,100) is returned.
					this.Bounds = new Rectangle(remainingArea.Right - size.Width, remainingArea.Top, size.Width, remainingArea.Height);
					// An invisible control is still given bounds but takes no space from the
					// remaining area.
					if (visible)
					{
						return new Rectangle(remainingArea.Left, remainingArea.Top, remainingArea.Width - size.Width, remainingArea.Height);
					}
					return remainingArea;
				case DockStyle.Left:
					this.Bounds = new Rectangle(remainingArea.Left, remainingArea.Top, size.Width, remainingArea.Height);
					if (visible)
					{
						return new Rectangle(remainingArea.Left + size.Width, remainingArea.Top, remainingArea.Width - size.Width, remainingArea.Height);
					}
					return remainingArea;
				case DockStyle.Bottom:
					this.Bounds = new Rectangle(remainingArea.Left, remainingArea.Bottom - size.Height, remainingArea.Width, size.Height);
					if (visible)
					{
						return new Rectangle(remainingArea.Left, remainingArea.Top, remainingArea.Width, remainingArea.Height - size.Height);
					}
					return remainingArea;
				case DockStyle.Top:
					this.Bounds = new Rectangle(remainingArea.Left, remainingArea.Top, remainingArea.Width, size.Height);
					if (visible)
					{
						return new Rectangle(remainingArea.Left, remainingArea.Top + size.Height, remainingArea.Width, remainingArea.Height - size.Height);
					}
					return remainingArea;
				// This case is not reached from PositionDockedChildren, which assigns bounds to
				// fill controls after the loop.
				case DockStyle.Fill:
					this.Bounds = remainingArea;
					return remainingArea;
				case DockStyle.None:
					return remainingArea;
				default:
					throw new EnumNotImplementedException<DockStyle>(this.Dock);
			}
		}

		/// <summary>
		/// Positions the docked children, filling controls last.
		/// </summary>
		/// <returns>The area left after all docked children have been placed.</returns>
		private Rectangle PositionDockedChildren()
		{
			// Children are placed inside the padding. For example, PaddingLeft 4 and PaddingTop 6
			// with a 100x50 content size give a remaining area of (4,6,100,50).
			var origin = this.Box != null ? new System.Drawing.Point(this.Box.PaddingLeft, this.Box.PaddingTop) : System.Drawing.Point.Empty;
			var remaining = new Rectangle(origin, this.CalculateContentSize());
			// Fill controls are deferred until every edge-docked control has taken its share, so
			// they get whatever is left regardless of their position in the list. Several fill
			// controls overlap in the same area.
			var fillControls = new List<WebControlBase>();
			// Edge-docked children are placed in list order, so the earlier child takes the outer
			// edge.
			foreach (var c in this.controls)
			{
				if (c.Dock != DockStyle.None)
				{
					if (c.Dock == DockStyle.Fill)
					{
						fillControls.Add(c);
					}
					else
					{
						// The setter of Bounds called inside PositionControl recomputes the
						// child's absolute location, which needs this control's absolute location
						// to be current already.
						remaining = c.PositionControl(remaining);
					}
				}
			}
			foreach (var c in fillControls)
			{
				c.Bounds = remaining;
			}
			return remaining;
		}

		private void RefreshLayout()
		{
			// Children's state is reset here because their positions were just recomputed by this
			// parent; WasVisible records their visibility so later toggles trigger a relayout.
			this.layout.ResetDirty();
			this.layout.WasVisible = true;
			foreach (var c in this.controls)
			{
				c.layout.ResetDirty();
				c.layout.WasVisible = c.Visible;
			}
		}

		private void Register()
		{
			var registry = this.GetService<WebControlRegistry>();
			if (registry == null)
			{
				throw ExceptionHelper.InvalidOperation("Could not find the web control registry.");
			}
			registry.RegisterWebControl(this);
		}

		private void Unregister()
		{
			var registry = this.GetService<WebControlRegistry>();
			if (registry == null)
			{
				throw ExceptionHelper.InvalidOperation("Could not find the web control registry.");
			}
			registry.UnregisterWebControl(this);
			foreach (var c in this.controls)
			{
				c.Unregister();
			}
		}

		private void ValidateOnApplicationThread()
		{
			var applicationThread = this.GetService<ApplicationThread>();
			if (applicationThread != null)
			{
				applicationThread.ValidateOnApplicationThread();
			}
		}

		#region Inner Classes

		/// <summary>
		/// Box with font reset for web layout elements.
		/// </summary>
		protected sealed class WebControlBox : FontOverrideBox
		{
			private readonly WebControlBase owner;


			/// <summary>
			/// Initializes a new instance of the <see cref="WebControlBox"/> class.
			/// </summary>
			/// <param name="styleNode">The style node.</param>
			/// <param name="owner">The owner of this control, null for virtual nodes that should not be connected,</param>
			/// <param name="parentBox">The parent box.</param>
			/// <param name="classes">A collection of style classes to add.</param>
			/// <param name="overrideStyleSheet">The override style sheet.</param>
			/// <param name="overrideFont">The override font.</param>
			public WebControlBox(ContainmentModel.INode styleNode, WebControlBase owner, Box parentBox, IEnumerable<string> classes = null, StyleSheet overrideStyleSheet = null, FontInfo? overrideFont = default(FontInfo?))
				: base(styleNode, parentBox, overrideStyleSheet, overrideFont)
			{
				this.owner = owner;
				if (classes != null)
				{
					this.AddClasses(classes);
				}
			}
			public WebControlBox(ContainmentModel.INode styleNode, StyleSheet styleSheet) : base(styleNode, styleSheet)
			{
				this.owner = null;
			}

			/// <summary>
			/// Gets a complete list of child boxes (empty by default.)
			/// </summary>
			public override IEnumerable<Box> EnumerateChildren()
			{
				// The child boxes come from the owner's live control list, so the box tree follows
				// AddControl and RemoveControl without separate bookkeeping.
				return this.owner == null ? Array.Empty<Box>() : this.owner.Controls.Where(c => c.Box != null).Select(c => c.Box);
			}
		}

		private class Layout
		{
			private System.Drawing.Point absoluteLocation;
			private Rectangle bounds;
			private bool dirty;
			public System.Drawing.Point AbsoluteLocation
			{
				get
				{
					return this.absoluteLocation;
				}
				set
				{
					// Any change of bounds or location marks the layout dirty, so moving a parent
					// causes descendants to relayout.
					if (this.absoluteLocation != value)
					{
						this.SetDirty();
					}
					this.absoluteLocation = value;
				}
			}
			public Rectangle Bounds
			{
				get
				{
					return this.bounds;
				}
				set
				{
					if (this.bounds != value)
					{
						this.SetDirty();
					}
					this.bounds = value;
				}
			}

			public bool Dirty
			{
				get
				{
					return this.dirty;
				}
			}
			public bool WasVisible { get; set; }
			public void ResetDirty()
			{
				this.dirty = false;
			}
			public void SetDirty()
			{
				this.dirty = true;
			}
		}
		#region Bit Flags
		/// <summary>
		/// These are bit flags so Resize and Invalid can be set together; collection clears both at
		/// once.
		/// </summary>
		[Flags]
		private enum DirtyFlag : byte
		{
			None = 0,
			Resize = 0x1,
			Invalid = 0x2,
		}
		#endregion
		#endregion
	}
}
