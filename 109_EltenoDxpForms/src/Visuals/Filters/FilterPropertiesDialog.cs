/*
 * Shows a modal dialog that edits the filters of a filtering scheme, one data table at a time. The
 * constructor picks a table and binds the filter grid to that table's filter collection. Each
 * change of the grid selection refills the filter-type list and shows or hides the range,
 * hierarchy and list box settings panels. Most control handlers write their value straight into
 * the selected filters. Typed range limits are only checked while a text box validates, and are
 * applied when OK is clicked. SelectColumns must run before Load for its columns to be marked.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Application;
using Elteno.Dxp.Data;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Forms.Data;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Web.Forms.Data;
using Panel = System.Windows.Forms.Panel;

namespace Elteno.Dxp.Forms.Visuals.Filters
{
	internal class FilterPropertiesDialog : Form
	{
		/// <summary>
		/// Scheme holding one filter collection per table; it is indexed by table reference here
		/// and in tableSelector_SelectedIndexChanged.
		/// </summary>
		private Elteno.Dxp.Application.Filters.FilteringScheme filterSet;
		private readonly string filterPanelViewId;
		/// <summary>
		/// Holds at most one streaming subscription, for the range filter shown in the settings
		/// panel. It is disposed before each replacement and on closing.
		/// </summary>
		private VisibilityAwareStreamingSubscriptionHandle subscriptionHandle;

		/// <summary>
		/// Column names from SelectColumns, marked in the grid on Load; it stays null if
		/// SelectColumns was never called or was given no columns.
		/// </summary>
		private Set<string> names;

		/// <summary>
		/// Only builds the controls; the public constructor chains here so every control exists
		/// before it is configured.
		/// </summary>
		private FilterPropertiesDialog()
		{
			InitializeComponent();
		}

		public FilterPropertiesDialog(Elteno.Dxp.Application.Filters.FilteringScheme filterSet, string filterPanelViewId = null)
			: this()
		{
			this.filterSet = filterSet;
			this.filterPanelViewId = filterPanelViewId;
			tableSelector.Initialize(filterSet.DataManager.Tables);

			// With one table or none there is nothing to choose, so the selector is hidden.
			tableSelector.Visible = tableSelector.TableCount > 1;

			listBoxFilterSettingsPanel.Visible = false;

			// Starting state only; dataViewFilterSelector_SelectionChanged recomputes this for
			// each single selection.
			editHierarchyButton.Enabled = filterSet.Context.GetService<Elteno.Dxp.Framework.License.LicenseManager>()
				.IsEnabled(Elteno.Dxp.Framework.Licenses.LicensedFeatures.AdvancedDataProperties);

			// The document's active table is preferred, and the data manager's default table is
			// the fallback.
			var document = filterSet.Context.GetAncestor<Document>();
			if (document != null && document.ActiveDataTableReference != null)
			{
				tableSelector.SelectedItem = document.ActiveDataTableReference;
			}
			else
			{
				tableSelector.SelectedItem = filterSet.DataManager.Tables.DefaultTableReference;
			}

			// With no table selected, the grid keeps the null FilterCollection set by
			// InitializeComponent.
			if (tableSelector.SelectedItem != null)
			{
				dataViewFilterSelector.FilterCollection = this.filterSet[tableSelector.SelectedItem];
			}

			maxTextBox.Validating += new CancelEventHandler(textBox_Validating);
			minTextBox.Validating += new CancelEventHandler(textBox_Validating);

			// These two controls skip validation, so choosing automatic range or cancelling never
			// runs ValidateRange on the text boxes and is never blocked by bad text.
			autoRadioButton.CausesValidation = false;
			cancelButton.CausesValidation = false;
			
		}

		/// <summary>
		/// Works in two modes, chosen by okButton.Focused. In apply mode it writes the typed bounds
		/// into the first selected filter. In check mode it only sets error icons on the text boxes
		/// and leaves the filter as it is. The first selected filter is assumed to be a
		/// RangeFilter.
		/// </summary>
		private void ValidateRange()
		{
			RangeFilter filter = GetSelectedFilters()[0].As<RangeFilter>();

			// Clears earlier icons so that only problems with the current text are shown.
			errorProvider.Clear();

			var dataType = filter.DataColumnReference.Properties.DataType;

			try
			{
				// okButton_Click focuses the OK button before calling here, which is what selects
				// the apply path.
				if (okButton.Focused)
				{
					// The data range is reset and the formatted bounds are re-set before the typed
					// text is assigned. If that assignment throws a FormatException or an
					// ArgumentOutOfRangeException, the catch blocks put the filter's current
					// bounds back into the boxes.
					filter.ResetDataRange();
					FormattedRange formattedRange = filter.FormattedDataRange;
					filter.SetFormattedRange(formattedRange.Low, formattedRange.High, false);
					filter.FormattedDataRange = new FormattedRange(minTextBox.Text, maxTextBox.Text);
				}
				else
				{
					// A scratch filter on the same column, reset so that its FormattedRange gives
					// the bounds to compare against. The selected filter is not touched in check
					// mode.
					var fakeFilter = new RangeFilter(filter.DataColumnReference);
					fakeFilter.FormattedDataRange = new FormattedRange(minTextBox.Text, maxTextBox.Text);
					fakeFilter.ResetDataRange();

					// Each numeric type repeats the same three checks. Example for an Integer
					// column with bounds 0..100: min "-5" gets the below-range warning. Min "60"
					// with max "50" gets the min-larger warning on both boxes.
					if (dataType == DataType.Integer)
					{
						int minValue;
						int maxValue;

						// The typed text is parsed with the thread's current culture, while the
						// bounds use the UI culture's number format. If either box fails TryParse,
						// this branch sets no error.
						if (int.TryParse(minTextBox.Text, out minValue) && int.TryParse(maxTextBox.Text, out maxValue))
						{
							IFormatProvider provider = Localization.CurrentUICulture.NumberFormat;
							var low = int.Parse(fakeFilter.FormattedRange.Low, provider);
							var high = int.Parse(fakeFilter.FormattedRange.High, provider);

							if (minValue < low)
							{
								errorProvider.SetError(minTextBox, Properties.Resources.WarningBelowRange);
							}
							if (maxValue > high)
							{
								errorProvider.SetError(maxTextBox, Properties.Resources.WarningAboveRange);
							}
							// Runs last, so on minTextBox its message replaces an earlier
							// below-range message, because SetError keeps only the latest string
							// per control.
							if (minValue > maxValue)
							{
								errorProvider.SetError(minTextBox, Properties.Resources.WarningMinLarger);
								errorProvider.SetError(maxTextBox, Properties.Resources.WarningMinLarger);
							}
						}
					}
					else if (dataType == DataType.Real)
					{
						Double minValue;
						Double maxValue;

						if (double.TryParse(minTextBox.Text, out minValue) && double.TryParse(maxTextBox.Text, out maxValue))
						{
							IFormatProvider provider = Localization.CurrentUICulture.NumberFormat;
							// The bounds are parsed with the UI culture's number format.
							var low = Double.Parse(fakeFilter.FormattedRange.Low, provider);
							var high = Double.Parse(fakeFilter.FormattedRange.High, provider);

							if (minValue < low)
							{
								errorProvider.SetError(minTextBox, Properties.Resources.WarningBelowRange);
							}
							if (maxValue > high)
							{
								errorProvider.SetError(maxTextBox, Properties.Resources.WarningAboveRange);
							}
							if (minValue > maxValue)
							{
								errorProvider.SetError(minTextBox, Properties.Resources.WarningMinLarger);
								errorProvider.SetError(maxTextBox, Properties.Resources.WarningMinLarger);
							}
						}
					}
					else if (dataType == DataType.LongInteger)
					{
						long minValue;
						long maxValue;

						if (long.TryParse(minTextBox.Text, out minValue) && long.TryParse(maxTextBox.Text, out maxValue))
						{
							IFormatProvider provider = Localization.CurrentUICulture.NumberFormat;
							var low = long.Parse(fakeFilter.FormattedRange.Low, provider);
							var high = long.Parse(fakeFilter.FormattedRange.High, provider);

							if (minValue < low)
							{
								errorProvider.SetError(minTextBox, Properties.Resources.WarningBelowRange);
							}
							if (maxValue > high)
							{
								errorProvider.SetError(maxTextBox, Properties.Resources.WarningAboveRange);
							}
							if (minValue > maxValue)
							{
								errorProvider.SetError(minTextBox, Properties.Resources.WarningMinLarger);
								errorProvider.SetError(maxTextBox, Properties.Resources.WarningMinLarger);
							}
						}
					}
					else
					{
						
						{
							float minValue;
							float maxValue;

							// SingleReal is tested inside the condition. Any data type not matched
							// above or here gets no range checks.
							if (dataType == DataType.SingleReal && float.TryParse(minTextBox.Text, out minValue) && float.TryParse(maxTextBox.Text, out maxValue))
							{
								{
									IFormatProvider provider = Localization.CurrentUICulture.NumberFormat;
									var low = Single.Parse(fakeFilter.FormattedRange.Low, provider);
									var high = Single.Parse(fakeFilter.FormattedRange.High, provider);

									if (minValue < low)
									{
										errorProvider.SetError(minTextBox, Properties.Resources.WarningBelowRange);
									}
									if (maxValue > high)
									{
										errorProvider.SetError(maxTextBox, Properties.Resources.WarningAboveRange);
									}
									if (minValue > maxValue)
									{
										errorProvider.SetError(minTextBox, Properties.Resources.WarningMinLarger);
										errorProvider.SetError(maxTextBox, Properties.Resources.WarningMinLarger);
									}
								}
							}
						}							
					}						
				}
			}
			catch (FormatException)
			{
				// In apply mode the boxes are reset to the filter's current formatted range. In
				// check mode each box whose text is not an int gets the invalid-format warning,
				// e.g. "abc" is flagged and "12" is not.
				if (okButton.Focused)
				{
					minTextBox.Text = filter.FormattedDataRange.Low;
					maxTextBox.Text = filter.FormattedDataRange.High;
				}
				else
				{
					int i;

					if (!int.TryParse(minTextBox.Text, out i))
					{
						errorProvider.SetError(minTextBox, Properties.Resources.WarningInvalidFormat);
					}
					if (!int.TryParse(maxTextBox.Text, out i))
					{
						errorProvider.SetError(maxTextBox, Properties.Resources.WarningInvalidFormat);
					}
				}
			}
			catch (ArgumentOutOfRangeException)
			{
				// Only apply mode reacts, by restoring the filter's bounds into the boxes; check
				// mode shows no error for this exception.
				if (okButton.Focused)
				{
					minTextBox.Text = filter.FormattedDataRange.Low;
					maxTextBox.Text = filter.FormattedDataRange.High;
				}
			}
		}

		/// <summary>
		/// Never sets e.Cancel, so focus can leave a box even while it shows an error.
		/// </summary>
		private void textBox_Validating(object sender, CancelEventArgs e)
		{
			ValidateRange();
		}

		/// <summary>
		/// Takes the table from the first column and switches the selector to it if needed. Columns
		/// of other tables are skipped. Example: A and B from T1 plus C from T2 give table T1 and
		/// names {A, B}. Empty input returns early and keeps any earlier names.
		/// </summary>
		internal void SelectColumns(IEnumerable<DataColumn> selectedColumns)
		{
			var columns = new List<DataColumn>(selectedColumns);
			if (columns.Count < 1)
			{
				return;
			}

			DataTable dt = columns[0].Context.GetAncestor<DataTable>();

			if (dt != tableSelector.SelectedItem)
			{
				tableSelector.SelectedItem = dt;
			}
			Set<string> names = new Set<string>(); 
			foreach (DataColumn x in columns)
			{
				if (x.Context.GetAncestor<DataTable>() == dt)
				{
					names.Add(x.Name);
				}
			}
			// Stored rather than marked now, because marking happens on Load after the panels are
			// initialised.
			this.names = names;			
		}        

		private void FilterPropertiesDialog_Load(object sender, EventArgs e)
		{
			//hack to initialize the stuff base on the filtermodels first selection
			this.dataViewFilterSelector_SelectionChanged(sender, e);
			// Marking runs after the initial refresh, passing true as MarkFilters' second
			// argument, unlike the rename and convert paths, which pass false.
			if (this.names != null)
			{
				this.dataViewFilterSelector.MarkFilters(names, true);
			}				
		}

		/// <summary>
		/// Gathers the columns of the selected column filters. It then lists each registered add-in
		/// that can model all of those columns. BeginUpdate and EndUpdate batch the list redraw.
		/// </summary>
		private void UpdateFilterTypeComboBox(IList<Filter> filters)
		{
			List<DataColumn> columns = new List<DataColumn>();
			foreach (var filter in filters)
			{
				ColumnFilter colFilter = filter.As<ColumnFilter>();
				if (colFilter != null)
					columns.Add(colFilter.DataColumnReference);
			}

			this.filterTypeComboBox.BeginUpdate();
			this.filterTypeComboBox.Items.Clear();
			FilterRegistry filterRegistry = filterSet.Context.GetService<FilterRegistry>();
			foreach (IFilterAddIn filter in filterRegistry.Filters)
			{
				// Hierarchy add-ins are never offered, so a filter cannot be converted to a
				// hierarchy type from this list.
				if ((filter as HierarchyFilterAddIn) != null)
				{
					continue;
				}

				if (filter.CanBeModelFor(columns))
				{
					this.filterTypeComboBox.Items.Add(filter);
				}
			}
			this.filterTypeComboBox.EndUpdate();
		}

		private void helpButton_Click(object sender, EventArgs e)
		{
			Help.ShowHelp(this, helpProvider.HelpNamespace, helpProvider.GetHelpNavigator(this), helpProvider.GetHelpKeyword(this));
		}

		/// <summary>
		/// Every handler reads the grid selection fresh through here; nothing is cached between
		/// events.
		/// </summary>
		private IList<Filter> GetSelectedFilters()
		{
			return dataViewFilterSelector.GetSelection();
		}

		/// <summary>
		/// Returns the first registered add-in whose ModelType matches exactly, or null if none
		/// does. Callers in this class dereference the result without a null check.
		/// </summary>
		private IFilterAddIn LookupFilterAddIn(Type modelType)
		{
			Robustness.ValidateArgumentNotNull("modelType", modelType);
			FilterRegistry filterRegistry = filterSet.Context.GetService<FilterRegistry>();

			var allFilters = new List<IFilterAddIn>();
			allFilters.AddRange(filterRegistry.Filters);
			return allFilters.Find(addin => addin.ModelType == modelType);
		}

		/// <summary>
		/// Handles three cases: no selection, one filter, or several filters.
		/// </summary>
		private void dataViewFilterSelector_SelectionChanged(object sender, EventArgs e)
		{
			IList<Filter> selectedFilters = GetSelectedFilters();
			if (selectedFilters.Count == 0)
			{
				// Passing two nulls to UpdateFilterSettingsPanel hides all three settings panels.
				okButton.Enabled = false;
				UpdateFilterSettingsPanel(null, null);
				renameFilterButton.Enabled = false;
				filterTypeComboBox.Enabled = false;
				return;
			}

			if(selectedFilters.Count == 1)
			{
				okButton.Enabled = true;
				Filter filter = selectedFilters[0];
				nameTextBox.Text = filter.Name;
				renameFilterButton.Enabled = true;
				IFilterAddIn filterAddIn = LookupFilterAddIn(filter.FilterBase.GetType());
				// Checkbox hierarchy filters cannot change type, so the list is disabled for them.
				this.filterTypeComboBox.Enabled = filterAddIn.ModelType != typeof(CheckBoxHierarchyFilter);
				// The list is refilled before SelectedItem is set, so the add-in is present when
				// it is selected.
				UpdateFilterTypeComboBox(selectedFilters);
				filterTypeComboBox.SelectedItem = filterAddIn;
				UpdateFilterSettingsPanel(filter, filter);
				// A cube hierarchy column disables hierarchy editing even when the license feature
				// is enabled.
				var isCube = selectedFilters[0].DataColumnReference.Values.IsCubeHierarchy;
				editHierarchyButton.Enabled = !isCube && filter.Context.GetService<Elteno.Dxp.Framework.License.LicenseManager>()
					.IsEnabled(Elteno.Dxp.Framework.Licenses.LicensedFeatures.AdvancedDataProperties);
			}
			else
			{
				okButton.Enabled = true;
				nameTextBox.Text = String.Empty;
				renameFilterButton.Enabled = false;

				// Once the add-ins differ, firstFilterAddIn stays null: a later non-null add-in
				// never equals null. Example: Range, Range, ListBox ends as null, so the list
				// shows no selection and the list box panel is hidden.
				bool hasHierarchyFilter = false;
				IFilterAddIn firstFilterAddIn = LookupFilterAddIn(selectedFilters[0].FilterBase.GetType());

				for (int i = 1; i < selectedFilters.Count; i++)
				{
					IFilterAddIn filterAddIn = LookupFilterAddIn(selectedFilters[i].FilterBase.GetType());

					if (filterAddIn.ModelType == typeof(CheckBoxHierarchyFilter))
						hasHierarchyFilter = true;

					if (firstFilterAddIn != filterAddIn)
					{
						firstFilterAddIn = null;
					}
				}

				UpdateFilterTypeComboBox(selectedFilters);
				this.filterTypeComboBox.Enabled = !hasHierarchyFilter;
				filterTypeComboBox.SelectedItem = firstFilterAddIn;
				// With several filters, only the list box panel can show; it appears when every
				// selected filter shares one add-in and the first is a ListBoxFilter.
				Filter commonFilter = null;
				if (firstFilterAddIn != null)
				{
					commonFilter = selectedFilters[0];
				}
				UpdateFilterSettingsPanel(null, commonFilter);
			}
		}

		/// <summary>
		/// After a confirmed rename, the grid is refreshed and the filter is marked again under its
		/// new name. The selection handler then reruns so the panels match.
		/// </summary>
		private void renameFilterButton_Click(object sender, EventArgs e)
		{
			var selectedFilters = GetSelectedFilters();
			if (selectedFilters.Count == 1)
			{
				var filter = selectedFilters[0];
				using (RenameFilterDialog dialog = new RenameFilterDialog(filter))
				{
					DialogResult result = dialog.ShowDialog(this);
					if (result == DialogResult.OK)
					{
						nameTextBox.Text = filter.Name;
						dataViewFilterSelector.UpdateGrid();
						var filterNames = new Set<string>();
						filterNames.Add(filter.Name);
						dataViewFilterSelector.MarkFilters(filterNames, false);
						dataViewFilterSelector_SelectionChanged(sender, e);
					}
				}
			}
		}

		private void filterTypeComboBox_SelectionChangeCommitted(object sender, EventArgs e)
		{
			IList<Filter> filters = dataViewFilterSelector.GetSelection();
			var filterAddIn = filterTypeComboBox.SelectedItem as IFilterAddIn;
			if (filterAddIn == null)
			{
				return;
			}
			// A selection containing a checkbox hierarchy filter is left unconverted.
			foreach (Filter filter in filters)
			{
				if (filter.TypeId == FilterTypeIdentifiers.CheckBoxHierarchyFilter)
				{
					return;
				}
			}

            (new FilterConversionHelper(this.dataViewFilterSelector.FilterCollection)).ConvertFiltersTo(filters, filterAddIn.ModelType);
			// The selection is read again after the conversion, and filters are marked by name
			// once the grid has been redrawn. Null entries are skipped.
			IList<Filter> selectedFilters = dataViewFilterSelector.GetSelection();
			var filterNames = new Set<string>();
			foreach (Filter filter in selectedFilters)
			{
				if (filter != null)
				{
					filterNames.Add(filter.Name);
				}
			}
			this.dataViewFilterSelector.UpdateGrid();
			if (filterNames.Count > 0)
			{
				this.dataViewFilterSelector.MarkFilters(filterNames, false);
			}
		}

		/// <summary>
		/// The first argument drives the range and hierarchy panels; the second drives only the
		/// list box panel. Any earlier subscription is disposed first, so at most one stays live.
		/// </summary>
		private void UpdateFilterSettingsPanel(Filter filter, Filter commonFilter)
		{
			subscriptionHandle?.Dispose();

			if (filter != null)
			{
				RangeFilter rangeFilter = filter.As<RangeFilter>();
				if (rangeFilter != null)
				{
					// The subscription is created only for a range filter and is tied to the
					// current document view.
					subscriptionHandle = new VisibilityAwareStreamingSubscriptionHandle(()=>rangeFilter.SubscribeToStreamingData(),DocumentView.Current);
					// An invalid numeric range keeps the panel visible but disabled.
					if (!rangeFilter.NumericDataRange.IsValidRange)
					{
						rangeFilterSettingsPanel.Enabled = false;
					}
					else
					{
						rangeFilterSettingsPanel.Enabled = true;

						// A value range other than the full range means specific bounds, which are
						// shown in the boxes. The full range means automatic mode, with the boxes
						// empty and disabled.
						if (rangeFilter.ValueDataRange != ValueRange.FullValueRange)
						{
							autoRadioButton.Checked = false;
							specificRadioButton.Checked = true;
							rangeFromFilteredButton.Enabled = true;
							minTextBox.Enabled = true;
							maxTextBox.Enabled = true;
							minTextBox.Text = rangeFilter.FormattedDataRange.Low;
							maxTextBox.Text = rangeFilter.FormattedDataRange.High;
						}
						else
						{
							autoRadioButton.Checked = true;
							specificRadioButton.Checked = false;
							rangeFromFilteredButton.Enabled = false;
							minTextBox.Enabled = false;
							maxTextBox.Enabled = false;
							minTextBox.Clear();
							maxTextBox.Clear();
						}
						// The scale list is rebuilt on every call. The item equal to the filter's
						// current scale is selected.
						scaleComboBox.Items.Clear();
						foreach (VisualScale v in rangeFilter.ValidVisualScales)
						{
							FilterPropertiesDialog.BoxItem item = null;
							if (v == VisualScale.Log10)
                                item = new FilterPropertiesDialog.BoxItem(v, Properties.Resources.FilterScaleLog10);
							else if (v == VisualScale.Linear)
                                item = new FilterPropertiesDialog.BoxItem(v, Properties.Resources.FilterScaleUnchanged);
							scaleComboBox.Items.Add(item);

							if (v == rangeFilter.VisualScale)
							{
								scaleComboBox.SelectedItem = item;
							}
						}
					}
					rangeFilterSettingsPanel.Visible = true;
				}
				else
				{
					rangeFilterSettingsPanel.Visible = false;
				}

				if (filter.As<HierarchyFilter>() != null)
				{
					treeFilterSettingsPanel.Visible = true;
					// The tree panel shows for any HierarchyFilter, but its controls are filled
					// only for a CheckBoxHierarchyFilter. Setting these values raises the change
					// handlers, which write the same values back to the first selected filter.
					CheckBoxHierarchyFilter hierarchyFilter = filter.As<CheckBoxHierarchyFilter>();

					if (hierarchyFilter != null)
					{
						// The search-field option is disabled for partial hierarchies.
						hierarchyFilterShowSearchFieldCheckBox.Enabled = !hierarchyFilter.IsPartialHierarchy;
						hierarchyFilterShowSearchFieldCheckBox.Checked = hierarchyFilter.ShowSearchField;
						hierarchyFilterFixedHeightCheckBox.Checked = hierarchyFilter.HasFixedHeight;
						hierarchyFilterNumberOfRowsNumericUpDown.Enabled = hierarchyFilter.HasFixedHeight;
						useRootNodeCheckBox.Checked = hierarchyFilter.IncludeAllNode;
						triStateModeCheckBox.Checked = hierarchyFilter.TriStateEnabled;
						// The height is clamped to the spinner's range of 1..500 before assigning,
						// because a Value outside Minimum and Maximum throws. Example: 800 becomes
						// 500 and 0 becomes 1. If Value changes, ValueChanged writes the clamped
						// height back to the filter.
						var height = (decimal) hierarchyFilter.Height;
						if (height > hierarchyFilterNumberOfRowsNumericUpDown.Maximum)
						{
							height = hierarchyFilterNumberOfRowsNumericUpDown.Maximum;
						}
						else if (height < hierarchyFilterNumberOfRowsNumericUpDown.Minimum)
						{
							height = hierarchyFilterNumberOfRowsNumericUpDown.Minimum;
						}

						hierarchyFilterNumberOfRowsNumericUpDown.Value = height;
					}
				}
                else
                {
                    treeFilterSettingsPanel.Visible = false;
                }
			}
			else
			{
				rangeFilterSettingsPanel.Visible = false;
				treeFilterSettingsPanel.Visible = false;
			}
			if (commonFilter != null)
			{
				var listBoxFilter = commonFilter.As<ListBoxFilter>();
				if (listBoxFilter != null)
				{
					listBoxFilterShowSearchFieldCheckBox.Checked = listBoxFilter.SearchFieldVisible;
					listBoxFilterEnableCheckBoxModeCheckBox.Checked = listBoxFilter.CheckBoxModeEnabled;
					// Same clamp against 1..1000, e.g. 1500 becomes 1000. A change of Value writes
					// the height into every selected list box filter.
					var height = (decimal)listBoxFilter.Height;
					if (height > listBoxFilterNumberOfRowsNumericUpDown.Maximum)
					{
						height = listBoxFilterNumberOfRowsNumericUpDown.Maximum;
					}
					else if (height < listBoxFilterNumberOfRowsNumericUpDown.Minimum)
					{
						height = listBoxFilterNumberOfRowsNumericUpDown.Minimum;
					}

					listBoxFilterNumberOfRowsNumericUpDown.Value = height;

					listBoxFilterSettingsPanel.Visible = true;
				}
				else
				{
					listBoxFilterSettingsPanel.Visible = false;
				}
			}
			else
			{
				listBoxFilterSettingsPanel.Visible = false;
			}
		}

		private void editHierarchyButton_Click(object sender, EventArgs e)
		{
			// Uses only the first selected filter.
			var hierarchyFilter = GetSelectedFilters()[0].As<HierarchyFilter>();

			Elteno.Dxp.Forms.Data.HierarchyDialogUserAction.ShowEditHierarchyDialog(hierarchyFilter.DataColumnReference);
		}

		/// <summary>
		/// Builds a column descriptor from the table id and column id, and passes its JSON into a
		/// script run by the main form.
		/// </summary>
		internal static void EditHierarchyDialog(HierarchyFilter hierarchyFilter, string filterPanelId = null)
		{
			var dataColumn = hierarchyFilter.DataColumnReference;

			var dataTableId = dataColumn.Context.GetAncestor<DataTable>().Id;
			var usDataColumn =  new DataUserActionsDataColumn(dataTableId, dataColumn.Id);
			MainForm.Current.InvokeScript("Elteno.Data.UserActions.editHierarchy(" + usDataColumn.ToJson() + ");");
						
		}

		/// <summary>
		/// Only the controls change here; okButton_Click later calls ResetDataRange on the filter.
		/// </summary>
		private void autoRadioButton_Click(object sender, EventArgs e)
		{
			rangeFromFilteredButton.Enabled = false;
			minTextBox.Enabled = false;
			maxTextBox.Enabled = false;
			minTextBox.Clear();
			maxTextBox.Clear();
		}

		/// <summary>
		/// Fills the boxes with the first selected range filter's current formatted bounds.
		/// </summary>
		private void specificRadioButton_Click(object sender, EventArgs e)
		{
			RangeFilter filter = GetSelectedFilters()[0].As<RangeFilter>();
			rangeFromFilteredButton.Enabled = true;
			minTextBox.Enabled = true;
			maxTextBox.Enabled = true;
			minTextBox.Text = filter.FormattedDataRange.Low;
			maxTextBox.Text = filter.FormattedDataRange.High;
		}

		/// <summary>
		/// The list box handlers apply to every selected list box filter. The hierarchy handlers
		/// below act only on the first selected filter.
		/// </summary>
		private void listBoxFilterShowSearchFieldCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			foreach (Filter filter in (IEnumerable<Filter>) GetSelectedFilters())
			{
				ListBoxFilter listBoxFilter = filter.As<ListBoxFilter>();
				if (listBoxFilter != null)
				{
					listBoxFilter.SearchFieldVisible = listBoxFilterShowSearchFieldCheckBox.Checked;
				}
			}
		}
		private void listBoxFilterEnableCheckBoxModeCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			foreach (Filter filter in (IEnumerable<Filter>)GetSelectedFilters())
			{
				ListBoxFilter listBoxFilter = filter.As<ListBoxFilter>();
				if (listBoxFilter != null)
				{
					listBoxFilter.CheckBoxModeEnabled = listBoxFilterEnableCheckBoxModeCheckBox.Checked;
				}
			}
		}

		private void listBoxFilterNumberOfRowsNumericUpDown_ValueChanged(object sender, EventArgs e)
		{
			foreach (Filter filter in (IEnumerable<Filter>)GetSelectedFilters())
			{
				ListBoxFilter listBoxFilter = filter.As<ListBoxFilter>();
				if (listBoxFilter != null)
				{
					listBoxFilter.Height = (int)listBoxFilterNumberOfRowsNumericUpDown.Value;
				}
			}
		}		

		/// <summary>
		/// A scratch filter gets the selected filter's value range, and its data range is set from
		/// that, so the boxes show the bounds of the current filter setting. Old error icons are
		/// cleared.
		/// </summary>
		private void rangeFromFilteredButton_Click(object sender, EventArgs e)
		{
			RangeFilter filter = GetSelectedFilters()[0].As<RangeFilter>();
			RangeFilter tmpFilter = new RangeFilter(filter.DataColumnReference);
			tmpFilter.ValueRange = filter.ValueRange;
			tmpFilter.NumericDataRange = tmpFilter.NumericRange;
			minTextBox.Text = tmpFilter.FormattedDataRange.Low;
			maxTextBox.Text = tmpFilter.FormattedDataRange.High;
			errorProvider.Clear();
		}

		private void scaleComboBox_SelectionChangeCommitted(object sender, EventArgs e)
		{
			RangeFilter filter = GetSelectedFilters()[0].As<RangeFilter>();
			FilterPropertiesDialog.BoxItem item = (FilterPropertiesDialog.BoxItem)scaleComboBox.SelectedItem;
			// The Tag holds the VisualScale stored by UpdateFilterSettingsPanel.
			filter.VisualScale = (VisualScale)item.Tag;
		}

		/// <summary>
		/// Rebinds the grid to the newly chosen table's filter collection.
		/// </summary>
		private void tableSelector_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (tableSelector.SelectedItem != null)
			{
				dataViewFilterSelector.FilterCollection = filterSet[tableSelector.SelectedItem];
			}
		}

		/// <summary>
		/// Only the first selected filter is considered, and only if it is a range filter. The
		/// button's DialogResult is OK, so the dialog closes after this handler.
		/// </summary>
		private void okButton_Click(object sender, EventArgs e)
		{
			var selectedFilters = GetSelectedFilters();
			if (selectedFilters.Count > 0)
			{
				RangeFilter filter = selectedFilters[0].As<RangeFilter>();
				if (filter != null)
				{
					if (specificRadioButton.Checked)
					{
						// Focus is moved first so that ValidateRange takes its apply path.
						okButton.Focus();
						ValidateRange();
					}
					else
					{
						// The automatic range restores the filter's data range.
						filter.ResetDataRange();
					}
				}
			}
		}

		private void hierarchyFilterNumberOfRowsNumericUpDown_ValueChanged(object sender, EventArgs e)
		{
			var hierarchyFilter = GetSelectedFilters()[0].As<CheckBoxHierarchyFilter>();
			if (hierarchyFilter != null)
			{
				hierarchyFilter.Height = (int) hierarchyFilterNumberOfRowsNumericUpDown.Value;
			}
		}

		private void hierarchyFilterShowSearchFieldCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			var hierarchyFilter = GetSelectedFilters()[0].As<CheckBoxHierarchyFilter>();
			if (hierarchyFilter != null)
			{
				hierarchyFilter.SearchFieldVisible = hierarchyFilterShowSearchFieldCheckBox.Checked;
			}
		}

		private void hierarchyFilterScrollBarCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			var hierarchyFilter = GetSelectedFilters()[0].As<CheckBoxHierarchyFilter>();
			if (hierarchyFilter != null)
			{
				hierarchyFilter.HasFixedHeight = hierarchyFilterFixedHeightCheckBox.Checked;
				// The row-count spinner is usable only while a fixed height is set.
				hierarchyFilterNumberOfRowsNumericUpDown.Enabled = hierarchyFilter.HasFixedHeight;
			}
		}

		private void useRootNodeCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			var hierarchyFilter = GetSelectedFilters()[0].As<CheckBoxHierarchyFilter>();
			if (hierarchyFilter != null)
			{
				hierarchyFilter.IncludeAllNode = useRootNodeCheckBox.Checked;
			}
		}

		private void triStateModeCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			var hierarchyFilter = GetSelectedFilters()[0].As<CheckBoxHierarchyFilter>();
			if (hierarchyFilter != null)
			{
				hierarchyFilter.TriStateEnabled = triStateModeCheckBox.Checked;
			}
		}

		private void FilterPropertiesDialog_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Cleared after disposal so the handle is not disposed twice if the panel is refreshed
			// again.
			subscriptionHandle?.Dispose();
			subscriptionHandle = null;
		}

		/// <summary>
		/// A combo box item pairing a value with its caption; the combo box displays ToString, so
		/// the caption is what the user sees.
		/// </summary>
		private class BoxItem
		{
			private object tag;
			private String displayName;

			public BoxItem(object tag, String displayName)
			{
				this.tag = tag;
				this.displayName = displayName;
			}

			public override String ToString()
			{
				return this.displayName;
			}

			public object Tag
			{
				get
				{
					return this.tag;
				}
			}
		}

		private IContainer components;
		private Button cancelButton;
		private Button okButton;
		private Button helpButton;
		private ErrorProvider errorProvider;
		private DataViewFilterSelector dataViewFilterSelector;
		private Button renameFilterButton;
		private TextBox nameTextBox;
		private Label nameLabel;
		private ComboBox filterTypeComboBox;
		private Label filterTypeLabel;
		private GroupBox filterSettingsGroupBox;
		private ContextMenuStrip sortContextMenuStrip;
		private ToolStripMenuItem ascendingToolStripMenuItem;
		private ToolStripMenuItem descendingToolStripMenuItem;
		private Panel rangeFilterSettingsPanel;
		private Panel treeFilterSettingsPanel;
		private Button editHierarchyButton;
		private TextBox maxTextBox;
		private TextBox minTextBox;
		private Button rangeFromFilteredButton;
		private RadioButton specificRadioButton;
		private RadioButton autoRadioButton;
		private Label label3;
		private Label label2;
		private Label label1;
		private ComboBox scaleComboBox;
		private Label label4;
		private TableSelector tableSelector;
		private Panel panel1;
		private Panel listBoxFilterSettingsPanel;
		private CheckBox listBoxFilterShowSearchFieldCheckBox;
		private NumericUpDown listBoxFilterNumberOfRowsNumericUpDown;
		private Label label5;
		private DxpHelpProvider helpProvider;
		private CheckBox hierarchyFilterShowSearchFieldCheckBox;
		private Label label6;
		private NumericUpDown hierarchyFilterNumberOfRowsNumericUpDown;
		private CheckBox hierarchyFilterFixedHeightCheckBox;
		private CheckBox triStateModeCheckBox;
		private CheckBox useRootNodeCheckBox;
		private CheckBox listBoxFilterEnableCheckBoxModeCheckBox;

		/// <summary>
		/// The components container owns the error provider and the context menu strip created with
		/// it.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer-built layout: the resource manager supplies captions and positions, and layout
		/// is suspended while the controls are built. The spinner limits set here (1..1000 and
		/// 1..500) are the ones UpdateFilterSettingsPanel clamps against. AcceptButton and
		/// CancelButton map Enter and Escape to OK and Cancel.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FilterPropertiesDialog));
			this.cancelButton = new System.Windows.Forms.Button();
			this.okButton = new System.Windows.Forms.Button();
			this.helpButton = new System.Windows.Forms.Button();
			this.panel1 = new System.Windows.Forms.Panel();
			this.filterTypeComboBox = new System.Windows.Forms.ComboBox();
			this.filterTypeLabel = new System.Windows.Forms.Label();
			this.nameLabel = new System.Windows.Forms.Label();
			this.renameFilterButton = new System.Windows.Forms.Button();
			this.nameTextBox = new System.Windows.Forms.TextBox();
			this.dataViewFilterSelector = new DataViewFilterSelector();
			this.filterSettingsGroupBox = new System.Windows.Forms.GroupBox();
			this.listBoxFilterSettingsPanel = new System.Windows.Forms.Panel();
			this.listBoxFilterEnableCheckBoxModeCheckBox = new System.Windows.Forms.CheckBox();
			this.listBoxFilterNumberOfRowsNumericUpDown = new System.Windows.Forms.NumericUpDown();
			this.label5 = new System.Windows.Forms.Label();
			this.listBoxFilterShowSearchFieldCheckBox = new System.Windows.Forms.CheckBox();
			this.treeFilterSettingsPanel = new System.Windows.Forms.Panel();
			this.triStateModeCheckBox = new System.Windows.Forms.CheckBox();
			this.useRootNodeCheckBox = new System.Windows.Forms.CheckBox();
			this.hierarchyFilterFixedHeightCheckBox = new System.Windows.Forms.CheckBox();
			this.hierarchyFilterShowSearchFieldCheckBox = new System.Windows.Forms.CheckBox();
			this.label6 = new System.Windows.Forms.Label();
			this.hierarchyFilterNumberOfRowsNumericUpDown = new System.Windows.Forms.NumericUpDown();
			this.editHierarchyButton = new System.Windows.Forms.Button();
			this.rangeFilterSettingsPanel = new System.Windows.Forms.Panel();
			this.scaleComboBox = new System.Windows.Forms.ComboBox();
			this.maxTextBox = new System.Windows.Forms.TextBox();
			this.minTextBox = new System.Windows.Forms.TextBox();
			this.rangeFromFilteredButton = new System.Windows.Forms.Button();
			this.specificRadioButton = new System.Windows.Forms.RadioButton();
			this.autoRadioButton = new System.Windows.Forms.RadioButton();
			this.label3 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.sortContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.ascendingToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.descendingToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.tableSelector = new Elteno.Dxp.Forms.Data.TableSelector();
			this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
			this.helpProvider = new DxpHelpProvider();
			this.panel1.SuspendLayout();
			this.filterSettingsGroupBox.SuspendLayout();
			this.listBoxFilterSettingsPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.listBoxFilterNumberOfRowsNumericUpDown)).BeginInit();
			this.treeFilterSettingsPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.hierarchyFilterNumberOfRowsNumericUpDown)).BeginInit();
			this.rangeFilterSettingsPanel.SuspendLayout();
			this.sortContextMenuStrip.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
			this.SuspendLayout();
			// 
			// cancelButton
			// 
			resources.ApplyResources(this.cancelButton, "cancelButton");
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.UseVisualStyleBackColor = true;
			// 
			// okButton
			// 
			resources.ApplyResources(this.okButton, "okButton");
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Name = "okButton";
			this.okButton.UseVisualStyleBackColor = true;
			this.okButton.Click += new System.EventHandler(this.okButton_Click);
			// 
			// helpButton
			// 
			resources.ApplyResources(this.helpButton, "helpButton");
			this.helpButton.Name = "helpButton";
			this.helpButton.UseVisualStyleBackColor = true;
			this.helpButton.Click += new System.EventHandler(this.helpButton_Click);
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.filterTypeComboBox);
			this.panel1.Controls.Add(this.filterTypeLabel);
			this.panel1.Controls.Add(this.nameLabel);
			this.panel1.Controls.Add(this.renameFilterButton);
			this.panel1.Controls.Add(this.nameTextBox);
			this.panel1.Controls.Add(this.helpButton);
			this.panel1.Controls.Add(this.okButton);
			this.panel1.Controls.Add(this.dataViewFilterSelector);
			this.panel1.Controls.Add(this.cancelButton);
			this.panel1.Controls.Add(this.filterSettingsGroupBox);
			resources.ApplyResources(this.panel1, "panel1");
			this.panel1.Name = "panel1";
			// 
			// filterTypeComboBox
			// 
			resources.ApplyResources(this.filterTypeComboBox, "filterTypeComboBox");
			this.filterTypeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.filterTypeComboBox.FormattingEnabled = true;
			this.filterTypeComboBox.Name = "filterTypeComboBox";
			this.filterTypeComboBox.SelectionChangeCommitted += new System.EventHandler(this.filterTypeComboBox_SelectionChangeCommitted);
			// 
			// filterTypeLabel
			// 
			resources.ApplyResources(this.filterTypeLabel, "filterTypeLabel");
			this.filterTypeLabel.Name = "filterTypeLabel";
			// 
			// nameLabel
			// 
			resources.ApplyResources(this.nameLabel, "nameLabel");
			this.nameLabel.Name = "nameLabel";
			// 
			// renameFilterButton
			// 
			resources.ApplyResources(this.renameFilterButton, "renameFilterButton");
			this.renameFilterButton.Name = "renameFilterButton";
			this.renameFilterButton.UseVisualStyleBackColor = true;
			this.renameFilterButton.Click += new System.EventHandler(this.renameFilterButton_Click);
			// 
			// nameTextBox
			// 
			resources.ApplyResources(this.nameTextBox, "nameTextBox");
			this.nameTextBox.Name = "nameTextBox";
			// 
			// dataViewFilterSelector
			// 
			resources.ApplyResources(this.dataViewFilterSelector, "dataViewFilterSelector");
			this.dataViewFilterSelector.FilterCollection = null;
			this.dataViewFilterSelector.Name = "dataViewFilterSelector";
			this.dataViewFilterSelector.SelectionChanged += new System.EventHandler<System.EventArgs>(this.dataViewFilterSelector_SelectionChanged);
			// 
			// filterSettingsGroupBox
			// 
			resources.ApplyResources(this.filterSettingsGroupBox, "filterSettingsGroupBox");
			this.filterSettingsGroupBox.Controls.Add(this.listBoxFilterSettingsPanel);
			this.filterSettingsGroupBox.Controls.Add(this.treeFilterSettingsPanel);
			this.filterSettingsGroupBox.Controls.Add(this.rangeFilterSettingsPanel);
			this.filterSettingsGroupBox.Name = "filterSettingsGroupBox";
			this.filterSettingsGroupBox.TabStop = false;
			// 
			// listBoxFilterSettingsPanel
			// 
			this.listBoxFilterSettingsPanel.Controls.Add(this.listBoxFilterEnableCheckBoxModeCheckBox);
			this.listBoxFilterSettingsPanel.Controls.Add(this.listBoxFilterNumberOfRowsNumericUpDown);
			this.listBoxFilterSettingsPanel.Controls.Add(this.label5);
			this.listBoxFilterSettingsPanel.Controls.Add(this.listBoxFilterShowSearchFieldCheckBox);
			resources.ApplyResources(this.listBoxFilterSettingsPanel, "listBoxFilterSettingsPanel");
			this.listBoxFilterSettingsPanel.Name = "listBoxFilterSettingsPanel";
			// 
			// listBoxFilterEnableCheckBoxModeCheckBox
			// 
			resources.ApplyResources(this.listBoxFilterEnableCheckBoxModeCheckBox, "listBoxFilterEnableCheckBoxModeCheckBox");
			this.listBoxFilterEnableCheckBoxModeCheckBox.Name = "listBoxFilterEnableCheckBoxModeCheckBox";
			this.helpProvider.SetShowHelp(this.listBoxFilterEnableCheckBoxModeCheckBox, ((bool)(resources.GetObject("listBoxFilterEnableCheckBoxModeCheckBox.ShowHelp"))));
			this.listBoxFilterEnableCheckBoxModeCheckBox.UseVisualStyleBackColor = true;
			this.listBoxFilterEnableCheckBoxModeCheckBox.CheckedChanged += new System.EventHandler(this.listBoxFilterEnableCheckBoxModeCheckBox_CheckedChanged);
			// 
			// listBoxFilterNumberOfRowsNumericUpDown
			// 
			resources.ApplyResources(this.listBoxFilterNumberOfRowsNumericUpDown, "listBoxFilterNumberOfRowsNumericUpDown");
			this.listBoxFilterNumberOfRowsNumericUpDown.Maximum = new decimal(new int[] { 1000, 0, 0, 0 });
			this.listBoxFilterNumberOfRowsNumericUpDown.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
			this.listBoxFilterNumberOfRowsNumericUpDown.Name = "listBoxFilterNumberOfRowsNumericUpDown";
			this.listBoxFilterNumberOfRowsNumericUpDown.Value = new decimal(new int[] { 1, 0, 0, 0 });
			this.listBoxFilterNumberOfRowsNumericUpDown.ValueChanged += new System.EventHandler(this.listBoxFilterNumberOfRowsNumericUpDown_ValueChanged);
			// 
			// label5
			// 
			resources.ApplyResources(this.label5, "label5");
			this.label5.Name = "label5";
			// 
			// listBoxFilterShowSearchFieldCheckBox
			// 
			resources.ApplyResources(this.listBoxFilterShowSearchFieldCheckBox, "listBoxFilterShowSearchFieldCheckBox");
			this.listBoxFilterShowSearchFieldCheckBox.Name = "listBoxFilterShowSearchFieldCheckBox";
			this.listBoxFilterShowSearchFieldCheckBox.UseVisualStyleBackColor = true;
			this.listBoxFilterShowSearchFieldCheckBox.CheckedChanged += new System.EventHandler(this.listBoxFilterShowSearchFieldCheckBox_CheckedChanged);
			// 
			// treeFilterSettingsPanel
			// 
			this.treeFilterSettingsPanel.Controls.Add(this.triStateModeCheckBox);
			this.treeFilterSettingsPanel.Controls.Add(this.useRootNodeCheckBox);
			this.treeFilterSettingsPanel.Controls.Add(this.hierarchyFilterFixedHeightCheckBox);
			this.treeFilterSettingsPanel.Controls.Add(this.hierarchyFilterShowSearchFieldCheckBox);
			this.treeFilterSettingsPanel.Controls.Add(this.label6);
			this.treeFilterSettingsPanel.Controls.Add(this.hierarchyFilterNumberOfRowsNumericUpDown);
			this.treeFilterSettingsPanel.Controls.Add(this.editHierarchyButton);
			resources.ApplyResources(this.treeFilterSettingsPanel, "treeFilterSettingsPanel");
			this.treeFilterSettingsPanel.Name = "treeFilterSettingsPanel";
			// 
			// triStateModeCheckBox
			// 
			resources.ApplyResources(this.triStateModeCheckBox, "triStateModeCheckBox");
			this.triStateModeCheckBox.Name = "triStateModeCheckBox";
			this.helpProvider.SetShowHelp(this.triStateModeCheckBox, ((bool)(resources.GetObject("triStateModeCheckBox.ShowHelp"))));
			this.triStateModeCheckBox.UseVisualStyleBackColor = true;
			this.triStateModeCheckBox.CheckedChanged += new System.EventHandler(this.triStateModeCheckBox_CheckedChanged);
			// 
			// useRootNodeCheckBox
			// 
			resources.ApplyResources(this.useRootNodeCheckBox, "useRootNodeCheckBox");
			this.useRootNodeCheckBox.Name = "useRootNodeCheckBox";
			this.helpProvider.SetShowHelp(this.useRootNodeCheckBox, ((bool)(resources.GetObject("useRootNodeCheckBox.ShowHelp"))));
			this.useRootNodeCheckBox.UseVisualStyleBackColor = true;
			this.useRootNodeCheckBox.CheckedChanged += new System.EventHandler(this.useRootNodeCheckBox_CheckedChanged);
			// 
			// hierarchyFilterFixedHeightCheckBox
			// 
			resources.ApplyResources(this.hierarchyFilterFixedHeightCheckBox, "hierarchyFilterFixedHeightCheckBox");
			this.hierarchyFilterFixedHeightCheckBox.Name = "hierarchyFilterFixedHeightCheckBox";
			this.helpProvider.SetShowHelp(this.hierarchyFilterFixedHeightCheckBox, ((bool)(resources.GetObject("hierarchyFilterFixedHeightCheckBox.ShowHelp"))));
			this.hierarchyFilterFixedHeightCheckBox.UseVisualStyleBackColor = true;
			this.hierarchyFilterFixedHeightCheckBox.CheckedChanged += new System.EventHandler(this.hierarchyFilterScrollBarCheckBox_CheckedChanged);
			// 
			// hierarchyFilterShowSearchFieldCheckBox
			// 
			resources.ApplyResources(this.hierarchyFilterShowSearchFieldCheckBox, "hierarchyFilterShowSearchFieldCheckBox");
			this.hierarchyFilterShowSearchFieldCheckBox.Name = "hierarchyFilterShowSearchFieldCheckBox";
			this.helpProvider.SetShowHelp(this.hierarchyFilterShowSearchFieldCheckBox, ((bool)(resources.GetObject("hierarchyFilterShowSearchFieldCheckBox.ShowHelp"))));
			this.hierarchyFilterShowSearchFieldCheckBox.UseVisualStyleBackColor = true;
			this.hierarchyFilterShowSearchFieldCheckBox.CheckedChanged += new System.EventHandler(this.hierarchyFilterShowSearchFieldCheckBox_CheckedChanged);
			// 
			// label6
			// 
			resources.ApplyResources(this.label6, "label6");
			this.label6.Name = "label6";
			this.helpProvider.SetShowHelp(this.label6, ((bool)(resources.GetObject("label6.ShowHelp"))));
			// 
			// hierarchyFilterNumberOfRowsNumericUpDown
			// 
			resources.ApplyResources(this.hierarchyFilterNumberOfRowsNumericUpDown, "hierarchyFilterNumberOfRowsNumericUpDown");
			this.hierarchyFilterNumberOfRowsNumericUpDown.Maximum = new decimal(new int[] { 500, 0, 0, 0 });
			this.hierarchyFilterNumberOfRowsNumericUpDown.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
			this.hierarchyFilterNumberOfRowsNumericUpDown.Name = "hierarchyFilterNumberOfRowsNumericUpDown";
			this.helpProvider.SetShowHelp(this.hierarchyFilterNumberOfRowsNumericUpDown, ((bool)(resources.GetObject("hierarchyFilterNumberOfRowsNumericUpDown.ShowHelp"))));
			this.hierarchyFilterNumberOfRowsNumericUpDown.Value = new decimal(new int[] { 1, 0, 0, 0 });
			this.hierarchyFilterNumberOfRowsNumericUpDown.ValueChanged += new System.EventHandler(this.hierarchyFilterNumberOfRowsNumericUpDown_ValueChanged);
			// 
			// editHierarchyButton
			// 
			resources.ApplyResources(this.editHierarchyButton, "editHierarchyButton");
			this.editHierarchyButton.Name = "editHierarchyButton";
			this.editHierarchyButton.UseVisualStyleBackColor = true;
			this.editHierarchyButton.Click += new System.EventHandler(this.editHierarchyButton_Click);
			// 
			// rangeFilterSettingsPanel
			// 
			this.rangeFilterSettingsPanel.Controls.Add(this.scaleComboBox);
			this.rangeFilterSettingsPanel.Controls.Add(this.maxTextBox);
			this.rangeFilterSettingsPanel.Controls.Add(this.minTextBox);
			this.rangeFilterSettingsPanel.Controls.Add(this.rangeFromFilteredButton);
			this.rangeFilterSettingsPanel.Controls.Add(this.specificRadioButton);
			this.rangeFilterSettingsPanel.Controls.Add(this.autoRadioButton);
			this.rangeFilterSettingsPanel.Controls.Add(this.label3);
			this.rangeFilterSettingsPanel.Controls.Add(this.label4);
			this.rangeFilterSettingsPanel.Controls.Add(this.label2);
			this.rangeFilterSettingsPanel.Controls.Add(this.label1);
			resources.ApplyResources(this.rangeFilterSettingsPanel, "rangeFilterSettingsPanel");
			this.rangeFilterSettingsPanel.Name = "rangeFilterSettingsPanel";
			// 
			// scaleComboBox
			// 
			this.scaleComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.scaleComboBox.FormattingEnabled = true;
			resources.ApplyResources(this.scaleComboBox, "scaleComboBox");
			this.scaleComboBox.Name = "scaleComboBox";
			this.scaleComboBox.SelectionChangeCommitted += new System.EventHandler(this.scaleComboBox_SelectionChangeCommitted);
			// 
			// maxTextBox
			// 
			resources.ApplyResources(this.maxTextBox, "maxTextBox");
			this.maxTextBox.Name = "maxTextBox";
			// 
			// minTextBox
			// 
			resources.ApplyResources(this.minTextBox, "minTextBox");
			this.minTextBox.Name = "minTextBox";
			// 
			// rangeFromFilteredButton
			// 
			resources.ApplyResources(this.rangeFromFilteredButton, "rangeFromFilteredButton");
			this.rangeFromFilteredButton.Name = "rangeFromFilteredButton";
			this.rangeFromFilteredButton.UseVisualStyleBackColor = true;
			this.rangeFromFilteredButton.Click += new System.EventHandler(this.rangeFromFilteredButton_Click);
			// 
			// specificRadioButton
			// 
			resources.ApplyResources(this.specificRadioButton, "specificRadioButton");
			this.specificRadioButton.Name = "specificRadioButton";
			this.specificRadioButton.TabStop = true;
			this.specificRadioButton.UseVisualStyleBackColor = true;
			this.specificRadioButton.Click += new System.EventHandler(this.specificRadioButton_Click);
			// 
			// autoRadioButton
			// 
			resources.ApplyResources(this.autoRadioButton, "autoRadioButton");
			this.autoRadioButton.Name = "autoRadioButton";
			this.autoRadioButton.TabStop = true;
			this.autoRadioButton.UseVisualStyleBackColor = true;
			this.autoRadioButton.Click += new System.EventHandler(this.autoRadioButton_Click);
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
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// sortContextMenuStrip
			// 
			this.sortContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.ascendingToolStripMenuItem,
			this.descendingToolStripMenuItem});
			this.sortContextMenuStrip.Name = "sortContextMenuStrip";
			resources.ApplyResources(this.sortContextMenuStrip, "sortContextMenuStrip");
			// 
			// ascendingToolStripMenuItem
			// 
			this.ascendingToolStripMenuItem.Name = "ascendingToolStripMenuItem";
			resources.ApplyResources(this.ascendingToolStripMenuItem, "ascendingToolStripMenuItem");
			// 
			// descendingToolStripMenuItem
			// 
			this.descendingToolStripMenuItem.Name = "descendingToolStripMenuItem";
			resources.ApplyResources(this.descendingToolStripMenuItem, "descendingToolStripMenuItem");
			// 
			// tableSelector
			// 
			this.tableSelector.BackColor = System.Drawing.SystemColors.ControlDark;
			resources.ApplyResources(this.tableSelector, "tableSelector");
			this.tableSelector.Name = "tableSelector";
			this.tableSelector.SelectedItem = null;
			this.tableSelector.SelectedIndexChanged += new System.EventHandler<System.EventArgs>(this.tableSelector_SelectedIndexChanged);
			// 
			// errorProvider
			// 
			this.errorProvider.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
			this.errorProvider.ContainerControl = this;
			// 
			// helpProvider
			// 
			resources.ApplyResources(this.helpProvider, "helpProvider");
			// 
			// FilterPropertiesDialog
			// 
			this.AcceptButton = this.okButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.tableSelector);
			this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			this.helpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FilterPropertiesDialog";
			this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.Load += new System.EventHandler(this.FilterPropertiesDialog_Load);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FilterPropertiesDialog_FormClosing);
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			this.filterSettingsGroupBox.ResumeLayout(false);
			this.listBoxFilterSettingsPanel.ResumeLayout(false);
			this.listBoxFilterSettingsPanel.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.listBoxFilterNumberOfRowsNumericUpDown)).EndInit();
			this.treeFilterSettingsPanel.ResumeLayout(false);
			this.treeFilterSettingsPanel.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.hierarchyFilterNumberOfRowsNumericUpDown)).EndInit();
			this.rangeFilterSettingsPanel.ResumeLayout(false);
			this.rangeFilterSettingsPanel.PerformLayout();
			this.sortContextMenuStrip.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
			this.ResumeLayout(false);
		}
	}
}
