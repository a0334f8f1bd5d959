/*
 * Acts as a borderless, almost transparent form that does not take focus and catches a drag,
 * forwarding drop, leave and over events to its Owner through DragDropHelper. On the first
 * DragOver it tries to parse the dragged text as a JsonBundle and hands a successful parse to
 * onDragOver. The form closes on drop, leave or click, when the cursor is not inside it at load,
 * or when a non-file drag ends up with no allowed effect; in that last case deferedToBrowser is
 * set. OnClosed reports that flag through onClosed once.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Forms.Components;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.WebView
{
	[DoNotUseOutsideAssembly]
	internal sealed class BrowserDragDropHandler : Form
	{
		private readonly Action<bool> onClosed;
		private readonly Action<JsonBundle> onDragOver;

		/// <summary>
		/// Guards onClosed so it runs at most once even if OnClosed is reached again.
		/// </summary>
		private bool closedFired;
		/// <summary>
		/// Becomes true only when a non-file drag gets DragDropEffects.None after dispatch; it is
		/// passed to onClosed.
		/// </summary>
		private bool deferedToBrowser;
		/// <summary>
		/// Limits the JSON parsing and onDragOver callback to the first DragOver event.
		/// </summary>
		private bool dragOverFired;

		/// <summary>
		/// Both callbacks are required and validated before being stored.
		/// </summary>
		public BrowserDragDropHandler(Action<bool> onClosed, Action<JsonBundle> onDragOver)
			: this()
		{
			Robustness.ValidateArgumentNotNull("onClosed", onClosed);
			Robustness.ValidateArgumentNotNull("onDragOver", onDragOver);
			this.onClosed = onClosed;
			this.onDragOver = onDragOver;
		}

		private BrowserDragDropHandler()
		{
			AllowDrop = true;
			FormBorderStyle = FormBorderStyle.None;
			StartPosition = FormStartPosition.Manual;
			// Opacity stays above zero; the debugging toggle raises it and paints the form pink so
			// it can be seen.
			Opacity = FeatureToggles.EnableDragDropDebugging ? 0.1 : 0.01;
			BackColor = FeatureToggles.EnableDragDropDebugging ? Color.HotPink : Color.White;
			ShowInTaskbar = false;
		}

		protected override bool ShowWithoutActivation
		{
			get
			{
				return true;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				Debug("BrowserDragDropHandler: Dispose");
			}
			base.Dispose(disposing);
		}

		protected override void OnClick(EventArgs e)
		{
			base.OnClick(e);
			Debug("BrowserDragDropHandler: Closing Click");
			Close();
		}

		/// <summary>
		/// Calls the base first, then runs the once-only guard before invoking the callback.
		/// </summary>
		protected override void OnClosed(EventArgs e)
		{
			base.OnClosed(e);
			Debug("BrowserDragDropHandler: Closed closedFire " + closedFired);
			if (closedFired) return;
			closedFired = true;
			onClosed(deferedToBrowser);
		}

		protected override void OnDragDrop(DragEventArgs e)
		{
			base.OnDragDrop(e);
			Debug("BrowserDragDropHandler: DragDrop");
			// The drop is forwarded to Owner before the form closes, so the owner gets it even
			// though the form handled the event.
			DragDropHelper.DispatchDragDrop(Owner, e);

			Close();
		}

		protected override void OnDragLeave(EventArgs e)
		{
			base.OnDragLeave(e);
			Debug("BrowserDragDropHandler: DragLeave");
			DragDropHelper.DispatchDragLeave(Owner, e);
			Close();
		}

		protected override void OnDragOver(DragEventArgs e)
		{
			base.OnDragOver(e);

			// Checked before dispatch; file drops are never deferred below, even when the effect
			// is None.
			var isFileDrop = e.Data.GetDataPresent(DataFormats.FileDrop, false);

			if (!dragOverFired)
			{
				Debug("BrowserDragDropHandler: DragOver isFileDrop " + isFileDrop);
				if (e.Data.GetDataPresent(DataFormats.Text, false))
				{
					Debug("BrowserDragDropHandler: OnDragOver - Text data present.");
					JsonBundle jb;
					// Failed parses are only logged, and dragOverFired is still set, so no later
					// DragOver retries.
					if (JsonBundle.TryDeserialize(e.Data.GetData(DataFormats.Text, false) as string, out jb))
					{
						Debug("BrowserDragDropHandler: OnDragOver - Deserialized json clipboard data.");
						onDragOver(jb);
					}
					else
					{
						Debug("BrowserDragDropHandler: OnDragOver - Failed to deserialize json from clipbard.");
					}
				}
				else
				{
					Debug("BrowserDragDropHandler: OnDragOver - No text data present.");
				}

				dragOverFired = true;
			}

			DragDropHelper.DispatchDragOver(Owner, e);

			if (isFileDrop) return;
			// e.Effect is read after DispatchDragOver, so it reflects the effect the dispatch left
			// on the event.
			if (e.Effect == DragDropEffects.None)
			{
				Debug("BrowserDragDropHandler: deferedToBrowser true");
				deferedToBrowser = true;
				Close();
			}
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			// Cursor.Position is in screen coordinates and is converted to client coordinates
			// before testing against ClientRectangle.
			var mousePosition = PointToClient(Cursor.Position);
			if (!ClientRectangle.Contains(mousePosition))
			{
				Debug("BrowserDragDropHandler: Closing because cursor is outside window.");
				Close();
			}
		}

		/// <summary>
		/// Writes to the console only when drag-drop debugging is enabled.
		/// </summary>
		private static void Debug(string message)
		{
			if (FeatureToggles.EnableDragDropDebugging)
			{
				Console.WriteLine(message);
			}
		}
	}
}
