using System;
using System.ComponentModel;
using System.Windows.Forms;

using Elteno.Dxp.Internal;
using Elteno.Dxp.Automation.Extension;

namespace Elteno.Dxp.Automation.Framework
{
	/// <summary>
	/// Base class for custom task settings controls.
	/// Derived from <see cref="UserControl"/>.
	/// </summary>
	[ApiVersion("1.0")]
	[ApiExtendable]
	[ToolboxItem(false)]
	public class BaseTasksControl : UserControl
	{
		private TaskEditingContext editingContext;
		private bool isUpdatingControls;
		private bool haveCalledAddEventsCore;
		private IContainer components;

		/// <summary>
		/// Do not use.
		/// </summary>
		[Obsolete("Use property TooltipControl instead.")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[ApiVersion("1.0")]
		protected ToolTip toolTip;

		/// <summary>
		/// Creates a settings control.
		/// </summary>
		[ApiVersion("1.0")]
		protected BaseTasksControl()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Gets and sets the editing context.
		/// </summary>
		[ApiVersion("1.0")]
		public TaskEditingContext EditingContext
		{
			[ApiVersion("1.0")]
			get { return this.editingContext; }

			internal set
			{
				this.editingContext = value;
				// AddEventsCore runs only on the first assignment. Setting a new context later
				// does not register events again.
				if (!haveCalledAddEventsCore)
				{
					haveCalledAddEventsCore = true;
					this.AddEventsCore();
				}
			}
		}

		/// <summary>
		/// Checks if control is updating.
		/// </summary>
		[ApiVersion("1.0")]
		public bool IsUpdating
		{
			[ApiVersion("1.0")]
			get { return this.isUpdatingControls; }
		}

		/// <summary>
		/// Gets the tooltip control for providing tooltips in the control dialog.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Always)]
		protected ToolTip TooltipControl
		{
			[ApiVersion("1.0")]
			get { return toolTip; }
		}

		/// <summary>
		/// Updates controls.
		/// </summary>
		[ApiVersion("1.0")]
		public void UpdateControls()
		{
			// Guards against re-entry: a change made while UpdateControlsCore runs does not start
			// a nested update.
			if (!this.isUpdatingControls)
			{
				try
				{
					isUpdatingControls = true;
					this.UpdateControlsCore();
				}
				finally
				{
					// The flag is reset in finally, so an exception in UpdateControlsCore does not
					// leave the control stuck in updating mode.
					isUpdatingControls = false;
				}
			}
		}

		/// <summary>
		/// Updates the controls. This method is called whenever the UI controls should update, using
		/// the EditingContext as a source from which data should be obtained.
		/// </summary>
		[ApiVersion("1.0")]
		protected virtual void UpdateControlsCore()
		{
		}

		/// <summary>
		/// Overrides in subclass to register for all events needed.
		/// </summary>
		[ApiVersion("1.0")]
		protected virtual void AddEventsCore()
		{
		}

		/// <summary>
		/// Remove all event listners. May be overridden in subclass.
		/// </summary>
		[ApiVersion("1.0")]
		protected virtual void RemoveEventsCore()
		{
		}

		/// <summary>
		/// Save custom task changes and notify editing context of change
		/// </summary>
		/// <param name="model">Custom task model</param>
		/// <param name="action">Lambda statement to invoke while the IsUpdating flag is set to false</param>
		[ApiVersion("1.0")]
		protected void SaveChangesAndNotify<T>(T model, Action<T> action) where T : Task
		{
			// Changes that come from UpdateControls filling in the UI are ignored, so they are not
			// saved back or reported as user edits.
			if (IsUpdating) { return; }

			action.Invoke(model);
			// NotifyChange is skipped when no context has been set yet.
			if (editingContext != null) { editingContext.NotifyChange(); }
		}

		/// <summary>
		/// Disposes all the resources.
		/// </summary>
		/// <param name="disposing"><see langword="true"/> to release both managed and unmanaged resources; <see langword="false"/> to release only unmanaged resources.</param>
		protected override void Dispose(bool disposing)
		{
			// Runs for both disposing and finalizer paths, before the components are released.
			RemoveEventsCore();
			if (disposing && (this.components != null))
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Initializes the components.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BaseTasksControl));
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.SuspendLayout();
			// 
			// $this
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Name = "BaseTasksControl";
			this.ResumeLayout(false);
		}
	}
}
