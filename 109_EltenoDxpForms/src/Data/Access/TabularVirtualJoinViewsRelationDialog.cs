/*
 * Lets the user edit a relation held in a DataAccessRelationBuilder by choosing a foreign-key
 * table, a primary-key table, up to three column pairs and a join type. On Load the table combos
 * are filled from the schema and preset from the builder; picking a table refills that side's
 * three column combos. Every table, column or checkbox change re-runs validation, which enables or
 * disables the save button. Only the save click writes back to the builder, so cancelling leaves
 * it as it was.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Modeling;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Data.Access
{
	[DoNotUseOutsideAssembly]
	internal partial class TabularVirtualJoinViewsRelationDialog : Form
	{
		private readonly DataSchema adapterSchema;
		private readonly DataAccessRelationBuilder builder;
		private readonly bool newRelation;
		/// <summary>
		/// Existing relation names that a generated name must not collide with.
		/// </summary>
		private readonly IEnumerable<string> takenRelationNames;

		/// <summary>
		/// Chaining to the private constructor runs InitializeComponent first, so the join-type
		/// combo exists before it is bound below.
		/// </summary>
		public TabularVirtualJoinViewsRelationDialog(DataSchema adapterSchema, DataAccessRelationBuilder builder, bool newRelation, IEnumerable<string> takenRelationNames, ISet<DataRelationJoinType> supportedJoinTypes) : this()
		{
			this.adapterSchema = adapterSchema;
			this.builder = builder;
			this.newRelation = newRelation;
			this.takenRelationNames = takenRelationNames;

			joinTypeComboBox.DisplayMember = "Value";
			joinTypeComboBox.ValueMember = "Key";
			Dictionary<DataRelationJoinType, string> joinTypes = new Dictionary<DataRelationJoinType, string>();
			// Walking the enum keeps the list in declaration order and lists only supported types,
			// so GetDisplayName is only asked about those.
			foreach (DataRelationJoinType joinType in Enum.GetValues(typeof(DataRelationJoinType)).Cast<DataRelationJoinType>())
			{
				if (supportedJoinTypes.Contains(joinType))
				{
					joinTypes.Add(joinType, GetDisplayName(joinType));
				}
			}
			joinTypeComboBox.DataSource = new BindingSource(joinTypes, null);
			joinTypeComboBox.SelectedValue = builder.JoinType;
			// With a single supported type the combo shows it but cannot change it; with none, the
			// label is greyed too.
			if (supportedJoinTypes.Count <= 1)
			{
				joinTypeComboBox.Enabled = false;
			}
			if (supportedJoinTypes.Count == 0)
			{
				joinTypeLabel.Enabled = false;
			}
		}

		private TabularVirtualJoinViewsRelationDialog()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The first pair is always produced, while pairs two and three appear only when their
		/// checkboxes are ticked. A combo with no selection yields null, which validation rejects.
		/// </summary>
		private IEnumerable<Tuple<string, string>> ColumnPairComboBoxValues
		{
			get
			{
				yield return Tuple.Create((string)foreignKeyColumn1ComboBox.SelectedItem, (string)primaryKeyColumn1ComboBox.SelectedItem);

				if (secondColumnPairCheckBox.Checked)
				{
					yield return Tuple.Create((string)foreignKeyColumn2ComboBox.SelectedItem, (string)primaryKeyColumn2ComboBox.SelectedItem);
				}

				if (thirdColumnPairCheckBox.Checked)
				{
					yield return Tuple.Create((string)foreignKeyColumn3ComboBox.SelectedItem, (string)primaryKeyColumn3ComboBox.SelectedItem);
				}
			}

			// Pairs beyond the third are ignored, and each missing pair unticks its checkbox.
			// Ticking or unticking fires the checkbox handlers, which enable, disable or clear the
			// matching combos.
			set
			{
				var valuesArray = value.ToArray();

				if (valuesArray.Length > 0)
				{
					foreignKeyColumn1ComboBox.SelectedItem = valuesArray[0].Item1;
					primaryKeyColumn1ComboBox.SelectedItem = valuesArray[0].Item2;
				}

				if (valuesArray.Length > 1)
				{
					foreignKeyColumn2ComboBox.SelectedItem = valuesArray[1].Item1;
					primaryKeyColumn2ComboBox.SelectedItem = valuesArray[1].Item2;
					secondColumnPairCheckBox.Checked = true;
				}
				else
				{
					secondColumnPairCheckBox.Checked = false;
				}

				if (valuesArray.Length > 2)
				{
					foreignKeyColumn3ComboBox.SelectedItem = valuesArray[2].Item1;
					primaryKeyColumn3ComboBox.SelectedItem = valuesArray[2].Item2;
					thirdColumnPairCheckBox.Checked = true;
				}
				else
				{
					thirdColumnPairCheckBox.Checked = false;
				}
			}
		}

		/// <summary>
		/// Maps each join type to its localized caption; a value with no case here throws.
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
			}

			throw new EnumNotImplementedException<DataRelationJoinType>(joinType);
		}

		/// <summary>
		/// Clearing the items drops the current selection, so a table change resets that side's
		/// column choices.
		/// </summary>
		private static void SetComboBoxItems(ComboBox comboBox, object[] items)
		{
			comboBox.BeginUpdate();
			comboBox.Items.Clear();
			comboBox.Items.AddRange(items);
			comboBox.EndUpdate();
		}

		private void AddVirtualJoinViewsRelationDialogLoad(object sender, EventArgs e)
		{
			// One array feeds both table combos, which list tables sorted by DisplayName.
			object[] tableSchemaItems = adapterSchema.Tables.ToArray<object>();
			foreignKeyTableComboBox.Items.AddRange(tableSchemaItems);
			primaryKeyTableComboBox.Items.AddRange(tableSchemaItems);

			// SingleOrDefault leaves the combo without a selection when the builder names no
			// matching table, and throws if two tables share that name.
			foreignKeyTableComboBox.SelectedItem = adapterSchema.Tables.SingleOrDefault(t => t.Name == builder.ForeignKeyTableName);
			primaryKeyTableComboBox.SelectedItem = adapterSchema.Tables.SingleOrDefault(t => t.Name == builder.PrimaryKeyTableName);
			// Must follow the table selection, because selecting a table is what fills the column
			// combos these values are matched against.
			ColumnPairComboBoxValues = builder.ColumnNamePairs;

			// The primary-key table can only be changed while creating a relation.
			primaryKeyTableComboBox.Enabled = newRelation;

			saveButton.Text = newRelation ? Resources.VirtualJoinViewRelationAddButton : Resources.VirtualJoinViewRelationSaveButton;
			Text = newRelation ? Resources.VirtualJoinViewRelationNewCaption : Resources.VirtualJoinViewRelationEditCaption;

			// CheckedChanged does not fire when the setter leaves Checked unchanged, so both
			// handlers are called directly to get the combos' enabled state right.
			SecondColumnPairCheckBoxCheckedChanged(this, EventArgs.Empty);
			ThirdColumnPairCheckBoxCheckedChanged(this, EventArgs.Empty);
		}

		/// <summary>
		/// Loads the chosen table's column names into all three foreign-key column combos, then
		/// revalidates.
		/// </summary>
		private void ForeignKeyTableComboBoxSelectedIndexChanged(object sender, EventArgs e)
		{
			object[] items = ((DataTableSchema)foreignKeyTableComboBox.SelectedItem).Columns.Select(c => c.Name).ToArray<object>();
			SetComboBoxItems(foreignKeyColumn1ComboBox, items);
			SetComboBoxItems(foreignKeyColumn2ComboBox, items);
			SetComboBoxItems(foreignKeyColumn3ComboBox, items);
			UpdateSaveButtonState();
		}

		/// <summary>
		/// Same as the foreign-key side, for the primary-key column combos.
		/// </summary>
		private void PrimaryKeyTableComboBoxSelectedIndexChanged(object sender, EventArgs e)
		{
			object[] items = ((DataTableSchema)primaryKeyTableComboBox.SelectedItem).Columns.Select(c => c.Name).ToArray<object>();
			SetComboBoxItems(primaryKeyColumn1ComboBox, items);
			SetComboBoxItems(primaryKeyColumn2ComboBox, items);
			SetComboBoxItems(primaryKeyColumn3ComboBox, items);
			UpdateSaveButtonState();
		}

		private void AnyColumnComboBoxSelectedIndexChanged(object sender, EventArgs e)
		{
			UpdateSaveButtonState();
		}

		/// <summary>
		/// Unticking pair two also unticks pair three and clears pair two's selection, so pair
		/// three can only be active while pair two is.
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
		/// Runs before the dialog closes, because saveButton carries DialogResult.OK.
		/// </summary>
		private void SaveButtonClick(object sender, EventArgs e)
		{
			DataTableSchema foreignKeyTable = (DataTableSchema)foreignKeyTableComboBox.SelectedItem;
			DataTableSchema primaryKeyTable = (DataTableSchema)primaryKeyTableComboBox.SelectedItem;

			// A name is generated when there is none or when either table changed. For example,
			// tables shown as Orders and Customers give FK_Orders_Customers, which is then made
			// unique against the taken names.
			if (string.IsNullOrEmpty(builder.Name)
			    || (foreignKeyTable.Name != builder.ForeignKeyTableName)
			    || (primaryKeyTable.Name != builder.PrimaryKeyTableName))
			{
				string name = Localization.FormatInvariant("FK_{0}_{1}", foreignKeyTable.DisplayName, primaryKeyTable.DisplayName);
				builder.Name = NameString.CreateUniqueName(name, takenRelationNames);
			}

			builder.ForeignKeyTableName = foreignKeyTable.Name;
			builder.PrimaryKeyTableName = primaryKeyTable.Name;
			// The pairs are replaced rather than merged, so any pair dropped in the dialog is
			// removed.
			builder.ColumnNamePairs.Clear();
			builder.ColumnNamePairs.AddRange(ColumnPairComboBoxValues);

			// A null value leaves the builder's join type unchanged.
			if (joinTypeComboBox.SelectedValue != null)
			{
				builder.JoinType = (DataRelationJoinType)joinTypeComboBox.SelectedValue;
			}
		}

		private void HelpButtonClick(object sender, EventArgs e)
		{
			Help.ShowHelp(this, helpProvider.HelpNamespace, helpProvider.GetHelpNavigator(this), helpProvider.GetHelpKeyword(this));
		}

		private void UpdateSaveButtonState()
		{
			saveButton.Enabled = ValidateColumnPairComboBoxValues();
		}

		private bool ValidateColumnPairComboBoxValues()
		{
			// Return true if all identifying conditions are met; no duplicates, not the same column in the same relation
			List<Tuple<string, string>> allColumnValues = ColumnPairComboBoxValues.ToList();

			// Any active pair with an unselected side blocks saving.
			if (allColumnValues.Any(value => value.Item1 == null || value.Item2 == null))
			{
				return false;
			}

			List<string> allForeignKeyValues = allColumnValues.Select(i => i.Item1).ToList();

			// A repeated column on one side is rejected; for example, pairs (A,X) and (A,Y) give
			// two foreign-key entries but only one distinct value.
			if (allForeignKeyValues.Count > allForeignKeyValues.Distinct().Count())
			{
				return false;
			}

			List<string> allPrimaryKeyValues = allColumnValues.Select(i => i.Item2).ToList();

			if (allPrimaryKeyValues.Count > allPrimaryKeyValues.Distinct().Count())
			{
				return false;
			}

			return true;
		}
	}
}
