/*
 * Shows the plot's data table as a single drop-down button and lets the user change it by menu, by
 * the Up and Down keys, or by dropping a different table. Init must be called once with the plot
 * before use; it creates the controller, subscribes UpdateAll to the handler's trigger and builds
 * the button. The table can also be dragged out as a copy. A drop of exactly one other table sets
 * it on the plot and auto-configures the plot in one transaction.
 */
namespace Elteno.Dxp.Forms.Visuals
{
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;
	using Elteno.Dxp.Application.Visuals;
	using Elteno.Dxp.Data;
	using Elteno.Dxp.Framework.DocumentModel;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Utilities;
	using Elteno.Dxp.Forms.Components;
	using Elteno.Dxp.Forms.Properties;

	/// <summary>
	/// Control for showing the data table of a plot and allowing the user to change it.
	/// </summary>
	[System.Diagnostics.CodeAnalysis.SuppressMessage( "Microsoft.Portability", "CA1900:ValueTypeFieldsShouldBePortable" )]
	[DoNotUseOutsideAssembly]
	internal sealed class DataTableTrayControl : TrayControl
	{
		/// <summary>
		/// Null until Init runs; RebuildButtons checks for null to show a designer placeholder,
		/// while the other handlers assume Init has been called.
		/// </summary>
		private DataTableTrayController controller;

		private IContainer components;

		/// <summary>
		/// Default constructor.
		/// </summary>
		public DataTableTrayControl() : base(true)
		{
			InitializeComponent();
		}

		public DataTableTrayControl(bool controlStyle) : base(controlStyle)
		{
			InitializeComponent();
		}

		internal void Init(Visualization plot)
		{
			Robustness.ValidateArgumentNotNull("plot", plot);
			if (controller != null)
			{
				// Guarded because a second call would subscribe a second UpdateAll handler.
				throw new InvalidOperationException(Localization.Format("Init called twice."));
			}
			controller = new DataTableTrayController(plot, null);
			// The context menu is disabled when the handler reports that the table can't be
			// changed.
			contextMenu.Enabled = controller.Handler.IsChangeSelectorAvailable;
			EventManager.AddEventHandler(UpdateAll, controller.Handler.GetTrigger());
			UpdateAll();
		}

		private void button_BeginDrag( object sender, EventArgs e )
		{
			// Without a data table there is nothing to drag, so the drag never starts.
			if ( controller.Handler.Plot.Data.DataTableReference != null )
			{
				var dragData = new DataObject();
				DragDropHelper.SetDataTable( dragData, controller.Handler.Plot.Data.DataTableReference );				
				((DropDownButton)sender).DoDragDrop(dragData, DragDropEffects.Copy);
			}
		}

		protected override bool AcceptsDropCore(DragEventArgs dragEvent)
		{
			// When changing the table isn't available, every drop is refused.
			if (!controller.Handler.IsChangeSelectorAvailable)
			{
				return false;
			}

			dragEvent.Effect = DragDropEffects.None;

			//// We won't support drop on specific position in axis selector, only between axis selectors
			this.dropIndex = -1;

			var dataTables = DragDropHelper.GetDataTables(dragEvent.Data);
			if (dataTables != null)
			{
				// Accepts only a single dragged table that differs from the current one. Several
				// tables, or the table already in use, leave the effect at None.
				if (dataTables.Count == 1 && controller.Handler.Plot.Data.DataTableReference != dataTables[0])
				{
					dragEvent.Effect = DragDropEffects.Copy;
					this.dropAction = DropAction.Merge;
					this.dropIndex = 0;
					// Repaints so the accepted drop state is drawn.
					this.Invalidate();
				}
			}

			return dragEvent.Effect != DragDropEffects.None;
		}

		protected override void PerformDropCore(DragEventArgs dragEvent, int dropIndex)
		{
			var dataTables = DragDropHelper.GetDataTables(dragEvent.Data);
			if (dataTables != null)
			{
				if (dataTables.Count == 1)
				{
					var draggedTable = dataTables[0];
					// The transaction groups setting the table and auto-configuring the plot into
					// one change.
					controller.Handler.Plot.Transactions.ExecuteTransaction(() =>
					{
						controller.Handler.Plot.Data.DataTableReference = draggedTable;
						controller.Handler.Plot.AutoConfigure();
					});
				}
			}
		}

		protected override void BuildContextMenu(ContextMenuStrip contextMenu, int index)
		{
			controller.PopulateContextMenu(contextMenu);
		}

		protected override void BuildDropDownMenu(ContextMenuStrip contextMenu, int buttonIndex)
		{
			controller.PopulateDropDownMenu(contextMenu);
		}

		protected override void RebuildButtons(bool setTooltip)
		{
			host.ClearItems();

			// Designer placeholder; there is no plot to show at design time.
			if (controller == null)
			{
				//// Designer Support
				var designerButton = new DropDownButton { Text = "Designer Button" };
				AddButton(designerButton, (a, b) => { });
				return;
			}

			// Without a table, the button shows the none text, can't be dragged and gets no icon.
			bool isDefined = controller.Handler.Plot.Data.DataTableReference != null;

			var button = new DropDownButton
				             {
				                 Text = isDefined ? controller.Handler.Plot.Data.DataTableReference.Name : Resources.NoneString,
				                 Tag = 0,
                                 Draggable = isDefined,
				                 DropDirection = Vertical ? DropDownButton.DropDownDirection.Down : DropDownButton.DropDownDirection.Right,
				                 ArrowVisible = controller.Handler.IsChangeSelectorAvailable
							 };
			if (controller.Handler.Plot.Data.DataTableReference != null)
			{
				button.SetIconPainter(this.OnPaintIcon);
			}

			SetButtonColor(button, isDefined);

			AddButton(button, button_BeginDrag);
		}

		private void OnPaintIcon(Graphics graphics, Rectangle bounds)
		{
			// Skips drawing when the document model can't be painted.
			if (!ControlExtensions.CanPaintDocumentModel(this))
			{
				return;
			}
			var image = Resources.DataTableTrayIcon;
			graphics.DrawImage(image, bounds);
		}

		protected override bool ProcessDialogKey(Keys keyData)
		{
			// Up and Down step through the tables only when one is set; returning true consumes
			// the key so the base class doesn't handle it.
			if (controller.Handler.Plot.Data.DataTableReference != null)
			{
				if (keyData == Keys.Up)
				{
					controller.Handler.SelectTable(false);
					return true;
				}
				if (keyData == Keys.Down)
				{
					controller.Handler.SelectTable(true);
					return true;
				}
			}

			return base.ProcessDialogKey(keyData);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing" />
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}


		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new Container();
			this.AutoScaleMode = AutoScaleMode.Font;
		}

		#endregion
	}
}
