using System;
using System.ComponentModel;
using System.Windows.Forms;

using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Forms.Design;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;


namespace Elteno.Dxp.Forms.Components
{
	/// <summary>
	/// Component that shows a busy indication over its owner, typically a visualization control.
	/// </summary>
	[ToolboxItem(typeof(ComponentToolboxItem))]
	[ComponentToolboxBitmap("BusyIndicator.bmp")]
	[Description("Component that shows a busy indication in visualizations in Elteno.")]
	[DefaultProperty("DelayMilliseconds")]
	[ApiVersion("3.0.0")]
	public sealed partial class BusyIndicator : Component
	{

		private readonly DocumentView documentView;

		private Control centerOwner;
		private Func<Control> clipOwnerAccessor;
		private DocumentNode model;

		private BusyPopup busyPopup;
		private int delayMilliseconds;
		private bool busy;


		/// <summary>
		/// Initializes a new instance of the <see cref="BusyIndicator"/> class.
		/// </summary>
		[ApiVersion("3.0.0")]
		public BusyIndicator()
		{
			InitializeComponent();
			delayMilliseconds = Elteno.Dxp.Forms.Framework.Layout.BusyEventArgs.DefaultDelay.DelayMilliseconds;
			// The document view is captured at construction so ShouldBeVisible later reads the
			// active page under that same view.
			documentView = DocumentView.Current;
		}


		/// <summary>
		/// Initializes a new instance of the <see cref="BusyIndicator"/> class.
		/// </summary>
		/// <param name="container">container for the component</param>
		[ApiVersion("3.0.0")]
		public BusyIndicator(System.ComponentModel.IContainer container)
			: this()
		{
			Robustness.ValidateArgumentNotNull("container", container);
			container.Add(this);
		}


		/// <summary>
		/// Gets or sets a value indicating whether the components displays an animated icon in the center of its owner (typically a visualization control).
		/// </summary>
		/// <value>True to show the busy icon, false otherwise.</value>
		[Category("Appearance")]
		[Description("Specifies whether busy state should be indicated.")]
		[DefaultValue(false)]
		[Browsable(false)]
		public bool Busy
		{
			[ApiVersion("3.0.0")]
			get { return busy; }
			[ApiVersion("3.0.0")]
			set
			{
				VerifyInitialized();
				// The popup is updated only on an actual change. Setting the same value does
				// nothing.
				if (value != busy)
				{
					SetBusyAndTryUpdateBusyPopup(value);
				}
			}
		}


		/// <summary>
		/// Gets or sets how long in milliseconds the owner is supposed to be busy before the busy indicator shows its animated icon.
		/// </summary>
		/// <value>Value in milliseconds.</value>
		[Category("Default")]
		[Description("Specifies the time in milliseconds before busy state is indicated.")]
		[DefaultValue(2000)]
		public int DelayMilliseconds
		{
			[ApiVersion("3.0.0")]
			get { return delayMilliseconds; }
			[ApiVersion("3.0.0")]
			set
			{
				delayMilliseconds = value;
			}
		}


		/// <summary>
		/// Initializes the <see cref="BusyIndicator"/> instance.
		/// </summary>
		/// <param name="owner">Owner for the component. Typically a visualization control.</param>
		/// <param name="model">Visualization model element.</param>
		[ApiVersion("3.0.0")]
		public void Initialize(Control owner, VisualContent model)
		{
			Robustness.ValidateArgumentNotNull("owner", owner);
			Robustness.ValidateArgumentNotNull("model", model);
			InternalInitialize(owner, null, model);
		}


		[DoNotUseOutsideAssembly]
		internal void InternalInitialize(Control centerOwner, Func<Control> clipOwnerAccessor, DocumentNode model)
		{
			// A non-null centerOwner marks initialization, so a second call throws.
			VerifyNotInitialized();
			this.centerOwner = centerOwner;
			this.clipOwnerAccessor = clipOwnerAccessor;
			this.model = model;
			this.centerOwner.HandleCreated += OnOwnerHandleCreated;
			this.centerOwner.VisibleChanged += OnOwnerVisibleChanged;
		}


		/// <summary>
		/// Returns true when the popup could be updated to follow busy. Returns false when there is
		/// no form yet or the popup was hidden because it should not be visible.
		/// </summary>
		internal bool SetBusyAndTryUpdateBusyPopup(bool value)
		{
			VerifyInitialized();
			busy = value;
			return UpdateBusyPopup();
		}


		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">Whether to release both managed and unmanaged resources.</param>
		protected override void Dispose(bool disposing)
		{
			// the busy popup is owned by the owner's form, so that ownership is undone here.

			if (disposing)
			{
				if (centerOwner != null)
				{
					centerOwner.HandleCreated -= OnOwnerHandleCreated;
					centerOwner.VisibleChanged -= OnOwnerVisibleChanged;
				}

				// The popup is removed from the form's owned forms before it is disposed, undoing
				// AddOwnedForm.
				if (centerOwner != null && busyPopup != null)
				{
					Form form = centerOwner.FindForm();
					if (form != null)
					{
						form.RemoveOwnedForm(busyPopup);
					}

					busyPopup.Dispose();
					busyPopup = null;
				}

				if (components != null)
				{
					components.Dispose();
				}
			}

			base.Dispose(disposing);
		}


		private bool UpdateBusyPopup()
		{
			// The popup is created only once the owner is on a form. Until then busy is stored but
			// not shown, and the owner's HandleCreated or VisibleChanged retries.
			if (busyPopup == null && !InitializeBusyPopup())
			{
				return false;
			}

			// The popup is hidden while the model is detached or its page is not active. This
			// returns false even when busy is true.
			if (!ShouldBeVisible())
			{
				busyPopup.HidePopup();
				return false;
			}

			if (busy)
			{
				busyPopup.ShowPopup(DelayMilliseconds);
			}
			else
			{
				busyPopup.HidePopup();
			}
			return true;
		}


		private void VerifyNotInitialized()
		{
			if (centerOwner != null)
			{
				throw ExceptionHelper.InvalidOperation("BusyIndicator can only be initialized once.");
			}
		}


		private void VerifyInitialized()
		{
			if (centerOwner == null)
			{
				throw ExceptionHelper.InvalidOperation("Attempt to use an uninitialized BusyIndicator. The Initialize method has not been called.");
			}
		}


		private void OnOwnerVisibleChanged(object sender, EventArgs e)
		{
			// Visibility can change before the owner's handle exists. That case is left to
			// OnOwnerHandleCreated.
			if (centerOwner.IsHandleCreated)
			{
				UpdateBusyPopup();
			}
		}


		private void OnOwnerHandleCreated(object sender, EventArgs e)
		{
			UpdateBusyPopup();
		}


		private bool InitializeBusyPopup()
		{
			if (busyPopup != null)
			{
				return true;
			}

			Form form = centerOwner.FindForm();
			if (form == null)
			{
				return false;
			}

			// Once the popup exists the owner events are no longer needed. Later changes come from
			// the Busy setter and the active-page trigger.
			centerOwner.HandleCreated -= OnOwnerHandleCreated;
			centerOwner.VisibleChanged -= OnOwnerVisibleChanged;

			busyPopup = new BusyPopup(centerOwner, clipOwnerAccessor);
			// The popup is owned by the owner's form, and Dispose removes that ownership before
			// disposing the popup.
			form.AddOwnedForm(busyPopup);
			SetUpTriggers();

			return true;
		}


		private void SetUpTriggers()
		{
			if (model == null)
			{
				return;
			}

			Elteno.Dxp.Application.Document document = model.Context.GetAncestor<Elteno.Dxp.Application.Document>();
			if (document != null)
			{
				// Re-evaluates when the document's active page changes, so the popup hides when
				// the page is switched away and can show again on return.
				externalEventManager.AddEventHandler(() => UpdateBusyPopup(),
					Trigger.CreatePropertyTrigger(document, Document.PropertyNames.ActivePageReference));
			}
		}


		private bool ShouldBeVisible()
		{
			// Without a model there is no page to check, and no trigger is set up, so the popup
			// follows busy alone.
			if (model == null)
			{
				return true;
			}

			if (!model.IsAttached)
			{
				return false;
			}

			// The popup is visible only if the page manager and the model's page are both found
			// and that page is active. Otherwise it is false.
			PageManager pageManager = AnalysisServices.GetService<PageManager>();
			Page page = model.Context.GetAncestor<Page>();
			if (pageManager != null && page != null)
			{
				// Reads the active page under the view captured in the constructor.
				using (DocumentView.BeginUse(documentView))
				{
					if (pageManager.ActivePage == page)
					{
						return true;
					}
				}
			}

			return false;
		}
	}
}
