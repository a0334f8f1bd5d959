/*
 * Drop-down of the data tables in the loaded document, keyed by table Id and carrying each table's
 * keyword string and description. External tables are listed only when AddExternalTables is set
 * before FillAndSet. UseFromTable then tells a caller, for a stored table value, whether its
 * keywords and description are blank or equal to those of the same table in the list.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Automation.Framework;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Internal;
using P = Elteno.Dxp.Automation.Tasks.Properties;
using S = Elteno.Dxp.Automation.Tasks.Views.Properties;

namespace Elteno.Dxp.Automation.Tasks.Views.SubControls
{
	[DoNotUseOutsideAssembly]
	internal class DataTableComboBox : BaseComboBox<DataTableComboBox.DataTableInfo>
	{
		public DataTableComboBox()
			: base(S.Resources.DataTableEmptyItem, S.Resources.NotInCurrentAnalysisSuffix, P.Resources.DataTableNotSelected, S.Resources.DataTableNoneInAnalysis)
		{
			this.AddExternalTables = false;
		}

		public bool AddExternalTables { get; set; }

		protected override DataTableInfo NullItem
		{
			get
			{
				return new DataTableInfo(Guid.Empty);
			}
		}

		/// <summary>
		/// Compares by Id only, because NullItem builds a new instance on every read; the empty
		/// Guid marks "no table".
		/// </summary>
		protected override bool EqualItem(DataTableInfo first, DataTableInfo second)
		{
			if (first == null && second == null)
			{
				return true;
			}
			else if (first == null || second == null)
			{
				return false;
			}

			return first.Id == second.Id;
		}

		protected override List<ComboBoxItem> GetComboBoxItems(TaskEditingContext context)
		{
			List<ComboBoxItem> items = new List<ComboBoxItem>();
			if (context.Application.Document != null)
			{
				foreach (DataTable table in context.Application.Document.Data.Tables)
				{
					if (!table.IsExternal || this.AddExternalTables)
					{
						DataTableInfo data = new DataTableInfo(
							table.Id,
							LibraryPropertyCollection.MakeKeywordString(table.Properties.Keywords),
							table.Properties.Description);

						items.Add(new ComboBoxItem(data, table.Name));
					}
				}
			}

			return items;
		}

		public void UseFromTable(DataTableInfo current, out bool useKeyWordsFromDataTable, out bool useDescriptionFromDataTable)
		{
			// Each flag starts true for a blank value. It is also set true when an entry with the
			// same Id holds the identical text under ordinal comparison. Example: stored keywords
			// "x" against the listed table's "x" give true, while "x" against "y" gives false.
			useKeyWordsFromDataTable = string.IsNullOrWhiteSpace(current.Keywords);
			useDescriptionFromDataTable = string.IsNullOrWhiteSpace(current.Description);
			foreach (object item in this.Items)
			{
				ComboBoxItem comboBoxItem = item as ComboBoxItem;
				if (comboBoxItem != null
					&& comboBoxItem.Data != null
					&& comboBoxItem.Data.Id == current.Id
					&& string.Equals(comboBoxItem.Data.Keywords, current.Keywords, StringComparison.Ordinal))
				{
					useKeyWordsFromDataTable = true;
				}

				if (comboBoxItem != null
					&& comboBoxItem.Data != null
					&& comboBoxItem.Data.Id == current.Id
					&& string.Equals(comboBoxItem.Data.Description, current.Description, StringComparison.Ordinal))
				{
					useDescriptionFromDataTable = true;
				}
			}
		}

		[DoNotUseOutsideAssembly]
		internal class DataTableInfo
		{
			public DataTableInfo(Guid id, string keywords, string description)
			{
				this.Id = id;
				// Nulls become empty strings, so the blank checks and ordinal comparisons in
				// UseFromTable always get a string.
				this.Keywords = keywords ?? string.Empty;
				this.Description = description ?? string.Empty;
			}

			public DataTableInfo(Guid id)
				: this(id, null, null)
			{
			}

			public Guid Id { get; private set; }

			public string Keywords { get; private set; }

			public string Description { get; private set; }
		}
	}
}
