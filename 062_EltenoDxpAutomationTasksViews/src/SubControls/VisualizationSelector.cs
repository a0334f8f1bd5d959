/*
 * A WinForms user control for picking one exportable visual from the open document and setting an
 * output width and height for it. SetupControl must run first: it stores the application, resolves
 * the starting id to label text, clamps the size, picks a reference area from the active page
 * canvas and loads preferences. Opening the drop-down rebuilds its items from the document's
 * exportable visuals. Their thumbnails render in the background and are posted back through
 * ApplicationThread, and closing the drop-down cancels that work. Choosing an item, editing a size
 * or toggling the aspect-ratio box raises VisualizationSettingsChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

using log4net;

using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Automation.Tasks.Tasks.Implementation;
using Elteno.Dxp.Automation.Tasks.Views.Properties;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Automation.Tasks.Views.SubControls {
	[DoNotUseOutsideAssembly]
	internal class VisualizationSelector : UserControl {
		private AnalysisApplication application;
		/// <summary>
		/// Set while this code writes the numeric up-downs itself, so their ValueChanged handlers
		/// skip recomputing the other dimension; the settings event still fires.
		/// </summary>
		private bool isInternalUpdateOfWidthAndHeight;
		/// <summary>
		/// Width divided by height, reset only by SetWidthHeight; for example, 400x200 gives 2.0,
		/// which the locked-ratio handlers use to derive the partner dimension.
		/// </summary>
		private double imageSizeRatio = 1.0;
		/// <summary>
		/// Stays null when no TaskViewsPreferences exists; previews are then always built and the
		/// hide-preview box is disabled.
		/// </summary>
		private TaskViewsPreferences preferences;
		/// <summary>
		/// Reference area handed to CalculateVisualSize, taken from the active page canvas or
		/// 900x600 as a fallback.
		/// </summary>
		private Size visualizationAreaSize;

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ToolStrip toolStrip1;
		private System.Windows.Forms.Label VisualizationLabel;
		private System.Windows.Forms.ToolStripDropDownButton VisualizationDropDown;
		private System.Windows.Forms.NumericUpDown HeightNumericUpDown;
		private System.Windows.Forms.NumericUpDown WidthNumericUpDown;
		private System.Windows.Forms.Label heightLabel;
		private System.Windows.Forms.Label widthLabel;
		private Elteno.Dxp.Automation.Tasks.Views.SubControls.InformationErrorProvider errorProvider;
		private System.Windows.Forms.Button DropButton;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Label VisualizationTextLabel;
		private System.Windows.Forms.ToolStripDropDownButton VisualizationDropDown1;
		private System.Windows.Forms.CheckBox hidePreviewCheckBox;
		private System.Windows.Forms.ToolTip toolTip;
		private System.Windows.Forms.CheckBox maintainAspectRatioCheckBox;

		public VisualizationSelector() {
			InitializeComponent();
			// Matches the clamp to 20 in SetWidthHeight, so its Value assignments stay within
			// range.
			WidthNumericUpDown.Minimum = 20;
			HeightNumericUpDown.Minimum = 20;
		}

		public event EventHandler VisualizationSettingsChanged;

		public int ImageHeight => (int) HeightNumericUpDown.Value;

		public int ImageWidth => (int) WidthNumericUpDown.Value;

		/// <summary>
		/// The label's Tag is the only store of the selected id; it is set by SetVisualizationId,
		/// so this needs SetupControl to have run.
		/// </summary>
		internal Guid VisualizationId => (Guid) VisualizationTextLabel.Tag;

		public bool MaintainAspectRatio => maintainAspectRatioCheckBox.Checked;

		public void SetupControl(
			AnalysisApplication application,
			Guid visualizationId,
			int width,
			int height,
			bool maintainAspectRatio) {
			Robustness.ValidateArgumentNotNull(nameof(application), application);

			this.application = application;

			// Needs application to be assigned first, because the lookup reads
			// application.Document.
			SetVisualizationId(visualizationId);
			SetWidthHeight(width, height);

			maintainAspectRatioCheckBox.Checked = maintainAspectRatio;

			// The canvas is used only when both dimensions are positive.
			if (application.Document?.ActivePageReference is not null
			    && application.Document.ActivePageReference.CanvasSize.Width > 0
			    && application.Document.ActivePageReference.CanvasSize.Height > 0) {
				visualizationAreaSize = application.Document.ActivePageReference.CanvasSize;
			} else {
				visualizationAreaSize = new Size(900, 600);
			}

			PreferenceManager preferenceManager = application.GetService<PreferenceManager>();

			if (preferenceManager == null) {
				throw new InvalidOperationException(
					"Cannot get the preference manager service not set in the analysis application.");
			}

			if (preferenceManager.PreferenceExists<TaskViewsPreferences>()) {
				preferences = preferenceManager.GetPreference<TaskViewsPreferences>();
				hidePreviewCheckBox.Checked = preferences.HidePreviewImagesInVisualizationSelector;
			} else {
				hidePreviewCheckBox.Checked = false;
				hidePreviewCheckBox.Enabled = false;
			}
		}

		/// <summary>
		/// ClearDropDown drops the items' PageAndVisual references before the designer components
		/// are disposed.
		/// </summary>
		protected override void Dispose(bool disposing) {
			ClearDropDown();
			application = null;

			if (disposing && (components != null)) {
				components.Dispose();
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Only 3D scatter plots are excluded.
		/// </summary>
		private static bool CanExport(Visual visual) {
			bool canExport = true;

			if (visual.TypeId == VisualTypeIdentifiers.ScatterPlot3D) {
				canExport = false;
			}

			return canExport;
		}

		/// <summary>
		/// Renders at the full visual size and then shrinks the result, returning null when there
		/// is no render result or image. Because of ConfigureAwait(false), callers must marshal any
		/// UI work themselves. The using disposes the full-size image once the thumbnail copy
		/// exists.
		/// </summary>
		private static async Task<Image> GetThumbnailImage(
			Visual visual,
			Size imageSize,
			Size thumbnailSize,
			CancellationToken cancellationToken) {
			var renderResultSettings = new RenderResultSettings(imageSize);
			RenderResult renderResult = await visual.RenderAsync(renderResultSettings, new VisualRenderSettings(), cancellationToken)
				.ConfigureAwait(false);

			if (renderResult == null) {
				return null;
			}

			using Image image = renderResult.AsImage();

			if (image == null) {
				return null;
			}

			// The abort callback always returns false, so thumbnail creation is never aborted.
			return image.GetThumbnailImage(thumbnailSize.Width, thumbnailSize.Height,
				new Image.GetThumbnailImageAbort(() => false),
				IntPtr.Zero);
		}

		/// <summary>
		/// Menu text doubles any ampersand so WinForms does not read it as a mnemonic prefix.
		/// </summary>
		private void AddVisualDropDownItem(
			ToolStripItemCollection dropDownItems,
			PageAndVisual visualInfo,
			bool isCurrentChoice,
			CancellationToken cancellationToken) {
			string text = string.IsNullOrEmpty(visualInfo.DisplayName)
				? string.Empty
				: visualInfo.DisplayName.Replace("&", "&&");

			var item = new ToolStripMenuItem(text);

			if (preferences == null || !preferences.HidePreviewImagesInVisualizationSelector) {
				Size visualSize = visualInfo.CalculateVisualSize(visualizationAreaSize);

				// Scale it down to an aceptable size
				double scale = Math.Min(120.0 / visualSize.Width,
					70.0 / visualSize.Height);
				var thumbnailSize = new Size((int) (visualSize.Width * scale), (int) (visualSize.Height * scale));

				// A placeholder image is shown at a fixed 120x70 until the render completes.
				item.ImageScaling = ToolStripItemImageScaling.None;
				item.Size = new Size(120, 70);
				item.Image = Resources.PendingThumbnail;

				Visual visual = visualInfo.Visual;

				// Fetched here so the continuation, which runs off the UI thread, can post back to
				// the application thread.
				ApplicationThread applicationThread = visual.Context.GetService<ApplicationThread>();

				GetThumbnailImage(visual, visualSize, thumbnailSize, cancellationToken)
					.ContinueWith(task => {
						// Passing the token to ContinueWith means this continuation is skipped if
						// the drop-down closes before it is scheduled.
						Image thumbnailImage = task.Result;

						if (task.IsCompleted && thumbnailImage != null) {
							// The item is only updated on the application thread, and its height
							// grows to the thumbnail's height.
							applicationThread.InvokeAsynchronously(
								new ApplicationInvocation(() => {
									item.Image = thumbnailImage;
									item.Size = new Size(item.Size.Width, thumbnailImage.Height);
								}));
						}
					}, cancellationToken);
			}

			// The click handler reads this Tag back to get the id and size.
			item.Tag = visualInfo;
			item.Click += VisualizationDropDownItemClick;
			dropDownItems.Add(item);

			if (isCurrentChoice) {
				item.Select();
			}
		}

		private void ClearDropDown() {
			// Clears each Tag before removal so the removed items no longer reference the page and
			// visual data.
			foreach (ToolStripItem item in VisualizationDropDown.DropDownItems) {
				item.Tag = null;
			}

			VisualizationDropDown.DropDownItems.Clear();
		}

		private void DropButtonClick(object sender, EventArgs e) {
			VisualizationDropDown.ShowDropDown();
		}

		private void FireVisualizationSettingsChanged(EventArgs e) {
			VisualizationSettingsChanged?.Invoke(this, e);
		}

		/// <summary>
		/// Walks every page in document order and skips visuals that cannot be exported. If
		/// building a PageAndVisual throws, the error is logged and that visual is left out while
		/// the rest are still listed. Returns an empty list when no document is open.
		/// </summary>
		private List<PageAndVisual> GetExportableVisualizationsInOpenDocument() {
			var visuals = new List<PageAndVisual>();

			Document document = application.Document;

			if (document != null) {
				foreach (Page page in document.Pages) {
					foreach (Visual visual in page.Visuals) {
						if (CanExport(visual)) {
							try {
								var info = new PageAndVisual(page, visual);

								visuals.Add(info);
							} catch (Exception exception) {
								LogManager.GetLogger(typeof(VisualizationSelector))
									.Error("Failed to add visualization to UI.", exception);
							}
						}
					}
				}
			}

			return visuals;
		}

		/// <summary>
		/// Shows the display name, Resources.None for Guid.Empty, or UnknownImage for an id that is
		/// not in the document. Changing the text raises TextChanged, which fires the settings
		/// event.
		/// </summary>
		private void SetVisualizationId(Guid visualizationId, PageAndVisual infoItem) {
			VisualizationTextLabel.Tag = visualizationId;

			if (infoItem != null) {
				VisualizationTextLabel.Text = string.IsNullOrEmpty(infoItem.DisplayName)
					? string.Empty
					: infoItem.DisplayName.Replace("&", "&&");
			} else {
				if (visualizationId == Guid.Empty) {
					VisualizationTextLabel.Text = Resources.None;
				} else {
					VisualizationTextLabel.Text = Resources.UnknownImage;
				}
			}
		}

		/// <summary>
		/// A linear search; an unknown id is still stored even though no visual matches it.
		/// </summary>
		private void SetVisualizationId(Guid visualizationId) {
			PageAndVisual infoItem = GetExportableVisualizationsInOpenDocument()
				.Find(pageVisual => pageVisual.Id == visualizationId);

			SetVisualizationId(visualizationId, infoItem);
		}

		/// <summary>
		/// Clamps before computing the ratio; for example, 10x300 becomes 20x300 with a ratio of
		/// about 0.0667.
		/// </summary>
		private void SetWidthHeight(int width, int height) {
			isInternalUpdateOfWidthAndHeight = true;

			width = Math.Max(width, 20);
			height = Math.Max(height, 20);

			imageSizeRatio = (double) width / (double) height;

			WidthNumericUpDown.Value = width;
			HeightNumericUpDown.Value = height;

			isInternalUpdateOfWidthAndHeight = false;
		}

		private void HeightNumericUpDownValueChanged(object sender, EventArgs e) {
			if (maintainAspectRatioCheckBox.Checked && !isInternalUpdateOfWidthAndHeight) {
				isInternalUpdateOfWidthAndHeight = true;

				// For example, a ratio of 2.0 and a height of 150 give a width of 300; the cast
				// truncates, and a result outside the width limits leaves the width unchanged.
				int width = (int) ((double) HeightNumericUpDown.Value * imageSizeRatio);

				if (width <= WidthNumericUpDown.Maximum && width >= WidthNumericUpDown.Minimum) {
					WidthNumericUpDown.Value = width;
				}

				isInternalUpdateOfWidthAndHeight = false;
			}

			FireVisualizationSettingsChanged(e);
		}

		private void WidthNumericUpDownValueChanged(object sender, EventArgs e) {
			if (maintainAspectRatioCheckBox.Checked && !isInternalUpdateOfWidthAndHeight) {
				// Avoids dividing by a near-zero ratio.
				if (Math.Abs(imageSizeRatio) > 0.00001) {
					isInternalUpdateOfWidthAndHeight = true;

					// For example, a width of 301 with a ratio of 2.0 gives 150.5, which truncates
					// to 150.
					int height = (int) ((double) WidthNumericUpDown.Value / imageSizeRatio);

					if (height <= HeightNumericUpDown.Maximum && height >= HeightNumericUpDown.Minimum) {
						HeightNumericUpDown.Value = height;
					}

					isInternalUpdateOfWidthAndHeight = false;
				}
			}

			FireVisualizationSettingsChanged(e);
		}

		/// <summary>
		/// Saved immediately, and it takes effect the next time the drop-down is built.
		/// </summary>
		private void HidePreviewCheckBoxCheckedChanged(object sender, EventArgs e) {
			if (preferences == null) {
				return;
			}

			preferences.HidePreviewImagesInVisualizationSelector = hidePreviewCheckBox.Checked;
			preferences.Save();
		}

		private void VisualizationComboBoxDropDownOpening(object sender, EventArgs e) {
			if (application.Document == null) {
				return;
			}

			// A new source is created each time the drop-down opens, and a handler is attached so
			// that closing cancels any pending thumbnail work.
			var cancellationTokenSource = new CancellationTokenSource();

			VisualizationDropDown.DropDownClosed += (o, args) => {
				cancellationTokenSource.Cancel();
			};

			ClearDropDown();

			ToolStripItemCollection dropDownItems = VisualizationDropDown.DropDownItems;
			List<PageAndVisual> visuals = GetExportableVisualizationsInOpenDocument();

			// A disabled empty item keeps the drop-down from opening with no content.
			if (visuals.Count == 0) {
				dropDownItems.Add(string.Empty).Enabled = false;
				return;
			}

			// The wait cursor only covers building the items, because the renders continue
			// asynchronously.
			Cursor currentCursor = Cursor.Current;
			Cursor.Current = Cursors.WaitCursor;

			foreach (PageAndVisual visualInfo in visuals) {
				bool isCurrentChoice = VisualizationId == visualInfo.Id;

				AddVisualDropDownItem(dropDownItems, visualInfo, isCurrentChoice, cancellationTokenSource.Token);
			}

			Cursor.Current = currentCursor;
		}

		/// <summary>
		/// Choosing an item replaces any entered width and height, and the ratio, with the visual's
		/// computed size.
		/// </summary>
		private void VisualizationDropDownItemClick(object sender, EventArgs e) {
			var item = (ToolStripMenuItem) sender;

			// Set the visualization and adjust width/height based on the selected item's visual size
			if (item != null && item.Tag != null) {
				var infoItem = (PageAndVisual) item.Tag;

				if (infoItem != null) {
					SetVisualizationId(infoItem.Id, infoItem);
					Size visualSize = infoItem.CalculateVisualSize(visualizationAreaSize);
					SetWidthHeight(visualSize.Width, visualSize.Height);
				}
			}
		}

		/// <summary>
		/// Clicking the label opens the drop-down through DropButton, the same path as the arrow
		/// button.
		/// </summary>
		private void VisualizationTextLabelClick(object sender, EventArgs e) {
			DropButton.PerformClick();
		}

		private void VisualizationTextLabelTextChanged(object sender, EventArgs e) {
			FireVisualizationSettingsChanged(e);
		}

		private void MaintainAspectRatioCheckBoxCheckedChanged(object sender, EventArgs e) {
			FireVisualizationSettingsChanged(e);
		}

		/// <summary>
		/// The numeric up-downs get a maximum of 10000. VisualizationDropDown sits inside
		/// toolStrip1 with no display of its own and is opened through DropButton.
		/// </summary>
		private void InitializeComponent() {
			components = new System.ComponentModel.Container();
			ComponentResourceManager resources =
				new ComponentResourceManager(typeof(VisualizationSelector));
			this.toolStrip1 = new System.Windows.Forms.ToolStrip();
			this.VisualizationDropDown = new System.Windows.Forms.ToolStripDropDownButton();
			this.VisualizationDropDown1 = new System.Windows.Forms.ToolStripDropDownButton();
			this.VisualizationLabel = new System.Windows.Forms.Label();
			this.HeightNumericUpDown = new System.Windows.Forms.NumericUpDown();
			this.WidthNumericUpDown = new System.Windows.Forms.NumericUpDown();
			this.heightLabel = new System.Windows.Forms.Label();
			this.widthLabel = new System.Windows.Forms.Label();
			this.DropButton = new System.Windows.Forms.Button();
			this.panel1 = new System.Windows.Forms.Panel();
			this.VisualizationTextLabel = new System.Windows.Forms.Label();
			this.hidePreviewCheckBox = new System.Windows.Forms.CheckBox();
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.maintainAspectRatioCheckBox = new System.Windows.Forms.CheckBox();
			this.errorProvider = new Elteno.Dxp.Automation.Tasks.Views.SubControls.InformationErrorProvider(this.components);
			this.toolStrip1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize) (this.HeightNumericUpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize) (this.WidthNumericUpDown)).BeginInit();
			this.panel1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize) (this.errorProvider)).BeginInit();
			this.SuspendLayout();
			// 
			// toolStrip1
			// 
			resources.ApplyResources(this.toolStrip1, "toolStrip1");
			this.toolStrip1.GripMargin = new System.Windows.Forms.Padding(0);
			this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
			this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.VisualizationDropDown});
			this.toolStrip1.Name = "toolStrip1";
			// 
			// VisualizationDropDown
			// 
			this.VisualizationDropDown.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.None;
			this.VisualizationDropDown.Margin = new System.Windows.Forms.Padding(0);
			this.VisualizationDropDown.Name = "VisualizationDropDown";
			resources.ApplyResources(this.VisualizationDropDown, "VisualizationDropDown");
			this.VisualizationDropDown.DropDownOpening += new System.EventHandler(this.VisualizationComboBoxDropDownOpening);
			// 
			// VisualizationDropDown1
			// 
			this.VisualizationDropDown1.AccessibleRole = System.Windows.Forms.AccessibleRole.None;
			this.VisualizationDropDown1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			resources.ApplyResources(this.VisualizationDropDown1, "VisualizationDropDown1");
			this.VisualizationDropDown1.Name = "VisualizationDropDown1";
			// 
			// VisualizationLabel
			// 
			resources.ApplyResources(this.VisualizationLabel, "VisualizationLabel");
			this.VisualizationLabel.Name = "VisualizationLabel";
			// 
			// HeightNumericUpDown
			// 
			resources.ApplyResources(this.HeightNumericUpDown, "HeightNumericUpDown");
			this.HeightNumericUpDown.Maximum = new decimal(new int[] {
				10000,
				0,
				0,
				0});
			this.HeightNumericUpDown.Name = "HeightNumericUpDown";
			this.HeightNumericUpDown.ValueChanged += new System.EventHandler(this.HeightNumericUpDownValueChanged);
			// 
			// WidthNumericUpDown
			// 
			resources.ApplyResources(this.WidthNumericUpDown, "WidthNumericUpDown");
			this.WidthNumericUpDown.Maximum = new decimal(new int[] {
				10000,
				0,
				0,
				0});
			this.WidthNumericUpDown.Name = "WidthNumericUpDown";
			this.WidthNumericUpDown.ValueChanged += new System.EventHandler(this.WidthNumericUpDownValueChanged);
			// 
			// heightLabel
			// 
			resources.ApplyResources(this.heightLabel, "heightLabel");
			this.heightLabel.Name = "heightLabel";
			// 
			// widthLabel
			// 
			resources.ApplyResources(this.widthLabel, "widthLabel");
			this.widthLabel.Name = "widthLabel";
			// 
			// DropButton
			// 
			resources.ApplyResources(this.DropButton, "DropButton");
			this.DropButton.BackColor = System.Drawing.SystemColors.ButtonFace;
			this.DropButton.FlatAppearance.BorderColor = System.Drawing.Color.White;
			this.errorProvider.SetIconAlignment(this.DropButton, ((System.Windows.Forms.ErrorIconAlignment) resources.GetObject("DropButton.IconAlignment")));
			this.DropButton.Image = global::Elteno.Dxp.Automation.Tasks.Views.Properties.Resources.ArrowDown;
			this.DropButton.Name = "DropButton";
			this.DropButton.UseVisualStyleBackColor = false;
			this.DropButton.Click += new System.EventHandler(this.DropButtonClick);
			// 
			// panel1
			// 
			resources.ApplyResources(this.panel1, "panel1");
			this.panel1.BackColor = System.Drawing.SystemColors.Window;
			this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.panel1.Controls.Add(this.DropButton);
			this.panel1.Controls.Add(this.VisualizationTextLabel);
			this.panel1.Controls.Add(this.toolStrip1);
			this.panel1.Name = "panel1";
			// 
			// VisualizationTextLabel
			// 
			resources.ApplyResources(this.VisualizationTextLabel, "VisualizationTextLabel");
			this.VisualizationTextLabel.BackColor = System.Drawing.SystemColors.Window;
			this.VisualizationTextLabel.Name = "VisualizationTextLabel";
			this.VisualizationTextLabel.TextChanged += new System.EventHandler(this.VisualizationTextLabelTextChanged);
			this.VisualizationTextLabel.Click += new System.EventHandler(this.VisualizationTextLabelClick);
			// 
			// hidePreviewCheckBox
			// 
			resources.ApplyResources(this.hidePreviewCheckBox, "hidePreviewCheckBox");
			this.hidePreviewCheckBox.Name = "hidePreviewCheckBox";
			this.toolTip.SetToolTip(this.hidePreviewCheckBox, resources.GetString("hidePreviewCheckBox.ToolTip"));
			this.hidePreviewCheckBox.UseVisualStyleBackColor = true;
			this.hidePreviewCheckBox.CheckedChanged += new System.EventHandler(this.HidePreviewCheckBoxCheckedChanged);
			// 
			// maintainAspectRatioCheckBox
			// 
			resources.ApplyResources(this.maintainAspectRatioCheckBox, "maintainAspectRatioCheckBox");
			this.maintainAspectRatioCheckBox.Name = "maintainAspectRatioCheckBox";
			this.toolTip.SetToolTip(this.maintainAspectRatioCheckBox, resources.GetString("maintainAspectRatioCheckBox.ToolTip"));
			this.maintainAspectRatioCheckBox.UseVisualStyleBackColor = true;
			this.maintainAspectRatioCheckBox.CheckedChanged += new System.EventHandler(this.MaintainAspectRatioCheckBoxCheckedChanged);
			// 
			// errorProvider
			// 
			this.errorProvider.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
			this.errorProvider.ContainerControl = this;
			resources.ApplyResources(this.errorProvider, "errorProvider");
			// 
			// VisualizationSelector
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.maintainAspectRatioCheckBox);
			this.Controls.Add(this.hidePreviewCheckBox);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.HeightNumericUpDown);
			this.Controls.Add(this.WidthNumericUpDown);
			this.Controls.Add(this.heightLabel);
			this.Controls.Add(this.widthLabel);
			this.Controls.Add(this.VisualizationLabel);
			this.Name = "VisualizationSelector";
			this.toolStrip1.ResumeLayout(false);
			this.toolStrip1.PerformLayout();
			((System.ComponentModel.ISupportInitialize) (this.HeightNumericUpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize) (this.WidthNumericUpDown)).EndInit();
			this.panel1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize) (this.errorProvider)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
