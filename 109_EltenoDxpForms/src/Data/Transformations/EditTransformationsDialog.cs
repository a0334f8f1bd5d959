/*
 * Lets the user build and edit the ordered chain of data transformations on the model's loading
 * view, optionally after picking the target data table. The public constructor chains to the
 * private one so the controls exist, then fills the table selector and the transformation list.
 * Insert, edit, remove and move all go through DoOperationWithExceptionHandling. It runs the model
 * call under a progress dialog, handles cancellation and import errors, and then rebuilds the list
 * through UpdateUI with a new selection. On OK the chosen table is written back to
 * model.InsertionTable.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Elteno.Dxp.Application;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.AsyncImport;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Transformations;
using Elteno.Dxp.Forms.Application;
using Elteno.Dxp.Forms.Components;
using Elteno.Dxp.Forms.Data.Import;
using Elteno.Dxp.Forms.Framework;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.JetBrainsAnnotations;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Data.Transformations {
	/// <summary>
	/// Dialog for editing a pre-import or external table data source transformation.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed partial class EditTransformationsDialog : SnapshotableForm {
		/// <summary>
		/// The status icon is drawn as a square of this many pixels, vertically centred in the icon
		/// column.
		/// </summary>
		private const int IconSize = 12;
		/// <summary>
		/// Gap between the icon's right edge and the icon column's right edge.
		/// </summary>
		private const int IconLeftRightPadding = 3;

		private readonly EditTransformationsModel model;
		private readonly ProgressService progressService;
		private readonly ConnectivityService connectivityService;
		private readonly PreferenceManager preferenceManager;
		private readonly DataPropertyRegistry dataPropertyRegistry;
		/// <summary>
		/// True when the loading view passed in holds no transformation yet. In that case OK stays
		/// disabled until one is added, and the list starts with nothing selected.
		/// </summary>
		private readonly bool isInserting;
		/// <summary>
		/// The table the loading view was last built from; null until the first switch. It tells a
		/// real table change from a repeat event, and it is the selection restored when the user
		/// refuses a switch.
		/// </summary>
		private TableItem currentSelectedTable;

		/// <summary>
		/// Only non-external tables are offered. The preselected table is the active table,
		/// otherwise the default one, otherwise the first. Setting SelectedItem raises
		/// SelectedIndexChanged, and because currentSelectedTable is still null the handler
		/// switches without asking. It replaces model.LoadingView before the transformations are
		/// populated and shown.
		/// </summary>
		public EditTransformationsDialog(EditTransformationsModel model) : this() {
			this.progressService = model.ServiceProvider.GetService<ProgressService>();
			this.connectivityService = model.ServiceProvider.GetService<ConnectivityService>();
			this.preferenceManager = model.ServiceProvider.GetService<PreferenceManager>();
			this.dataPropertyRegistry = model.ServiceProvider.GetService<DataPropertyRegistry>();
			this.model = model;
			
			if (this.model.ShowTableSelector) {
				Document document = model.ServiceProvider.GetService<Document>();
				TableItem activeItem = null;
				TableItem defaultItem = null;
				foreach (DataTable table in document.Data.Tables) {
					if (table.IsExternal == false) {
						TableItem tableItem = new TableItem(table);
						this.availableDataTablesComboBox.Items.Add(tableItem);
						if (table == document.ActiveDataTableReference) {
							activeItem = tableItem;
						} else if (table == document.Data.Tables.DefaultTableReference) {
							defaultItem = tableItem;
						}
					}
				}

				if (activeItem != null) {
					this.availableDataTablesComboBox.SelectedItem = activeItem;
				} else if (defaultItem != null) {
					this.availableDataTablesComboBox.SelectedItem = defaultItem;
				} else if (this.availableDataTablesComboBox.Items.Count > 0) {
					this.availableDataTablesComboBox.SelectedItem = this.availableDataTablesComboBox.Items[0];
				}
			} else {
				// With no selector, the hidden top panel's height is taken off both the minimum
				// and the current size. For example, a 500-pixel-high dialog with a 40-pixel panel
				// becomes 460 high and cannot be resized back.
				Size newMinimumSize = new Size(this.Size.Width, this.Size.Height - this.topPanel.Height);
				this.MinimumSize = newMinimumSize;
				this.Size = newMinimumSize;
				this.topPanel.Enabled = false;
				this.topPanel.Visible = false;
			}
			
			PopulateAvailableTransformations();

			// With no transformations nothing is selected (-1), so Add is shown. Otherwise the
			// first row is selected, unless some row has notifications, in which case UpdateUI
			// selects the first such row instead.
			this.isInserting = model.LoadingView.IsTransformation == false;
			UpdateUI(true, isInserting ? -1 : 0, true);
		}

		/// <summary>
		/// A confirmation is asked only when a table was already chosen and transformations exist,
		/// because the switch discards them. On "No", the handler is detached while the old item is
		/// restored, so the revert does not re-enter this method and ask again.
		/// </summary>
		private void AvailableDataTablesSelectedIndexChanged(object sender, EventArgs e) {
			TableItem selectedItem = (TableItem)this.availableDataTablesComboBox.SelectedItem;
			if (selectedItem != this.currentSelectedTable) {
				bool shouldDoSwitch = true;
				if (this.currentSelectedTable != null && this.model.LoadingView.IsTransformation) {
					if (MessageBoxUtilities.ShowLocalizedQuestionYesNo(this, Resources.TransformationsWillBeRemovedDueToDataTableChange) == DialogResult.No) {
						shouldDoSwitch = false;
					}
				}

				if (shouldDoSwitch) {
					// When switching from one table to another, it is currently not allowed to refer to other data sources
					// from inside the import of a data table. Therefore, all loading views can be disposed.
					model.LoadingView?.DisposeAllLoadingViews();
					// The new loading view starts from the selected table's producer with no
					// transformations, and UpdateUI(true) leaves the list with no selection.
					model.LoadingView = (LoadingView)ExistingViewLoadingView.CreateFromProducerWithAutomaticStart(selectedItem.Table.Producer);
					this.currentSelectedTable = selectedItem;
					UpdateUI(true);
				} else {
					SuspendLayout();
					this.availableDataTablesComboBox.SelectedIndexChanged -= this.AvailableDataTablesSelectedIndexChanged;
					this.availableDataTablesComboBox.SelectedItem = this.currentSelectedTable;
					this.availableDataTablesComboBox.SelectedIndexChanged += this.AvailableDataTablesSelectedIndexChanged;
					ResumeLayout();
				}
			}
		}
		
		/// <summary>
		/// Per-row data read by the drawing and tooltip code. A null execution info means no
		/// details and every Has method returns false.
		/// </summary>
		private sealed class TransformationTag {
			private readonly DataExecutionInfo executionInfo;

			public TransformationTag(DataExecutionInfo executionInfo) {
				this.executionInfo = executionInfo;
			}

			public string GetDetails() {
				if (this.executionInfo == null)
					return string.Empty;

				// Details list errors first, then warnings, then informations, one per line.
				return string.Join(Environment.NewLine, this.executionInfo.Errors.Concat(this.executionInfo.Warnings).Concat(this.executionInfo.Informations));
			}

			public bool HasError() {
				return this.executionInfo != null && this.executionInfo.Errors.Count > 0;
			}

			public bool HasWarning() {
				return this.executionInfo != null && this.executionInfo.Warnings.Count > 0;
			}
			
			public bool HasInformation() {
				return this.executionInfo != null && this.executionInfo.Informations.Count > 0;
			}
		}
		
		/// <summary>
		/// Combo box entry for a data table; the combo shows its ToString, the table name.
		/// </summary>
		private sealed class TableItem {
			private readonly DataTable table;

			public TableItem(DataTable table) {
				this.table = table;
			}

			public DataTable Table {
				get { return this.table; }
			}
			
			public override string ToString() {
				return table.Name;
			}
		}

		/// <summary>
		/// Combo box entry for a transformation factory. The combo reads DisplayName by name
		/// through DisplayMember, so the property has no direct callers.
		/// </summary>
		private sealed class DataTransformationFactoryComboBoxItem {
			private readonly DataTransformationFactory factory;
			
			public DataTransformationFactoryComboBoxItem(DataTransformationFactory factory) {
				this.factory = factory;
			}

			public DataTransformationFactory Value {
				get { return this.factory; }
			}

			[UsedImplicitly]
			public string DisplayName {
				get { return this.factory.DisplayName; }
			}
		}

		private EditTransformationsDialog() {
			InitializeComponent();
		}

		/// <summary>
		/// Keeps only factories that are user-creatable and visible, sorts them by display name
		/// ignoring case in the current culture, and preselects the factory whose TypeId matches
		/// the previously used one. If there is no match, index 0 is selected; if several match,
		/// the last one wins.
		/// </summary>
		private void PopulateAvailableTransformations() {
			var service = this.model.ServiceProvider.GetService<LicensedDataTransformationRegistry>();

			var available = new List<DataTransformationFactory>();
			foreach (DataTransformationFactory factory in service.DataTransformations) {
				if (!factory.IsUserCreateable || !factory.IsVisible(this.model.ServiceProvider)) {
					continue;
				}
				available.Add(factory);
			}

			available.Sort((a, b) => string.Compare(a.DisplayName, b.DisplayName, StringComparison.CurrentCultureIgnoreCase));

			availableTransformationsComboBox.Items.Clear();
			availableTransformationsComboBox.DisplayMember = "DisplayName";

			var preferences = this.preferenceManager.GetPreference<TransformationsPreference>();
			Elteno.Dxp.Framework.DocumentModel.TypeIdentifier preferredTransformationGuid = preferences.PreviousTransformation;

			int preferredIndex = 0;
			for (var i = 0; i < available.Count; i++) {
				var factory = available[i];
				if (factory.TypeId == preferredTransformationGuid) {
					preferredIndex = i;
				}

				var comboBoxItem = new DataTransformationFactoryComboBoxItem(factory);
				availableTransformationsComboBox.Items.Add(comboBoxItem);
			}

			availableTransformationsComboBox.SelectedIndex = preferredIndex;
		}

		protected override void Dispose(bool disposing) {
			if (disposing && this.components != null)
				this.components.Dispose();

			base.Dispose(disposing);
		}

		/// <summary>
		/// Add is shown only when nothing is selected, and it appends: the insert index equals the
		/// current transformation count.
		/// </summary>
		private void AddButtonClick(object sender, EventArgs e) {
			Robustness.Validate(transformationListView.SelectedItem == null, "Should not have a selected item");
			InsertTransformation(this.model.LoadingView.TransformationCount);
		}

		private void InsertButtonClick(object sender, EventArgs e) {
			Robustness.Validate(transformationListView.SelectedItem != null, "Should have a selected item");
			// The menu opens directly below the button, offset by the button's height.
			this.insertContextMenuStrip.Show(this.insertButton, 0, this.insertButton.Size.Height);
			this.insertContextMenuStrip.Focus();
		}

		/// <summary>
		/// Before inserts at the selected index. For example, with row 2 selected, Before inserts
		/// at 2 and After at 3.
		/// </summary>
		private void InsertBeforeMenuItemClick(object sender, EventArgs e) {
			InsertTransformation(transformationListView.SelectedIndex);
		}

		private void InsertAfterMenuItemClick(object sender, EventArgs e) {
			InsertTransformation(transformationListView.SelectedIndex + 1);
		}

		/// <summary>
		/// The selected index is captured first (-1 when there is none). The after-operation getter
		/// runs only if the action completes, so on cancellation or a reported import error the old
		/// selection is kept. An import error arrives wrapped in TargetInvocationException, and any
		/// other wrapped exception is rethrown. UpdateUI always rebuilds afterwards, so the list
		/// reflects whatever the model now holds.
		/// </summary>
		private void DoOperationWithExceptionHandling(string progressTitle, string progressDescription, Func<int, int> indexAfterOperationGetter, Action<int> actionOnSelectedIndex) {
			int selectedIndex = transformationListView.SelectedItem != null ? transformationListView.SelectedIndex : -1;
			int indexToSelectAfterOperation = selectedIndex;

			try {
				this.progressService.ExecuteWithProgress(progressTitle, progressDescription, () => {
					ProgressService.CurrentProgress.ForceTextLayout();
					actionOnSelectedIndex(selectedIndex);
				});

				indexToSelectAfterOperation = indexAfterOperationGetter(selectedIndex);
			} catch (CanceledException) {
				//Operation canceled - no error
			} catch (TargetInvocationException ex) {
				// ImportException is thrown as the inner exception - unwrap it
				var importException = ExceptionHelper.GetMeaningfulInnerException(ex) as ImportException;
				if (importException != null) {
					ErrorDialog.ShowDialog(this, progressTitle, importException.GetUserMessageOrMessage(), importException);
				} else 
					throw;
			}

			UpdateUI(true, indexToSelectAfterOperation);
		}

		/// <summary>
		/// The transformation is created before the progress dialog so its name can appear in the
		/// description. The type is stored as the preferred transformation only after
		/// InsertAndConfigureTransformation returns, so a failed or cancelled insert does not
		/// change the preselection next time. The inserted row is selected.
		/// </summary>
		private void InsertTransformation(int insertIndex) {
			DataTransformationFactory factory = ((DataTransformationFactoryComboBoxItem)this.availableTransformationsComboBox.SelectedItem).Value;
			var dataTransformation = factory.Create();
			string description = dataTransformation.Name;
			DoOperationWithExceptionHandling(Resources.EditTransformationsDialog_InsertProgressTitle, Localization.Format(Resources.EditTransformationsDialog_InsertProgressDescription, description),
				selectedIndex => insertIndex, selectedIndex => {
					this.model.InsertAndConfigureTransformation(dataTransformation, insertIndex);
					var preferences = this.preferenceManager.GetPreference<TransformationsPreference>();
					preferences.PreviousTransformation = dataTransformation.TypeId;
					preferences.Save();
				});
		}

		private void EditButtonClick(object sender, EventArgs e) {
			DoOperationWithExceptionHandling(Resources.EditTransformationsDialog_EditProgressTitle, Localization.Format(Resources.EditTransformationsDialog_EditProgressDescription, GetSelectedTransformation().DescriptiveName),
				selectedIndex => selectedIndex, model.ConfigureTransformation);
		}

		private void RemoveButtonClick(object sender, EventArgs e) {
			DoOperationWithExceptionHandling(Resources.EditTransformationsDialog_RemoveProgressTitle, Localization.Format(Resources.EditTransformationsDialog_RemoveProgressDescription, GetSelectedTransformation().DescriptiveName),
				selectedIndex => selectedIndex - 1, model.RemoveTransformation);
		}

		private void MoveUpButtonClick(object sender, EventArgs e) {
			DoOperationWithExceptionHandling(Resources.EditTransformationsDialog_MoveUpProgressTitle, Localization.Format(Resources.EditTransformationsDialog_MoveUpProgressDescription, GetSelectedTransformation().DescriptiveName),
				selectedIndex => selectedIndex - 1, selectedIndex => model.MoveTransformation(selectedIndex, -1));
		}

		private void MoveDownButton(object sender, EventArgs e) {
			DoOperationWithExceptionHandling(Resources.EditTransformationsDialog_MoveDownProgressTitle, Localization.Format(Resources.EditTransformationsDialog_MoveDownProgressDescription, GetSelectedTransformation().DescriptiveName),
				selectedIndex => selectedIndex + 1, selectedIndex => model.MoveTransformation(selectedIndex, 1));
		}

		private void PreviewButtonClick(object sender, EventArgs e) {
			// Preview is also enabled with no selection when the list is empty.
			// ImportPreview.HandleException reports the error and returns false for exceptions it
			// cannot handle, which are rethrown.
			int selectedIndex = transformationListView.SelectedIndex;

			try {
				using (var previewDialog = new ImportPreview(model.ServiceProvider, model.LoadingView, selectedIndex, dataPropertyRegistry)) {
					previewDialog.ShowDialog(this);
				}
			} catch (CanceledException) {
				//Operation canceled - no error
			} catch (TargetInvocationException ex) {
				if (ImportPreview.HandleException(ex, this) == false)
					throw;
			}
		}

		/// <summary>
		/// OK's DialogResult would close the form. Setting it to None after the user declines keeps
		/// the dialog open when confirming would remove the whole operation because no
		/// transformation remains.
		/// </summary>
		private void OkButtonClick(object sender, EventArgs e) {
			if (this.model.IsEditingSource == false && this.model.LoadingView.TransformationCount == 0) {
				if (MessageBoxUtilities.ShowLocalizedQuestionOkCancel(this, Resources.EditTransformationsDialog_RemoveEntireOperation) != DialogResult.OK) {
					this.DialogResult = DialogResult.None;
					return;
				}
			}

			if (this.model.ShowTableSelector) {
				this.model.InsertionTable = ((TableItem)this.availableDataTablesComboBox.SelectedItem).Table;
			}
		}

		/// <summary>
		/// The model's loading view is the outermost transformation, and each Input step goes one
		/// transformation back. For example, with three transformations and row 0 selected, the
		/// count goes 3, 2, 1 and the loop stops at the first transformation. Row indexes therefore
		/// count from the innermost transformation. This requires a selection and relies on each
		/// Input being a transformation loading view with one fewer transformation.
		/// </summary>
		private DataTransformation GetSelectedTransformation() {
			Robustness.Validate(transformationListView.SelectedItem != null, "Should have a selected item");
			TransformationLoadingView transformation = (TransformationLoadingView)this.model.LoadingView;

			while (transformation.TransformationCount - 1 > transformationListView.SelectedIndex)
				transformation = (TransformationLoadingView)transformation.Input;

			return transformation.Transformation;
		}

		/// <summary>
		/// While rebuilding, the first row with notifications is found. The icon column is 18
		/// pixels wide only if some row has one, and 0 otherwise, so the name column gets the rest;
		/// for example, a 300-pixel client width gives 282 for names. Clear drops the selection, so
		/// a negative newSelectedIndex leaves none. The button states are always recomputed, and
		/// Add and Insert swap places depending on whether a row is selected.
		/// </summary>
		private void UpdateUI(bool rebuildTransformationList, int newSelectedIndex = -1, bool selectFirstTransformationWithNotifications = false) {
			this.SuspendLayout();
			if (rebuildTransformationList) {
				int selectedIndexWithNotification = -1;

				this.transformationListView.BeginUpdate();
				this.transformationListView.Items.Clear();
				int idx = 0;
				foreach (TransformationLoadingView transform in this.model.LoadingView.GetTransformations()) {
					if (selectedIndexWithNotification == -1 && transform.DataExecutionInfo.HasNotifications())
						selectedIndexWithNotification = idx;
					transformationListView.Items.Add(CreateTransformationListItem(transform));
					++idx;
				}

				if (selectFirstTransformationWithNotifications && selectedIndexWithNotification > -1) {
					newSelectedIndex = selectedIndexWithNotification;
				}
				
				if (newSelectedIndex >= 0) {
					transformationListView.SelectedIndex = newSelectedIndex;
				}

				this.transformationIconColumnHeader.Width = selectedIndexWithNotification > -1 ? 18 : 0;
				this.transformationNameColumnHeader.Width = this.transformationListView.ClientSize.Width - this.transformationIconColumnHeader.Width;

				if (transformationListView.Items.Count > 0) {
					// With no selection the first row is scrolled into view.
					transformationListView.EnsureVisible(transformationListView.SelectedIndex < 0 ? 0 : transformationListView.SelectedIndex);
				}

				transformationListView.EndUpdate();
				transformationListView.Invalidate();
			}

			bool haveSelection = transformationListView.SelectedItem != null;
			// A dialog opened for a new operation cannot be confirmed empty; editing an existing
			// one always can.
			okButton.Enabled = isInserting ? this.model.LoadingView.TransformationCount != 0 : true;
			removeButton.Enabled = haveSelection;
			// Edit needs a selected transformation that reports settings editable through the UI
			// for this connectivity service.
			editButton.Enabled = haveSelection && GetSelectedTransformation().HasUiEditableSettings(this.connectivityService);
			previewButton.Enabled = haveSelection || this.model.LoadingView.TransformationCount == 0;
			moveDownButton.Enabled = haveSelection && transformationListView.SelectedIndex < transformationListView.Items.Count - 1;
			moveUpButton.Enabled = haveSelection && transformationListView.SelectedIndex > 0;
			if (haveSelection) {
				addButton.Visible = false;
				addButton.Enabled = false;
				insertButton.Visible = true;
				insertButton.Enabled = true;
			} else {
				insertButton.Visible = false;
				insertButton.Enabled = false;
				addButton.Visible = true;
				addButton.Enabled = true;
			}
			this.ResumeLayout();
		}

		/// <summary>
		/// A selection change only refreshes the button states; the list is not rebuilt.
		/// </summary>
		private void TransformationIndexChanged(object sender, EventArgs e) {
			UpdateUI(false);
		}

		/// <summary>
		/// Double-clicking edits only when the Edit button would be allowed to.
		/// </summary>
		private void TransformationListViewDoubleClicked(object sender, EventArgs e) {
			if (this.editButton.Enabled)
				this.EditButtonClick(sender, e);
		}

		/// <summary>
		/// Delete removes the selected row only when Remove is enabled.
		/// </summary>
		private void TransformationListViewKeyDown(object sender, KeyEventArgs e) {
			if (e.KeyCode == Keys.Delete && this.removeButton.Enabled)
				this.RemoveButtonClick(sender, e);
		}

		/// <summary>
		/// Both columns get the row's selection-aware background and text. The icon column's text
		/// is empty and is painted over before its icon is drawn at the right edge; an error
		/// outranks a warning, which outranks an information. For example, bounds with Top 20,
		/// Height 18 and Right 300 place the icon at y = 20 + 9 - 6 = 23 and x = 300 - 3 - 12 =
		/// 285.
		/// </summary>
		private void TransformationListViewDrawSubItem(object sender, DrawListViewSubItemEventArgs e) {
			Color backColor = e.Item.Selected ? SystemColors.Highlight : this.transformationListView.BackColor;
			Color foreColor = e.Item.Selected ? SystemColors.HighlightText : this.transformationListView.ForeColor;

			// The list items have to be drawn in this peculiar way for the background to get the right color.
			e.Item.BackColor = backColor;
			e.DrawBackground(); // If we don't do this manually, the ListView won't draw the subitem drawn background it using the color of the Item.BackColor. (Then it will be drawn using the BackColor of the ListView.)
			TextRenderer.DrawText(e.Graphics, e.SubItem.Text, e.SubItem.Font, e.Bounds, foreColor, TextFormatFlags.VerticalCenter | TextFormatFlags.WordEllipsis);

			if (e.ColumnIndex == 0)
				return;

			using (var backgroundBrush = new SolidBrush(backColor)) {
				e.Graphics.FillRectangle(backgroundBrush, e.Bounds);
			}

			//Draw icons
			var tag = (TransformationTag)e.Item.Tag;
			if (tag.HasError() || tag.HasWarning() || tag.HasInformation()) {
				using (Bitmap icon = tag.HasError() ? SharedComponents.Properties.Resources.Error_12x12 : (tag.HasWarning() ? SharedComponents.Properties.Resources.Warning_12x12 : SharedComponents.Properties.Resources.Information_12x12)) {
					int top = e.Bounds.Top + e.Bounds.Height / 2 - IconSize / 2;
					var iconLocation = new Point(e.Bounds.Right - IconLeftRightPadding - IconSize, top);
					var rectangle = new Rectangle(iconLocation, new Size(IconSize, IconSize));
					e.Graphics.DrawImage(icon, rectangle);
				}
			}
		}

		/// <summary>
		/// Over the name column the tooltip is the full descriptive name. Over the icon column
		/// (subitem 1) it is replaced by the notification details when there are any.
		/// </summary>
		private void OnProvideTransformationToolTip(object sender, ProvideToolTipEventArgs e) {
			var transformationsInfo = this.transformationListView.HitTest(e.MousePosition);
			if (transformationsInfo.Item != null) {
				e.Tooltip = transformationsInfo.Item.ToolTipText;
				if (transformationsInfo.Item.SubItems.IndexOf(transformationsInfo.SubItem) == 1) {
					var tag = (TransformationTag)transformationsInfo.Item.Tag;
					if (tag.HasError() || tag.HasWarning() || tag.HasInformation())
						e.Tooltip = TruncateToolTip(tag.GetDetails());
				}
			}
		}

		/// <summary>
		/// Keeps the name column filling the width left by the icon column whenever the list lays
		/// out.
		/// </summary>
		private void TransformationListViewLayout(object sender, LayoutEventArgs e) {
			transformationNameColumnHeader.Width = transformationListView.ClientSize.Width - transformationIconColumnHeader.Width;
		}

		/// <summary>
		/// Text longer than 1000 characters becomes its first 1000 characters plus "...", 1003
		/// characters in total; exactly 1000 is left unchanged.
		/// </summary>
		private static string TruncateToolTip(string toolTip) {
			if (toolTip.Length > 1000) {
				toolTip = toolTip.Substring(0, 1000) + "...";
			}
			return toolTip;
		}

		/// <summary>
		/// Each CRLF, CR or LF in the name becomes one space, so "A\r\nB" is shown as "A B", while
		/// the tooltip keeps the original line breaks. The empty second subitem is the cell the
		/// icon is drawn into.
		/// </summary>
		private static ListViewItem CreateTransformationListItem(TransformationLoadingView transformation) {
			TransformationTag tag = new TransformationTag(transformation.DataExecutionInfo);
			// Remove linebreaks from name, as the ListView/DataGridView does poor text wrapping.
			string name = System.Text.RegularExpressions.Regex.Replace(transformation.Transformation.DescriptiveName, @"\r\n?|\n", " ");

			return new ListViewItem(new[] {name, String.Empty}) {
				Tag = tag,
				ToolTipText = TruncateToolTip(transformation.Transformation.DescriptiveName)
			};
		}

		private void HelpButtonClick(object sender, EventArgs e) {
			// Shows help using the provider's namespace and the navigator and keyword set on this
			// dialog.
			Help.ShowHelp(this, this.helpProvider.HelpNamespace, this.helpProvider.GetHelpNavigator(this), this.helpProvider.GetHelpKeyword(this));
		}
	}
}
