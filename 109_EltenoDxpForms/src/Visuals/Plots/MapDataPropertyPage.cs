/*
 * Builds and runs the data settings page for a map chart. The constructor binds each tray control
 * to the chart and stacks three group boxes at one spot: interactive shapes, map with markers, or
 * background image. It then subscribes UpdateControls to the chart's appearance trigger, so every
 * chart change refreshes the page. OnUpdateControls shows only the group box that matches the
 * chart's background type, fills its combo boxes from the chart's table, and moves the marking
 * panel just below it. The event handlers return early while IsUpdating is true. Otherwise they
 * write the user's choice back to the chart, usually inside a single chart transaction.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Access.AddData;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Forms.Data;
using Elteno.Dxp.Forms.Data.Relations;
using Elteno.Dxp.Forms.Visuals.Plots;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal;
using pr=Elteno.Dxp.Forms.Properties.Resources;

namespace Elteno.Dxp.Forms.Visuals.Plots {
	/// <summary>
	/// The data page for the Map Chart.
	/// </summary>
	/// <seealso cref="MapChart"/>
	[System.ComponentModel.DesignTimeVisible(false)]
	[DoNotUseOutsideAssembly]
	class MapDataPropertyPage : PropertyPage {

		/// <summary>
		/// The chart this page edits. It is set once by the public constructor and cleared in
		/// Dispose, and every refresh and handler reads it.
		/// </summary>
		MapChart plot;

		///<summary>
		///</summary>
		private MapDataPropertyPage() {
			InitializeComponent();
		}

		///<summary>
		///</summary>
		public MapDataPropertyPage(MapChart plot, string topicId) : base(topicId) {
			// The chart is checked before anything stores or binds it, because every later step
			// reads it.
			Elteno.Dxp.Internal.Utilities.Robustness.ValidateArgumentNotNull(nameof(plot), plot);

			this.plot = plot;

			// The designer controls must exist before the Init calls below can bind them to the
			// chart.
			InitializeComponent();

			// Initialize the controls
			dataLimitingControl.Init(plot);

			// The table-matching control gets the chart directly instead of through an Init call.
			multipleTablesPropertyControl1.Visualization = this.plot;

			dataTableTrayControlColor.Init(plot);
			// Turning off AutoSize after Init keeps each tray at the size set by the designer
			// resources.
			dataTableTrayControlColor.AutoSize = false;

			dataTableTrayControlMap.Init(plot);
			dataTableTrayControlMap.AutoSize = false;

			dataTableTrayControlBackgroundImage.Init(plot);
			dataTableTrayControlBackgroundImage.AutoSize = false;

			dataTableTrayControl1.Init(plot);
			dataTableTrayControl1.AutoSize = false;

			dataTableTrayControl2.Init(plot);
			dataTableTrayControl2.AutoSize = false;

			// The width leaves the same margin on both sides, minus 3 pixels. For example, a
			// 400-pixel page with Left = 8 gives 400 - 16 - 3 = 381.
			groupBoxMap.Width = this.Width - 2*groupBoxMap.Left - 3;
			groupBoxMap.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

			// The three group boxes share one location and width. OnUpdateControls shows one per
			// known background type, so they never overlap on screen.
			groupBoxImage.Location = groupBoxMap.Location;
			groupBoxShapes.Location = groupBoxMap.Location;

			groupBoxImage.Width = groupBoxMap.Width;
			groupBoxShapes.Width = groupBoxMap.Width;

			groupBoxImage.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			groupBoxShapes.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

			// The marking panel matches the group box width. Its vertical position is set on each
			// refresh.
			markingAndMatchingPanel.Width = groupBoxMap.Width;
			markingAndMatchingPanel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

			// Any appearance change on the chart re-runs UpdateControls, so the page follows edits
			// made elsewhere.
			EventManager.AddEventHandler(UpdateControls, plot.AppearanceTrigger);

			// Fills the controls once from the chart's current state.
			UpdateControls();
		}

		/// <summary>
		/// Disposes the designer container when it exists and drops the chart reference, so later
		/// reads of the chart would fail.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing) {
				if (components != null) {
					components.Dispose();
					components = null;
				}

				plot = null;
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// The combo box indexes 0, 1 and 2 mirror the cast in
		/// mapTypeComboBox_SelectedIndexChanged. If the chart has any other background type, no
		/// branch runs and the visibility stays as it was.
		/// </summary>
		protected override void OnUpdateControls() {
			base.OnUpdateControls();

			switch (plot.BackgroundType) {
				case BackgroundType.InteractiveMap:
					mapTypeComboBox.SelectedIndex = 0;
					groupBoxShapes.Visible = true;
					groupBoxMap.Visible = false;
					groupBoxImage.Visible = false;
					// The panel is placed 3 pixels under the visible box. A box whose Bottom is
					// 200 puts the panel at Y = 203.
					markingAndMatchingPanel.Location = new Point(groupBoxShapes.Left, groupBoxShapes.Bottom + 3);

					UpdateMapWithInteractiveShapesControls();
					break;
				case BackgroundType.Map:
					mapTypeComboBox.SelectedIndex = 1;
					groupBoxShapes.Visible = false;
					groupBoxMap.Visible = true;
					groupBoxImage.Visible = false;
					markingAndMatchingPanel.Location = new Point(groupBoxMap.Left, groupBoxMap.Bottom + 3);

					UpdateMapWithMarkersOrPiesControls();
					break;
				case BackgroundType.Image:
					mapTypeComboBox.SelectedIndex = 2;
					groupBoxShapes.Visible = false;
					groupBoxMap.Visible = false;
					groupBoxImage.Visible = true;
					markingAndMatchingPanel.Location = new Point(groupBoxImage.Left, groupBoxImage.Bottom + 3);

					UpdateBackgroundImageControls();
					break;
			}

			// Marking and table matching are refreshed for every background type.
			UpdateMarkingComboBox();

			multipleTablesPropertyControl1.UpdateControls();
		}

		/// <summary>
		/// Only a relations target scrolls the page. The is test already rejects null, so any other
		/// target does nothing.
		/// </summary>
		protected override void NavigateToCore(PropertyContext context) {
			if (context.Target != null && context.Target is VisualizationRelations) {
				ScrollControlIntoView(multipleTablesPropertyControl1);
			}
		}

		#region Methods To Update controls

		/// <summary>
		/// Offers every numeric column of the chart's main table as an X and a Y choice. Each
		/// choice is a QualifiedName. It then selects the column from the first expression of each
		/// background axis. A freshly built QualifiedName is assigned as SelectedItem, and the
		/// ComboBox finds the matching item through Equals. Without a table, both lists stay empty.
		/// </summary>
		void UpdateBackgroundImageControls() {
			xComboBox.SuspendLayout();
			yComboBox.SuspendLayout();

			// The old items are cleared on each refresh, so a changed table never leaves stale
			// columns behind.
			xComboBox.Items.Clear();
			yComboBox.Items.Clear();

			xComboBox.DisplayMember = "Name";
			yComboBox.DisplayMember = "Name";

			DataTable dataTable = plot.Data.DataTableReference;
			ImageBackground imageBackground = plot.ImageBackground;

			// Fill XYcomboboxes with axis names
			if (dataTable != null) {
				string tableName = dataTable.Name;
				foreach (DataColumn column in dataTable.Columns.FindAll(c => c.DataType.IsNumeric)) {
					string columnName = column.Name;
					xComboBox.Items.Add(new QualifiedName(columnName, tableName));
					yComboBox.Items.Add(new QualifiedName(columnName, tableName));
				}

				// The selection is skipped when the axis is null or its expression is empty, so
				// the box keeps no selection.
				if (imageBackground.XAxis != null && !imageBackground.XAxis.PlotExpression.IsEmpty)
					xComboBox.SelectedItem = new QualifiedName(
						imageBackground.XAxis.PlotExpression.AxisExpressions[0].FirstColumnNameQualified.Name, tableName);

				if (imageBackground.YAxis != null && !imageBackground.YAxis.PlotExpression.IsEmpty)
					yComboBox.SelectedItem = new QualifiedName(
						imageBackground.YAxis.PlotExpression.AxisExpressions[0].FirstColumnNameQualified.Name, tableName);
			}

			// A box with no numeric columns is disabled rather than left empty but clickable.
			xComboBox.Enabled = xComboBox.Items.Count > 0;
			yComboBox.Enabled = yComboBox.Items.Count > 0;

			xComboBox.ResumeLayout();
			yComboBox.ResumeLayout();

			// The file box shows the image layer's name. The position settings button works only
			// when an image layer exists.
			ImageLayer imageLayer = imageBackground.ImageLayer;

			if (imageLayer != null) {
				imageFileTextBox.Text = imageLayer.Name;
				buttonPositionSettings.Enabled = true;
			}
			else {
				imageFileTextBox.Text = string.Empty;
				buttonPositionSettings.Enabled = false;
			}

			autoZoomCheckBoxImage.Checked = plot.AutoZoom;
		}

		/// <summary>
		/// Managing relations needs at least two tables, so the button is enabled only when the
		/// data manager holds more than one.
		/// </summary>
		void UpdateMapWithInteractiveShapesControls() {
			autoZoomCheckBoxShapes.Checked = plot.AutoZoom;

			DataManager dataManager = plot.Context.GetService<DataManager>();
			manageRelationButtonInteractive.Enabled = dataManager != null && dataManager.Tables.Count > 1;
		}

		/// <summary>
		/// Fills the marker controls. The longitude/latitude option is enabled whenever the map has
		/// any layer. The identifier option is enabled only when a relation links the chart's table
		/// to the feature layer's table. The column boxes hold numeric columns and are usable only
		/// in longitude/latitude mode.
		/// </summary>
		void UpdateMapWithMarkersOrPiesControls() {
			autoZoomCheckBoxMap.Checked = plot.AutoZoom;

			DataManager dataManager = plot.Context.GetService<DataManager>();
			manageRelationButtonMarkers.Enabled = dataManager != null && dataManager.Tables.Count > 1;

			longComboBox.SuspendLayout();
			latComboBox.SuspendLayout();

			MapBackground backGround = plot.MapBackground;

			DataTable plotTable = plot.Data.DataTableReference;

			if (backGround.Layers.Count > 0) {
				lolaRadioButton.Enabled = true;
				identifierRadioButton.Enabled = false;

				FeatureLayer featureLayer = plot.FindFeatureLayer();

				DataTable featureTable = featureLayer == null ? null : featureLayer.FeatureTableReference;

				// Every link in the chain is checked before FindRelation, so a missing manager,
				// table or feature layer leaves the identifier option disabled.
				if (dataManager != null && plotTable != null && featureTable != null && dataManager.Relations.FindRelation(plotTable, featureTable) != null) {
					identifierRadioButton.Enabled = true;
				}

				longComboBox.Items.Clear();
				latComboBox.Items.Clear();

				longComboBox.DisplayMember = "Name";
				latComboBox.DisplayMember = "Name";

				if (plotTable != null) {
					string tableName = plotTable.Name;

					foreach (DataColumn column in plotTable.Columns) {
						string columnName = column.Name;

						if (column.DataType.IsNumeric) {
							longComboBox.Items.Add(new QualifiedName(columnName, tableName));
							latComboBox.Items.Add(new QualifiedName(columnName, tableName));
						}
					}

					// The X axis is shown as longitude and the Y axis as latitude, both using the
					// first column of the axis expression.
					if (backGround.XAxis != null && !backGround.XAxis.PlotExpression.IsEmpty)
						longComboBox.SelectedItem =
							new QualifiedName(backGround.XAxis.PlotExpression.AxisExpressions[0].FirstColumnNameQualified.Name, tableName);

					if (backGround.YAxis != null && !backGround.YAxis.PlotExpression.IsEmpty)
						latComboBox.SelectedItem =
							new QualifiedName(backGround.YAxis.PlotExpression.AxisExpressions[0].FirstColumnNameQualified.Name, tableName);
				}

				lolaRadioButton.Checked = (backGround.PositioningMethod == PositioningMethod.LongitudeLatitude);
				// Identifier is checked whenever longitude/latitude is not, even if the identifier
				// option is disabled.
				identifierRadioButton.Checked = !lolaRadioButton.Checked;

				// In identifier mode the coordinate columns are unused, so their boxes are
				// disabled even when columns exist.
				if (backGround.PositioningMethod == PositioningMethod.LongitudeLatitude) {
					longComboBox.Enabled = longComboBox.Items.Count > 0;
					latComboBox.Enabled = latComboBox.Items.Count > 0;
				}
				else {
					longComboBox.Enabled = false;
					latComboBox.Enabled = false;
				}
			}
			else {
				// With no layers there is nothing to place markers on, so every positioning
				// control is disabled.
				lolaRadioButton.Enabled = false;
				identifierRadioButton.Enabled = false;
				longComboBox.Enabled = false;
				latComboBox.Enabled = false;
			}

			// The labels follow their combo boxes so that disabled pairs look disabled.
			latLabel.Enabled = latComboBox.Enabled;
			longLabel.Enabled = longComboBox.Enabled;
		}

		/// <summary>
		/// Replaces all layers with the picked image and a marker layer in one transaction, shown
		/// with progress. Errors from inside the progress run arrive wrapped in
		/// TargetInvocationException. A cancel is swallowed and leaves the chart unchanged.
		/// </summary>
		void ApplyImageFile(string fileName) {
			try {

				ProgressService progressService = plot.Context.GetService<ProgressService>();

				progressService.ExecuteWithProgress(
					pr.ProgressTitle_LoadBackground,
					pr.ProgressDescription_LoadingBackgroundImage,
					delegate {
						plot.Transactions.ExecuteTransaction(
							delegate() {
										plot.ClearLayers();
										plot.AddFromFile(fileName);
										plot.AddMarkerLayer();
									});
					});
			}
			catch (TargetInvocationException tiex) {
				// The wrapped inner exception decides which localized message, with the file name,
				// is shown.
				Exception exception = tiex.InnerException;

				if (exception is System.IO.FileNotFoundException) {
					MessageBox.Show(Elteno.Dxp.Internal.Utilities.Localization.Format(pr.MapChartFileNotFound, fileName), pr.MapDialogTitle,
													 MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1, 0);
				}
				else if (exception is System.ArgumentException) {
					MessageBox.Show(Elteno.Dxp.Internal.Utilities.Localization.Format(pr.MapChartFileIsNotAnImageFile, fileName), pr.MapDialogTitle,
													 MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1, 0);
				}
				else if (exception is System.UnauthorizedAccessException) {
					MessageBox.Show(Elteno.Dxp.Internal.Utilities.Localization.Format(pr.MapChartUnauthorizedAccess, fileName), pr.MapDialogTitle,
												 MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1, 0);
				}
				else {
					// Any other failure shows the exception's own message under the map dialog
					// title.
					MessageBox.Show(exception.Message, pr.MapDialogTitle, MessageBoxButtons.OK,
												 MessageBoxIcon.None, MessageBoxDefaultButton.Button1, 0);

				}
			}
			catch (CanceledException) { }
		}

		/// <summary>
		/// Rebuilds the marking list. A transparent None entry with a null tag comes first,
		/// followed by one entry per data marking, tagged with that marking. The selection is found
		/// by tag. When the chart has no marking, index 0 is selected. Picking None therefore
		/// writes null back through the selected tag.
		/// </summary>
		void UpdateMarkingComboBox() {
			markingComboBox.BeginUpdate();
			markingComboBox.Items.Clear();
			markingComboBox.Items.Add(new ColorAndTextItem(Color.Transparent, pr.NoneString, null));

			foreach (DataMarkingSelection markingSelection in plot.Context.GetService<DataManager>().Markings) {
				markingComboBox.Items.Add(new ColorAndTextItem(markingSelection.Color, markingSelection.Name, markingSelection));
			}

			if (plot.Data.MarkingReference != null) {
				markingComboBox.SelectedIndex = markingComboBox.GetIndexByTag(plot.Data.MarkingReference);
			}
			else {
				markingComboBox.SelectedIndex = 0;
			}

			markingComboBox.EndUpdate();
		}
		#endregion

		#region Event Handlers

		/// <summary>
		/// The selected index is cast straight to BackgroundType, so the combo box items must stay
		/// in the enum's order. Nothing is written when the type is unchanged.
		/// </summary>
		void mapTypeComboBox_SelectedIndexChanged(object sender, EventArgs e) {
			if (IsUpdating)
				return;

			BackgroundType newMapType = (BackgroundType) mapTypeComboBox.SelectedIndex;

			if (plot.BackgroundType != newMapType) {
				plot.Transactions.ExecuteTransaction(delegate() {
					// The type change and the positioning change below happen in one transaction.
					plot.BackgroundType = newMapType;

					//When moving to the marker type, try to switch to using column markers instead
					if (newMapType == BackgroundType.Map) {
						DataManager dataManager = plot.Context.GetService<DataManager>();

						DataTable plotTable = plot.Data.DataTableReference;
						FeatureLayer featureLayer = plot.FindFeatureLayer();
						SymbolLayer symbolLayer = plot.FindSymbolLayer();
						DataTable featureTable = featureLayer == null ? null : featureLayer.FeatureTableReference;

						if (dataManager != null && plotTable != null && featureTable != null && dataManager.Relations.FindRelation(plotTable, featureTable) != null) {

							symbolLayer.PositioningMethod = PositioningMethod.Identifier;
						}
					}
				});
			}
		}

		/// <summary>
		/// Starts the add-data flow and handles its result when it finishes. The background type is
		/// read now, before the asynchronous work, so the result is applied to the type selected at
		/// click time.
		/// </summary>
		void addTableBrowseButton_Click(object sender, EventArgs e) {
			BackgroundType newBackgroundType = (BackgroundType) mapTypeComboBox.SelectedIndex;


			AddDataEngine addDataEngine = MainForm.Current.AddDataEngine;

			// The variable is declared before the delegate is assigned so that the delegate can
			// refer to itself and unsubscribe.
			EventHandler<Elteno.Dxp.Internal.Utilities.EventArgs<AddDataEngine.AddDataResult>> onDone = null;
			onDone = delegate(object o, Elteno.Dxp.Internal.Utilities.EventArgs<AddDataEngine.AddDataResult> addDataResult) {
				// Unsubscribing first means each click reacts to exactly one Done event.
				addDataEngine.Done -= onDone;

				// The page refreshes even when adding failed.
				UpdateControls();

				if (!addDataResult.Value.Success) {
					return;
				}
				// Only the first added table becomes the feature layer. For an image background,
				// the transaction below changes nothing.
				DataTable newTable = addDataResult.Value.AddedTables.First();

				plot.Transactions.ExecuteTransaction(delegate() {
									if (newBackgroundType == BackgroundType.InteractiveMap) {
										plot.ClearLayers();
										plot.AddFeatureLayer(newTable);
									}
									else if(newBackgroundType == BackgroundType.Map) {
										plot.ClearLayers();
										plot.AddFeatureLayer(newTable);
										plot.AddMarkerLayer();
									}
				});
			};
			// The handler is attached before BeginAddData so the completion cannot be missed.
			addDataEngine.Done += onDone;

			addDataEngine.BeginAddData(new AddDataInfo(DataDestination.AddData));
		}

		/// <summary>
		/// All three auto-zoom check boxes share this handler, and sender tells which one changed.
		/// </summary>
		void autoZoomCheckBox_CheckedChanged(object sender, EventArgs e) {
			if (IsUpdating)
				return;

			CheckBox checkBox = sender as CheckBox;

			if (checkBox != null) {
				plot.AutoZoom = checkBox.Checked;
			}
		}

		/// <summary>
		/// Only this radio button is wired. Checking the identifier option unchecks this one, which
		/// also raises this event, so both choices arrive here.
		/// </summary>
		void lolaRadioButton_CheckedChanged(object sender, EventArgs e) {
			if (IsUpdating)
				return;

			SymbolLayer symbolLayer = plot.FindSymbolLayer();

			if (symbolLayer != null) {
				symbolLayer.PositioningMethod = lolaRadioButton.Checked ? PositioningMethod.LongitudeLatitude : PositioningMethod.Identifier;
			}
		}

		/// <summary>
		/// The tag of the selected entry is either null for None or the chosen marking.
		/// </summary>
		void MarkingComboBoxSelectedIndexChanged(object sender, EventArgs e) {
			if (IsUpdating)
				return;

			plot.Data.MarkingReference = markingComboBox.GetSelectedItemTag<DataMarkingSelection>();
		}

		/// <summary>
		/// Puts the picked column on the marker layer's X axis. If the current first expression is
		/// a simple method over one column, the same method name is kept and only the column
		/// changes. Otherwise a plain continuous column expression is used. The positioning method
		/// is then set again from the radio buttons, in the same transaction.
		/// </summary>
		void longComboBox_SelectedIndexChanged(object sender, EventArgs e) {
			if (IsUpdating)
				return;

			SymbolLayer symbolLayer = plot.FindSymbolLayer();

			if (symbolLayer != null) {
				plot.Transactions.ExecuteTransaction(delegate() {
					var selectedColumn = (QualifiedName)longComboBox.SelectedItem;

					string methodName;
					if (symbolLayer.XAxis.PlotExpression.IsEmpty || !symbolLayer.XAxis.PlotExpression.AxisExpressions[0].TryGetSimpleMethod(out methodName))
						symbolLayer.XAxis.PlotExpression = PlotExpressionParsed.ColumnContinuous(selectedColumn);
					else
						symbolLayer.XAxis.PlotExpression = PlotExpressionParsed.SingleColumnMethodContinuous(
							methodName, selectedColumn);

					symbolLayer.PositioningMethod = lolaRadioButton.Checked ? PositioningMethod.LongitudeLatitude : PositioningMethod.Identifier;
				});
			}
		}

		/// <summary>
		/// Works like the longitude handler, on the Y axis and driven by the latitude box.
		/// </summary>
		void latComboBox_SelectedIndexChanged(object sender, EventArgs e) {
			if (IsUpdating)
				return;

			SymbolLayer symbolLayer = plot.FindSymbolLayer();

			if (symbolLayer != null) {
				plot.Transactions.ExecuteTransaction(delegate() {
					var selectedColumn = (QualifiedName)latComboBox.SelectedItem;

					string methodName;
					if (symbolLayer.YAxis.PlotExpression.IsEmpty || !symbolLayer.YAxis.PlotExpression.AxisExpressions[0].TryGetSimpleMethod(out methodName))
						symbolLayer.YAxis.PlotExpression = PlotExpressionParsed.ColumnContinuous(selectedColumn);
					else
						symbolLayer.YAxis.PlotExpression = PlotExpressionParsed.SingleColumnMethodContinuous(
							 methodName,	selectedColumn);

					symbolLayer.PositioningMethod = lolaRadioButton.Checked ? PositioningMethod.LongitudeLatitude : PositioningMethod.Identifier;
				});
			}
		}

		/// <summary>
		/// Nothing happens unless the user confirms a file in the dialog.
		/// </summary>
		void imageBrowseButton_Click(object sender, EventArgs e) {
			if (IsUpdating)
				return;

			if (imageOpenFileDialog.ShowDialog(this) == DialogResult.OK)
				ApplyImageFile(imageOpenFileDialog.FileName);
		}

		/// <summary>
		/// Sets the X column for the image background, using the same method-keeping rule as the
		/// longitude handler. It then resets the image's default position ranges, because they
		/// depend on the column data. The page is refreshed after the transaction.
		/// </summary>
		void xComboBox_SelectedIndexChanged(object sender, EventArgs e) {
			if (IsUpdating)
				return;

			SymbolLayer symbolLayer = plot.FindSymbolLayer();

			if (symbolLayer != null) {
				plot.Transactions.ExecuteTransaction(delegate() {
					var selectedColumn = (QualifiedName)xComboBox.SelectedItem;

					string methodName;
					if (symbolLayer.XAxis.PlotExpression.IsEmpty || !symbolLayer.XAxis.PlotExpression.AxisExpressions[0].TryGetSimpleMethod(out methodName))
						symbolLayer.XAxis.PlotExpression = PlotExpressionParsed.ColumnContinuous(selectedColumn);
					else
						symbolLayer.XAxis.PlotExpression = PlotExpressionParsed.SingleColumnMethodContinuous(
							methodName, selectedColumn);

					plot.ImageBackground.SetDefaultPositionRanges();
				});

				UpdateControls();
			}
		}

		/// <summary>
		/// Works like the X handler, on the Y axis and driven by the Y box.
		/// </summary>
		void yComboBox_SelectedIndexChanged(object sender, EventArgs e) {
			if (IsUpdating)
				return;

			SymbolLayer symbolLayer = plot.FindSymbolLayer();

			if (symbolLayer != null) {
				plot.Transactions.ExecuteTransaction(delegate() {
					var selectedColumn = (QualifiedName)yComboBox.SelectedItem;

					string methodName;
					if (symbolLayer.YAxis.PlotExpression.IsEmpty || !symbolLayer.YAxis.PlotExpression.AxisExpressions[0].TryGetSimpleMethod(out methodName))
						symbolLayer.YAxis.PlotExpression = PlotExpressionParsed.ColumnContinuous(selectedColumn);
					else
						symbolLayer.YAxis.PlotExpression = PlotExpressionParsed.SingleColumnMethodContinuous(
							methodName, selectedColumn);

					plot.ImageBackground.SetDefaultPositionRanges();
				});

				UpdateControls();
			}
		}

		/// <summary>
		/// Opens the position dialog with the picture layer's current extents, the default ranges
		/// and the lock flag. On OK, both extents and the lock flag are written in one transaction.
		/// </summary>
		void buttonPositionSettings_Click(object sender, EventArgs e) {
			PictureLayer imageLayer = plot.FindPictureLayer();

			if (imageLayer != null) {
				PositionSettingsDialog psd = new PositionSettingsDialog(imageLayer.XExtent, imageLayer.YExtent, plot.ImageBackground.GetDefaultPositionRanges(), plot.ImageBackground.ImageLayer.LockPositionSettings);

				if (psd.ShowDialog(this) == DialogResult.OK) {
					plot.Transactions.ExecuteTransaction(delegate() {
						imageLayer.XExtent = psd.XRange;
						imageLayer.YExtent = psd.YRange;

						plot.ImageBackground.ImageLayer.LockPositionSettings = psd.LockPositionSettings;
					});
				}
			}
		}

		/// <summary>
		/// Both relation buttons use this handler. It needs a data manager and a feature layer with
		/// a table, and it creates the dialog's relation pairs only on OK. The using block disposes
		/// the dialog either way.
		/// </summary>
		private void manageRelationButtonMarkers_Click(object sender, EventArgs e) {
			DataManager dataManager = plot.Context.GetService<DataManager>();

			FeatureLayer layer = plot.FindFeatureLayer();
			var table = layer == null ? null : layer.FeatureTableReference;

			if (dataManager != null && table != null) {
				using (AddRelationsDialog dialog = new AddRelationsDialog(dataManager, table)) {
					if (dialog.ShowDialog(this) == DialogResult.OK) {
						RelationsPairUtilities.CreateRelations(dataManager, dialog.RelationPairs);
					}
				}
			}
		}
		#endregion

		#region Windows Form Designer generated code
		/// <summary>
		/// Creates the controls, applies the localized resources and wires the events. Both
		/// add-table buttons share one handler, as do both relation buttons and all three auto-zoom
		/// boxes. The identifier radio button has no handler of its own.
		/// </summary>
		void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MapDataPropertyPage));
			this.longComboBox = new System.Windows.Forms.ComboBox();
			this.latComboBox = new System.Windows.Forms.ComboBox();
			this.longLabel = new System.Windows.Forms.Label();
			this.latLabel = new System.Windows.Forms.Label();
			this.lolaRadioButton = new System.Windows.Forms.RadioButton();
			this.identifierRadioButton = new System.Windows.Forms.RadioButton();
			this.groupBoxMap = new System.Windows.Forms.GroupBox();
			this.dataTableTrayControl2 = new Elteno.Dxp.Forms.Visuals.MapDataTableTrayControl();
			this.manageRelationButtonMarkers = new System.Windows.Forms.Button();
			this.addTableButton1 = new System.Windows.Forms.Button();
			this.mapDataTableLabel1 = new System.Windows.Forms.Label();
			this.dataTableTrayControlMap = new Elteno.Dxp.Forms.Visuals.DataTableTrayControl();
			this.drawMarkersUsingLabel = new System.Windows.Forms.Label();
			this.dataTableMapLabel = new System.Windows.Forms.Label();
			this.autoZoomCheckBoxMap = new System.Windows.Forms.CheckBox();
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.groupBoxImage = new System.Windows.Forms.GroupBox();
			this.dataTableTrayControlBackgroundImage = new Elteno.Dxp.Forms.Visuals.DataTableTrayControl();
			this.dataTableLabel = new System.Windows.Forms.Label();
			this.buttonPositionSettings = new System.Windows.Forms.Button();
			this.autoZoomCheckBoxImage = new System.Windows.Forms.CheckBox();
			this.tableLayoutPanel3 = new System.Windows.Forms.TableLayoutPanel();
			this.xCoordColumnLabel = new System.Windows.Forms.Label();
			this.yCoordColumnLabel = new System.Windows.Forms.Label();
			this.xComboBox = new System.Windows.Forms.ComboBox();
			this.yComboBox = new System.Windows.Forms.ComboBox();
			this.browseButton2 = new System.Windows.Forms.Button();
			this.imageFileTextBox = new System.Windows.Forms.TextBox();
			this.fileLabel2 = new System.Windows.Forms.Label();
			this.imageOpenFileDialog = new System.Windows.Forms.OpenFileDialog();
			this.mapTypeComboBox = new System.Windows.Forms.ComboBox();
			this.mapTypeLabel = new System.Windows.Forms.Label();
			this.groupBoxShapes = new System.Windows.Forms.GroupBox();
			this.dataTableTrayControl1 = new Elteno.Dxp.Forms.Visuals.MapDataTableTrayControl();
			this.manageRelationButtonInteractive = new System.Windows.Forms.Button();
			this.dataTableTrayControlColor = new Elteno.Dxp.Forms.Visuals.DataTableTrayControl();
			this.label2 = new System.Windows.Forms.Label();
			this.autoZoomCheckBoxShapes = new System.Windows.Forms.CheckBox();
			this.addTableButton2 = new System.Windows.Forms.Button();
			this.mapDataTableLabel2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.markingAndMatchingPanel = new System.Windows.Forms.Panel();
			this.markingComboBox = new Elteno.Dxp.Forms.Visuals.ColorAndTextComboBox();
			this.markingLabel = new System.Windows.Forms.Label();
			this.dataLimitingLabel = new Elteno.Dxp.Forms.Visuals.LabelWithDivider();
			this.dataLimitingControl = new Elteno.Dxp.Forms.Visuals.Plots.DataLimitingControl();
			this.matchingLabel = new Elteno.Dxp.Forms.Visuals.LabelWithDivider();
			this.multipleTablesPropertyControl1 = new Elteno.Dxp.Forms.Visuals.Plots.MultipleTablesPropertyControl();
			this.groupBoxMap.SuspendLayout();
			this.tableLayoutPanel1.SuspendLayout();
			this.groupBoxImage.SuspendLayout();
			this.tableLayoutPanel3.SuspendLayout();
			this.groupBoxShapes.SuspendLayout();
			this.markingAndMatchingPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// longComboBox
			// 
			resources.ApplyResources(this.longComboBox, "longComboBox");
			this.longComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.longComboBox.FormattingEnabled = true;
			this.longComboBox.Name = "longComboBox";
			this.longComboBox.SelectedIndexChanged += new System.EventHandler(this.longComboBox_SelectedIndexChanged);
			// 
			// latComboBox
			// 
			resources.ApplyResources(this.latComboBox, "latComboBox");
			this.latComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.latComboBox.FormattingEnabled = true;
			this.latComboBox.Name = "latComboBox";
			this.latComboBox.SelectedIndexChanged += new System.EventHandler(this.latComboBox_SelectedIndexChanged);
			// 
			// longLabel
			// 
			resources.ApplyResources(this.longLabel, "longLabel");
			this.longLabel.Name = "longLabel";
			// 
			// latLabel
			// 
			resources.ApplyResources(this.latLabel, "latLabel");
			this.latLabel.Name = "latLabel";
			// 
			// lolaRadioButton
			// 
			resources.ApplyResources(this.lolaRadioButton, "lolaRadioButton");
			this.lolaRadioButton.Name = "lolaRadioButton";
			this.lolaRadioButton.TabStop = true;
			this.lolaRadioButton.UseVisualStyleBackColor = true;
			this.lolaRadioButton.CheckedChanged += new System.EventHandler(this.lolaRadioButton_CheckedChanged);
			// 
			// identifierRadioButton
			// 
			resources.ApplyResources(this.identifierRadioButton, "identifierRadioButton");
			this.identifierRadioButton.Name = "identifierRadioButton";
			this.identifierRadioButton.TabStop = true;
			this.identifierRadioButton.UseVisualStyleBackColor = true;
			// 
			// groupBoxMap
			// 
			this.groupBoxMap.Controls.Add(this.dataTableTrayControl2);
			this.groupBoxMap.Controls.Add(this.manageRelationButtonMarkers);
			this.groupBoxMap.Controls.Add(this.addTableButton1);
			this.groupBoxMap.Controls.Add(this.mapDataTableLabel1);
			this.groupBoxMap.Controls.Add(this.dataTableTrayControlMap);
			this.groupBoxMap.Controls.Add(this.drawMarkersUsingLabel);
			this.groupBoxMap.Controls.Add(this.dataTableMapLabel);
			this.groupBoxMap.Controls.Add(this.autoZoomCheckBoxMap);
			this.groupBoxMap.Controls.Add(this.tableLayoutPanel1);
			this.groupBoxMap.Controls.Add(this.identifierRadioButton);
			this.groupBoxMap.Controls.Add(this.lolaRadioButton);
			resources.ApplyResources(this.groupBoxMap, "groupBoxMap");
			this.groupBoxMap.Name = "groupBoxMap";
			this.groupBoxMap.TabStop = false;
			// 
			// dataTableTrayControl2
			// 
			this.dataTableTrayControl2.AllowDrop = true;
			resources.ApplyResources(this.dataTableTrayControl2, "dataTableTrayControl2");
			this.dataTableTrayControl2.BackColor = System.Drawing.Color.White;
			this.dataTableTrayControl2.BorderColor = System.Drawing.SystemColors.ActiveBorder;
			this.dataTableTrayControl2.Centered = false;
			this.dataTableTrayControl2.Name = "dataTableTrayControl2";
			this.dataTableTrayControl2.ShowBorder = true;
			this.dataTableTrayControl2.Vertical = false;
			// 
			// manageRelationButtonMarkers
			// 
			resources.ApplyResources(this.manageRelationButtonMarkers, "manageRelationButtonMarkers");
			this.manageRelationButtonMarkers.Name = "manageRelationButtonMarkers";
			this.manageRelationButtonMarkers.UseVisualStyleBackColor = true;
			this.manageRelationButtonMarkers.Click += new System.EventHandler(this.manageRelationButtonMarkers_Click);
			// 
			// addTableButton1
			// 
			resources.ApplyResources(this.addTableButton1, "addTableButton1");
			this.addTableButton1.Name = "addTableButton1";
			this.addTableButton1.UseVisualStyleBackColor = true;
			this.addTableButton1.Click += new System.EventHandler(this.addTableBrowseButton_Click);
			// 
			// mapDataTableLabel1
			// 
			resources.ApplyResources(this.mapDataTableLabel1, "mapDataTableLabel1");
			this.mapDataTableLabel1.Name = "mapDataTableLabel1";
			// 
			// dataTableTrayControlMap
			// 
			this.dataTableTrayControlMap.AllowDrop = true;
			resources.ApplyResources(this.dataTableTrayControlMap, "dataTableTrayControlMap");
			this.dataTableTrayControlMap.BackColor = System.Drawing.Color.White;
			this.dataTableTrayControlMap.BorderColor = System.Drawing.SystemColors.ActiveBorder;
			this.dataTableTrayControlMap.Centered = false;
			this.dataTableTrayControlMap.Name = "dataTableTrayControlMap";
			this.dataTableTrayControlMap.ShowBorder = true;
			this.dataTableTrayControlMap.Vertical = false;
			// 
			// drawMarkersUsingLabel
			// 
			resources.ApplyResources(this.drawMarkersUsingLabel, "drawMarkersUsingLabel");
			this.drawMarkersUsingLabel.Name = "drawMarkersUsingLabel";
			// 
			// dataTableMapLabel
			// 
			resources.ApplyResources(this.dataTableMapLabel, "dataTableMapLabel");
			this.dataTableMapLabel.Name = "dataTableMapLabel";
			// 
			// autoZoomCheckBoxMap
			// 
			resources.ApplyResources(this.autoZoomCheckBoxMap, "autoZoomCheckBoxMap");
			this.autoZoomCheckBoxMap.Name = "autoZoomCheckBoxMap";
			this.autoZoomCheckBoxMap.UseVisualStyleBackColor = true;
			this.autoZoomCheckBoxMap.CheckedChanged += new System.EventHandler(this.autoZoomCheckBox_CheckedChanged);
			// 
			// tableLayoutPanel1
			// 
			resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
			this.tableLayoutPanel1.Controls.Add(this.longLabel, 0, 0);
			this.tableLayoutPanel1.Controls.Add(this.latLabel, 1, 0);
			this.tableLayoutPanel1.Controls.Add(this.latComboBox, 1, 1);
			this.tableLayoutPanel1.Controls.Add(this.longComboBox, 0, 1);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			// 
			// groupBoxImage
			// 
			this.groupBoxImage.Controls.Add(this.dataTableTrayControlBackgroundImage);
			this.groupBoxImage.Controls.Add(this.dataTableLabel);
			this.groupBoxImage.Controls.Add(this.buttonPositionSettings);
			this.groupBoxImage.Controls.Add(this.autoZoomCheckBoxImage);
			this.groupBoxImage.Controls.Add(this.tableLayoutPanel3);
			this.groupBoxImage.Controls.Add(this.browseButton2);
			this.groupBoxImage.Controls.Add(this.imageFileTextBox);
			this.groupBoxImage.Controls.Add(this.fileLabel2);
			resources.ApplyResources(this.groupBoxImage, "groupBoxImage");
			this.groupBoxImage.Name = "groupBoxImage";
			this.groupBoxImage.TabStop = false;
			// 
			// dataTableTrayControlBackgroundImage
			// 
			this.dataTableTrayControlBackgroundImage.AllowDrop = true;
			resources.ApplyResources(this.dataTableTrayControlBackgroundImage, "dataTableTrayControlBackgroundImage");
			this.dataTableTrayControlBackgroundImage.BackColor = System.Drawing.Color.White;
			this.dataTableTrayControlBackgroundImage.BorderColor = System.Drawing.SystemColors.ActiveBorder;
			this.dataTableTrayControlBackgroundImage.Centered = false;
			this.dataTableTrayControlBackgroundImage.Name = "dataTableTrayControlBackgroundImage";
			this.dataTableTrayControlBackgroundImage.ShowBorder = true;
			this.dataTableTrayControlBackgroundImage.Vertical = false;
			// 
			// dataTableLabel
			// 
			resources.ApplyResources(this.dataTableLabel, "dataTableLabel");
			this.dataTableLabel.Name = "dataTableLabel";
			// 
			// buttonPositionSettings
			// 
			resources.ApplyResources(this.buttonPositionSettings, "buttonPositionSettings");
			this.buttonPositionSettings.Name = "buttonPositionSettings";
			this.buttonPositionSettings.UseVisualStyleBackColor = true;
			this.buttonPositionSettings.Click += new System.EventHandler(this.buttonPositionSettings_Click);
			// 
			// autoZoomCheckBoxImage
			// 
			resources.ApplyResources(this.autoZoomCheckBoxImage, "autoZoomCheckBoxImage");
			this.autoZoomCheckBoxImage.Name = "autoZoomCheckBoxImage";
			this.autoZoomCheckBoxImage.UseVisualStyleBackColor = true;
			this.autoZoomCheckBoxImage.CheckedChanged += new System.EventHandler(this.autoZoomCheckBox_CheckedChanged);
			// 
			// tableLayoutPanel3
			// 
			resources.ApplyResources(this.tableLayoutPanel3, "tableLayoutPanel3");
			this.tableLayoutPanel3.Controls.Add(this.xCoordColumnLabel, 0, 0);
			this.tableLayoutPanel3.Controls.Add(this.yCoordColumnLabel, 1, 0);
			this.tableLayoutPanel3.Controls.Add(this.xComboBox, 0, 1);
			this.tableLayoutPanel3.Controls.Add(this.yComboBox, 1, 1);
			this.tableLayoutPanel3.Name = "tableLayoutPanel3";
			// 
			// xCoordColumnLabel
			// 
			resources.ApplyResources(this.xCoordColumnLabel, "xCoordColumnLabel");
			this.xCoordColumnLabel.Name = "xCoordColumnLabel";
			// 
			// yCoordColumnLabel
			// 
			resources.ApplyResources(this.yCoordColumnLabel, "yCoordColumnLabel");
			this.yCoordColumnLabel.Name = "yCoordColumnLabel";
			// 
			// xComboBox
			// 
			resources.ApplyResources(this.xComboBox, "xComboBox");
			this.xComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.xComboBox.FormattingEnabled = true;
			this.xComboBox.Name = "xComboBox";
			this.xComboBox.SelectedIndexChanged += new System.EventHandler(this.xComboBox_SelectedIndexChanged);
			// 
			// yComboBox
			// 
			resources.ApplyResources(this.yComboBox, "yComboBox");
			this.yComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.yComboBox.FormattingEnabled = true;
			this.yComboBox.Name = "yComboBox";
			this.yComboBox.SelectedIndexChanged += new System.EventHandler(this.yComboBox_SelectedIndexChanged);
			// 
			// browseButton2
			// 
			resources.ApplyResources(this.browseButton2, "browseButton2");
			this.browseButton2.Name = "browseButton2";
			this.browseButton2.UseVisualStyleBackColor = true;
			this.browseButton2.Click += new System.EventHandler(this.imageBrowseButton_Click);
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
			// imageOpenFileDialog
			// 
			resources.ApplyResources(this.imageOpenFileDialog, "imageOpenFileDialog");
			// 
			// mapTypeComboBox
			// 
			this.mapTypeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.mapTypeComboBox.FormattingEnabled = true;
			this.mapTypeComboBox.Items.AddRange(new object[] {
            resources.GetString("mapTypeComboBox.Items"),
            resources.GetString("mapTypeComboBox.Items1"),
            resources.GetString("mapTypeComboBox.Items2")});
			resources.ApplyResources(this.mapTypeComboBox, "mapTypeComboBox");
			this.mapTypeComboBox.Name = "mapTypeComboBox";
			this.mapTypeComboBox.SelectedIndexChanged += new System.EventHandler(this.mapTypeComboBox_SelectedIndexChanged);
			// 
			// mapTypeLabel
			// 
			resources.ApplyResources(this.mapTypeLabel, "mapTypeLabel");
			this.mapTypeLabel.Name = "mapTypeLabel";
			// 
			// groupBoxShapes
			// 
			this.groupBoxShapes.Controls.Add(this.dataTableTrayControl1);
			this.groupBoxShapes.Controls.Add(this.manageRelationButtonInteractive);
			this.groupBoxShapes.Controls.Add(this.dataTableTrayControlColor);
			this.groupBoxShapes.Controls.Add(this.label2);
			this.groupBoxShapes.Controls.Add(this.autoZoomCheckBoxShapes);
			this.groupBoxShapes.Controls.Add(this.addTableButton2);
			this.groupBoxShapes.Controls.Add(this.mapDataTableLabel2);
			resources.ApplyResources(this.groupBoxShapes, "groupBoxShapes");
			this.groupBoxShapes.Name = "groupBoxShapes";
			this.groupBoxShapes.TabStop = false;
			// 
			// dataTableTrayControl1
			// 
			this.dataTableTrayControl1.AllowDrop = true;
			resources.ApplyResources(this.dataTableTrayControl1, "dataTableTrayControl1");
			this.dataTableTrayControl1.BackColor = System.Drawing.Color.White;
			this.dataTableTrayControl1.BorderColor = System.Drawing.SystemColors.ActiveBorder;
			this.dataTableTrayControl1.Centered = false;
			this.dataTableTrayControl1.Name = "dataTableTrayControl1";
			this.dataTableTrayControl1.ShowBorder = true;
			this.dataTableTrayControl1.Vertical = false;
			// 
			// manageRelationButtonInteractive
			// 
			resources.ApplyResources(this.manageRelationButtonInteractive, "manageRelationButtonInteractive");
			this.manageRelationButtonInteractive.Name = "manageRelationButtonInteractive";
			this.manageRelationButtonInteractive.UseVisualStyleBackColor = true;
			this.manageRelationButtonInteractive.Click += new System.EventHandler(this.manageRelationButtonMarkers_Click);
			// 
			// dataTableTrayControlColor
			// 
			this.dataTableTrayControlColor.AllowDrop = true;
			resources.ApplyResources(this.dataTableTrayControlColor, "dataTableTrayControlColor");
			this.dataTableTrayControlColor.BackColor = System.Drawing.Color.White;
			this.dataTableTrayControlColor.BorderColor = System.Drawing.SystemColors.ActiveBorder;
			this.dataTableTrayControlColor.Centered = false;
			this.dataTableTrayControlColor.Name = "dataTableTrayControlColor";
			this.dataTableTrayControlColor.ShowBorder = true;
			this.dataTableTrayControlColor.Vertical = false;
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// autoZoomCheckBoxShapes
			// 
			resources.ApplyResources(this.autoZoomCheckBoxShapes, "autoZoomCheckBoxShapes");
			this.autoZoomCheckBoxShapes.Name = "autoZoomCheckBoxShapes";
			this.autoZoomCheckBoxShapes.UseVisualStyleBackColor = true;
			this.autoZoomCheckBoxShapes.CheckedChanged += new System.EventHandler(this.autoZoomCheckBox_CheckedChanged);
			// 
			// addTableButton2
			// 
			resources.ApplyResources(this.addTableButton2, "addTableButton2");
			this.addTableButton2.Name = "addTableButton2";
			this.addTableButton2.UseVisualStyleBackColor = true;
			this.addTableButton2.Click += new System.EventHandler(this.addTableBrowseButton_Click);
			// 
			// mapDataTableLabel2
			// 
			resources.ApplyResources(this.mapDataTableLabel2, "mapDataTableLabel2");
			this.mapDataTableLabel2.Name = "mapDataTableLabel2";
			// 
			// label3
			// 
			resources.ApplyResources(this.label3, "label3");
			this.label3.Name = "label3";
			// 
			// label4
			// 
			resources.ApplyResources(this.label4, "label4");
			this.label4.Name = "label4";
			// 
			// markingAndMatchingPanel
			// 
			this.markingAndMatchingPanel.Controls.Add(this.markingComboBox);
			this.markingAndMatchingPanel.Controls.Add(this.markingLabel);
			this.markingAndMatchingPanel.Controls.Add(this.dataLimitingLabel);
			this.markingAndMatchingPanel.Controls.Add(this.dataLimitingControl);
			this.markingAndMatchingPanel.Controls.Add(this.matchingLabel);
			this.markingAndMatchingPanel.Controls.Add(this.multipleTablesPropertyControl1);
			resources.ApplyResources(this.markingAndMatchingPanel, "markingAndMatchingPanel");
			this.markingAndMatchingPanel.Name = "markingAndMatchingPanel";
			// 
			// markingComboBox
			// 
			resources.ApplyResources(this.markingComboBox, "markingComboBox");
			this.markingComboBox.DisplayMember = "Name";
			this.markingComboBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.markingComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.markingComboBox.FormattingEnabled = true;
			this.markingComboBox.Name = "markingComboBox";
			this.markingComboBox.SelectedIndexChanged += new System.EventHandler(this.MarkingComboBoxSelectedIndexChanged);
			// 
			// markingLabel
			// 
			resources.ApplyResources(this.markingLabel, "markingLabel");
			this.markingLabel.Name = "markingLabel";
			// 
			// dataLimitingLabel
			// 
			resources.ApplyResources(this.dataLimitingLabel, "dataLimitingLabel");
			this.dataLimitingLabel.Name = "dataLimitingLabel";
			// 
			// dataLimitingControl
			// 
			resources.ApplyResources(this.dataLimitingControl, "dataLimitingControl");
			this.dataLimitingControl.Name = "dataLimitingControl";
			// 
			// matchingLabel
			// 
			resources.ApplyResources(this.matchingLabel, "matchingLabel");
			this.matchingLabel.Name = "matchingLabel";
			// 
			// multipleTablesPropertyControl1
			// 
			resources.ApplyResources(this.multipleTablesPropertyControl1, "multipleTablesPropertyControl1");
			this.multipleTablesPropertyControl1.Name = "multipleTablesPropertyControl1";
			// 
			// MapDataPropertyPage
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.markingAndMatchingPanel);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.groupBoxShapes);
			this.Controls.Add(this.mapTypeLabel);
			this.Controls.Add(this.mapTypeComboBox);
			this.Controls.Add(this.groupBoxImage);
			this.Controls.Add(this.groupBoxMap);
			this.Name = "MapDataPropertyPage";
			this.groupBoxMap.ResumeLayout(false);
			this.groupBoxMap.PerformLayout();
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			this.groupBoxImage.ResumeLayout(false);
			this.groupBoxImage.PerformLayout();
			this.tableLayoutPanel3.ResumeLayout(false);
			this.tableLayoutPanel3.PerformLayout();
			this.groupBoxShapes.ResumeLayout(false);
			this.groupBoxShapes.PerformLayout();
			this.markingAndMatchingPanel.ResumeLayout(false);
			this.markingAndMatchingPanel.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		#region Designer variables

		/// <summary>
		/// Disposed in Dispose when it is not null.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ComboBox longComboBox;
		private System.Windows.Forms.ComboBox latComboBox;
		private System.Windows.Forms.Label longLabel;
		private System.Windows.Forms.Label latLabel;
		System.Windows.Forms.RadioButton lolaRadioButton;
		private System.Windows.Forms.RadioButton identifierRadioButton;
		private System.Windows.Forms.GroupBox groupBoxMap;
		private System.Windows.Forms.GroupBox groupBoxImage;
		private System.Windows.Forms.TextBox imageFileTextBox;
		private System.Windows.Forms.Label fileLabel2;
		private System.Windows.Forms.Button browseButton2;
		private System.Windows.Forms.OpenFileDialog imageOpenFileDialog;
		private System.Windows.Forms.ComboBox yComboBox;
		private System.Windows.Forms.ComboBox xComboBox;
		private System.Windows.Forms.Label yCoordColumnLabel;
		private System.Windows.Forms.Label xCoordColumnLabel;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel3;
		private System.Windows.Forms.Label mapTypeLabel;
		/// <summary>
		/// The selected index is treated as a BackgroundType value when the user changes it, and is
		/// set from that value on refresh.
		/// </summary>
		private System.Windows.Forms.ComboBox mapTypeComboBox;
		private System.Windows.Forms.CheckBox autoZoomCheckBoxMap;
		private System.Windows.Forms.CheckBox autoZoomCheckBoxImage;
		private System.Windows.Forms.Button buttonPositionSettings;
		/// <summary>
		/// This tray and the two below are bound to the chart in the constructor, with AutoSize
		/// turned off there.
		/// </summary>
		DataTableTrayControl dataTableTrayControlBackgroundImage;
		private System.Windows.Forms.Label dataTableLabel;
		DataTableTrayControl dataTableTrayControlMap;
		private System.Windows.Forms.Label dataTableMapLabel;
		private System.Windows.Forms.GroupBox groupBoxShapes;
		DataTableTrayControl dataTableTrayControlColor;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.CheckBox autoZoomCheckBoxShapes;
		private System.Windows.Forms.Label mapDataTableLabel2;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label3;
		/// <summary>
		/// The trays for shapes and markers use the map-specific tray type. They are bound the same
		/// way as the others.
		/// </summary>
		MapDataTableTrayControl dataTableTrayControl1;
		private System.Windows.Forms.Button addTableButton2;
		MapDataTableTrayControl dataTableTrayControl2;
		private System.Windows.Forms.Button addTableButton1;
		private System.Windows.Forms.Label mapDataTableLabel1;
		private System.Windows.Forms.Button manageRelationButtonMarkers;
		private System.Windows.Forms.Label drawMarkersUsingLabel;
		private System.Windows.Forms.Button manageRelationButtonInteractive;
		private System.Windows.Forms.Panel markingAndMatchingPanel;
		private LabelWithDivider matchingLabel;
		private MultipleTablesPropertyControl multipleTablesPropertyControl1;
		private LabelWithDivider dataLimitingLabel;
		private DataLimitingControl dataLimitingControl;
		/// <summary>
		/// Each item carries a marking, or null for None, as its tag. The tag is what is read and
		/// matched.
		/// </summary>
		private ColorAndTextComboBox markingComboBox;
		private System.Windows.Forms.Label markingLabel;
		#endregion
	}
}
