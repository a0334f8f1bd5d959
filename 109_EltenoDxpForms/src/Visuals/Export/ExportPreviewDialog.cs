/*
 * Hosts an ExportPreview web view in a modal form sized from its owner, and turns the preview's
 * export, close, help and color-picker requests into form actions. On export it asks for a PDF
 * path, stores the path and settings on the model and closes with OK. A close that is not OK goes
 * one of two ways. With unsaved changes the close is cancelled and the preview shows its own
 * confirmation. Without them the changes are discarded and the model's export is cancelled. The
 * browser control is built in the constructor but only added to the panel when the form is first
 * shown.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Windows.Forms;

using Elteno.Dxp.Forms.Visuals.Coloring;
using Elteno.Dxp.Forms.WebView;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Web.Export;
using Elteno.Dxp.Web.Export.Tools;

namespace Elteno.Dxp.Forms.Visuals.Export
{
	/// <summary>
	/// Dialog that shows the export preview.
	/// </summary>
	[DoNotUseOutsideAssemblyAttribute]
	internal class ExportPreviewDialog : Form
	{
		/// <summary>
		/// Built by the public constructor, put into contentPanel by OnShown, and disposed and
		/// cleared in Dispose.
		/// </summary>
		private BrowserControl browserControl;
		private IContainer components;
		private Panel contentPanel;
		private DxpHelpProvider helpProvider;

		private class BrowserControl : WebViewControl<ExportPreview>
		{
			public BrowserControl(ExportPreview view)
				: base(view)
			{
			}
		}

		/// <summary>
		/// Initializes a new instance of ExportPreviewDialog class.
		/// </summary>
		public ExportPreviewDialog(ExportPreviewPrompt model)
			: this()
		{
			// All preview handlers are attached before the browser control exists; the color
			// picker handler reads browserControl only when it fires.
			var preview = new ExportPreview(model);
			preview.Export += (sender, settings) =>
			{
				using (var fileDialog = new SaveFileDialog())
				{
					fileDialog.Filter = "Portable Document Format (*.pdf)|*.pdf";
					model.Settings = settings;
					fileDialog.FileName = model.GetSuggestedFileName(settings);

					// Cancelling the file dialog leaves the preview open; of the model, only
					// Settings has changed by then.
					var result = fileDialog.ShowDialog(this);

					if (result == DialogResult.OK)
					{
						model.OutputFilePath = fileDialog.FileName;
						model.Settings = settings;
						// Setting OK before Close makes the Closing handler return early, so no
						// confirmation prompt or CancelExport happens.
						DialogResult = DialogResult.OK;
						Close();
					}
				}
			};

			Closing += (sender, args) =>
			{
				if (DialogResult == DialogResult.OK)
					return;
				
				if (preview.HasUnsavedChanges)
				{
					// The form stays open and the preview's own prompt decides what happens next.
					args.Cancel = true;
					preview.CancelWithConfirmationPrompt();
				}
				else
				{
					preview.CancelUnsavedChanges();
					model.CancelExport();
				}
			};

			preview.Closing += (sender, args) =>
			{
				// Marking OK lets the Closing handler pass the close through without cancelling
				// the export.
				DialogResult = DialogResult.OK;
				Close();
			};

			preview.Help += (sender, args) => InvokeHelp();

			preview.ShowScreenColorPicker += () => ScreenColorPicker.Show(this, browserControl.GetBrowser());
			browserControl = new BrowserControl(preview) {Dock = DockStyle.Fill};
		}

		/// <summary>
		/// Initializes a new instance of ExportPreviewDialog class.
		/// </summary>
		private ExportPreviewDialog()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Releases the unmanaged resources used by the Control and its child controls and optionally releases the managed resources.
		/// </summary>
		/// <param name="disposing">True to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				components?.Dispose();

				if (browserControl != null)
				{
					browserControl.Dispose();
					browserControl = null;
				}
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Raises the Shown event.
		/// </summary>
		/// <param name="e">An EventArgs that contains the event data.</param>
		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);

			// Example: a 1000x800 owner gives padding 50 and 40, so the dialog is 900x720 and
			// offset by 50,40 inside the owner.
			var paddingX = (int) (Owner.Width * 0.05);
			var paddingY = (int) (Owner.Height * 0.05);

			Size = new Size(Owner.Width - paddingX * 2, Owner.Height - paddingY * 2);
			SetDesktopLocation(Owner.DesktopLocation.X + paddingX, Owner.DesktopLocation.Y + paddingY);

			// The minimum is capped at 800x575 but never exceeds the initial size, so a small
			// owner yields a smaller minimum.
			MinimumSize = new Size(
				Math.Min(Size.Width, 800),
				Math.Min(Size.Height, 575));

			// Guard keeps the browser from being added twice if Shown fires again; Dock Fill keeps
			// it sized after the first layout.
			if (contentPanel.Controls.Count == 0)
			{
				browserControl.Size = contentPanel.Size;
				contentPanel.Controls.Add(browserControl);
			}
		}

		private void InvokeHelp()
		{
			Help.ShowHelp(this, helpProvider.HelpNamespace, HelpNavigator.TopicId, "304009");
		}

		private void InitializeComponent()
		{
			var resources = new ComponentResourceManager(typeof(ExportPreviewDialog));
			contentPanel = new Panel();
			helpProvider = new DxpHelpProvider();
			SuspendLayout();
			// 
			// contentPanel
			// 
			resources.ApplyResources(contentPanel, "contentPanel");
			contentPanel.Name = "contentPanel";
			// 
			// helpProvider
			// 
			resources.ApplyResources(helpProvider, "helpProvider");
			// 
			// ExportPreviewDialog
			// 
			resources.ApplyResources(this, "$this");
			AutoScaleMode = AutoScaleMode.Font;
			Controls.Add(contentPanel);
			helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			helpProvider.SetHelpNavigator(this, (HelpNavigator) resources.GetObject("$this.HelpNavigator"));
			Name = "ExportPreviewDialog";
			helpProvider.SetShowHelp(this, (bool) resources.GetObject("$this.ShowHelp"));
			ShowIcon = false;
			ShowInTaskbar = false;
			ResumeLayout(false);
		}
	}
}
