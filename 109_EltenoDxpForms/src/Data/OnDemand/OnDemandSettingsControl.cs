/*
 * Shows the on-demand loading parameters (named, procedure and column filter) in a read-only grid,
 * lets the user define or clear an input per parameter through a dialog, and exposes the resulting
 * settings, refresh mode and caching flag. Initialize must run first: it sets DataManager and the
 * shared display visitor before assigning Metadata, because building the rows captures that
 * visitor. Each row keeps its value in its Tag and renders it through the visitor, while the
 * DataOnDemandSettings object holds the same values keyed by parameter, and the handlers update
 * both together. When any input's expressions reach a continuously streaming table or a
 * streaming-dependent selection, automatic refresh is unchecked and its checkbox disabled. Search
 * text filters the rows held by the search provider, which then repopulates the grid.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.SyntaxTree;
using Elteno.Dxp.Data.OnDemand;
using Elteno.Dxp.Forms.Components;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

using Document = Elteno.Dxp.Application.Document;
using Resources = Elteno.Dxp.Forms.Properties.Resources;

namespace Elteno.Dxp.Forms.Data.OnDemand
{
	/// <exclude/>
	[DoNotUseOutsideAssembly]
	internal partial class OnDemandSettingsControl : UserControl
	{
		#region Nested types

		/// <summary>
		/// Grid row bound to one parameter, with five text cells in the designer's column order:
		/// name, type, data type, required, input.
		/// </summary>
		private sealed class ParameterDataGridViewRow : DataGridViewRow, INamable, ISearchablePropertyContainer
		{
			/// <summary>
			/// Assigned only by Initialize; the ParameterValue setter writes to it, so Initialize
			/// must run before a value is assigned.
			/// </summary>
			DataGridViewCell inputCell;

			/// <summary>
			/// Index i matches Cells[i]. Entry 0 is null and the lookup loop starts at 1, so the
			/// name cell is never matched by property name; the name is exposed through
			/// INamable.Name instead.
			/// </summary>
			private static readonly string[] SearchPropertyNames =
				new[]
				{
					null,
					Resources.OnDemandSettingsColumnType,
					Resources.OnDemandSettingsColumnDataType,
					Resources.OnDemandSettingsColumnRequired,
					Resources.OnDemandSettingsColumnInput
				};

			/// <summary>
			/// Creates no cells; callers invoke Initialize afterwards. The height of 16 matches the
			/// grid's RowTemplate height.
			/// </summary>
			public ParameterDataGridViewRow(DataOnDemandParameter parameter, string displayName, string parameterType, GetDisplayValueVisitor visitor)
			{
				Parameter = parameter;
				ParameterDisplayName = displayName;
				ParameterDisplayType = parameterType;
				DisplayValueVisitor = visitor;

				Height = 16;
			}

			string INamable.Name
			{
				get { return ParameterDisplayName; }
			}

			public DataOnDemandParameter Parameter { get; private set; }

			/// <summary>
			/// The value lives in the row's Tag. Setting it re-renders the input cell: for example,
			/// null on a parameter with a defined prompt shows the prompt-in-connection text, and
			/// null otherwise shows an empty cell.
			/// </summary>
			public DataOnDemandParameterValue ParameterValue
			{
				get { return Tag as DataOnDemandParameterValue; }
				set
				{
					Tag = value;

					if (value != null)
					{
						// The visitor is shared by all rows and overwritten on each Accept, so its
						// results are read immediately afterwards.
						value.Accept(DisplayValueVisitor);
						inputCell.Value = DisplayValueVisitor.DisplayValue;
						inputCell.ToolTipText = DisplayValueVisitor.ToolTip;
					}
					else
					{
						inputCell.Value = Parameter.HasDefinedPrompt ? Resources.LoadOnDemandPromptInConnection : string.Empty;
						inputCell.ToolTipText = string.Empty;
					}
				}
			}

			public string ParameterDisplayName { get; private set; }

			private string ParameterDisplayType { get; set; }

			private GetDisplayValueVisitor DisplayValueVisitor { get; set; }

			/// <summary>
			/// Cell order must match the grid columns. SortGridView relies on the required cell
			/// holding either the localized yes text or an empty string.
			/// </summary>
			public void Initialize()
			{
				AddCell(ParameterDisplayName);
				AddCell(ParameterDisplayType);
				AddCell(Parameter.DataType);
				AddCell(Parameter.Required ? Resources.OnDemandRequiredParameterYes : string.Empty);
				inputCell = AddCell(string.Empty);
			}

			/// <summary>
			/// Compares, case-insensitively in the current culture, against the localized column
			/// titles. For example, a name equal to the Required title in any casing returns
			/// Cells[3].Value; an unknown name throws.
			/// </summary>
			object ISearchablePropertyContainer.GetPropertyValue(string propertyName)
			{
				for (var i = 1; i < SearchPropertyNames.Length; ++i)
				{
					if (string.Equals(propertyName, SearchPropertyNames[i], StringComparison.CurrentCultureIgnoreCase))
					{
						return Cells[i].Value;
					}
				}

				throw ExceptionHelper.InvalidOperation("No such property");
			}

			/// <summary>
			/// Probes GetPropertyValue and treats an InvalidOperationException as the property
			/// being absent.
			/// </summary>
			bool ISearchablePropertyContainer.HasPropertyValue(string propertyName)
			{
				try
				{
					((ISearchablePropertyContainer)this).GetPropertyValue(propertyName);
				}
				catch (InvalidOperationException)
				{
					return false;
				}

				return true;
			}

			/// <summary>
			/// Returns the cell so that Initialize can keep a reference to the input cell.
			/// </summary>
			private DataGridViewCell AddCell(object value)
			{
				DataGridViewCell cell = new DataGridViewTextBoxCell();
				cell.Value = value;
				Cells.Add(cell);

				return cell;
			}
		}

		/// <summary>
		/// Turns a parameter value into grid text and a tooltip. Results are left in DisplayValue
		/// and ToolTip and replaced by the next visit.
		/// </summary>
		private class GetDisplayValueVisitor : IDataOnDemandParameterValueVisitor
		{
			#region Constructors

			public GetDisplayValueVisitor(DataManager dataManager)
			{
				DataManager = dataManager;
			}

			#endregion

			public string DisplayValue { get; private set; }

			public string ToolTip { get; private set; }

			private DataManager DataManager { get; }

			/// <summary>
			/// Invalid expressions, and those using preprocessor entities, are shown as raw text
			/// with no tooltip; otherwise the text is an invariant pretty print and the tooltip a
			/// pretty print with comments.
			/// </summary>
			public void Visit(DataOnDemandParameterExpressionValue value)
			{
				var parsed = ColumnExpressionParsed.Create(value.Expression, DataManager);
				if (!parsed.IsValid || parsed.IsPreprocessorEntitiesUsed)
				{
					DisplayValue = value.Expression;
					ToolTip = string.Empty;
					return;
				}

				DisplayValue = parsed.PrettyPrint(PrettyPrintContext.Invariant);
				ToolTip = parsed.PrettyPrint(PrettyPrintContext.DefaultWithComments);
			}

			/// <summary>
			/// The label format depends on whether the property belongs to the document, a table or
			/// a column.
			/// </summary>
			public void Visit(DataOnDemandParameterPropertyValue value)
			{
				ToolTip = string.Empty;

				switch (value.PropertyClass)
				{
					case DataPropertyClass.Document:
						DisplayValue = Localization.Format(Resources.InputAsDocumentProperty, value.PropertyName);
						break;
					case DataPropertyClass.Table:
						DisplayValue = Localization.Format(Resources.InputAsTableProperty, value.PropertyName);
						break;
					case DataPropertyClass.Column:
						DisplayValue = Localization.Format(Resources.InputAsColumnProperty, value.PropertyName);
						break;
				}
			}

			/// <summary>
			/// Visits each bound in turn and captures DisplayValue before the next visit overwrites
			/// it. With both bounds the two texts fill the range format; with one bound the
			/// lower-only or upper-only format is used. The ToolTip reset here is overwritten by
			/// whichever bound is visited last.
			/// </summary>
			public void Visit(DataOnDemandParameterValueRange value)
			{
				ToolTip = string.Empty;

				if (value.LowerBound != null)
				{
					if (value.UpperBound == null)
					{
						value.LowerBound.Accept(this);
						var original = DisplayValue;
						DisplayValue = Localization.FormatInvariant(Resources.OnDemandRangeFilterLowerBoundFormat, original);
					}
					else
					{
						value.LowerBound.Accept(this);
						var originalLowerBound = DisplayValue;

						value.UpperBound.Accept(this);
						var originalUpperBound = DisplayValue;

						DisplayValue = Localization.FormatInvariant(Resources.OnDemandRangeFilterFormat, originalLowerBound, originalUpperBound);
					}
				}
				else if (value.UpperBound != null)
				{
					value.UpperBound.Accept(this);
					var original = DisplayValue;
					DisplayValue = Localization.FormatInvariant(Resources.OnDemandRangeFilterUpperBoundFormat, original);
				}
			}
		}

		/// <summary>
		/// Collects every expression value, including those nested as range bounds; property values
		/// contribute nothing. The list only grows, so each check uses a new instance.
		/// </summary>
		private class GetExpressionValuesVisitor : IDataOnDemandParameterValueVisitor
		{
			public List<DataOnDemandParameterExpressionValue> ExpressionValues { get; } = new List<DataOnDemandParameterExpressionValue>();

			public void Visit(DataOnDemandParameterExpressionValue value)
			{
				this.ExpressionValues.Add(value);
			}

			public void Visit(DataOnDemandParameterPropertyValue value)
			{
			}

			public void Visit(DataOnDemandParameterValueRange value)
			{
				value.LowerBound?.Accept(this);
				value.UpperBound?.Accept(this);
			}
		}

		#endregion

		#region Public events

		/// <summary>
		/// Occurs when the value of one of the settings has been changed
		/// </summary>
		public event EventHandler SettingsChanged;

		/// <summary>
		/// Occurs when the value of one of the caching behavior properties has been changed
		/// </summary>
		public event EventHandler CachingBehaviorChanged;

		#endregion

		#region constructors

		/// <summary>
		/// Settings are created before InitializeComponent because the designer wires
		/// CheckedChanged and EnabledChanged handlers. InitializeComponent leaves components unset,
		/// so a container is created here to dispose the search provider along with the control.
		/// </summary>
		public OnDemandSettingsControl()
		{
			settings = new DataOnDemandSettings();
			InitializeComponent();

			if (components == null)
			{
				components = new Container();
			}
			searchProvider = new SearchProvider<ParameterDataGridViewRow>(searchTextBox);
			components.Add(searchProvider);
		}

		/// <summary>
		/// Holds every parameter row; the grid shows only the subset that passes the current
		/// search.
		/// </summary>
		private readonly SearchProvider<ParameterDataGridViewRow> searchProvider;
		private DataOnDemandSettings settings;

		#endregion

		/// <summary>
		/// Clears the settings and rebuilds the rows in this order: named, procedure, then filter
		/// parameters. New rows get no ParameterValue, so their input cells stay empty until
		/// Settings or DefineInput assigns one.
		/// </summary>
		internal DataOnDemandMetadata Metadata
		{
			set
			{
				metaData = value;
				settings.Clear();

				var parameters = new List<ParameterDataGridViewRow>();

				foreach (var parameter in metaData.NamedParameters)
				{
					parameters.Add(CreateNamedParameterRow(parameter));
				}

				foreach (var parameter in metaData.ProcedureParameters)
				{
					parameters.Add(CreateProcedureParameterRow(parameter));
				}

				foreach (var parameter in metaData.FilterParameters)
				{
					parameters.Add(CreateColumnFilterRow(parameter));
				}

				searchProvider.SetValues(parameters);
				PopulateGridView();
				SortGridView();
			}
		}

		private DataOnDemandMetadata metaData;
		private IDataOnDemandDistinctValuesLoader distinctValuesLoader;
		private DataTable dataTableReference;

		internal IDataOnDemandDistinctValuesLoader DistinctValuesLoader
		{
			set { distinctValuesLoader = value; }
		}

		/// <summary>
		/// Asking for Automatic is turned into Manual, with the checkbox disabled, whenever any
		/// current value depends on streaming data.
		/// </summary>
		internal DataTableRefreshMode RefreshMode
		{
			get { return loadAutoCheckBox.Checked ? DataTableRefreshMode.Automatic : DataTableRefreshMode.Manual; }
			set
			{
				if (value == DataTableRefreshMode.Automatic && settings.GetAllValues().Any(DependsOnStreamingData))
				{
					value = DataTableRefreshMode.Manual;
					loadAutoCheckBox.Enabled = false;
				}
				loadAutoCheckBox.Checked = value == DataTableRefreshMode.Automatic;
			}
		}

		/// <summary>
		/// True when an expression in the value, including range bounds, parses validly and names a
		/// table that streams continuously, or names a table plus one of the expression's
		/// selections that depends on streaming data from it.
		/// </summary>
		private bool DependsOnStreamingData(DataOnDemandParameterValue arg)
		{
			var visitor = new GetExpressionValuesVisitor();
			arg.Accept(visitor);
			foreach (var value in visitor.ExpressionValues)
			{
				var parsed = ColumnExpressionParsed.Create(value.Expression, DataManager);
				if (parsed.IsValid)
				{
					foreach (var tableName in parsed.TableNames)
					{
						DataTable table;
						if (this.DataManager.Tables.TryGetValue(tableName, out table) && table.IsContinuousStreaming)
						{
							return true;
						}
						// Selections are checked only against a table that the lookup actually
						// returned.
						if (table != null)
						{
							foreach (var selName in value.SelectionNames)
							{
								Elteno.Dxp.Data.DataSelection selection;
								if (this.DataManager.TryGetSelection(selName, out selection) && selection.DependsOnStreamingData(table))
								{
									return true;
								}
							}
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Pushes each parameter's value into every row, including rows hidden by the search; a
		/// missing value clears the row's input. It then stores the settings, re-evaluates auto
		/// refresh, raises SettingsChanged, repopulates and re-sorts. A null argument is rejected.
		/// </summary>
		internal DataOnDemandSettings Settings
		{
			get { return settings; }
			private set
			{
				Robustness.ValidateArgumentNotNull("value", value);

				foreach (var row in searchProvider.GetAllValues())
				{
					row.ParameterValue = value[row.Parameter];
				}

				settings = value;
				OnSettingsChanged();
				PopulateGridView();
				SortGridView();
			}
		}

		internal bool AllowCaching
		{
			get { return allowCachingCheckbox.Checked; }
			set { allowCachingCheckbox.Checked = value; }
		}

		private DataManager DataManager { get; set; }

		private GetDisplayValueVisitor DisplayValueVisitor { get; set; }

		/// <summary>
		/// True for exactly one selected row; the designer also turns MultiSelect off.
		/// </summary>
		private bool HasValidSelection
		{
			get { return configurationGridView.SelectedRows.Count == 1; }
		}

		/// <summary>
		/// DataManager and the visitor must be set before Metadata, which builds the rows. With
		/// null settings, the empty settings left by Metadata stay in place. Setting AllowCaching
		/// to false raises CachingBehaviorChanged, because the checkbox starts checked.
		/// </summary>
		public void Initialize(DataManager dataManager, DataOnDemandMetadata metaData, DataTable dataTableReference, DataOnDemandSettings settings, bool allowCaching, IDataOnDemandDistinctValuesLoader distinctValuesLoader)
		{
			DataManager = dataManager;
			DisplayValueVisitor = new GetDisplayValueVisitor(dataManager);
			this.dataTableReference = dataTableReference;
			Metadata = metaData;
			this.distinctValuesLoader = distinctValuesLoader;
			AllowCaching = allowCaching;
			if (settings != null)
			{
				Settings = settings;
			}

			searchProvider.SearchChanged += SearchProvider_SearchChanged;
		}

		/// <summary>
		/// Starts with no settings and with caching allowed.
		/// </summary>
		public void Initialize(DataManager dataManager, DataOnDemandMetadata metaData, DataTable dataTableReference, IDataOnDemandDistinctValuesLoader distinctValuesLoader)
		{
			Initialize(dataManager, metaData, dataTableReference, null, true, distinctValuesLoader);
		}

		/// <summary>
		/// Relies on Initialize having supplied the metadata and data manager.
		/// </summary>
		public IList<string> ValidateSettings()
		{
			return metaData.ValidateSettings(settings, DataManager);
		}

		private ParameterDataGridViewRow CreateNamedParameterRow(DataOnDemandNamedParameter parameter)
		{
			var displayName = parameter.ParameterName;
			var row = new ParameterDataGridViewRow(parameter, displayName, Resources.OnDemandNamedParameterName, DisplayValueVisitor);
			row.Initialize();
			return row;
		}

		private ParameterDataGridViewRow CreateColumnFilterRow(DataOnDemandFilterParameter parameter)
		{
			var displayName = parameter.ColumnName;
			var row = new ParameterDataGridViewRow(parameter, displayName, Resources.OnDemandColumnFilterName, DisplayValueVisitor);
			row.Initialize();
			return row;
		}

		/// <summary>
		/// The display name joins procedure and parameter, e.g. "P" and "x" give "P.x".
		/// </summary>
		private ParameterDataGridViewRow CreateProcedureParameterRow(DataOnDemandProcedureParameter parameter)
		{
			var displayName = parameter.ProcedureName + "." + parameter.ParameterName;
			var row = new ParameterDataGridViewRow(parameter, displayName, Resources.OnDemandProcedureParameterName, DisplayValueVisitor);
			row.Initialize();
			return row;
		}

		/// <summary>
		/// A streaming dependency unchecks and disables auto refresh. Otherwise the checkbox is
		/// only re-enabled; its checked state is left as the user set it.
		/// </summary>
		private void OnSettingsChanged()
		{
			if (this.settings.GetAllValues().Any(this.DependsOnStreamingData))
			{
				this.loadAutoCheckBox.Checked = false;
				this.loadAutoCheckBox.Enabled = false;
			}
			else
			{
				this.loadAutoCheckBox.Enabled = true;
			}
			if (SettingsChanged != null)
			{
				SettingsChanged(this, EventArgs.Empty);
			}
		}

		private void OnCachingBehaviorChanged()
		{
			if (CachingBehaviorChanged != null)
			{
				CachingBehaviorChanged(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Rebuilds the grid from the filtered rows. The row objects are reused, so their values
		/// and input text survive a search.
		/// </summary>
		private void PopulateGridView()
		{
			var rows = searchProvider.GetFilteredValues();

			configurationGridView.Rows.Clear();

			foreach (var row in rows)
			{
				configurationGridView.Rows.Add(row);
			}
		}

		/// <summary>
		/// Suggests the markings that may hold a valid selection in the given table.
		/// </summary>
		private IList<string> GetDefaultSelections(DataTable table)
		{
			IList<string> selectionNames = new List<string>();
			foreach (var markingSelection in DataManager.Markings)
			{
				if (markingSelection.MayHaveValidSelection(table))
				{
					selectionNames.Add(markingSelection.Name);
				}
			}
			return selectionNames;
		}

		/// <summary>
		/// Chooses a suggested source table and selections for the dialog, in this priority: the
		/// first existing table named by a valid, preprocessor-free expression already in the
		/// settings (with that expression's selections); the document's active table; the data
		/// manager's default table; then any table. Each candidate after the first must differ from
		/// the table being configured. The chosen table may stay null.
		/// </summary>
		private InputControlSettings CreateInputControlSettings(ParameterDataGridViewRow row)
		{
			//try to find a default table reference from previously defined parameters in the settings
			DataTable table = null;
			IList<string> selectionNames = new List<string>();

			foreach (var onDemandParameter in metaData.Parameters)
			{
				var expression = settings[onDemandParameter] as DataOnDemandParameterExpressionValue;

				if (expression == null)
					continue;

				var parsed = ColumnExpressionParsed.Create(expression.Expression, DataManager);
				if (parsed.IsValid && !parsed.IsPreprocessorEntitiesUsed)
				{
					foreach (var tableName in parsed.TableNames)
					{
						if (DataManager.Tables.TryGetValue(tableName, out table))
						{
							selectionNames = expression.SelectionNames;
							break;
						}
					}

					if (table != null)
					{
						break;
					}
				}

			}

			if (table == null)
			{
				// go to the active table
				var document = ((DocumentNode)DataManager).Context.GetAncestor<Document>();
				if (document.ActiveDataTableReference != null && document.ActiveDataTableReference != dataTableReference)
				{
					table = document.ActiveDataTableReference;
					if (document.ActiveMarkingSelectionReference != null)
					{
						selectionNames.Add(document.ActiveMarkingSelectionReference.Name);
					}
					else
					{
						selectionNames = GetDefaultSelections(table);
					}
				}
			}

			// check for the default reference
			if (table == null && DataManager.Tables.DefaultTableReference != null && DataManager.Tables.DefaultTableReference != dataTableReference)
			{
				table = DataManager.Tables.DefaultTableReference;
				selectionNames = GetDefaultSelections(table);
			}

			// anything but our own datatable
			if (table == null)
			{
				foreach (var t in DataManager.Tables)
				{
					if (t != dataTableReference)
					{
						// found one
						table = t;
						selectionNames = GetDefaultSelections(table);
						break;
					}
				}
			}

			return new InputControlSettings(row.Parameter, dataTableReference, table, selectionNames, distinctValuesLoader, dataTableReference, settings);
		}

		/// <summary>
		/// Parameters with an Undefined data type are refused with an error. The dialog is
		/// pre-filled with the existing value. Cancelling, or closing without an input control,
		/// changes nothing; otherwise the row and the settings are updated together and the change
		/// is raised. The grid is not re-sorted afterwards.
		/// </summary>
		private void DefineInput(ParameterDataGridViewRow row)
		{
			if (row.Parameter.DataType == DataType.Undefined)
			{
				MessageBoxUtilities.ShowLocalizedError(this, Resources.OnDemandSettingsControl_UndefinedNotSupported);
				return;
			}

			var settings = CreateInputControlSettings(row);

			using (var d = new OnDemandDefineInputDialog(DataManager, row.ParameterDisplayName, settings))
			{
				if (row.ParameterValue != null)
				{
					d.ParameterValue = row.ParameterValue;
				}
				if (d.ShowDialog(this) != DialogResult.OK)
				{
					return;
				}

				if (d.CurrentInputControl == null)
				{
					return;
				}
				row.ParameterValue = d.CurrentInputControl.ParameterValue;
				this.settings[row.Parameter] = row.ParameterValue;
				OnSettingsChanged();
			}
		}

		/// <summary>
		/// The final sort, on the Required column in descending order, puts rows with the yes text
		/// ahead of empty ones. The first row is then selected, which enables the buttons through
		/// SelectionChanged.
		/// </summary>
		private void SortGridView()
		{
			configurationGridView.Sort(InputColumn, ListSortDirection.Descending);
			configurationGridView.Sort(RequiredColumn, ListSortDirection.Descending);
			configurationGridView.ClearSelection();
			if (configurationGridView.Rows.Count > 0)
			{
				configurationGridView.Rows[0].Selected = true;
			}
		}

		/// <summary>
		/// Shows a wait cursor while the grid is rebuilt and restores the control's own cursor even
		/// if rebuilding throws. Rows keep the search provider's order, since nothing re-sorts them
		/// here.
		/// </summary>
		private void SearchProvider_SearchChanged(object sender, EventArgs e)
		{
			Cursor.Current = Cursors.WaitCursor;
			try
			{
				PopulateGridView();
			}
			finally
			{
				Cursor.Current = this.Cursor;
			}
		}

		private void DefineInputButton_Click(object sender, EventArgs e)
		{
			if (!HasValidSelection)
			{
				return;
			}

			var row = configurationGridView.SelectedRows[0] as ParameterDataGridViewRow;
			if (row != null)
			{
				DefineInput(row);
			}
		}

		/// <summary>
		/// Clears the value of each selected row that has one, in both the row and the settings,
		/// raising SettingsChanged once per cleared row.
		/// </summary>
		private void ClearInputButton_Click(object sender, EventArgs e)
		{
			foreach (ParameterDataGridViewRow row in configurationGridView.SelectedRows)
			{
				if (row.ParameterValue != null)
				{
					row.ParameterValue = null;
					Settings[row.Parameter] = null;
					OnSettingsChanged();
				}
			}
		}

		/// <summary>
		/// Header double-clicks report row index -1 and are ignored.
		/// </summary>
		private void ConfigurationGridView_CellMouseDoubleClick(object sender, DataGridViewCellMouseEventArgs e)
		{
			if (e.RowIndex < 0)
			{
				return;
			}

			var row = configurationGridView.Rows[e.RowIndex] as ParameterDataGridViewRow;
			if (row != null)
			{
				DefineInput(row);
			}
		}

		/// <summary>
		/// The buttons work only while the control is enabled and exactly one row is selected.
		/// </summary>
		private void ConfigurationGridView_SelectionChanged(object sender, EventArgs e)
		{
			defineInputButton.Enabled = clearInputButton.Enabled = this.Enabled && HasValidSelection;
		}

		/// <summary>
		/// Sets the grid's colours by hand so that the read-only grid looks disabled, and restores
		/// the normal system colours when it is enabled again.
		/// </summary>
		private void OnDemandSettingsControl_EnabledChanged(object sender, EventArgs e)
		{
			if (this.Enabled)
			{
				configurationGridView.BackgroundColor = SystemColors.Window;
				configurationGridView.RowsDefaultCellStyle.BackColor = SystemColors.Window;
				configurationGridView.RowsDefaultCellStyle.ForeColor = SystemColors.ControlText;
				configurationGridView.RowsDefaultCellStyle.SelectionBackColor = SystemColors.Highlight;
				configurationGridView.RowsDefaultCellStyle.SelectionForeColor = SystemColors.HighlightText;
			}
			else
			{
				configurationGridView.BackgroundColor = SystemColors.Control;
				configurationGridView.RowsDefaultCellStyle.BackColor = SystemColors.Control;
				configurationGridView.RowsDefaultCellStyle.ForeColor = SystemColors.GrayText;
				configurationGridView.RowsDefaultCellStyle.SelectionBackColor = SystemColors.Control;
				configurationGridView.RowsDefaultCellStyle.SelectionForeColor = SystemColors.GrayText;
			}
		}

		/// <summary>
		/// A change in either direction is forwarded as CachingBehaviorChanged.
		/// </summary>
		private void AllowCachingCheckbox_CheckedChanged(object sender, EventArgs e)
		{
			OnCachingBehaviorChanged();
		}
	}
}
