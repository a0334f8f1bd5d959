/*
 * Edits a relation builder that joins a foreign-key table or custom query to a primary-key table
 * through up to three column pairs and a join type. On Load, both table pickers share one sorted
 * list of tables and custom queries, and the builder's current values are preselected. Picking a
 * table resolves its schema from the custom query itself, then from the model's schema, then by
 * loading it from the data source, and fills that side's column lists. Every selection or checkbox
 * change reruns validation to enable the save button. Saving writes everything back into the same
 * builder and generates a unique name when one is needed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Modeling;
using Elteno.Dxp.Data.Access.QueryExecution;
using Elteno.Dxp.Forms.Components;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Data.Access
{
	[DoNotUseOutsideAssembly]
	internal class TabularVirtualJoinViewsRelationDialog2 : Form
	{
		/// <summary>
		/// Supplies the execution context, the cached data schema that loaded schemas are merged
		/// into, the custom queries and the other relation builders.
		/// </summary>
		private readonly VirtualJoinViewsModel model;
		/// <summary>
		/// Edited in place: SaveButtonClick writes back into it, and a null Name marks a relation
		/// being added.
		/// </summary>
		private readonly DataAccessRelationBuilder builder;
		private readonly KeyedCollection<string, TableIdentifier> tableIdentifiers;

		/// <summary>
		/// Chained by the public constructor, so the controls exist before its body configures
		/// them.
		/// </summary>
		private TabularVirtualJoinViewsRelationDialog2()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Creates the dialog for a new relation (a builder without a name) or an existing one; only
		/// the join types the source supports are offered, in enum order.
		/// </summary>
		public TabularVirtualJoinViewsRelationDialog2(VirtualJoinViewsModel model, ConsolidatedAdapterCapabilities capabilities, DataAccessRelationBuilder builder, KeyedCollection<string, TableIdentifier> tableIdentifiers) : this()
		{
			this.model = model;
			this.builder = builder;
			this.tableIdentifiers = tableIdentifiers;

			IReadOnlyList<DataRelationJoinType> supportedJoinTypes = capabilities.SupportedJoinTypes;
			joinTypeComboBox.DisplayMember = "Value";
			joinTypeComboBox.ValueMember = "Key";
			Dictionary<DataRelationJoinType, string> joinTypes = new Dictionary<DataRelationJoinType, string>();
			foreach (DataRelationJoinType joinType in Enum.GetValues(typeof(DataRelationJoinType)).Cast<DataRelationJoinType>())
			{
				if (supportedJoinTypes.Contains(joinType))
				{
					joinTypes.Add(joinType, GetDisplayName(joinType));
				}
			}
			// A BindingSource over the dictionary exposes KeyValuePair items, which is why
			// DisplayMember is "Value" (the localized name) and ValueMember is "Key" (the enum).
			joinTypeComboBox.DataSource = new BindingSource(joinTypes, null);
			joinTypeComboBox.SelectedValue = builder.JoinType;
			// With one option or none the choice is locked; with none the label is dimmed too.
			joinTypeComboBox.Enabled = supportedJoinTypes.Count > 1;
			joinTypeLabel.Enabled = supportedJoinTypes.Count > 0;
		}

		/// <summary>
		/// The getter always yields the first pair and yields the second and third only while their
		/// checkboxes are checked; it reads the controls lazily, so each enumeration sees the
		/// current state, and unselected combo boxes give null items.
		/// </summary>
		private IEnumerable<Tuple<string, string>> ColumnPairComboBoxValues
		{
			get
			{
				yield return Tuple.Create(
					(string)foreignKeyColumn1ComboBox.SelectedItem,
					(string)primaryKeyColumn1ComboBox.SelectedItem);

				if (secondColumnPairCheckBox.Checked)
				{
					yield return Tuple.Create(
						(string)foreignKeyColumn2ComboBox.SelectedItem,
						(string)primaryKeyColumn2ComboBox.SelectedItem);
				}

				if (thirdColumnPairCheckBox.Checked)
				{
					yield return Tuple.Create(
						(string)foreignKeyColumn3ComboBox.SelectedItem,
						(string)primaryKeyColumn3ComboBox.SelectedItem);
				}
			}

			set
			{
				// Materialized so the length checks and indexing below see one snapshot; zero
				// pairs leaves the first pair's selections unchanged.
				Tuple<string, string>[] values = value.ToArray();

				if (values.Length > 0)
				{
					foreignKeyColumn1ComboBox.SelectedItem = values[0].Item1;
					primaryKeyColumn1ComboBox.SelectedItem = values[0].Item2;
				}

				if (values.Length > 1)
				{
					foreignKeyColumn2ComboBox.SelectedItem = values[1].Item1;
					primaryKeyColumn2ComboBox.SelectedItem = values[1].Item2;
					// Changing Checked fires the checkbox handlers, which enable the matching
					// combo boxes; unchecking the second also unchecks the third there.
					secondColumnPairCheckBox.Checked = true;
				}
				else
				{
					secondColumnPairCheckBox.Checked = false;
				}

				if (values.Length > 2)
				{
					foreignKeyColumn3ComboBox.SelectedItem = values[2].Item1;
					primaryKeyColumn3ComboBox.SelectedItem = values[2].Item2;
					thirdColumnPairCheckBox.Checked = true;
				}
				else
				{
					thirdColumnPairCheckBox.Checked = false;
				}
			}
		}

		/// <summary>
		/// Every enum member needs a case here, because the constructor calls this for each
		/// supported value and an unlisted one throws.
		/// </summary>
		private static string GetDisplayName(DataRelationJoinType joinType)
		{
			switch (joinType)
			{
				case DataRelationJoinType.Cross:
					return Resources.EditVirtualJoinViewsRelation_CrossJoin;

				case DataRelationJoinType.FullOuter:
					return Resources.EditVirtualJoinViewsRelation_FullOuterJoin;

				case DataRelationJoinType.Inner:
					return Resources.EditVirtualJoinViewsRelation_InnerJoin;

				case DataRelationJoinType.LeftOuter:
					return Resources.EditVirtualJoinViewsRelation_LeftOuterJoin;

				case DataRelationJoinType.RightOuter:
					return Resources.EditVirtualJoinViewsRelation_RightOuterJoin;

				default:
					throw new EnumNotImplementedException<DataRelationJoinType>(joinType);
			}
		}

		private static void SetComboBoxItems(ComboBox comboBox, Object[] items)
		{
			// BeginUpdate/EndUpdate suppress repainting while the list is replaced; replacing the
			// items drops any previous selection.
			comboBox.BeginUpdate();
			comboBox.Items.Clear();
			comboBox.Items.AddRange(items);
			comboBox.EndUpdate();
		}

		private void AddVirtualJoinViewsRelationDialogLoad(object sender, EventArgs e)
		{
			// Groups are shown only when the identifiers span more than one DisplayGroup: all in
			// "dbo" shows "Orders", while "dbo" plus "sales" shows "dbo.Orders".
			bool showGroup = tableIdentifiers
				.Select(ti => ti.DisplayGroup)
				.Distinct()
				.Count() > 1;

			VirtualComboBoxItemCollection tablesAndQueries = null;

			// tablesAndQueries is assigned inside the progress operation and read once that
			// operation has returned.
			DataAdapterUtilities.ExecuteProgressOperation(
				model.ExecutionContext,
				Resources.ListTablesProgressTitle,
				Resources.ListTablesProgressDescription,
				() =>
				{
					// Only identifiers allowing custom relations are offered, custom queries are
					// all added, and the combined list is sorted by display text, ignoring case in
					// the current culture.
					IOrderedEnumerable<TableListItem> items = tableIdentifiers
						.Where(ti => ti.SupportsCustomRelations)
						.Select(ti => new TableListItem(ti, showGroup))
						.Concat(model.ModellingBuilder.CustomQueries.Select(cq => new TableListItem(cq)))
						.OrderBy(x => x.ToString(), StringComparer.CurrentCultureIgnoreCase);

					tablesAndQueries = new VirtualComboBoxItemCollection(items);
				});

			// Both pickers share one item collection.
			foreignKeyTableComboBox.Items = tablesAndQueries;
			primaryKeyTableComboBox.Items = tablesAndQueries;

			// Matched by UnderlyingTableName, which for a custom query is its schema Name; no
			// match leaves the picker empty.
			foreignKeyTableComboBox.SelectedItem = tablesAndQueries.FirstOrDefault(
				x => ((TableListItem)x).UnderlyingTableName == builder.ForeignKeyTableName);

			primaryKeyTableComboBox.SelectedItem = tablesAndQueries.FirstOrDefault(
				x => ((TableListItem)x).UnderlyingTableName == builder.PrimaryKeyTableName);

			// Comes after the table selections, since the column combo boxes hold names only once
			// a table handler has filled them.
			ColumnPairComboBoxValues = builder.ColumnNamePairs;

			// Called directly because CheckedChanged does not fire when the setter leaves a
			// checkbox at its existing value, yet the enabled states still need syncing.
			SecondColumnPairCheckBoxCheckedChanged(this, EventArgs.Empty);
			ThirdColumnPairCheckBoxCheckedChanged(this, EventArgs.Empty);

			// Only a null name counts as adding here, while SaveButtonClick also generates a name
			// for an empty one.
			bool adding = builder.Name == null;

			saveButton.Text = adding
				? Resources.VirtualJoinViewRelationAddButton
				: Resources.VirtualJoinViewRelationSaveButton;

			Text = adding
				? Resources.VirtualJoinViewRelationNewCaption
				: Resources.VirtualJoinViewRelationEditCaption;
		}

		private void ForeignKeyTableComboBoxSelectedItemChanged(object sender, EventArgs e)
		{
			TableListItem selectedItem = (TableListItem)foreignKeyTableComboBox.SelectedItem;
			// Returning early also covers the reentry caused when a failed load clears the
			// selection below.
			if (selectedItem == null)
			{
				return;
			}

			// Schema lookup order: the custom query's own schema, then the model's cached table
			// with the identifier's name, then a load from the data source.
			DataTableSchema foreignKeyTableSchema = selectedItem.CustomQuery
				?? model.DataSchema.Tables
					.SingleOrDefault(t => t.Name == selectedItem.TableIdentifier.Name)?
					.AsImmutable()
				?? LoadTableSchemaWithProgress(selectedItem.TableIdentifier);

			// A failed or cancelled load clears the selection and empties the column lists.
			if (foreignKeyTableSchema == null)
			{
				foreignKeyTableComboBox.SelectedItem = null;
			}

			string[] columnNames = foreignKeyTableSchema?.Columns.Select(c => c.Name).ToArray() ?? Array.Empty<string>();

			SetComboBoxItems(foreignKeyColumn1ComboBox, columnNames);
			SetComboBoxItems(foreignKeyColumn2ComboBox, columnNames);
			SetComboBoxItems(foreignKeyColumn3ComboBox, columnNames);

			UpdateSaveButtonState();
		}

		private void PrimaryKeyTableComboBoxSelectedItemChanged(object sender, EventArgs e)
		{
			TableListItem selectedItem = (TableListItem)primaryKeyTableComboBox.SelectedItem;
			if (selectedItem == null)
			{
				return;
			}

			// Same lookup order as the foreign-key handler, written as separate steps.
			DataTableSchema primaryKeyTableSchema = selectedItem.CustomQuery;

			if (primaryKeyTableSchema == null)
			{
				primaryKeyTableSchema = model.DataSchema.Tables
					.SingleOrDefault(t => t.Name == selectedItem.TableIdentifier.Name)?
					.AsImmutable();
			}

			if (primaryKeyTableSchema == null)
			{
				primaryKeyTableSchema = LoadTableSchemaWithProgress(selectedItem.TableIdentifier);
			}

			if (primaryKeyTableSchema == null)
			{
				primaryKeyTableComboBox.SelectedItem = null;

				Object[] items = Array.Empty<Object>();
				SetComboBoxItems(primaryKeyColumn1ComboBox, items);
				SetComboBoxItems(primaryKeyColumn2ComboBox, items);
				SetComboBoxItems(primaryKeyColumn3ComboBox, items);
			}
			else
			{
				string[] columnNames = primaryKeyTableSchema
					.Columns.Select(c => c.Name).ToArray();

				SetComboBoxItems(primaryKeyColumn1ComboBox, columnNames);
				SetComboBoxItems(primaryKeyColumn2ComboBox, columnNames);
				SetComboBoxItems(primaryKeyColumn3ComboBox, columnNames);
			}

			UpdateSaveButtonState();
		}

		/// <summary>
		/// Returns null on cancellation, or on failure after showing the error dialog; on success
		/// the schema is merged into the model, which SaveButtonClick relies on when it calls
		/// Single on the model's tables.
		/// </summary>
		private DataTableSchema LoadTableSchemaWithProgress(TableIdentifier tableIdentifier)
		{
			DataAdapterMethodResult<IReadOnlyList<DataTableSchema>> result = null;
			try
			{
				// Holding Shift as the load starts adds a five-second pause with a cancel check
				// inside the operation; the key state is read before the operation begins.
				Boolean delay = ModifierKeys == Keys.Shift;

				DataAdapterUtilities.ExecuteProgressOperation(
					model.ExecutionContext,
					Resources.GetSchemaProgressTitle,
					Resources.GetSchemaProgressDescription,
					() =>
					{
						if (delay)
						{
							System.Threading.Thread.Sleep(5000);
							ProgressService.CurrentProgress.CheckCancel();
						}

						result = model.DataSource.DataSourceLink.GetTableSchemas(
							model.ExecutionContext,
							model.TransientCredentials,
							default,
							new[] { tableIdentifier });
					});
			}
			catch (ProgressCanceledException)
			{
				return null;
			}

			if (!result.Successful)
			{
				using (DataAdapterErrorDialog errorDialog = new DataAdapterErrorDialog(result.Error, false))
				{
					errorDialog.ShowDialog(this);
					return null;
				}
			}

			model.MergeIntoSchema(result.Content);
			// Single requires the source to return exactly one schema for the one identifier
			// requested.
			return result.Content.Single();
		}

		private void AnyColumnComboBoxSelectedIndexChanged(object sender, EventArgs e)
		{
			UpdateSaveButtonState();
		}

		/// <summary>
		/// The third pair is enabled only while the second is checked, so unchecking the second
		/// unchecks the third and clears the second pair's selections.
		/// </summary>
		private void SecondColumnPairCheckBoxCheckedChanged(object sender, EventArgs e)
		{
			primaryKeyColumn2ComboBox.Enabled = secondColumnPairCheckBox.Checked;
			foreignKeyColumn2ComboBox.Enabled = secondColumnPairCheckBox.Checked;
			thirdColumnPairCheckBox.Enabled = secondColumnPairCheckBox.Checked;

			if (!secondColumnPairCheckBox.Checked)
			{
				thirdColumnPairCheckBox.Checked = false;

				primaryKeyColumn2ComboBox.SelectedItem = null;
				foreignKeyColumn2ComboBox.SelectedItem = null;
			}

			UpdateSaveButtonState();
		}

		private void ThirdColumnPairCheckBoxCheckedChanged(object sender, EventArgs e)
		{
			primaryKeyColumn3ComboBox.Enabled = thirdColumnPairCheckBox.Checked;
			foreignKeyColumn3ComboBox.Enabled = thirdColumnPairCheckBox.Checked;

			UpdateSaveButtonState();
		}

		/// <summary>
		/// Runs before the dialog closes, because saveButton's DialogResult is OK.
		/// </summary>
		private void SaveButtonClick(object sender, EventArgs e)
		{
			TableListItem foreignTableItem = (TableListItem)foreignKeyTableComboBox.SelectedItem;
			TableListItem primaryTableItem = (TableListItem)primaryKeyTableComboBox.SelectedItem;

			// Single finds a table schema because the selection handler either found it in the
			// model or merged it in after loading.
			DataTableSchema foreignTableSchema = foreignTableItem.CustomQuery
				?? model.DataSchema.Tables.Single(t => t.Name == foreignTableItem.UnderlyingTableName).AsImmutable();

			DataTableSchema primaryTableSchema = primaryTableItem.CustomQuery
				?? model.DataSchema.Tables.Single(t => t.Name == primaryTableItem.UnderlyingTableName).AsImmutable();

			// A name is generated for a new or unnamed relation, or when either table changed;
			// otherwise the existing name is kept.
			if (String.IsNullOrEmpty(builder.Name)
				|| foreignTableSchema.Name != builder.ForeignKeyTableName
				|| primaryTableSchema.Name != builder.PrimaryKeyTableName)
			{
				var existingNames = new HashSet<string>(
					model.DataSchema.Relations
						.Select(r => r.Name));

				// The builder's own current name is left out of the other builders' names so it
				// does not count against itself.
				existingNames.UnionWith(model.ModellingBuilder.RelationBuilders
					.Select(rb => rb.Name)
					.Where(n => n != builder.Name));

				// Uses the invariant culture so the generated name does not depend on the user's
				// locale. For example, "Orders" and "Customers" give
				// "EltenoCustomRelation_FK_Orders_Customers" before the uniqueness check.
				string candidate = Localization.FormatInvariant(
					"EltenoCustomRelation_FK_{0}_{1}",
					foreignTableSchema.DisplayName,
					primaryTableSchema.DisplayName);

				builder.Name = Elteno.Dxp.Data.NameString.CreateUniqueName(candidate, existingNames);
			}
			
			builder.ForeignKeyTableName = foreignTableSchema.Name;
			builder.PrimaryKeyTableName = primaryTableSchema.Name;

			// Replaced wholesale, in the order the getter yields the pairs.
			builder.ColumnNamePairs.Clear();
			builder.ColumnNamePairs.AddRange(ColumnPairComboBoxValues);

			// Null when no join types are offered, in which case the builder keeps its join type.
			if (joinTypeComboBox.SelectedValue != null)
			{
				builder.JoinType = (DataRelationJoinType)joinTypeComboBox.SelectedValue;
			}
		}

		private void HelpButtonClick(object sender, EventArgs e)
		{
			Help.ShowHelp(this, helpProvider.HelpNamespace,
				helpProvider.GetHelpNavigator(this),
				helpProvider.GetHelpKeyword(this));
		}

		private void UpdateSaveButtonState()
		{
			saveButton.Enabled = ValidateColumnPairComboBoxValues();
		}

		/// <summary>
		/// Valid when every active pair has both columns and no column repeats on the same side:
		/// (A,X),(B,Y) passes, (A,X),(A,Y) fails and (A,X),(B,X) fails, while one column may appear
		/// on both sides.
		/// </summary>
		private bool ValidateColumnPairComboBoxValues()
		{
			var pairValues = ColumnPairComboBoxValues.ToList();

			if (pairValues.Any(value => value.Item1 == null || value.Item2 == null))
			{
				return false;
			}

			var foreignKeyColumnNames = pairValues.Select(i => i.Item1).ToList();

			if (foreignKeyColumnNames.Count > foreignKeyColumnNames.Distinct().Count())
			{
				return false;
			}

			var primaryKeyColumnNames = pairValues.Select(i => i.Item2).ToList();

			if (primaryKeyColumnNames.Count > primaryKeyColumnNames.Distinct().Count())
			{
				return false;
			}

			return true;
		}

		protected override void Dispose(Boolean disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}

			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Text, layout and help settings come from the form's resources, and the event
		/// subscriptions here are the only link to the handlers above.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources =
				new System.ComponentModel.ComponentResourceManager(typeof(TabularVirtualJoinViewsRelationDialog2));

			this.saveButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.foreignKeyTableLabel = new System.Windows.Forms.Label();
			this.primaryKeyTableLabel = new System.Windows.Forms.Label();
			this.foreignKeyColumnsLabel = new System.Windows.Forms.Label();
			this.primaryKeyColumnsLabel = new System.Windows.Forms.Label();
			this.foreignKeyColumn3ComboBox = new System.Windows.Forms.ComboBox();
			this.foreignKeyColumn2ComboBox = new System.Windows.Forms.ComboBox();
			this.primaryKeyColumn1ComboBox = new System.Windows.Forms.ComboBox();
			this.primaryKeyColumn2ComboBox = new System.Windows.Forms.ComboBox();
			this.foreignKeyColumn1ComboBox = new System.Windows.Forms.ComboBox();
			this.primaryKeyColumn3ComboBox = new System.Windows.Forms.ComboBox();
			this.foreignKeyPanel = new System.Windows.Forms.Panel();
			this.foreignKeyTableComboBox = new VirtualComboBox();
			this.joinTypeLabel = new System.Windows.Forms.Label();
			this.joinTypeComboBox = new System.Windows.Forms.ComboBox();
			this.thirdColumnPairCheckBox = new System.Windows.Forms.CheckBox();
			this.secondColumnPairCheckBox = new System.Windows.Forms.CheckBox();
			this.primaryKeyPanel = new System.Windows.Forms.Panel();
			this.primaryKeyTableComboBox = new VirtualComboBox();
			this.splitPanel = new System.Windows.Forms.TableLayoutPanel();
			this.helpButton = new System.Windows.Forms.Button();
			this.helpProvider = new Elteno.Dxp.Forms.DxpHelpProvider();
			this.foreignKeyPanel.SuspendLayout();
			this.primaryKeyPanel.SuspendLayout();
			this.splitPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// saveButton
			// 
			resources.ApplyResources(this.saveButton, "saveButton");
			this.saveButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.saveButton.Name = "saveButton";
			this.helpProvider.SetShowHelp(this.saveButton, ((bool)(resources.GetObject("saveButton.ShowHelp"))));
			this.saveButton.UseVisualStyleBackColor = true;
			this.saveButton.Click += new System.EventHandler(this.SaveButtonClick);
			// 
			// cancelButton
			// 
			resources.ApplyResources(this.cancelButton, "cancelButton");
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Name = "cancelButton";
			this.helpProvider.SetShowHelp(this.cancelButton, ((bool)(resources.GetObject("cancelButton.ShowHelp"))));
			this.cancelButton.UseVisualStyleBackColor = true;
			// 
			// foreignKeyTableLabel
			// 
			resources.ApplyResources(this.foreignKeyTableLabel, "foreignKeyTableLabel");
			this.foreignKeyTableLabel.Name = "foreignKeyTableLabel";
			this.helpProvider.SetShowHelp(this.foreignKeyTableLabel, ((bool)(resources.GetObject("foreignKeyTableLabel.ShowHelp"))));
			// 
			// primaryKeyTableLabel
			// 
			resources.ApplyResources(this.primaryKeyTableLabel, "primaryKeyTableLabel");
			this.primaryKeyTableLabel.Name = "primaryKeyTableLabel";
			this.helpProvider.SetShowHelp(this.primaryKeyTableLabel, ((bool)(resources.GetObject("primaryKeyTableLabel.ShowHelp"))));
			// 
			// foreignKeyColumnsLabel
			// 
			resources.ApplyResources(this.foreignKeyColumnsLabel, "foreignKeyColumnsLabel");
			this.foreignKeyColumnsLabel.Name = "foreignKeyColumnsLabel";
			this.helpProvider.SetShowHelp(this.foreignKeyColumnsLabel, ((bool)(resources.GetObject("foreignKeyColumnsLabel.ShowHelp"))));
			// 
			// primaryKeyColumnsLabel
			// 
			resources.ApplyResources(this.primaryKeyColumnsLabel, "primaryKeyColumnsLabel");
			this.primaryKeyColumnsLabel.Name = "primaryKeyColumnsLabel";
			this.helpProvider.SetShowHelp(this.primaryKeyColumnsLabel, ((bool)(resources.GetObject("primaryKeyColumnsLabel.ShowHelp"))));
			// 
			// foreignKeyColumn3ComboBox
			// 
			resources.ApplyResources(this.foreignKeyColumn3ComboBox, "foreignKeyColumn3ComboBox");
			this.foreignKeyColumn3ComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.foreignKeyColumn3ComboBox.FormattingEnabled = true;
			this.foreignKeyColumn3ComboBox.Name = "foreignKeyColumn3ComboBox";
			this.helpProvider.SetShowHelp(this.foreignKeyColumn3ComboBox, ((bool)(resources.GetObject("foreignKeyColumn3ComboBox.ShowHelp"))));
			this.foreignKeyColumn3ComboBox.SelectedIndexChanged += new System.EventHandler(this.AnyColumnComboBoxSelectedIndexChanged);
			// 
			// foreignKeyColumn2ComboBox
			// 
			resources.ApplyResources(this.foreignKeyColumn2ComboBox, "foreignKeyColumn2ComboBox");
			this.foreignKeyColumn2ComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.foreignKeyColumn2ComboBox.FormattingEnabled = true;
			this.foreignKeyColumn2ComboBox.Name = "foreignKeyColumn2ComboBox";
			this.helpProvider.SetShowHelp(this.foreignKeyColumn2ComboBox, ((bool)(resources.GetObject("foreignKeyColumn2ComboBox.ShowHelp"))));
			this.foreignKeyColumn2ComboBox.SelectedIndexChanged += new System.EventHandler(this.AnyColumnComboBoxSelectedIndexChanged);
			// 
			// primaryKeyColumn1ComboBox
			// 
			resources.ApplyResources(this.primaryKeyColumn1ComboBox, "primaryKeyColumn1ComboBox");
			this.primaryKeyColumn1ComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.primaryKeyColumn1ComboBox.FormattingEnabled = true;
			this.primaryKeyColumn1ComboBox.Name = "primaryKeyColumn1ComboBox";
			this.helpProvider.SetShowHelp(this.primaryKeyColumn1ComboBox, ((bool)(resources.GetObject("primaryKeyColumn1ComboBox.ShowHelp"))));
			this.primaryKeyColumn1ComboBox.SelectedIndexChanged += new System.EventHandler(this.AnyColumnComboBoxSelectedIndexChanged);
			// 
			// primaryKeyColumn2ComboBox
			// 
			resources.ApplyResources(this.primaryKeyColumn2ComboBox, "primaryKeyColumn2ComboBox");
			this.primaryKeyColumn2ComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.primaryKeyColumn2ComboBox.FormattingEnabled = true;
			this.primaryKeyColumn2ComboBox.Name = "primaryKeyColumn2ComboBox";
			this.helpProvider.SetShowHelp(this.primaryKeyColumn2ComboBox, ((bool)(resources.GetObject("primaryKeyColumn2ComboBox.ShowHelp"))));
			this.primaryKeyColumn2ComboBox.SelectedIndexChanged += new System.EventHandler(this.AnyColumnComboBoxSelectedIndexChanged);
			// 
			// foreignKeyColumn1ComboBox
			// 
			resources.ApplyResources(this.foreignKeyColumn1ComboBox, "foreignKeyColumn1ComboBox");
			this.foreignKeyColumn1ComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.foreignKeyColumn1ComboBox.FormattingEnabled = true;
			this.foreignKeyColumn1ComboBox.Name = "foreignKeyColumn1ComboBox";
			this.helpProvider.SetShowHelp(this.foreignKeyColumn1ComboBox, ((bool)(resources.GetObject("foreignKeyColumn1ComboBox.ShowHelp"))));
			this.foreignKeyColumn1ComboBox.SelectedIndexChanged += new System.EventHandler(this.AnyColumnComboBoxSelectedIndexChanged);
			// 
			// primaryKeyColumn3ComboBox
			// 
			resources.ApplyResources(this.primaryKeyColumn3ComboBox, "primaryKeyColumn3ComboBox");
			this.primaryKeyColumn3ComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.primaryKeyColumn3ComboBox.FormattingEnabled = true;
			this.primaryKeyColumn3ComboBox.Name = "primaryKeyColumn3ComboBox";
			this.helpProvider.SetShowHelp(this.primaryKeyColumn3ComboBox, ((bool)(resources.GetObject("primaryKeyColumn3ComboBox.ShowHelp"))));
			this.primaryKeyColumn3ComboBox.SelectedIndexChanged += new System.EventHandler(this.AnyColumnComboBoxSelectedIndexChanged);
			// 
			// foreignKeyPanel
			// 
			resources.ApplyResources(this.foreignKeyPanel, "foreignKeyPanel");
			this.foreignKeyPanel.Controls.Add(this.foreignKeyTableComboBox);
			this.foreignKeyPanel.Controls.Add(this.joinTypeLabel);
			this.foreignKeyPanel.Controls.Add(this.joinTypeComboBox);
			this.foreignKeyPanel.Controls.Add(this.thirdColumnPairCheckBox);
			this.foreignKeyPanel.Controls.Add(this.secondColumnPairCheckBox);
			this.foreignKeyPanel.Controls.Add(this.foreignKeyTableLabel);
			this.foreignKeyPanel.Controls.Add(this.foreignKeyColumn3ComboBox);
			this.foreignKeyPanel.Controls.Add(this.foreignKeyColumnsLabel);
			this.foreignKeyPanel.Controls.Add(this.foreignKeyColumn1ComboBox);
			this.foreignKeyPanel.Controls.Add(this.foreignKeyColumn2ComboBox);
			this.foreignKeyPanel.Name = "foreignKeyPanel";
			this.helpProvider.SetShowHelp(this.foreignKeyPanel, ((bool)(resources.GetObject("foreignKeyPanel.ShowHelp"))));
			// 
			// foreignKeyTableComboBox
			// 
			resources.ApplyResources(this.foreignKeyTableComboBox, "foreignKeyTableComboBox");
			this.foreignKeyTableComboBox.Items = null;
			this.foreignKeyTableComboBox.Name = "foreignKeyTableComboBox";
			this.foreignKeyTableComboBox.SelectedItem = null;
			this.helpProvider.SetShowHelp(this.foreignKeyTableComboBox, ((bool)(resources.GetObject("foreignKeyTableComboBox.ShowHelp"))));
			this.foreignKeyTableComboBox.SelectedItemChanged += new System.EventHandler(this.ForeignKeyTableComboBoxSelectedItemChanged);
			// 
			// joinTypeLabel
			// 
			resources.ApplyResources(this.joinTypeLabel, "joinTypeLabel");
			this.joinTypeLabel.Name = "joinTypeLabel";
			this.helpProvider.SetShowHelp(this.joinTypeLabel, ((bool)(resources.GetObject("joinTypeLabel.ShowHelp"))));
			// 
			// joinTypeComboBox
			// 
			resources.ApplyResources(this.joinTypeComboBox, "joinTypeComboBox");
			this.joinTypeComboBox.DisplayMember = "Value";
			this.joinTypeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.joinTypeComboBox.FormattingEnabled = true;
			this.joinTypeComboBox.Name = "joinTypeComboBox";
			this.helpProvider.SetShowHelp(this.joinTypeComboBox, ((bool)(resources.GetObject("joinTypeComboBox.ShowHelp"))));
			this.joinTypeComboBox.ValueMember = "Key";
			// 
			// thirdColumnPairCheckBox
			// 
			resources.ApplyResources(this.thirdColumnPairCheckBox, "thirdColumnPairCheckBox");
			this.thirdColumnPairCheckBox.Name = "thirdColumnPairCheckBox";
			this.helpProvider.SetShowHelp(this.thirdColumnPairCheckBox, ((bool)(resources.GetObject("thirdColumnPairCheckBox.ShowHelp"))));
			this.thirdColumnPairCheckBox.UseVisualStyleBackColor = true;
			this.thirdColumnPairCheckBox.CheckedChanged += new System.EventHandler(this.ThirdColumnPairCheckBoxCheckedChanged);
			// 
			// secondColumnPairCheckBox
			// 
			resources.ApplyResources(this.secondColumnPairCheckBox, "secondColumnPairCheckBox");
			this.secondColumnPairCheckBox.Name = "secondColumnPairCheckBox";
			this.helpProvider.SetShowHelp(this.secondColumnPairCheckBox, ((bool)(resources.GetObject("secondColumnPairCheckBox.ShowHelp"))));
			this.secondColumnPairCheckBox.UseVisualStyleBackColor = true;
			this.secondColumnPairCheckBox.CheckedChanged += new System.EventHandler(this.SecondColumnPairCheckBoxCheckedChanged);
			// 
			// primaryKeyPanel
			// 
			resources.ApplyResources(this.primaryKeyPanel, "primaryKeyPanel");
			this.primaryKeyPanel.Controls.Add(this.primaryKeyTableComboBox);
			this.primaryKeyPanel.Controls.Add(this.primaryKeyTableLabel);
			this.primaryKeyPanel.Controls.Add(this.primaryKeyColumnsLabel);
			this.primaryKeyPanel.Controls.Add(this.primaryKeyColumn1ComboBox);
			this.primaryKeyPanel.Controls.Add(this.primaryKeyColumn3ComboBox);
			this.primaryKeyPanel.Controls.Add(this.primaryKeyColumn2ComboBox);
			this.primaryKeyPanel.Name = "primaryKeyPanel";
			this.helpProvider.SetShowHelp(this.primaryKeyPanel, ((bool)(resources.GetObject("primaryKeyPanel.ShowHelp"))));
			// 
			// primaryKeyTableComboBox
			// 
			resources.ApplyResources(this.primaryKeyTableComboBox, "primaryKeyTableComboBox");
			this.primaryKeyTableComboBox.Items = null;
			this.primaryKeyTableComboBox.Name = "primaryKeyTableComboBox";
			this.primaryKeyTableComboBox.SelectedItem = null;
			this.helpProvider.SetShowHelp(this.primaryKeyTableComboBox, ((bool)(resources.GetObject("primaryKeyTableComboBox.ShowHelp"))));
			this.primaryKeyTableComboBox.SelectedItemChanged += new System.EventHandler(this.PrimaryKeyTableComboBoxSelectedItemChanged);
			// 
			// splitPanel
			// 
			resources.ApplyResources(this.splitPanel, "splitPanel");
			this.splitPanel.Controls.Add(this.foreignKeyPanel, 0, 0);
			this.splitPanel.Controls.Add(this.primaryKeyPanel, 1, 0);
			this.splitPanel.Name = "splitPanel";
			this.helpProvider.SetShowHelp(this.splitPanel, ((bool)(resources.GetObject("splitPanel.ShowHelp"))));
			// 
			// helpButton
			// 
			resources.ApplyResources(this.helpButton, "helpButton");
			this.helpButton.Name = "helpButton";
			this.helpProvider.SetShowHelp(this.helpButton, ((bool)(resources.GetObject("helpButton.ShowHelp"))));
			this.helpButton.UseVisualStyleBackColor = true;
			this.helpButton.Click += new System.EventHandler(this.HelpButtonClick);
			// 
			// helpProvider
			// 
			resources.ApplyResources(this.helpProvider, "helpProvider");
			// 
			// TabularVirtualJoinViewsRelationDialog2
			// 
			resources.ApplyResources(this, "$this");
			this.AcceptButton = this.saveButton;
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.Controls.Add(this.helpButton);
			this.Controls.Add(this.splitPanel);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.saveButton);
			this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			this.helpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "TabularVirtualJoinViewsRelationDialog2";
			this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.Load += new System.EventHandler(this.AddVirtualJoinViewsRelationDialogLoad);
			this.foreignKeyPanel.ResumeLayout(false);
			this.foreignKeyPanel.PerformLayout();
			this.primaryKeyPanel.ResumeLayout(false);
			this.primaryKeyPanel.PerformLayout();
			this.splitPanel.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		#endregion

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button saveButton;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.Label foreignKeyTableLabel;
		private System.Windows.Forms.Label primaryKeyTableLabel;
		private System.Windows.Forms.Label foreignKeyColumnsLabel;
		private System.Windows.Forms.Label primaryKeyColumnsLabel;
		private System.Windows.Forms.ComboBox foreignKeyColumn3ComboBox;
		private System.Windows.Forms.ComboBox foreignKeyColumn2ComboBox;
		private System.Windows.Forms.ComboBox primaryKeyColumn1ComboBox;
		private System.Windows.Forms.ComboBox primaryKeyColumn2ComboBox;
		private System.Windows.Forms.ComboBox foreignKeyColumn1ComboBox;
		private System.Windows.Forms.ComboBox primaryKeyColumn3ComboBox;
		private System.Windows.Forms.Panel foreignKeyPanel;
		private System.Windows.Forms.Panel primaryKeyPanel;
		private System.Windows.Forms.TableLayoutPanel splitPanel;
		private System.Windows.Forms.CheckBox thirdColumnPairCheckBox;
		private System.Windows.Forms.CheckBox secondColumnPairCheckBox;
		private System.Windows.Forms.Button helpButton;
		private Elteno.Dxp.Forms.DxpHelpProvider helpProvider;
		private System.Windows.Forms.Label joinTypeLabel;
		private System.Windows.Forms.ComboBox joinTypeComboBox;
		/// <summary>
		/// Table pickers use VirtualComboBox, which raises SelectedItemChanged and is bound to the
		/// shared item collection.
		/// </summary>
		private VirtualComboBox foreignKeyTableComboBox;
		private VirtualComboBox primaryKeyTableComboBox;

		/// <summary>
		/// Wraps either a table identifier or a custom query schema; each constructor sets one of
		/// the two and leaves the other null.
		/// </summary>
		private class TableListItem : VirtualComboBoxItem
		{
			private readonly TableIdentifier tableIdentifier;
			private readonly DataTableSchema customQuery;
			private readonly string displayName;

			public TableListItem(TableIdentifier tableIdentifier, bool showGroup)
			{
				this.tableIdentifier = tableIdentifier;

				if (showGroup)
				{
					displayName = Localization.FormatInvariant("{0}.{1}", tableIdentifier.DisplayGroup, tableIdentifier.DisplayName);
				}
				else
				{
					displayName = tableIdentifier.DisplayName;
				}
			}

			public TableListItem(DataTableSchema customQuery)
			{
				this.customQuery = customQuery;
				displayName = customQuery.DisplayName;
			}

			public TableIdentifier TableIdentifier => tableIdentifier;

			public DataTableSchema CustomQuery => customQuery;

			/// <summary>
			/// Matched against the builder's table names on Load and used to find the schema in the
			/// model on save.
			/// </summary>
			public string UnderlyingTableName => customQuery == null ? tableIdentifier.Name : customQuery.Name;

			public override string DisplayName => displayName;

			/// <summary>
			/// Drives the case-insensitive sort of the picker list.
			/// </summary>
			public override string ToString() => displayName;
		}
	}
}
