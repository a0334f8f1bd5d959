/*
 * Stores a marking's selection on one data table as a bookmark item, writes it to XML and embedded
 * resources, and applies it again later. The constructor that takes a live selection gathers the
 * index sets inside the selection expression and writes them into one resource. If the table has a
 * valid primary key, it also stores the key rows as an SBDF resource; otherwise it records the
 * table's hash. The XML constructor reads back the attributes and the nested Selection element
 * that WriteToXml produces. Apply resolves the table and the referenced columns, then takes one of
 * two paths: it maps the selection through the stored key, or it checks the stored hash before
 * rebuilding the index sets with PostDeserializationSelectionVisitor. Problems found along the way
 * are reported through the BookmarkApplyContext and end the apply early.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Export;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Selections;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Internal.Xml;
using Elteno.Dxp.Xml;
using Elteno.Dxp.Data.Exceptions;


namespace Elteno.Dxp.Application.AnalyticItems
{
    [DoNotUseOutsideAssembly]
    internal sealed partial class SelectionAnalyticItem : AnalyticItem
    {
        /// <summary>
        /// The table the selection belongs to, resolved against the DataManager in Apply; a missing
        /// table is reported and nothing is applied.
        /// </summary>
        private readonly DataTableContextItem dataTable;
        /// <summary>
        /// Hex hash of the table, recorded only when index sets exist and there is no valid primary
        /// key. Apply compares it with the live table so that stored row-position index sets are
        /// used only on a matching table.
        /// </summary>
        private readonly string dataTableHash;
        /// <summary>
        /// Which hash dataTableHash was computed with. In Apply, Current is compared only with
        /// HashValue, Pre50 only with HashValuePre50, and Pre60 with either.
        /// </summary>
        private readonly CompatibilityHashVersion hashVersion;
        /// <summary>
        /// When set, Apply takes the primary-key path and ignores the table hash fields entirely.
        /// </summary>
        private readonly ImmutableEmbeddedResource primaryKey;
        private readonly DataColumnContextItem[] primaryKeyColumns;
        /// <summary>
        /// Index sets written back to back in the order the collector gathered them;
        /// TryDeserializeIndexSet reads them in that same order.
        /// </summary>
        private readonly ImmutableEmbeddedResource indexsets;
        /// <summary>
        /// Exact number of index sets stored in indexsets. Zero means the selection expression is
        /// used as it stands, with no hash or key check.
        /// </summary>
        private readonly int indexSetCount;
        private readonly Selection selection;
        private readonly DataSelectionOperation selectionOperation;
        /// <summary>
        /// True for items read from XML without the "v" attribute. It is handed to the
        /// deserialization visitor, and it stops WriteToXml from adding "v", so such items keep
        /// their legacy form.
        /// </summary>
        private readonly bool preWhereSelectionIndexsetFix;


        /// <summary>
        /// Captures a live selection. Key or hash data is recorded only when the expression
        /// contains at least one index set.
        /// </summary>
        public SelectionAnalyticItem(PartialExplicitSelection pes, BookmarkManager manager)
        {
            using (Timing.BeginBlock("SelectionAnalyticItem.Create"))
            {
                var table = pes.Table;
                this.dataTable = new DataTableContextItem(table);
                this.selectionOperation = pes.SelectionOperation;
                this.selection = pes.Selection;

                // Collect all index sets from the selection expression and serialize them
                var indexSetCollector = new IndexSetCollectorSelectionVisitor();
                // The collector walks the expression and gathers its index sets; their order here
                // fixes the order they are written and later read.
                this.selection.Accept(indexSetCollector);
                this.indexSetCount = indexSetCollector.IndexSets.Count;

                // Without index sets, neither key nor hash is stored, so indexsets and primaryKey
                // stay null and Apply uses the expression directly.
                if (this.indexSetCount > 0)
                {
                    // With a valid key, no table hash is recorded, and Apply matches the selection
                    // through the saved key columns instead.
                    if(table.HasValidPrimaryKey)
                    {
                        using (Timing.BeginBlock("SelectionAnalyticItem.SerializePrimaryKey"))
                        {
								
							// Compute hash of primary key
							string keyHash = DataTable.ComputeHashValue(table.PrimaryKey).AsHexString();

                            // Create primary key resource
                            string resourseId = $"Selection_{table.Id}";
                            // The cache receives the key hash and an id built from the table id;
                            // WritePrimaryKey fills the stream with the table's key column data.
                            this.primaryKey = manager.AnalyticItemCache.CreateEmbeddedResource(manager.Resources, resourseId, keyHash, stream => WritePrimaryKey(stream, table));
                            // Column descriptors are kept so that Apply can check the key column
                            // count and that every stored key column still resolves.
                            this.primaryKeyColumns = DataColumnContextItem.Create(table.PrimaryKey);
                        }
                    }
                    else
                    {
                        this.dataTableHash = table.HashValue.AsHexString();
                        // Non-key bookmarks created now always pair the current HashValue with Current.
                        // This is what makes the Current branch in Apply compare against HashValue.
                        this.hashVersion = CompatibilityHashVersion.Current;
                    }
					
                    using (Timing.BeginBlock("SelectionAnalyticItem.SerializeSelectionIndexSets")) 
					{
                        // Each set gets its own BinaryWriter on the shared stream and is flushed
                        // before the next. The writers are not disposed, because disposing a
                        // BinaryWriter closes the underlying stream and would cut off the
                        // remaining sets.
                        this.indexsets = manager.Resources.Create(stream =>
                                {
                                    indexSetCollector.IndexSets.ForEach(i => 
                                    {
                                        var binaryWriter = new BinaryWriter(stream, Encoding.UTF8);
                                        i.Write(binaryWriter);
                                        binaryWriter.Flush();
                                    });
                                });
                    }
                }
            }
        }

        /// <summary>
        /// Empty selection with Replace and no index sets. indexSetCount stays 0, so Apply passes
        /// the empty selection straight to SetSelection.
        /// </summary>
        public SelectionAnalyticItem(DataTable table)
        {
            this.dataTable = new DataTableContextItem(table);
            this.selectionOperation = DataSelectionOperation.Replace;
            this.selection = Selection.CreateEmpty();
        }

        /// <summary>
        /// Rebuilds an item from the element written by WriteToXml; resource attributes are
        /// resolved through the serialization context.
        /// </summary>
        public SelectionAnalyticItem(XmlElement xmlElement, AnalyticItemSerializationContext context)
        {
            this.dataTable = DataTableContextItem.ReadFromParent(xmlElement);

            // WriteToXml always writes "v" unless the item itself came from legacy XML, so its
            // absence identifies the older format.
            if (!xmlElement.HasAttribute("v"))
            {
                this.preWhereSelectionIndexsetFix = true;
            }

            // The default of Add matches WriteToXml, which omits the attribute when the operation
            // is Add; an unrecognised name makes Enum.Parse throw.
            string selectionOperation = xmlElement.ReadAttribute("SelectionOperation", DataSelectionOperation.Add.ToString());
            this.selectionOperation = (DataSelectionOperation) Enum.Parse(typeof(DataSelectionOperation), selectionOperation);

            // A PrimaryKey attribute selects key mode; then the hash fields keep their default
            // values and are not used by Apply.
            if (xmlElement.HasAttribute("PrimaryKey"))
            {
                this.primaryKeyColumns = DataColumnContextItem.ReadAllFromParent(xmlElement, this.dataTable);
                this.primaryKey = context.GetResource(xmlElement.GetAttribute("PrimaryKey"));
            }
            else
            {
                this.dataTableHash = xmlElement.ReadAttribute("DataTableHash", string.Empty);

                // A missing HashVersion means Pre60. WriteToXml leaves the attribute out when it is
                // Pre60, so this default has to stay in step with that writer.
                string hashVersion = xmlElement.ReadAttribute("HashVersion", CompatibilityHashVersion.Pre60.ToString("d"));
                this.hashVersion = (CompatibilityHashVersion) Enum.Parse(typeof(CompatibilityHashVersion), hashVersion);
            }

            // WriteToXml always writes IndexSetCount; the count controls how many sets
            // TryDeserializeIndexSet reads from the resource.
            this.indexSetCount = XmlConvert.ToInt32(xmlElement.GetAttribute("IndexSetCount"));

            // Only read index sets if the index set count is greater than zero.
            if (this.indexSetCount > 0)
            {
                // WriteToXml stores the resource hash through XmlStringConvert.Encode, so it is
                // decoded here before the lookup.
                this.indexsets = context.GetResource(XmlStringConvert.Decode(xmlElement.GetAttribute("IndexSets")));
            }

            // Read selection expression from the inner xml
            var selectionNode = xmlElement.SelectSingleNode("Selection");
            // The expression is the first child of the inner Selection element, matching the
            // nesting WriteToXml writes.
            if (selectionNode != null && selectionNode.FirstChild != null)
            {
                this.selection = Selection.CreateFromXml(selectionNode.FirstChild);
            }
        }

        /// <summary>
        /// Builds an item from ready parts. The count is 1 only when the selection itself is an
        /// IndexSetSelection, so Apply reads exactly one set; for any other selection the count is
        /// 0, and Apply ignores indexSet and uses the expression as given.
        /// </summary>
        public SelectionAnalyticItem(DataTableContextItem dataTableItem,
            string dataTableHash,
            CompatibilityHashVersion hashVersion,
            ImmutableEmbeddedResource primaryKey,
            DataColumnContextItem[] primaryKeyColumns,
            DataSelectionOperation selectionOperation,
            Selection selection,
            ImmutableEmbeddedResource indexSet)
        {
            this.dataTable = dataTableItem;
            this.dataTableHash = dataTableHash;
            this.hashVersion = hashVersion;
            this.primaryKey = primaryKey;
            this.primaryKeyColumns = primaryKeyColumns;
            this.selectionOperation = selectionOperation;
            this.selection = selection;
            this.indexsets = indexSet;
            this.indexSetCount = selection is IndexSetSelection ? 1: 0;
        }

        public bool IsEmpty
        {
            get { return this.selection.IsEmpty(); }
        }

        /// <summary>
        /// Visits this item, its table, each key column (through its own Accept), and the key and
        /// index set resources, skipping any that are null.
        /// </summary>
        public override void Accept(AnalyticItemVisitor visitor)
        {
            visitor.Visit(this);
            visitor.Visit(this.dataTable);
            if (this.primaryKeyColumns != null)
            {
                foreach (DataColumnContextItem dataColumn in this.primaryKeyColumns)
                {
                    dataColumn.Accept(visitor);
                }
            }
            if (this.primaryKey != null)
            {
                visitor.Visit(this.primaryKey);
            }
            if (this.indexsets != null)
            {
                visitor.Visit(this.indexsets);
            }
        }

        /// <summary>
        /// Activates the <see cref="SelectionAnalyticItem"/> on a <see cref="DataMarkingSelection"/>.
        /// </summary>
        public void Apply(DataMarkingSelection dataMarkingSelection, BookmarkApplyContext applyContext)
        {
            var dataManager = dataMarkingSelection.Context.GetService<DataManager>();
            DataTable foundDataTable;
            if (!this.dataTable.TryGet(dataManager, out foundDataTable))
            {
                applyContext.ReportIssue(Resources.BookmarkApplyIssueTheMarkingCannotBeApplied, this.dataTable.Name, dataMarkingSelection.Name);
                return;
            }

            // Every column the expression refers to must still exist in its named table; the first
            // one missing is reported and the apply stops.
            IEnumerable<Data.Expressions.QualifiedName> referredColumns = this.selection.GetReferredColumns();
            foreach (Data.Expressions.QualifiedName columnReference in referredColumns)
            {
                DataTable referenceTable = null;
                if (!dataManager.Tables.TryGetValue(columnReference.TableName, out referenceTable) || !referenceTable.ContainsColumn(columnReference.Name))
                {
                    applyContext.ReportIssue(Resources.BookmarkApplyIssueSelectionColumnReferenceMissing, dataMarkingSelection.Name, columnReference.TableName, columnReference.Name);
                    return;
                }
            }

            Selection deserializedSelection = null;

            // On the key path Apply always returns after this block, whether or not the selection
            // was set, so the hash fields below are never consulted.
            if (this.primaryKey != null)
            {
                using (Timing.BeginBlock("SelectionAnalyticItem.GetPrimaryKeyColumns"))
                {
                    IList<CxxDataColumn> selectionPrimaryKeyColumns = null;

                    // Null when the key is invalid, the column count differs, a stored column is
                    // missing, or the bookmark is not to be applied; only the last case reports
                    // nothing.
                    selectionPrimaryKeyColumns = GetPrimaryKeyColumns(dataManager, foundDataTable, dataMarkingSelection, applyContext);

                    if (selectionPrimaryKeyColumns != null && selectionPrimaryKeyColumns.Count > 0)
                    {
                        // A null table skips the row-count check on each index set, so on this
                        // path the sets are not tied to the live table's size.
                        if (!this.TryDeserializeIndexSet(null, out deserializedSelection))
                        {
                            applyContext.ReportIssue(Resources.BookmarkApplyIssueTheMarkingForDataTableCannotBeApplied, dataMarkingSelection.Name, this.dataTable.Name);
                            return;
                        }

                        if (!TypeCheckSelection(deserializedSelection, foundDataTable))
                        {
                            applyContext.ReportIssue(Resources.BookmarkApplyIssueTheMarkingForDataTableCannotBeApplied, dataMarkingSelection.Name, this.dataTable.Name);
                            return;
                        }

                        if (applyContext.BookmarkShouldBeApplied)
                        {
                            // This overload receives the key columns rebuilt from the stored rows,
                            // alongside the live table.
                            dataMarkingSelection.SetSelection(selectionPrimaryKeyColumns, deserializedSelection,
                                foundDataTable, this.selectionOperation);
                        }
                    }
                }

                return;
            }

            // Hash path. Without index sets the expression is used as is. Otherwise the stored
            // hash must match the live table: a Pre60 hash is compared with both HashValue and
            // HashValuePre50, a Current hash only with the first, and a Pre50 hash only with the
            // second. If nothing matches, deserializedSelection stays null and the else branch
            // below reports the issue.
            if (this.indexSetCount == 0)
            {
                deserializedSelection = this.selection;
            }
            else if (((this.hashVersion == CompatibilityHashVersion.Current || this.hashVersion == CompatibilityHashVersion.Pre60) && this.dataTableHash == foundDataTable.HashValue.AsHexString()) ||
                (this.hashVersion == CompatibilityHashVersion.Pre50 || this.hashVersion == CompatibilityHashVersion.Pre60) && this.dataTableHash == foundDataTable.HashValuePre50.AsHexString())
            {
                if (!this.TryDeserializeIndexSet(foundDataTable, out deserializedSelection))
                {
                    applyContext.ReportIssue(Resources.BookmarkApplyIssueTheMarkingForDataTableCannotBeApplied, dataMarkingSelection.Name, this.dataTable.Name);
                    return;
                }
            }

            // Null here only when index sets exist but no hash comparison matched.
            if (deserializedSelection != null)
            {
                if (!TypeCheckSelection(deserializedSelection, foundDataTable))
                {
                    applyContext.ReportIssue(Resources.BookmarkApplyIssueTheMarkingForDataTableCannotBeApplied, dataMarkingSelection.Name, this.dataTable.Name);
                    return;
                }

                if (applyContext.BookmarkShouldBeApplied)
                {
                    using (Timing.BeginBlock("SelectionAnalyticItem.SetSelection"))
                    {
                        dataMarkingSelection.SetSelection(deserializedSelection, foundDataTable, this.selectionOperation, null);
                    }
                }
            }
            else
            {
                applyContext.ReportIssue(Resources.BookmarkApplyIssueTheMarkingForDataTableCannotBeApplied,
                    dataMarkingSelection.Name, this.dataTable.Name);
            }
        }

        /// <summary>
        /// Writes the outer Selection element. All attributes come before any child element because
        /// XmlWriter accepts attributes only while the start tag is open; key columns, the table
        /// and the inner Selection element follow.
        /// </summary>
        public void WriteToXml(XmlWriter writer, Data.Cxx.CxxSession session)
        {
            writer.WriteStartElement("Selection");

            //Version of these bookmarks.
            if (!this.preWhereSelectionIndexsetFix)
            {
                writer.WriteAttributeString("v", "2");
            }

            writer.WriteAttributeIfNotNullOrEmpty("DataTableHash", this.dataTableHash);
            // Pre60 and Add are left out because they are the defaults the XML constructor falls
            // back to.
            writer.WriteAttributeIfNotDefault("HashVersion", this.hashVersion.ToString("d"), CompatibilityHashVersion.Pre60.ToString("d"));
            writer.WriteAttributeIfNotDefault("SelectionOperation", this.selectionOperation.ToString(), DataSelectionOperation.Add.ToString());
            // Always written, because the XML constructor reads it without a default.
            writer.WriteAttributeString("IndexSetCount", XmlConvert.ToString(this.indexSetCount));

            if (this.indexsets != null)
            {
                // Encoded here and decoded by the XML constructor. The PrimaryKey hash below is
                // written and read without encoding.
                writer.WriteAttributeString("IndexSets", XmlStringConvert.Encode(this.indexsets.Hash));
            }

            if (this.primaryKey != null && this.primaryKeyColumns != null)
            {
                // Write the primary key metadata
                writer.WriteAttributeString("PrimaryKey", this.primaryKey.Hash);

                // Write the primary key columns with their names
                foreach (DataColumnContextItem primaryKeyColumn in this.primaryKeyColumns)
                {
                    // Key columns are written without their table. On load they are resolved against the
                    // table by ReadAllFromParent.
                    primaryKeyColumn.WriteToXml(writer, includeDataTableInfo: false);
                }
            }
            
            this.dataTable.WriteToXml(writer);

            // selection expression needs to be written inside a separate "Selection" XML node
            writer.WriteStartElement("Selection");
            this.selection.WriteToXml(writer, session);
            writer.WriteEndElement(); // "Selection"

            writer.WriteEndElement(); //"Selection"

        }

        /// <summary>
        /// A reference-equal item is equal. Any other SelectionAnalyticItem goes to the typed
        /// overload, and all other types compare unequal.
        /// </summary>
        internal override bool EqualsExcludingUiName(AnalyticItem otherAnalyticItem)
        {
            if (otherAnalyticItem == null)
            {
                return false;
            }

            if (this == otherAnalyticItem)
            {
                return true;
            }

            return otherAnalyticItem is SelectionAnalyticItem && EqualsExcludingUiName((SelectionAnalyticItem) otherAnalyticItem);
        }

        protected override void WriteToXmlCore(XmlWriter writer)
        {
            // Plain base serialization is blocked because writing the selection expression needs a
            // CxxSession.
            throw new InvalidOperationException("SelectionAnalyticItem.WriteToXml(XmlWriter, CxxSession) should have been called.");
        }

        /// <summary>
        /// Writes every row of the table, through a full selection, with the key column names
        /// passed as the key list.
        /// </summary>
        private static void WritePrimaryKey(Stream stream, DataTable dataTable)
        {
            List<string> primaryKey = new List<string>();
            foreach(var keyColumn in dataTable.PrimaryKey)
            {
                primaryKey.Add(keyColumn.Name);
            }
            DataWriter writer = new SbdfDataWriter(false);
            writer.Write(stream, dataTable, Selection.CreateFull(), primaryKey);
        }

        /// <summary>
        /// Returns false when the where query built from the selection is invalid or when parsing
        /// or type checking throws ExpressionException. The extra columns that parsing requests are
        /// registered in the type-check context first.
        /// </summary>
        private static bool TypeCheckSelection(Selection selection, DataTable table)
        {
            // Objects that GetParsedWhereQuery registers in disposables are released when this
            // block ends, on every return path.
            using (var disposables = new DisposableCollection())
            {
                try
                {
                    var tcc = new Data.Expressions.QualifiedTypeCheckContext(table, null);
                    tcc.Add(table.TableGroup);
                    Data.Expressions.ColumnExpressionParsed whereExpression = selection.GetParsedWhereQuery(
                        table,
                        disposables,
                        (s, dt, id, o) => tcc.AddAdditionalColumn(s, dt.DefaultProperties, o));

                    if (!whereExpression.IsValid)
                    {
                        return false;
                    }

                    whereExpression.CreateTypecheckedExpression(tcc, table.Name);
                }
                catch (ExpressionException)
                {
                    return false;
                }
            }

            return true;
        }

		/// <summary>
		/// Reads the stored primary key into new columns and returns them.
		/// </summary>
		/// <param name="dataManager">The data manager that contains the data table.</param>
		/// <param name="table">The data table the selection belongs to.</param>
		/// <param name="selection">The data marking selection.</param>
		/// <param name="applyContext">The BookmarkApplyContext.</param>
		/// <returns>The primary key as a list of physical <see cref="CxxDataColumn"/> columns.</returns>
		private IList<CxxDataColumn> GetPrimaryKeyColumns(DataManager dataManager, DataTable table, DataMarkingSelection selection, BookmarkApplyContext applyContext)
		{
			// The session is needed later by ColumnFactory when the stored key rows are turned
			// into columns.
			var session = dataManager.Context.GetService<Data.Cxx.CxxSession>();
				if (!table.HasValidPrimaryKey)
				{
					applyContext.ReportIssue(Resources.BookmarkApplyIssueInvalidPrimaryKey, selection.Name, table.Name);
					return null;
				}

				// The live key must have as many columns as were stored; for example, a two-column
				// stored key fails against a three-column live key.
				if (table.PrimaryKey.Count != this.primaryKeyColumns.Length)
				{
					applyContext.ReportIssue(Resources.BookmarkApplyIssuePrimaryKeyMismatch, selection.Name, table.Name);
					return null;
				}

				foreach (var keyColumn in this.primaryKeyColumns)
				{
					DataColumn column;
					// Each stored key column must still resolve in the data manager.
					if (!keyColumn.TryGet(dataManager, applyContext, out column))
				    {
						applyContext.ReportIssue(Resources.BookmarkApplyIssuePrimaryKeyColumnMissing, selection.Name, table.Name, keyColumn.Name);
						return null;
					}
				}

			// When the bookmark is only being checked, validation ends here and the stored stream
			// is never read; Apply then sets nothing and reports nothing.
			if (!applyContext.BookmarkShouldBeApplied)
			    return null;

			using (Stream primaryKeyStream = primaryKey.OpenRead())
			{
				using (SbdfDataRowReader rowReader = new SbdfDataRowReader(primaryKeyStream, new PartialDataLoadReport(), DataOrigin.Persistence, false))
				{
					GlobalMethodRegistry global = dataManager.Context.GetService<GlobalMethodRegistry>();
					rowReader.DisableReset();

					// The columns are built from the stored key rows, not from the live table, so
					// they carry the key values as they were saved.
					var result = ColumnFactory.CreateColumns(rowReader, "Primary Key Columns", DataPropertyRegistry.GetDefaultColumnProperties(), dataManager.Properties, global, session, false, new PartialDataLoadReport(), new ResultProperties(), null, false);
					return result.Columns;
				}
			}
			}

        /// <summary>
        /// Rebuilds the selection from the stored index sets. A non-null table makes each set's
        /// capacity match its row count.
        /// </summary>
        private bool TryDeserializeIndexSet(DataTable table, out Selection selection)
        {
            Selection deserializedSelection;

            if (this.indexsets != null)
            {
                using (Timing.BeginBlock("SelectionAnalyticItem.GetSelectionIndexSets"))
                {
                    // Reads exactly indexSetCount sets. Each BinaryReader on the shared stream is
                    // left undisposed, so the stream stays open until its using block ends.
                    Queue<IndexSet> readIndexSets = new Queue<IndexSet>(this.indexSetCount);

                    using (Stream readStream = this.indexsets.OpenRead())
                    {
                        for (int i = 0; i < this.indexSetCount; i++)
                        {
                            IndexSet indexSet = IndexSet.Read(new BinaryReader(readStream, Encoding.UTF8));
                            // For example, a set saved from a 1000-row table fails against a table
                            // that now has 1001 rows. The method then returns false with a null
                            // selection.
                            if (table != null && indexSet.Capacity != table.RowCount)
                            {
                                selection = null;
                                return false;
                            }
                            readIndexSets.Enqueue(indexSet);
                        }
                    }

                    // The queue keeps the order in which the sets were written, and the visitor
                    // receives it together with the legacy flag while walking the stored
                    // expression.
                    PostDeserializationSelectionVisitor visitor = new PostDeserializationSelectionVisitor(readIndexSets, this.preWhereSelectionIndexsetFix);
                    this.selection.Accept(visitor);

                    // A broken rebuild returns false with an empty selection rather than null.
                    // Apply reports the issue either way.
                    if (visitor.HasBrokenSelections)
                    {
                        selection = Selection.CreateEmpty();
                        return false;
                    }

                    selection = visitor.GetTransformedSelection();
                    return true;
                }
            }
            else
            {
                // With no index set resource, the stored expression is returned unchanged and the
                // method reports success.
                deserializedSelection = this.selection;
            }

            selection = deserializedSelection;

            return true;
        }
    }
}
