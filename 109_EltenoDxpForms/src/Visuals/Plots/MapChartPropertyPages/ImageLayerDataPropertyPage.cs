/*
 * A property page edits one image layer of a map chart: it chooses the image file, the coordinate
 * system, the extent ranges and whether the layer counts toward auto-zoom and the reset view.
 * OnUpdateControls copies layer state into the controls, both on construction and whenever the
 * external triggers on the layer or its parent map chart fire. User edits go back through guarded
 * handlers that return early while IsUpdating is set. Image loading and extent changes run inside
 * the ProgressService and a layer transaction. The page also registers itself as an application
 * message filter, so Enter and Escape in the four extent boxes are handled before the boxes see
 * them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Data;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Forms.Application;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Forms.Properties;
using Range = Elteno.Dxp.Data.Range;

namespace Elteno.Dxp.Forms.Visuals.Plots.MapChartPropertyPages
{
	/// <summary>
	/// Implements IMessageFilter so it can see key presses for the extent text boxes
	/// application-wide, which is why the constructor adds it to the filter list and Dispose
	/// removes it.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class ImageLayerDataPropertyPage: PropertyPage, IMessageFilter
	{
		#region Private fields
		/// <summary>
		/// The layer being edited; set by the public constructor and cleared in Dispose, so
		/// handlers assume a live page.
		/// </summary>
		private ImageLayer layer = null;
		/// <summary>
		/// Owns the tooltips and the error provider created in InitializeComponent, so disposing it
		/// in Dispose frees them too.
		/// </summary>
		private IContainer components;
		private OpenFileDialog imageOpenFileDialog;
		private Label fileLabel2;
		private TextBox imageFileTextBox;
		private Button browseImageButton;
		private Label crsLabel;
		private ComboBox crsComboBox;
		private CheckBox includeInAutoZoomCheckBox;
		private Button otherCrsButton;
		private CheckBox includeInResetViewExtentCheckBox;
		private Button imageDefaultButton;
		private TextBox yLowTextBox;
		private TextBox xLowTextBox;
		private TextBox xHighTextBox;
		private TextBox yHighTextBox;
		private Label yHighLabel;
		private Label yLowLabel;
		private Label xLowLabel;
		private Label xHighLabel;
		private LabelWithDivider extentSettingsLabel;
		private PictureBox extentPicture;
		private PictureBox pictureBox2;
		private MultilineTextbox informationMultibox;
		private ToolTip xHighTooltip;
		private ToolTip xLowTooltip;
		private ToolTip yLowTooltip;
		private ToolTip yHighTooltip;
		/// <summary>
		/// Shows per-box parse and ordering errors from ValidateInput; it never blinks and is
		/// attached to this page.
		/// </summary>
		private ErrorProvider errorProvider;
		#endregion

		#region Constructors
		public ImageLayerDataPropertyPage(ImageLayer layer, string topicId):base(topicId)
		{
			this.layer = layer;

			// Controls must exist before the trigger registration and UpdateControls below touch
			// them.
			InitializeComponent();

            //Load any images behind controls
            pictureBox2.InitialImage = Elteno.Dxp.Forms.SharedComponents.Properties.Resources.Information_24x24;
            pictureBox2.Image = Elteno.Dxp.Forms.SharedComponents.Properties.Resources.Information_24x24;

			// Sets up updates when something outside this pane is performed.
			EventManager.AddEventHandler(new ExternalEventHandler(UpdateControls),
				Trigger.CreatePropertyTrigger(layer, MapChartLayer.PropertyNames.IncludeInAutoZoom),
				Trigger.CreatePropertyTrigger(layer, MapChartLayer.PropertyNames.IncludeInResetViewExtent),
				Trigger.CreatePropertyTrigger(layer, MapChartLayer.PropertyNames.Projection),
				Trigger.CreatePropertyTrigger(layer.Context.GetAncestor<MapChart>(), MapChart.PropertyNames.Projection),
				Trigger.CreatePropertyTrigger(layer, ImageLayer.PropertyNames.OriginalFileName),
				Trigger.CreatePropertyTrigger(layer, MapChartLayer.PropertyNames.Extent)
				);

            // Keeps this page referenced by the application until Dispose removes the filter
            // again.
            System.Windows.Forms.Application.AddMessageFilter(this);

			informationMultibox.Text = Resources.MapChartImageLayerPositionSettingsInformation;
			informationMultibox.Enabled = true;

            // Fills every control from the layer once, before the tooltips below copy the text box
            // contents.
            UpdateControls();

			extentPicture.BorderStyle = BorderStyle.None;
			xLowTooltip.SetToolTip(xLowTextBox, xLowTextBox.Text);
			xHighTooltip.SetToolTip(xHighTextBox, xHighTextBox.Text);
			yLowTooltip.SetToolTip(yLowTextBox, yLowTextBox.Text);
			yHighTooltip.SetToolTip(yHighTextBox, yHighTextBox.Text);

			// Leaving an extent box commits its typed value, in the same way as pressing Enter
			// handled in PreFilterMessage.
			xLowTextBox.LostFocus += TextBox_LostFocus;
			xHighTextBox.LostFocus += TextBox_LostFocus;
			yLowTextBox.LostFocus += TextBox_LostFocus;
			yHighTextBox.LostFocus += TextBox_LostFocus;
        }

		private void TextBox_LostFocus(object sender, EventArgs e)
		{
			// Focus has already moved to the default button here, so skipping keeps the typed
			// values from being applied just before that button replaces the extent.
			if(imageDefaultButton.Focused == true)
			{
				return; // We do not want to apply text settings when imageDefaultButton was pressed.
			}

			Boolean skipFocus;
			// skipFocus is ignored here; only the Enter handling uses it to decide whether to
			// advance focus.
			UpdateExtentSettings(out skipFocus);
		}

		/// <summary>
		/// Needed for serialization. Do not remove.
		/// </summary>
		private ImageLayerDataPropertyPage()
		{
			// The layer stays null on this path, and no triggers or message filter are registered.
			InitializeComponent();
        }

        #endregion

        /// <summary>
        /// Called when the property page is disposed.
        /// </summary>
        /// <param name="disposing">
        /// Indicates whether to dispose of any potentially expensive resources.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                    components = null;
                }
                // Must happen on dispose, or the application would keep routing messages to a
                // disposed page.
                System.Windows.Forms.Application.RemoveMessageFilter(this);
                layer = null;
            }
            // Delegate the rest to the parent class
            base.Dispose(disposing);
        }

        #region Protected methods

        /// <summary>
        /// Overrides the virtual method and is called when the control
        /// is supposed to update its contents to reflect underlying
        /// model changes.
        /// </summary>
        /// <remarks> Call this method also from the derived class to
        /// make sure that all parts of the chain are updated. </remarks>
        protected override void OnUpdateControls()
        {
            base.OnUpdateControls();

			// Extent controls and the default button are enabled only for a valid layer; the file,
			// CRS and checkbox controls stay usable either way.
			bool isValid = layer.IsValid;

			extentSettingsLabel.Enabled = isValid;

			UpdateExtentLabels();
			UpdateCrsComboBox();

			// Get the original file name if the file exists otherwise, use the ImageName.
			if (File.Exists(layer.OriginalFileName))
			{
				// A file path that no longer exists is replaced by the layer's stored image name.
				imageFileTextBox.Text = layer.OriginalFileName;
			}
			else
			{
				imageFileTextBox.Text = layer.ImageName;
			}

			includeInAutoZoomCheckBox.Checked = layer.IncludeInAutoZoom;
			includeInResetViewExtentCheckBox.Checked = layer.IncludeInResetViewExtent;

			yLowTextBox.Enabled = isValid;
			yLowLabel.Enabled = isValid;
			yHighTextBox.Enabled = isValid;
			yHighLabel.Enabled = isValid;
			xLowTextBox.Enabled = isValid;
			xLowLabel.Enabled = isValid;
			xHighTextBox.Enabled = isValid;
			xHighLabel.Enabled = isValid;
			extentPicture.Enabled = isValid;
			imageDefaultButton.Enabled = isValid;
			informationMultibox.Enabled = isValid;
			informationMultibox.Enabled = isValid;
		}

		/// <summary>
		/// Loads fileName into the layer and returns true on success. All layer changes share one
		/// aggregated transaction, which is committed on success and rolled back on load error or
		/// cancel, so a failed load leaves the layer as it was.
		/// </summary>
		private bool ApplyImageFile(string fileName)
		{
			using (var handle = layer.Transactions.BeginAggregatedTransaction())
			{
				bool loadSuccess = false;
				try
				{
					layer.Context.GetService<ProgressService>().ExecuteWithProgress(Resources.ProgressTitle_LoadBackground, Resources.ProgressDescription_LoadingBackgroundImage,
						delegate
						{
							using
							(   // Using FileStream, since we don't know the length of input file beforehand, but still need to specify direction to the loader.
								FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read)
							)
							{
								// The ContentStream is rewinded before returning from Create
								ChunkedMemoryStream chunkedMemoryStream = new ChunkedMemoryStream();
								// CopyTo leaves the position at the end of the stream; rewinding
								// is needed so the image parser reads from the first byte.
								stream.CopyTo(chunkedMemoryStream);
								chunkedMemoryStream.Position = 0L;

								SfImage img;
								Exception exception;

								// A parse failure comes back as an out exception rather than a
								// throw, so loadSuccess stays false and the transaction is rolled
								// back.
								if (!SfImage.TryCreateFromStream(chunkedMemoryStream, out img, out exception))
								{
									HandleImageLoadError(exception);
								}
								else
								{
									using (ImageLayerLoadContext loadData = ImageLayerLoadContext.Create(img, fileName, chunkedMemoryStream))
									{
										// Loading is followed by auto-configuration and a reset of
										// the chart view, so the new image is placed and shown in
										// full.
										layer.Load(loadData.ContentStreamReWinded());
										layer.AutoConfigure();

										layer.Context.GetAncestor<MapChart>().ResetViewExtent();

										// Edit mode is left if the new image's projection does not
										// allow it.
										if (!layer.IsProjectionSupportedForEditMode())
										{
											layer.CancelEditMode();
										}
									}

									loadSuccess = true;
								}
							}
						});
				}
				catch (TargetInvocationException exception)
				{
					// Exceptions raised inside the progress delegate arrive wrapped, so the inner
					// exception is passed on for the message choice.
					Exception innerException = exception.InnerException;

					HandleImageLoadError(innerException);
				}
				catch (CanceledException) { }

				if (loadSuccess)
				{
					handle.Commit();

					// Runs after Commit, so the text boxes show the extent that AutoConfigure
					// produced.
					UpdateExtentLabels();
				}
				else
				{
					handle.Rollback();
				}

				return loadSuccess;
			}

			// Chooses a localized message by exception type. The first matching type wins, any
			// other non-null exception shows its own Message, and a null exception shows nothing.
			void HandleImageLoadError(Exception innerException)
			{
				if (innerException is FileNotFoundException)
				{
					MessageBox.Show(Localization.Format(Resources.MapChartFileNotFound, fileName), Resources.MapDialogTitle, MessageBoxButtons.OK);
				}
				else if (innerException is ArgumentException)
				{
					MessageBox.Show(Localization.Format(Resources.MapChartFileIsNotAnImageFile, fileName), Resources.MapDialogTitle, MessageBoxButtons.OK);
				}
				else if (innerException is UnauthorizedAccessException)
				{
					MessageBox.Show(Localization.Format(Resources.MapChartUnauthorizedAccess, fileName), Resources.MapDialogTitle, MessageBoxButtons.OK);
				}
				else if (innerException is OverflowException)
				{
					MessageBox.Show(Localization.Format(Resources.MapChartImageTooLarge, fileName), Resources.MapDialogTitle, MessageBoxButtons.OK);
				}
				else if (innerException is OutOfMemoryException)
				{
					MessageBox.Show(Localization.Format(Resources.MapChartInvalidFile, fileName), Resources.MapDialogTitle, MessageBoxButtons.OK);
				}
				else if (innerException != null)
				{
					MessageBox.Show(innerException.Message, Resources.MapDialogTitle, MessageBoxButtons.OK);
				}
			}
		}

		/// <summary>
		/// Rebuilds the CRS list from the layer's saved projections, shortening long names to fit,
		/// and selects the entry matching the layer's projection. It is also called on resize, so
		/// truncation follows the sidebar width.
		/// </summary>
		private void UpdateCrsComboBox()
		{
			crsComboBox.BeginUpdate();
			crsComboBox.Items.Clear();

			foreach (ProjectionItem item in layer.SavedProjections)
			{
				// Scales the character count by the ratio of available width to measured text
				// width. Example: width 200, arrow width 17, and a 40-character name measuring 300
				// px give (183 * 40) / 300 = 24 characters, using integer division.
				int maxItemTextLength							// Assess max text length for DisplayName fitting notAccelrated UI
					= ((crsComboBox.Width
						- SystemInformation.HorizontalScrollBarArrowWidth)
						* item.DisplayName.Length)
					/ TextRenderer.MeasureText(item.DisplayName, crsComboBox.Font).Width;

				crsComboBox.Items.Add(new ProjectionItem(item.Identifier, Strings.EnforceMaxLength(item.DisplayName, maxItemTextLength, true, true), item.Proj4));

				if (item.IsEqualTo(layer.Projection))
				{
					// Items are added in the same order as SavedProjections after Clear, so the
					// list index equals the combo index.
					crsComboBox.SelectedIndex = layer.SavedProjections.IndexOf(item);
				}
			}

			crsComboBox.EndUpdate();
		}

		/// <summary>
		/// Parses the four extent boxes and applies them as the layer's new extent. skipFocus is
		/// set true only when validation fails, so the caller keeps focus in the faulty box.
		/// </summary>
		private void UpdateExtentSettings(out bool skipFocus)
		{
			skipFocus = false;

			// In set projection image is located in act of resampling
			ProgressService progressService = layer.Context.GetService<ProgressService>();
			// Extent edits are ignored while another progress operation, such as resampling, is
			// running.
			if (progressService.InProgress)
			{
				return;
			}

			if (IsUpdating)
			{
				return;
			}

			try
			{
				double xMin, xMax, yMin, yMax;
				if (!ValidateInput(out xMin, out xMax, out yMin, out yMax))
				{
					skipFocus = true;
					return;
				}

				ImageLayer imageLayer = layer;
				// Check if the values are exactly the same (to within 4 decimals) and skip rounding errors.
				if (Math.Abs(Math.Round(imageLayer.Extent.XRange.Low, 4) - Math.Round(xMin, 4)) < 1E-4)
					if (Math.Abs(Math.Round(imageLayer.Extent.XRange.High, 4) - Math.Round(xMax, 4)) < 1E-4)
						if (Math.Abs(Math.Round(imageLayer.Extent.YRange.Low, 4) - Math.Round(yMin, 4)) < 1E-4)
							if (Math.Abs(Math.Round(imageLayer.Extent.YRange.High, 4) - Math.Round(yMax, 4)) < 1E-4)
								return;
				progressService.ExecuteWithProgress(
					Resources.ImageLayerExtentSettingsProgressTitle, Resources.ImageLayerProjectImageProgressTitle,
					delegate
					{
						layer.Transactions.ExecuteTransaction(delegate
						{
							// The new extent keeps the layer's current projection; only the ranges
							// change.
							imageLayer.SetExtent(GeographicExtent.Create(imageLayer.Projection,
								new Range(xMin, xMax), new Range(yMin, yMax)));
						});
					});
			}
			catch (CanceledException) { }
		}

		/// <summary>
		/// Parses the four boxes with the current culture and marks each problem on its box.
		/// Returns true when all four parse and, if a projection is set, when each min is below its
		/// max.
		/// </summary>
		private bool ValidateInput(out double xMin, out double xMax, out double yMin, out double yMax)
		{
			// NumberStyles.Number allows a sign, a decimal point and group separators, but not
			// exponent notation, so text such as 1E5 fails to parse.
			bool xLowValid = double.TryParse(xLowTextBox.Text, NumberStyles.Number, CultureInfo.CurrentCulture, out xMin);
			bool xHighValid = double.TryParse(xHighTextBox.Text, NumberStyles.Number, CultureInfo.CurrentCulture, out xMax);
			bool yLowValid = double.TryParse(yLowTextBox.Text, NumberStyles.Number, CultureInfo.CurrentCulture, out yMin);
			bool yHighValid = double.TryParse(yHighTextBox.Text, NumberStyles.Number, CultureInfo.CurrentCulture, out yMax);

			// Earlier marks are cleared first, so only the errors found in this call stay visible.
			errorProvider.SetError(xLowTextBox, string.Empty);
			errorProvider.SetError(xHighTextBox, string.Empty);
			errorProvider.SetError(yLowTextBox, string.Empty);
			errorProvider.SetError(yHighTextBox, string.Empty);

			if (xLowValid && xHighValid && yLowValid && yHighValid && xMin < xMax && yMin < yMax)
			{
				return true;
			}

			bool isXInvalid = false;
			bool isYInvalid = false;

			if (!xLowValid)
			{
				errorProvider.SetError(xLowTextBox, Resources.PleaseEnterANumber);
				isXInvalid = true;
			}

			if (!xHighValid)
			{
				errorProvider.SetError(xHighTextBox, Resources.PleaseEnterANumber);
				isXInvalid = true;
			}

			if (!yLowValid)
			{
				errorProvider.SetError(yLowTextBox, Resources.PleaseEnterANumber);
				isYInvalid = true;
			}

			if (!yHighValid)
			{
				errorProvider.SetError(yHighTextBox, Resources.PleaseEnterANumber);
				isYInvalid = true;
			}

			// With no projection set, min not below max is accepted, so no ordering error is shown,
			// and true is returned once every box parsed. UpdateExtentSettings then applies them.
			if (layer.Projection == Projection.None)
			{
				return !isXInvalid && !isYInvalid;
			}

			// Ordering is checked only for an axis whose two boxes both parsed. Example: x 5 and 3
			// marks both x boxes and returns false.
			if (!isXInvalid && (xMin >= xMax))
			{
				errorProvider.SetError(xLowTextBox, Resources.NumericalRangeSettingsControlRangeMinToMax);
				errorProvider.SetError(xHighTextBox, Resources.NumericalRangeSettingsControlRangeNegative);
			}

			if (!isYInvalid && (yMin >= yMax))
			{
				errorProvider.SetError(yLowTextBox, Resources.NumericalRangeSettingsControlRangeMinToMax);
				errorProvider.SetError(yHighTextBox, Resources.NumericalRangeSettingsControlRangeNegative);
			}

			return false;
		}

		/// <summary>
		/// Writes the layer's extent into the boxes in the current culture. An axis whose range is
		/// invalid keeps its previous text.
		/// </summary>
		private void UpdateExtentLabels()
		{
			Range extentRange = layer.Extent.XRange;
			if (extentRange.IsValidRange)
			{
				xHighTextBox.Text = layer.Extent.XRange.High.ToString(CultureInfo.CurrentCulture);
				xLowTextBox.Text = layer.Extent.XRange.Low.ToString(CultureInfo.CurrentCulture);
			}
			extentRange = layer.Extent.YRange;
			if (extentRange.IsValidRange)
			{
				yHighTextBox.Text = layer.Extent.YRange.High.ToString(CultureInfo.CurrentCulture);
				yLowTextBox.Text = layer.Extent.YRange.Low.ToString(CultureInfo.CurrentCulture);
			}

			// Tooltips and error marks are refreshed only while the extent section is enabled; the
			// validation result is not used, and only the marks it sets matter here.
			if (extentSettingsLabel.Enabled == true)
			{
				xLowTooltip.SetToolTip(xLowTextBox, xLowTextBox.Text);
				xHighTooltip.SetToolTip(xHighTextBox, xHighTextBox.Text);
				yLowTooltip.SetToolTip(yLowTextBox, yLowTextBox.Text);
				yHighTooltip.SetToolTip(yHighTextBox, yHighTextBox.Text);

				double xLow, xHigh, yLow, yHigh;
				ValidateInput(out xLow, out xHigh, out yLow, out yHigh);
			}
		}

		/// <summary>
		/// Opens the file dialog and loads the chosen image. After a successful load, if the layer
		/// allows it for this file, the user is asked whether to drop all projections; the default
		/// answer is No.
		/// </summary>
		private void ImageBrowseButtonClick(object sender, EventArgs e)
		{
			if (IsUpdating)
			{
				return;
			}

			DialogResult result = imageOpenFileDialog.ShowDialog(this);

			if (result == DialogResult.OK)
			{
				string fileName = imageOpenFileDialog.FileName;

				using (LocalFileHandle path = new LocalFileHandle(fileName))
				{
					if (ApplyImageFile(fileName) && layer.CanSetProjectionToNone(path))
					{
						DialogResult dialogResult = MessageBoxUtilities.ShowLocalized(this,
							Resources.MapChartOpenImageWithNoProjectionDialogTitle,
							MessageBoxButtons.YesNo,
							MessageBoxDefaultButton.Button2,
							MessageBoxIcon.Asterisk,
							Resources.MapChartOpenImageWithNoProjectionDialogText
						);

						if (dialogResult == DialogResult.Yes)
						{
							layer.SetAllProjectionsToNone();
						}
					}
				}
			}
		}

		private void OtherCrsButtonClick(object sender, EventArgs e)
		{
			ICrsProvider dialog = layer.Context.GetService<Elteno.Dxp.Framework.ApplicationModel.ViewRegistry>().CreateView<ICrsProvider>(layer);
			// Only an OK result applies the selected coordinate system; any other result leaves
			// the layer unchanged.
			dialog.ShowDialog();

			if (dialog.DialogResult != System.Windows.Forms.DialogResult.OK)
			{
				return;
			}

			ProjectionService.SetProjection(layer, dialog.SelectedCoordinateSystem);
		}

		private void ImageLayerDataPropertyPage_Resize(object sender, EventArgs e)
		{
			// Update the crsComboBox so it changes size if needed when the sidebar changes width.
			UpdateCrsComboBox();
		}

		private void IncludeInResetViewExtentCheckBoxCheckedChanged(object sender, EventArgs e)
		{
			if (IsUpdating)
			{
				return;
			}

			layer.IncludeInResetViewExtent = includeInResetViewExtentCheckBox.Checked;
		}

		/// <summary>
		/// Resets the extent to the layer's default position ranges, expected as exactly two
		/// ranges, x first then y; any other count does nothing.
		/// </summary>
		private void ImageDefaultButtonClick(object sender, EventArgs e)
		{
			List<Range> initialExtent = layer.GetDefaultPositionRanges();

			if (initialExtent.Count == 2)
			{
				MapChart mapChart = layer.Context.GetAncestor<MapChart>();
				if (layer.Extent.XRange.Low == initialExtent[0].Low &&
					layer.Extent.XRange.High == initialExtent[0].High &&
					layer.Extent.YRange.Low == initialExtent[1].Low &&
					layer.Extent.YRange.High == initialExtent[1].High)
				{
					// The extent already equals the default, but the boxes may still hold typed
					// values that TextBox_LostFocus skipped, so the controls are refreshed from
					// the layer instead.
					UpdateControls();
					return;
				}
				try
				{
					mapChart.Context.GetService<ProgressService>().ExecuteWithProgress(
						Resources.ImageLayerExtentSettingsProgressTitle, Resources.ImageLayerProjectImageProgressTitle,
						delegate
						{
							layer.Transactions.ExecuteTransaction(delegate
							{
								// Runs under the progress service in one transaction, like the
								// manual extent change, and a cancel is swallowed.
								layer.SetExtent(GeographicExtent.Create(layer.Projection, initialExtent[0], initialExtent[1]));
							});
						});
				}
				catch (CanceledException) { }
			}
		}

		private void CrsComboBoxSelectedIndexChanged(object sender, EventArgs e)
		{
			if (IsUpdating)
			{
				return;
			}

			ProjectionItem projectionItem = crsComboBox.SelectedItem as ProjectionItem;
			if (projectionItem != null)
			{
				// Reselecting the layer's current projection, as happens when the list is rebuilt,
				// is skipped.
				if (projectionItem.IsEqualTo(layer.Projection))
				{
					return; // Improve performance
				}
			}

			ProjectionService.SetProjection(layer, projectionItem);
		}

		private void IncludeInAutoZoomCheckBoxCheckedChanged(object sender, EventArgs e)
		{
			if (IsUpdating)
			{
				return;
			}

			layer.IncludeInAutoZoom = includeInAutoZoomCheckBox.Checked;
		}

		private void YHighTextBox_Enter(object sender, EventArgs e)
		{
			// Selecting all text on entry lets a typed value replace the old one entirely.
			yHighTextBox.SelectAll();
		}

		private void YLowTextBox_Enter(object sender, EventArgs e)
		{
			yLowTextBox.SelectAll();
		}

		private void XLowTextBox_Enter(object sender, EventArgs e)
		{
			xLowTextBox.SelectAll();
		}

		private void XHighTextBox_Enter(object sender, EventArgs e)
		{
			xHighTextBox.SelectAll();
		}

		#endregion

		/// <summary>
		/// Handles key-down messages sent only to the four extent boxes. Returning true consumes
		/// the message, so the box does not process Enter or Escape itself.
		/// </summary>
		public bool PreFilterMessage(ref Message m)
		{
			// Reading a text box Handle before this page has a window, or after disposal, is
			// avoided by this guard.
			if (IsHandleCreated && !IsDisposed)
			{
				if (m.HWnd != xLowTextBox.Handle && m.HWnd != xHighTextBox.Handle && m.HWnd != yLowTextBox.Handle && m.HWnd != yHighTextBox.Handle)
				{
					return false;
				}

				if (m.Msg != 256 /* WM_KEYDOWN */)
				{
					return false;
				}

				// The low 16 bits of WParam hold the virtual key code, which matches the Keys
				// values.
				Keys keyData = (Keys)((int)m.WParam & 0xFFFF);

				switch (keyData)
				{
					// Enter applies the extent and, when it is valid, moves focus in the cycle x
					// low, x high, y high, y low, and back to x low.
					case Keys.Enter:
						bool skipFocus;
						if (xLowTextBox.Focused)
						{
							UpdateExtentSettings(out skipFocus);
							if (!skipFocus)
							{
								xHighTextBox.Focus();
							}
							return true;
						}
						else if (xHighTextBox.Focused)
						{
							UpdateExtentSettings(out skipFocus);
							if (!skipFocus)
							{
								yHighTextBox.Focus();
							}
							return true;
						}
						else if (yHighTextBox.Focused)
						{
							UpdateExtentSettings(out skipFocus);
							if (!skipFocus)
							{
								yLowTextBox.Focus();
							}
							return true;
						}
						else if (yLowTextBox.Focused)
						{
							UpdateExtentSettings(out skipFocus);
							if (!skipFocus)
							{
								xLowTextBox.Focus();
							}
							return true;
						}
						// When no extent box has focus, the key is passed on unhandled.
						break;
					case Keys.Escape:
						// Escape discards typed values by reloading every control from the layer.
						UpdateControls();
						return true;
					default:
						return false;
				}
			}

			return false;
		}

		#region Class Methods
		/// <summary>
		/// Creates and lays out the controls, applies their localized resources and wires the event
		/// handlers. The tooltips and the error provider are created with the components container,
		/// so its disposal frees them.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ImageLayerDataPropertyPage));
            this.imageOpenFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.otherCrsButton = new System.Windows.Forms.Button();
            this.includeInAutoZoomCheckBox = new System.Windows.Forms.CheckBox();
            this.crsComboBox = new System.Windows.Forms.ComboBox();
            this.crsLabel = new System.Windows.Forms.Label();
            this.browseImageButton = new System.Windows.Forms.Button();
            this.imageFileTextBox = new System.Windows.Forms.TextBox();
            this.fileLabel2 = new System.Windows.Forms.Label();
            this.includeInResetViewExtentCheckBox = new System.Windows.Forms.CheckBox();
            this.imageDefaultButton = new System.Windows.Forms.Button();
            this.yLowTextBox = new System.Windows.Forms.TextBox();
            this.xLowTextBox = new System.Windows.Forms.TextBox();
            this.xHighTextBox = new System.Windows.Forms.TextBox();
            this.yHighTextBox = new System.Windows.Forms.TextBox();
            this.yHighLabel = new System.Windows.Forms.Label();
            this.yLowLabel = new System.Windows.Forms.Label();
            this.xLowLabel = new System.Windows.Forms.Label();
            this.xHighLabel = new System.Windows.Forms.Label();
            this.extentSettingsLabel = new Elteno.Dxp.Forms.Visuals.LabelWithDivider();
            this.extentPicture = new System.Windows.Forms.PictureBox();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.informationMultibox = new Elteno.Dxp.Forms.Application.MultilineTextbox();
            this.xHighTooltip = new System.Windows.Forms.ToolTip(this.components);
            this.xLowTooltip = new System.Windows.Forms.ToolTip(this.components);
            this.yLowTooltip = new System.Windows.Forms.ToolTip(this.components);
            this.yHighTooltip = new System.Windows.Forms.ToolTip(this.components);
            this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.extentPicture)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // imageOpenFileDialog
            // 
            resources.ApplyResources(this.imageOpenFileDialog, "imageOpenFileDialog");
            // 
            // otherCrsButton
            // 
            resources.ApplyResources(this.otherCrsButton, "otherCrsButton");
            this.otherCrsButton.Name = "otherCrsButton";
            this.otherCrsButton.UseVisualStyleBackColor = true;
            this.otherCrsButton.Click += new System.EventHandler(this.OtherCrsButtonClick);
            // 
            // includeInAutoZoomCheckBox
            // 
            resources.ApplyResources(this.includeInAutoZoomCheckBox, "includeInAutoZoomCheckBox");
            this.includeInAutoZoomCheckBox.Name = "includeInAutoZoomCheckBox";
            this.includeInAutoZoomCheckBox.UseVisualStyleBackColor = true;
            this.includeInAutoZoomCheckBox.CheckedChanged += new System.EventHandler(this.IncludeInAutoZoomCheckBoxCheckedChanged);
            // 
            // crsComboBox
            // 
            resources.ApplyResources(this.crsComboBox, "crsComboBox");
            this.crsComboBox.DisplayMember = "DisplayName";
            this.crsComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.crsComboBox.FormattingEnabled = true;
            this.crsComboBox.Name = "crsComboBox";
            this.crsComboBox.ValueMember = "Identifier";
            this.crsComboBox.SelectedIndexChanged += new System.EventHandler(this.CrsComboBoxSelectedIndexChanged);
            // 
            // crsLabel
            // 
            resources.ApplyResources(this.crsLabel, "crsLabel");
            this.crsLabel.Name = "crsLabel";
            // 
            // browseImageButton
            // 
            resources.ApplyResources(this.browseImageButton, "browseImageButton");
            this.browseImageButton.Name = "browseImageButton";
            this.browseImageButton.UseVisualStyleBackColor = true;
            this.browseImageButton.Click += new System.EventHandler(this.ImageBrowseButtonClick);
            // 
            // imageFileTextBox
            // 
            resources.ApplyResources(this.imageFileTextBox, "imageFileTextBox");
            this.imageFileTextBox.Name = "imageFileTextBox";
            this.imageFileTextBox.ReadOnly = true;
            this.imageFileTextBox.TabStop = false;
            // 
            // fileLabel2
            // 
            resources.ApplyResources(this.fileLabel2, "fileLabel2");
            this.fileLabel2.Name = "fileLabel2";
            // 
            // includeInResetViewExtentCheckBox
            // 
            resources.ApplyResources(this.includeInResetViewExtentCheckBox, "includeInResetViewExtentCheckBox");
            this.includeInResetViewExtentCheckBox.Name = "includeInResetViewExtentCheckBox";
            this.includeInResetViewExtentCheckBox.UseVisualStyleBackColor = true;
            this.includeInResetViewExtentCheckBox.CheckedChanged += new System.EventHandler(this.IncludeInResetViewExtentCheckBoxCheckedChanged);
            // 
            // imageDefaultButton
            // 
            resources.ApplyResources(this.imageDefaultButton, "imageDefaultButton");
            this.imageDefaultButton.Name = "imageDefaultButton";
            this.imageDefaultButton.UseVisualStyleBackColor = true;
            this.imageDefaultButton.Click += new System.EventHandler(this.ImageDefaultButtonClick);
            // 
            // yLowTextBox
            // 
            resources.ApplyResources(this.yLowTextBox, "yLowTextBox");
            this.yLowTextBox.Name = "yLowTextBox";
            this.yLowTextBox.Enter += new System.EventHandler(this.YLowTextBox_Enter);
            // 
            // xLowTextBox
            // 
            resources.ApplyResources(this.xLowTextBox, "xLowTextBox");
            this.xLowTextBox.Name = "xLowTextBox";
            this.xLowTextBox.Enter += new System.EventHandler(this.XLowTextBox_Enter);
            // 
            // xHighTextBox
            // 
            resources.ApplyResources(this.xHighTextBox, "xHighTextBox");
            this.xHighTextBox.Name = "xHighTextBox";
            this.xHighTextBox.Enter += new System.EventHandler(this.XHighTextBox_Enter);
            // 
            // yHighTextBox
            // 
            resources.ApplyResources(this.yHighTextBox, "yHighTextBox");
            this.yHighTextBox.Name = "yHighTextBox";
            this.yHighTextBox.Enter += new System.EventHandler(this.YHighTextBox_Enter);
            // 
            // yHighLabel
            // 
            resources.ApplyResources(this.yHighLabel, "yHighLabel");
            this.yHighLabel.Name = "yHighLabel";
            // 
            // yLowLabel
            // 
            resources.ApplyResources(this.yLowLabel, "yLowLabel");
            this.yLowLabel.Name = "yLowLabel";
            // 
            // xLowLabel
            // 
            resources.ApplyResources(this.xLowLabel, "xLowLabel");
            this.xLowLabel.Name = "xLowLabel";
            // 
            // xHighLabel
            // 
            resources.ApplyResources(this.xHighLabel, "xHighLabel");
            this.xHighLabel.Name = "xHighLabel";
            // 
            // extentSettingsLabel
            // 
            resources.ApplyResources(this.extentSettingsLabel, "extentSettingsLabel");
            this.extentSettingsLabel.Name = "extentSettingsLabel";
            // 
            // extentPicture
            // 
            this.extentPicture.Image = global::Elteno.Dxp.Forms.Properties.Resources.MapImageExtentBackground;
            this.extentPicture.InitialImage = global::Elteno.Dxp.Forms.Properties.Resources.MapImageExtentBackground;
            resources.ApplyResources(this.extentPicture, "extentPicture");
            this.extentPicture.Name = "extentPicture";
            this.extentPicture.TabStop = false;
            // 
            // pictureBox2
            // 
            resources.ApplyResources(this.pictureBox2, "pictureBox2");
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.TabStop = false;
            // 
            // informationMultibox
            // 
            this.informationMultibox.AcceptsReturn = true;
            this.informationMultibox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.informationMultibox.Cursor = System.Windows.Forms.Cursors.Arrow;
            resources.ApplyResources(this.informationMultibox, "informationMultibox");
            this.informationMultibox.Name = "informationMultibox";
            this.informationMultibox.ReadOnly = true;
            this.informationMultibox.TabStop = false;
            // 
            // xHighTooltip
            // 
            this.xHighTooltip.ShowAlways = true;
            // 
            // errorProvider
            // 
            this.errorProvider.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
            this.errorProvider.ContainerControl = this;
            // 
            // $this
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.informationMultibox);
            this.Controls.Add(this.pictureBox2);
            this.Controls.Add(this.extentPicture);
            this.Controls.Add(this.extentSettingsLabel);
            this.Controls.Add(this.imageDefaultButton);
            this.Controls.Add(this.xHighLabel);
            this.Controls.Add(this.includeInResetViewExtentCheckBox);
            this.Controls.Add(this.xLowLabel);
            this.Controls.Add(this.otherCrsButton);
            this.Controls.Add(this.yLowLabel);
            this.Controls.Add(this.includeInAutoZoomCheckBox);
            this.Controls.Add(this.yLowTextBox);
            this.Controls.Add(this.crsComboBox);
            this.Controls.Add(this.yHighLabel);
            this.Controls.Add(this.crsLabel);
            this.Controls.Add(this.xLowTextBox);
            this.Controls.Add(this.browseImageButton);
            this.Controls.Add(this.yHighTextBox);
            this.Controls.Add(this.imageFileTextBox);
            this.Controls.Add(this.xHighTextBox);
            this.Controls.Add(this.fileLabel2);
            this.Name = "ImageLayerDataPropertyPage";
            this.Resize += new System.EventHandler(this.ImageLayerDataPropertyPage_Resize);
            ((System.ComponentModel.ISupportInitialize)(this.extentPicture)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion
	}
}
