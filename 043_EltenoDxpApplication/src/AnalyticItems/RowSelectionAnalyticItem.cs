/*
 * Captures a marking's row selection on one data table so a bookmark can store it and apply it
 * again later. The main constructor records the table, the selection operation and one of three
 * row forms: empty, full, or a row mask saved as a resource. When the table has a valid primary
 * key, the key column values are saved too; otherwise a table hash is kept instead. The XML
 * constructor reads back the attributes that WriteToXmlCore writes. Apply rebuilds a Selection
 * from whichever form was stored, and reports an issue on the apply context when the table, key or
 * mask no longer fits.
 */
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Export;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Selections;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Xml;
using Elteno.Dxp.Xml;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using Elteno.Dxp.Application.Properties;

namespace Elteno.Dxp.Application.AnalyticItems
{
	[DoNotUseOutsideAssembly]
	internal sealed class RowSelectionAnalyticItem : AnalyticItem
	{
		private readonly DataTableContextItem dataTable;
		/// <summary>
		/// Set only when the table had no valid primary key. Apply reuses the row mask by position
		/// only if the current table gives the same hash.
		/// </summary>
		private readonly string dataTableHash;
		/// <summary>
		/// Takes precedence over every other field: an empty item holds no key, hash or mask.
		/// </summary>
		private readonly bool isEmpty;
		/// <summary>
		/// A full selection needs no row mask, so rowMask stays null when this is set.
		/// </summary>
		private readonly bool isFull;
		/// <summary>
		/// SBDF resource with every row's primary key values, written by WritePrimaryKey; null when
		/// there was no valid key or the selection was empty.
		/// </summary>
		private readonly ImmutableEmbeddedResource primaryKey;
		private readonly DataColumnContextItem[] primaryKeyColumns;
		/// <summary>
		/// Serialized IndexSet of the selected rows; null when the selection is empty or full.
		/// </summary>
		private readonly ImmutableEmbeddedResource rowMask;
		private readonly DataSelectionOperation selectionOperation;

		public RowSelectionAnalyticItem(PartialExplicitSelection selection, BookmarkManager manager)
		{
			using (Timing.BeginBlock("RowSelectionAnalyticItem.Create"))
			{
				DataTable table = selection.Table;
				this.dataTable = new DataTableContextItem(table);
				this.selectionOperation = selection.SelectionOperation;

				Selection rowSelection = selection.Selection;
				if (rowSelection.IsEmpty())
				{
					this.isEmpty = true;
				}
				else
				{
					if (table.HasValidPrimaryKey)
					{
						using (Timing.BeginBlock("RowSelectionAnalyticItem.SerializePrimaryKey"))
						{
							// The hash of the key columns and a per-table identifier go to the
							// item cache, with WritePrimaryKey as the callback that writes the
							// resource contents.
							string dataTableKeyHash = DataTable.ComputeHashValue(table.PrimaryKey).AsHexString();
							string resourceIdentifier = "RowSelection_" + table.Id.ToString();
							this.primaryKey = manager.AnalyticItemCache.CreateEmbeddedResource(manager.Resources, resourceIdentifier, dataTableKeyHash, (stream) => WritePrimaryKey(stream, table));
							this.primaryKeyColumns = DataColumnContextItem.Create(table.PrimaryKey);
						}
					}
					else
					{
						// Without a key, rows can only be matched by position, so the table hash
						// is kept to detect a changed table at apply time.
						this.dataTableHash = table.HashValuePre50.AsHexString();
					}

					using (Timing.BeginBlock("RowSelectionAnalyticItem.SerializeRowMask"))
					{
						if (rowSelection.IsFull())
						{
							this.isFull = true;
						}
						else
						{
							this.rowMask = manager.Resources.Create(
								stream =>
								{
									// The mask is written with a UTF-8 BinaryWriter that
									// TryDeserializeIndexSet mirrors with a BinaryReader. Flush
									// pushes buffered bytes into the stream; the writer is not
									// disposed, so the stream is not closed here.
									IndexSet indexSet = rowSelection.GetIndexSet(table);

									BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8);
									indexSet.Write(writer);
									writer.Flush();
								});
						}
					}
				}
			}
		}

		/// <summary>
		/// Builds an empty selection with the Replace operation and no key, hash or mask.
		/// </summary>
		public RowSelectionAnalyticItem(DataTable table)
		{
			this.dataTable = new DataTableContextItem(table);
			this.selectionOperation = DataSelectionOperation.Replace;
			this.isEmpty = true;
		}

		public RowSelectionAnalyticItem(XmlElement xmlElement, AnalyticItemSerializationContext context)
		{
			this.dataTable = DataTableContextItem.ReadFromParent(xmlElement);
			// A missing attribute falls back to Replace, matching the writer, which omits Replace.
			string selectionOperationAsString = xmlElement.ReadAttribute("SelectionOperation", DataSelectionOperation.Replace.ToString());
			this.selectionOperation = (DataSelectionOperation) Enum.Parse(typeof(DataSelectionOperation), selectionOperationAsString);
			// IsEmpty is tested before PrimaryKey. When neither attribute exists, a missing
			// DataTableHash reads as an empty string.
			if (xmlElement.HasAttribute("IsEmpty"))
			{
				this.isEmpty = true;
			}
			else if (xmlElement.HasAttribute("PrimaryKey"))
			{
				this.primaryKeyColumns = DataColumnContextItem.ReadAllFromParent(xmlElement, this.dataTable);
				this.primaryKey = context.GetResource(xmlElement.GetAttribute("PrimaryKey"));
			}
			else
			{
				this.dataTableHash = xmlElement.ReadAttribute("DataTableHash", String.Empty);
			}

			if (xmlElement.HasAttribute("IsFull"))
			{
				this.isFull = true;
			}
			else
			{
				this.rowMask = context.GetResource(xmlElement.GetAttribute("RowMask"));
			}
		}

		/// <summary>
		/// Visits the item, its table, each key column and then the key and mask resources,
		/// skipping null ones, so a visitor reaches every resource this item refers to.
		/// </summary>
		public override void Accept(AnalyticItemVisitor visitor)
		{
			visitor.Visit(this);
			visitor.Visit(this.dataTable);
			if (this.primaryKeyColumns != null)
			{
				foreach (var element in this.primaryKeyColumns)
				{
					element.Accept(visitor);
				}
			}
			if (this.primaryKey != null)
			{
				visitor.Visit(this.primaryKey);
			}
			if (this.rowMask != null)
			{
				visitor.Visit(this.rowMask);
			}
		}

		/// <summary>
		/// The forms are tried in order: empty, then primary key, then table-hash match. A table
		/// that can no longer be found reports an issue and changes nothing.
		/// </summary>
		public void Apply(DataMarkingSelection dataMarkingSelection, BookmarkApplyContext applyContext)
		{
			DataManager dataManager = dataMarkingSelection.Context.GetService<DataManager>();
			if (!this.dataTable.TryGet(dataManager, out DataTable table))
			{
				applyContext.ReportIssue(Properties.Resources.BookmarkApplyIssueTheMarkingCannotBeApplied, this.dataTable.Name, dataMarkingSelection.Name);
				return;
			}

			Selection rowSelection = null;

			if (this.isEmpty)
			{
				rowSelection = Selection.CreateEmpty();
			}
			else if (this.primaryKey != null)
			{
				// Primary key based selection

				using (Timing.BeginBlock("RowSelectionAnalyticItem.GetPrimaryKeyColumns"))
				{
					// Null means an issue was already reported, or the bookmark should not be
					// applied.
					IList<CxxDataColumn> primaryKeyColumns = this.GetPrimaryKeyColumns(dataManager, table, dataMarkingSelection, applyContext);
					// When no usable key columns come back, the marking is left unchanged.
					if (applyContext.BookmarkShouldBeApplied && primaryKeyColumns != null && primaryKeyColumns.Count > 0)
					{
						if (this.isFull)
						{
							rowSelection = Selection.CreateFull();
						}
						else
						{
							using (Timing.BeginBlock("RowSelectionAnalyticItem.GetRowMaskIndexSet"))
							{
								if (!TryDeserializeIndexSet(table, out rowSelection))
								{
									applyContext.ReportIssue(Properties.Resources.BookmarkApplyIssueTheMarkingForDataTableCannotBeApplied, dataMarkingSelection.Name, this.dataTable.Name);
									return;
								}
							}
						}

						// This branch uses the key-aware overload and returns, so it never reaches
						// the positional SetSelection below.
						dataMarkingSelection.SetSelection(primaryKeyColumns, rowSelection, table, this.selectionOperation);
					}
				}

				return;
			}
			else if (this.dataTableHash == table.HashValuePre50.AsHexString())
			{
				if (this.isFull)
				{
					rowSelection = Selection.CreateFull();
				}
				else
				{
					using (Timing.BeginBlock("RowSelectionAnalyticItem.GetRowMaskIndexSet"))
					{
						if (!TryDeserializeIndexSet(table, out rowSelection))
						{
							applyContext.ReportIssue(Properties.Resources.BookmarkApplyIssueTheMarkingForDataTableCannotBeApplied, dataMarkingSelection.Name, this.dataTable.Name);
							return;
						}
					}
				}
			}

			// Null here means only that the table hash did not match, because the other failures
			// have already returned.
			if (rowSelection != null)
			{
				if (applyContext.BookmarkShouldBeApplied)
				{
					using (Timing.BeginBlock("RowSelectionAnalyticItem.SetSelection"))
					{
						dataMarkingSelection.SetSelection(rowSelection, table, this.selectionOperation, null);
					}
				}
			}
			else
			{
				applyContext.ReportIssue(Properties.Resources.BookmarkApplyIssueTheMarkingForDataTableCannotBeApplied, dataMarkingSelection.Name, this.dataTable.Name);
			}
		}

		/// <summary>
		/// An empty or full item maps directly. Otherwise the selection is an IndexSetSelection on
		/// the table id, and the actual rows travel in rowMask, which is passed along with the
		/// hash, key and operation.
		/// </summary>
		public SelectionAnalyticItem ConvertToSelectionItem()
		{
			Selection rowSelection = null;
			if (this.isEmpty)
			{
				rowSelection = Selection.CreateEmpty();
			}
			else if (this.isFull)
			{
				rowSelection = Selection.CreateFull();
			}
			else
			{
				rowSelection = new IndexSetSelection(this.dataTable.Id);
			}

			return new SelectionAnalyticItem(
				this.dataTable, this.dataTableHash, CompatibilityHashVersion.Pre60, this.primaryKey, this.primaryKeyColumns,
				this.selectionOperation, rowSelection, this.rowMask);
		}

		/// <summary>
		/// Keeps the attributes read by the XML constructor. DataTableHash is omitted when null or
		/// empty, and SelectionOperation when it is Replace. Key columns become child elements only
		/// when a key exists, and they come before the table element.
		/// </summary>
		protected override void WriteToXmlCore(XmlWriter writer)
		{
			writer.WriteStartElement("RowSelection");

			writer.WriteAttributeIfNotNullOrEmpty("DataTableHash", this.dataTableHash);
			writer.WriteAttributeIfNotDefault("SelectionOperation", this.selectionOperation.ToString(), DataSelectionOperation.Replace.ToString());
			if (this.isEmpty)
			{
				writer.WriteAttributeString("IsEmpty", XmlConvert.ToString(true));
			}
			else
			{
				if (this.isFull)
				{
					writer.WriteAttributeString("IsFull", XmlConvert.ToString(true));
				}
				else
				{
					writer.WriteAttributeString("RowMask", this.rowMask.Hash);
				}

				if (this.primaryKey != null)
				{
					writer.WriteAttributeString("PrimaryKey", this.primaryKey.Hash);
					foreach (DataColumnContextItem element in this.primaryKeyColumns)
					{
						element.WriteToXml(writer, false);
					}
				}
			}

			this.dataTable.WriteToXml(writer);

			writer.WriteEndElement();
		}

		/// <summary>
		/// Writes all rows (a full selection) but only the primary key columns, by name, in SBDF
		/// format.
		/// </summary>
		private static void WritePrimaryKey(Stream stream, DataTable dataTable)
		{
			List<String> primaryKey = new List<String>();
			foreach (DataColumn dataColumn in dataTable.PrimaryKey)
			{
				primaryKey.Add(dataColumn.Name);
			}

			DataWriter writer = new SbdfDataWriter(false);
			writer.Write(stream, dataTable, Selection.CreateFull(), primaryKey);
		}

		/// <summary>
		/// Checks the current table against the saved key. A valid key, an equal column count and
		/// every saved key column resolving are each required; each failure reports its own issue
		/// and returns null. Only then, and only when the bookmark should be applied, are the saved
		/// key values read back from SBDF into new columns.
		/// </summary>
		private IList<CxxDataColumn> GetPrimaryKeyColumns(
			DataManager dataManager, DataTable table, DataMarkingSelection selection, BookmarkApplyContext applyContext)
		{
			var session = dataManager.Context.GetService<CxxSession>();
			if (!table.HasValidPrimaryKey)
			{
				applyContext.ReportIssue(Properties.Resources.BookmarkApplyIssueInvalidPrimaryKey, selection.Name, table.Name);
				return null;
			}

			if (table.PrimaryKey.Count != this.primaryKeyColumns.Length)
			{
				applyContext.ReportIssue(Properties.Resources.BookmarkApplyIssuePrimaryKeyMismatch, selection.Name, table.Name);
				return null;
			}

			foreach (DataColumnContextItem contextItem in this.primaryKeyColumns)
			{
				if (!contextItem.TryGet(dataManager, applyContext, out DataColumn column))
				{
					applyContext.ReportIssue(Properties.Resources.BookmarkApplyIssuePrimaryKeyColumnMissing, selection.Name, table.Name, contextItem.Name);
					return null;
				}
			}

			if (!applyContext.BookmarkShouldBeApplied)
			{
				return null;
			}

			using (Stream streamData = this.primaryKey.OpenRead())
			using (SbdfDataRowReader reader = new SbdfDataRowReader(streamData, new PartialDataLoadReport(), DataOrigin.Persistence, false))
			{
				GlobalMethodRegistry globalMethodRegistry = dataManager.Context.GetService<GlobalMethodRegistry>();
				// Reset is disabled before the columns are built from this reader.
				reader.DisableReset();
				CxxViewResult result = ColumnFactory.CreateColumns(reader, "Primary Key Columns", DataPropertyRegistry.GetDefaultColumnProperties(), dataManager.Properties,
					globalMethodRegistry, session, false, new PartialDataLoadReport(), new ResultProperties(), null, false);
				return result.Columns;
			}
		}

		/// <summary>
		/// The mask must have been saved for the same row count. For example, a mask saved on 1000
		/// rows does not load on a table that now has 1200, and the caller reports an issue.
		/// </summary>
		private bool TryDeserializeIndexSet(DataTable table, out Selection selection)
		{
			IndexSet indexSet;

			using (Stream streamData = this.rowMask.OpenRead())
			{
				indexSet = IndexSet.Read(new BinaryReader(streamData, Encoding.UTF8));
			}

			if (indexSet.Capacity != table.RowCount)
			{
				selection = null;
				return false;
			}

			selection = Selection.CreateFromIndexSet(indexSet, table);

			return true;
		}
	}
}
