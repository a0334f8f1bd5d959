/*
 * Re-expands a row stream onto the full row set of a data table, so that rows outside a combined
 * set of marking selections come out as invalid values. The transformation persists only selection
 * names and a table id; ConnectCore resolves them through the DataManager, intersects the
 * selections and hands the result to a nested reader. That reader walks the selection's per-row
 * flags and advances its input only on selected rows. Each input column is wrapped in a cursor
 * that either passes the input value through or reports it as invalid.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.AsyncImport;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Selections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Transformations
{
    [DoNotUseOutsideAssembly]
    [PersistenceVersion(6, 0)]
    [Serializable()]
    internal sealed class AdaptToSelectionTransformation : DataTransformation
    {
        /// <summary>
        /// A reader that filters its rows to those matching some selection
        /// </summary>
        private class AdaptToSelectionTransformationReader : DataRowReader
        {
            /// <summary>
            /// Null when any selection or the table could not be resolved; the reader then yields
            /// no rows at all.
            /// </summary>
            private readonly Selection selection;
            private readonly DataRowReader input;
            private readonly List<DataRowReaderColumn> columns;
            /// <summary>
            /// Index-aligned with columns: updaters[i] controls the cursor of columns[i], and all
            /// of them are switched together on every row.
            /// </summary>
            private readonly List<IPropagateOrInvalidate> updaters;
            private readonly DataTable dataTable;
            /// <summary>
            /// Created on the first MoveNext and cleared by ResetCore, so enumeration restarts from
            /// the first table row.
            /// </summary>
            private IEnumerator<bool> enumerator;

            public AdaptToSelectionTransformationReader(Selection selection, DataTable dataTable, DataRowReader input)
            {
                this.selection = selection;
                this.input = input;
                this.dataTable = dataTable;

                this.columns = new List<DataRowReaderColumn>();
                this.updaters = new List<IPropagateOrInvalidate>();
                foreach (DataRowReaderColumn c in this.input.Columns)
                {
                    // Create an updaters cursor to accommodate invalidated values in the input reader.
                    IPropagateOrInvalidate updater;
                    // The wrapped cursor reads from the input column's cursor only when its
                    // updater propagates; otherwise it reports an invalid value.
                    DataValueCursor updatedCursor = PropagateOrInvalidateCursorFactory.CreateCursor(c.Cursor, out updater);
                    this.updaters.Add(updater);
                    DataRowReaderColumn column = new DataRowReaderColumn(c.Name, c.DataType, c.Properties, updatedCursor, c.ColumnOrigin);
                    this.columns.Add(column);
                }
            }

            protected override IEnumerable<DataRowReaderColumn> GetColumnsCore()
            {
                return this.columns;
            }

            protected override ResultProperties GetResultPropertiesCore()
            {
                return this.input.ResultProperties;
            }

            /// <summary>
            /// One output row is produced per table row. For example, flags [true, false, true]
            /// over a two-row input give input row 1, an invalid row, then input row 2.
            /// </summary>
            protected override bool MoveNextCore()
            {
                if (this.selection == null)
                {
                    return false;
                }

                if (this.enumerator == null)
                {
                    this.enumerator = selection.GetBooleanEnumerator(this.dataTable);
                }

                if (!this.enumerator.MoveNext())
                {
                    return false;
                }
                // Only selected rows consume an input row, so the n-th input row is paired with
                // the n-th selected table row.
                if (this.enumerator.Current)
                {
                    // We are moving onto a selected row, move the input reader, update columns
                    // and return true.
                    if (!this.input.MoveNext())
                    {
                        // An input that runs out before the selection flags do ends the output
                        // early.
                        return false;
                    }
                    foreach (IPropagateOrInvalidate updater in this.updaters)
                    {
                        updater.PropagateValue();
                    }
                }
                else
                {
                    // We are moving onto a non-selected row, invalidate and return true
                    foreach (IPropagateOrInvalidate updater in this.updaters)
                    {
                        updater.SetToInvalid();
                    }
                }
                // Unselected rows still count as rows, which keeps output positions equal to table
                // row positions.
                return true;
            }

            protected override void ResetCore()
            {
                this.enumerator = null;
                // The input is reset too, because the selection enumerator is re-created from the
                // start.
                this.input.Reset();
            }
        }

        /// <summary>
        /// Selections are kept by name and resolved again on each connect.
        /// </summary>
        private readonly List<string> selectionNames;
        private readonly Guid tableIdentifier;

        public AdaptToSelectionTransformation(IEnumerable<DataSelection> selections, DataTable table)
        {
            this.selectionNames = new List<string>();
            foreach (DataSelection selection in selections)
            {
                this.selectionNames.Add(selection.Name);
            }

            this.tableIdentifier = table.Id;
        }

        private AdaptToSelectionTransformation(SerializationInfo info, StreamingContext context)
            :base(info, context)
        {
            // These keys must match the ones written in GetObjectData.
            this.tableIdentifier = (Guid)info.GetValue("TableIdentifier", typeof(Guid));
            this.selectionNames = (List<string>)info.GetValue("SelectionNames", typeof(List<string>));
        }

        internal override void AddToHashValue(HashValueBuilder builder)
        {
            // The table id comes first, followed by the names in their stored order, so reordering
            // the selections changes the hash.
            builder.Add(this.tableIdentifier.ToString());
            foreach (string name in this.selectionNames)
            {
                builder.Add(name);
            }
        }

        internal override InputRowMapTo GetRowMapping(ProgressHandler currentSubTree, LoadingView input, CxxSession session, GlobalMethodRegistry globalMethodRegistry, IDataPropertyRegistry propertyRegistry)
        {
            // Output row i corresponds to input row i, matching the way the reader only ever
            // advances the input in step.
            return InputRowMapTo.SameRow;
        }

        internal override bool TryCreateLoadingViewPromptModel(SnapshotSafeImportContext importContext, LoadingView input,
            CxxViewResult inputMeta, out TransformationPromptModel promptRequest)
        {
            promptRequest = null;
            // No prompt is offered for this transformation.
            return false;
        }

        internal override TransformationLoadingView CreateLoadingView(LoadingView input, SnapshotSafeImportContext importContext)
        {
            throw ExceptionHelper.InvalidOperation("AdaptToSelectionTransformation does not currently support loading views");
        }

        internal override bool DoesAddRowsOriginColumnSurvive(string inputOriginColumn)
        {
            return true;
        }

        /// <inheritdoc />
        protected override DataTransformationConnection ConnectCore(ImportContext importContext, DataRowReader input)
        {
            DataManager manager = importContext.GetServiceInternal<DataManager>();
            // Becomes false at the first name that cannot be resolved, or when the table id is not
            // in the manager's tables.
            bool found = true;

            List<DataSelection> selections = new List<DataSelection>();
            foreach (string name in this.selectionNames)
            {
                DataSelection selection = manager.GetSelection(name);
                if (selection == null)
                {
                    found = false;
                    break;
                }
                else
                {
                    selections.Add(selection);
                }
            }

            DataTable table = null;
            if (!found || !manager.Tables.TryGetValue(this.tableIdentifier, out table))
            {
                found = false;
            }

            Selection selectionIndexes = null;
            if (found)
            {
                // Starting from a full selection means an empty name list marks every row as
                // selected. Each And narrows the result to rows that are marked in every named
                // selection.
                selectionIndexes = Selection.CreateFull();
                foreach (var selection in selections)
                {
                    var select = selection.GetSelection2(table);
                    selectionIndexes = selectionIndexes.And(select);
                }
            }

            // The lambda captures selectionIndexes and table, so every reader created from this
            // connection shares the same combined selection.
            return DataTransformationConnection.CreateConnection(() => { return new AdaptToSelectionTransformationReader(selectionIndexes, table, input); });
        }

        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("TableIdentifier", this.tableIdentifier, typeof(Guid));
            info.AddValue("SelectionNames", this.selectionNames, typeof(List<string>));
        }
    }
}
