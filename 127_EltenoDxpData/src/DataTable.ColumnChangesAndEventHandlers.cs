/*
 * Reconciles a data table's columns with a changed column producer. It pairs existing and new
 * columns by signature, optionally lets the user adjust unmatched pairs in a prompt, removes
 * unmatched old columns and adds unmatched new ones under unique names, then updates matched
 * columns and can reorder them to the producer's order. The rest of the code registers the table's
 * runtime properties and event relays, routes row-selection updates to tag-backed columns, swaps
 * in an empty data source inside a transaction, and keeps the in-db connection value in step with
 * the current producer.
 */
using Elteno.Dxp.Data.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data
{
	public partial class DataTable : DocumentNode, IDataTable, IMarkableTable
	{
		/// <summary>
		/// Returns a summary of the change. Note the local names: columnsToRemove collects the
		/// columns added here and becomes addedColumns, while columnsToBeAdded collects the columns
		/// removed here and becomes removedColumns. Same-name pairs whose data type differs are
		/// taken out of both lists and reported as type changes instead. movedColumnNames records
		/// each [old name, new name] pair.
		/// </summary>
		private ColumnsChangedResult ColumnProducerChanged(IList<IDataColumn> existingColumns,
			IList<IDataColumn> newColumns, Func<IDataColumn, DataColumnImpl> createImplementationColumn,
			ColumnsChangedBehavior behavior, DataColumnSignature.MatchBehavior matchBehavior)
		{
			// Each flag is read independently from the behavior bitmask, so any combination of
			// reordering, renaming and prompting can be requested.
			bool shouldReorderColumns = (behavior & ColumnsChangedBehavior.ReorderColumnsToMatchProducer) != 0;
			bool shouldRenameColumns = (behavior & ColumnsChangedBehavior.RenameColumnsToMatchProducer) != 0;

			bool shouldPrompt = (behavior & ColumnsChangedBehavior.PromptForMatchIfNeeded) != 0;

			// Maps every signature back to the column it came from, so later steps can read column
			// properties and call createImplementationColumn. toSignature fills the map as a side
			// effect, and because Select is lazy, the map only fills as Match enumerates both
			// sequences. Dictionary.Add throws if two columns yield equal signatures.
			var signatureToColumnMap = new Dictionary<DataColumnSignature, IDataColumn>();
			Dictionary<DataColumnSignature, DataColumnSignature> matchingColumns;
			HashSet<DataColumnSignature> nonMatchingExistingColumns, nonMatchingReplacementColumns;
			Func<IDataColumn, DataColumnSignature> toSignature = c =>
				{
				var signature = new DataColumnSignature(c);

				signatureToColumnMap.Add(signature, c);

				return signature;
			};
			DataColumnSignature.Match(
				existingColumns.Select(toSignature),
				newColumns.Select(toSignature),
				matchBehavior,
				out matchingColumns,
				out nonMatchingExistingColumns,
				out nonMatchingReplacementColumns);

			var renamedHierarchies = new List<DataColumnSignature>();

			// A pair is not kept as a match when exactly one side is a hierarchy column. For
			// example, a plain "Region" matched to a hierarchy "Region" is moved into both
			// non-matching sets, so the old column is removed and the new one is added.
			foreach (var columnPair in matchingColumns)
			{
				bool isOldHierarchyCol = signatureToColumnMap[columnPair.Key].Properties.ColumnType == DataColumnType.Hierarchy;
				bool isNewHierarchyCol = signatureToColumnMap[columnPair.Value].Properties.ColumnType == DataColumnType.Hierarchy;

				if ((isOldHierarchyCol && !isNewHierarchyCol) || (!isOldHierarchyCol && isNewHierarchyCol))
				{
					renamedHierarchies.Add(columnPair.Key);
					nonMatchingExistingColumns.Add(columnPair.Key);
					nonMatchingReplacementColumns.Add(columnPair.Value);
				}
			}

			// The keys are removed after the loop because changing a Dictionary while enumerating
			// it throws InvalidOperationException.
			foreach (var renamedHierarchy in renamedHierarchies)
			{
				matchingColumns.Remove(renamedHierarchy);
			}


			// The prompt is considered only when both sides have unmatched columns; with only
			// removals or only additions there is nothing to pair.
			if (shouldPrompt &&
				nonMatchingExistingColumns.Count > 0 &&
				nonMatchingReplacementColumns.Count > 0)
			{
				var inHiddenGeocodingTable = false;
				// If there are no existing columns, or the first one is not a DataColumn, the
				// table is treated as not being a hidden geocoding table.
				var firstExisting = existingColumns.FirstOrDefault() as DataColumn;

				if (firstExisting != null)
				{
					inHiddenGeocodingTable = firstExisting.Context.GetAncestor<DataTable>().IsHiddenGeocodingTable;
				}

				var promptService = Context.GetService<PromptService>();
				var promptUserService = Context.GetService<IPromptUserService>();

				// Prompting needs all four conditions: the table is not a hidden geocoding table,
				// prompting is allowed, the prompt mode permits it, and the user service can show
				// a MatchingModel.
				if (!inHiddenGeocodingTable &&
                      promptService.IsPromptingAllowed &&
                      promptService.PromptMode != PromptMode.NotAllowed &&
				    promptUserService.CanPrompt(typeof (MatchingModel)))
				{
                    // Hierarchy columns are left out of every collection handed to the matching
                    // model, so the user only pairs ordinary columns.
                    var nonMatchingExistingColumnsWithoutHierarchies = new HashSet<DataColumnSignature>();

				    foreach (var column in nonMatchingExistingColumns)
				    {
				        if (signatureToColumnMap[column].Properties.ColumnType != DataColumnType.Hierarchy)
				        {
                            nonMatchingExistingColumnsWithoutHierarchies.Add(column);
				        }
				    }

                    var nonMatchingReplacementColumnsWithoutHierarchies = new HashSet<DataColumnSignature>();
                    
                    foreach (var column in nonMatchingReplacementColumns)
                    {
                        if (signatureToColumnMap[column].Properties.ColumnType != DataColumnType.Hierarchy)
                        {
                            nonMatchingReplacementColumnsWithoutHierarchies.Add(column);
                        }
                    }

                    var existingColumnsWithoutHierarchies = new List<DataColumnSignature>();

                    foreach (var column in existingColumns)
				    {
				        if (column.Properties.ColumnType != DataColumnType.Hierarchy)
				        {
                            existingColumnsWithoutHierarchies.Add(new DataColumnSignature(column));
				        }
				    }

                    var newColumnsWithoutHierarchies = new List<DataColumnSignature>();

                    foreach (var column in newColumns)
                    {
                        if (column.Properties.ColumnType != DataColumnType.Hierarchy)
                        {
                            newColumnsWithoutHierarchies.Add(new DataColumnSignature(column));
                        }
                    }

					// The matchingColumns dictionary itself is passed in, together with the
					// filtered sets. Whatever those sets hold after the prompt is copied back into
					// the full sets below.
					var matchingModel = new MatchingModel(
						matchingColumns,
                        nonMatchingExistingColumnsWithoutHierarchies,
                        nonMatchingReplacementColumnsWithoutHierarchies,
                        existingColumnsWithoutHierarchies,
                        newColumnsWithoutHierarchies,
						Name, 
						false);


					// When the match prompt is switched off, the model is still built and the
					// later steps still run. A cancelled prompt throws PromptCanceledException,
					// which ends the whole column change before any column is removed or added.
					if (showColumnMatchPrompt.Value)
					{
						var result = promptService.Prompt(matchingModel);

						if (result == PromptResult.Cancel)
							throw new PromptCanceledException();
					}

					// The document is marked dirty whenever the prompt conditions held, whether or
					// not the dialog was shown.
					var dm = Context.GetService<IDocumentManager>();

					if (dm != null)
						dm.SetDirty();

				    // Non-hierarchy entries that the filtered set no longer holds are dropped,
				    // while hierarchy entries are kept untouched. The adds below then bring in
				    // every entry of the filtered set.
				    nonMatchingExistingColumns.RemoveWhere(c => signatureToColumnMap[c].Properties.ColumnType != DataColumnType.Hierarchy && !nonMatchingExistingColumnsWithoutHierarchies.Contains(c));
				    nonMatchingReplacementColumns.RemoveWhere(c => signatureToColumnMap[c].Properties.ColumnType != DataColumnType.Hierarchy && !nonMatchingReplacementColumnsWithoutHierarchies.Contains(c));

                    foreach (var nonMatchingColumn in nonMatchingExistingColumnsWithoutHierarchies)
                    {
                        nonMatchingExistingColumns.Add(nonMatchingColumn);
                    }

                    foreach (var nonMatchingColumn in nonMatchingReplacementColumnsWithoutHierarchies)
                    {
                        nonMatchingReplacementColumns.Add(nonMatchingColumn);
                    }
                }

                    
            }

			// Keys use current-culture case-insensitive comparison, so "Sales" and "sales" count
			// as one name. Add throws if two removed columns differ only by case.
			var columnsToBeAdded = new Dictionary<string, DataType>(StringComparer.CurrentCultureIgnoreCase);

			if (nonMatchingExistingColumns.Count > 0)
			{
				var removedColumnList = new List<DataColumn>();
				foreach (var column in nonMatchingExistingColumns)
				{
					columnsToBeAdded.Add(column.Name, column.DataType);
					removedColumnList.Add(this.Columns[column.Name]);
				}
				
				columns.Remove(removedColumnList, false);
			}

			// Uses reference equality so that each column object is tracked exactly once. The
			// reorder step uses this set to tell which columns belong to the current producer.
			var currentProducerColumns = new HashSet<DataColumn>(ReferenceEqualityComparer<DataColumn>.Default);

			var movedColumnNames = new List<string[]>();

			// will rename columns in nonMatchingReplacementColumns

			var columnsToRemove =
				new Dictionary<string, DataType>(StringComparer.CurrentCultureIgnoreCase);

			// The generator is seeded after the removals above, so a new column can take the freed
			// name of a removed one. A name collision with a column that still exists yields a
			// different generated name, and that [original, generated] pair is added to
			// movedColumnNames.
			if (nonMatchingReplacementColumns.Count > 0)
			{
				var nameGenerator = new UniqueNameGenerator(this.Columns.ColumnNames);

				foreach (var column in nonMatchingReplacementColumns)
				{
					var uniqueName = nameGenerator.CreateUniqueName(column.Name);

					var newColumn = createImplementationColumn(signatureToColumnMap[column]);
					this.Columns.Add(uniqueName, newColumn, false);
					currentProducerColumns.Add(this.Columns[uniqueName]);

					columnsToRemove.Add(uniqueName, column.DataType);

					if (!uniqueName.Equals(column.Name, StringComparison.CurrentCultureIgnoreCase))
					{
						movedColumnNames.Add(new[] { column.Name, uniqueName });
					}
				}
			}

			var changedDataTypeColumns = new List<string[]>();

			// Worked case: "Price" removed with one DataType instance and "Price" added with
			// another. It is dropped from both dictionaries, and changedDataTypeColumns gets
			// ["Price", old type name, new type name]. Types are compared by reference, and the
			// loop walks a copy because it removes entries from columnsToBeAdded.
			if (columnsToRemove.Count > 0 && columnsToBeAdded.Count > 0)
			{
				foreach (var columnToBeAdded in new Dictionary<string, DataType>(columnsToBeAdded))
				{
					DataType dataType;

					if (columnsToRemove.TryGetValue(columnToBeAdded.Key, out dataType) && !ReferenceEquals(dataType, columnToBeAdded.Value))
					{
						columnsToRemove.Remove(columnToBeAdded.Key);
						columnsToBeAdded.Remove(columnToBeAdded.Key);
						changedDataTypeColumns.Add(new[] { columnToBeAdded.Key, columnToBeAdded.Value.Name, dataType.Name });
					}
				}
			}

			var addedColumns = new List<string>(columnsToRemove.Keys);
			var removedColumns = new List<string>(columnsToBeAdded.Keys);

			var renamedColumnsToReferees = new Dictionary<DataColumn, Set<DocumentNode>>();

			// A second generator is seeded from the current names, which now include the columns
			// added above.
			if (matchingColumns.Count > 0)
			{
				var nameGenerator =
					new UniqueNameGenerator(this.Columns.ColumnNames);

				// will update the replacement column properties of columns in matchingColumns
				foreach (var pair in matchingColumns)
				{
					var existing = pair.Key;
					var replacement = pair.Value;

					// A matched existing column is skipped if its name is in the removed set,
					// checked case-insensitively, because that column is no longer in Columns.
					if (!columnsToBeAdded.ContainsKey(existing.Name))
					{
						var column = this.Columns[existing.Name];
						currentProducerColumns.Add(column);

						if (existing.ExternalIdentifier != replacement.ExternalIdentifier)
						{
							column.ExternalId = replacement.ExternalIdentifier;
						}

						if (existing.ExternalName != replacement.ExternalName)
						{
							column.ExternalName = replacement.ExternalName;
						}

						// When the producer-side name differs, a source that is not a
						// SourceColumnImpl is replaced with a new implementation column; otherwise
						// only its producer name is updated in place.
						if (existing.ColumnProducerName != replacement.Name)
						{
							var sourceColumn = column.Source as SourceColumnImpl;
							if (sourceColumn == null)
							{
								column.Source = createImplementationColumn(signatureToColumnMap[replacement]);
							}
							else
							{
								sourceColumn.SetColumnProducerName(replacement.Name);
							}
						}

						// A column is renamed only if renaming is requested, the names differ
						// (case-sensitive), and the column still carries its producer name. A
						// column whose name differs from its producer name keeps that name.
						// Removing the old name from the generator first lets the new name be
						// generated without clashing with it.
						if (shouldRenameColumns &&
							!existing.Name.Equals(replacement.Name) &&
							existing.Name.Equals(existing.ColumnProducerName))
						{
							nameGenerator.Remove(existing.Name);
							var uniqueName = nameGenerator.CreateUniqueName(replacement.Name);
							column.Name = uniqueName;

							if (ShouldReportNameChange(existing, replacement))
							{
								movedColumnNames.Add(new[] { existing.Name, uniqueName });
							}

							// The nodes that refer to the renamed column are collected per column
							// and published to the transaction context after the loop.
							renamedColumnsToReferees.Add(column, TransactionContext.GetReferringNodes(column));
						}

						// For example, levels "Year,Month" versus "Year,Quarter,Month" give
						// different joined names, so the source is rebuilt. It is also rebuilt
						// whenever the new hierarchy is partial or the partial flags differ. A
						// replacement that is not a CachedHierarchyColumn throws.
						if (column.IsHierarchyColumn)
						{
							var newCol = signatureToColumnMap[replacement] as CachedHierarchyColumn;
							if (newCol == null)
							{
								throw ExceptionHelper.InvalidOperation("Producer created hierarchy column of unknown type {0}.", signatureToColumnMap[replacement]);
							}

							var existingHierarchyName = string.Join(",", column.Hierarchy.Levels.Select(l => l.Name));
							var newHierarchyName = string.Join(",", newCol.Hierarchy.Levels.Select(l => l.Name));

							if(existingHierarchyName != newHierarchyName ||
								newCol.ImplementationHierarchy.IsPartialHierarchy ||
								column.AsHierarchyColumnImpl().IsPartialHierarchy != newCol.ImplementationHierarchy.IsPartialHierarchy)
							{
								column.Source = createImplementationColumn(newCol);
							}
						}
					}
				}
			}

			// The map is stored only when at least one column was renamed.
			if (renamedColumnsToReferees.Count > 0)
			{
				TransactionContext.SetInfo(this, "RenamedColumnsToReferees", renamedColumnsToReferees);
			}

			var refreshRequired = false;

			// Columns from the current producer are placed first, in the order the producer lists
			// them. Every other column follows in its present order. Dictionary.Add throws if two
			// such columns share a producer column name.
			if (shouldReorderColumns)
			{
				var producedColumnNameToColumn = new Dictionary<string, DataColumn>();

				foreach (var column in columns)
				{
					var impl = column.Source as SourceColumnImpl;
					if (impl != null && currentProducerColumns.Contains(column))
						producedColumnNameToColumn.Add(impl.ColumnProducerColumnName, column);
				}

				var newColumnOrder = new List<DataColumn>();
			    var movedColumns = new HashSet<DataColumn>(ReferenceEqualityComparer<DataColumn>.Default);

				foreach (var producerColumn in this.Producer)
				{
				    DataColumn c;
					if (producedColumnNameToColumn.TryGetValue(producerColumn.Properties.Name, out c))
					{
						newColumnOrder.Add(c);
				        movedColumns.Add(c);
					}
				}

                newColumnOrder.AddRange(columns.Where(dc => !movedColumns.Contains(dc)));

				columns.ReplaceAll(newColumnOrder);
			}

			// movedColumnNames is passed for both the preserve-references and the
			// keep-renamed-columns arguments. The deleted and renamed lists are always empty here.
			return new ColumnsChangedResult(
				matchingColumns.Count,
				addedColumns,
				removedColumns,
				new List<string>() /* deleted */,
				new List<string>() /* renamed */,
				refreshRequired,
				movedColumnNames /* preserveReferences */, 
				movedColumnNames /* keepRenamedColumns */,
				changedDataTypeColumns);
		}

		/// <summary>
		/// Throws InvalidOperationException with a user-facing message when the license manager
		/// does not enable the linked-data feature; otherwise it returns without effect.
		/// </summary>
		internal static void ValidateOpenLinkedDataLicense(LicenseManager licenseManager)
		{
			if (!licenseManager.IsEnabled(LicensedFeatures.OpenLinkedData))
			{
				var exception = new InvalidOperationException(Resources.NoLoadLinkedDataLicense);
				ExceptionHelper.SetUserMessage(exception, Resources.NoLoadLinkedDataLicense, true);
				throw exception;
			}
		}

		/// <summary>
		/// Each runtime property pairs a trigger with a compute delegate and hands the created
		/// property back through its out parameter. Event relays get only a trigger. Both
		/// hash-value properties share HashValueTrigger but compute differently.
		/// </summary>
		private void InitRuntimeProperties(
			out RuntimeProperty<DataTableProperties> propertiesRtp,
			out RuntimeProperty<bool> hasValidPrimaryKeyRtp,
			out RuntimeProperty<bool> isPrimaryKeyDefinedRtp,
			out RuntimeProperty<bool> needsRefreshRtp,
			out RuntimeProperty<bool> isRefreshableByNeedRtp,
			out RuntimeProperty<HashValue> hashValueRtp,
			out RuntimeProperty<ImmutableList<DataColumnSignature>> externalPrimaryKey,
			out RuntimeProperty<HashValue> hashValuePre50Rtp,
			out RuntimeProperty<DocumentNodeHandle<DataTableGroup>> tableGroup)
		{
			CreateRuntimeProperty(PrivatePropertyNames.DataTableGroup, out tableGroup, TableGroupTrigger,
			                      TableGroupCompute);
			CreateRuntimeProperty(PrivatePropertyNames.IsPrimaryKeyDefined, out isPrimaryKeyDefinedRtp,
			                      IsPrimaryKeyDefinedTrigger, IsPrimaryKeyDefinedCompute);
			CreateRuntimeProperty(PropertyNames.HasValidPrimaryKey, out hasValidPrimaryKeyRtp,
			                      HasValidPrimaryKeyTrigger, HasValidPrimaryKeyCompute);
            CreateEventRelay(PropertyNames.RowSelectionNeedsUpdate, ViewRowSelectionNeedsUpdateTrigger);
			CreateEventRelay(PropertyNames.ColumnProducerColumns, ColumnProducerColumnsTrigger);
			CreateEventRelay(PropertyNames.RowCount, RowCountTrigger);
			CreateRuntimeProperty(DataTable.PropertyNames.Properties, out propertiesRtp, PropertiesTrigger,
			                      PropertiesCompute);
			CreateRuntimeProperty(DataTable.PropertyNames.NeedsRefresh, out needsRefreshRtp, NeedsRefreshTrigger,
			                      NeedsRefreshCompute);
            CreateEventRelay(PropertyNames.IsRefreshable, IsRefreshableTrigger);
			CreateRuntimeProperty(PropertyNames.IsRefreshableByNeed, out isRefreshableByNeedRtp,
			                      IsRefreshableByNeedTrigger, IsRefreshableByNeedCompute);
			CreateRuntimeProperty(PropertyNames.HashValue, out hashValueRtp, HashValueTrigger, HashValueCompute);
			CreateRuntimeProperty(PropertyNames.HashValuePre50, out hashValuePre50Rtp, HashValueTrigger, HashValuePre50Compute);
			CreateEventRelay(PropertyNames.IsExternal, IsExternalTrigger);
			CreateRuntimeProperty(PropertyNames.ExternalPrimaryKey, out externalPrimaryKey, ExternalPrimaryKeyTrigger, ExternalPrimaryKeyCompute);
			CreateEventRelay(PropertyNames.ExternalTableRowValues, ExternalTableRowValuesTrigger);
			CreateEventRelay(PropertyNames.ExternalDataSource, ExternalDataSourceTrigger);
		}

		/// <summary>
		/// A replace-data event for the current row count is sent only once the table has no source
		/// columns left.
		/// </summary>
		private void HasSourceColumnChanged(DocumentNode changedNode, PropertyName propertyName)
		{
			if (!Columns.HasSourceColumns)
			{
				SendReplaceDataEvent(null, RowCount);
			}
		}

		private void RowSelectionNeedsUpdateChanged(DocumentNode changedNode, PropertyName propertyName)
		{
			HandleRowSelectionUpdate();
		}

		/// <summary>
		/// Dispatches on UpdateReason to every column whose source is a TagsColumnImpl. Each case
		/// casts UpdateArgument to the type it expects, so a mismatched argument throws
		/// InvalidCastException. None, and any reason without a case, do nothing.
		/// </summary>
		private void HandleRowSelectionUpdate()
		{
			switch (UpdateReason)
			{
				case RowSelectionUpdateReason.None:
					break;
				case RowSelectionUpdateReason.Replaced:
					var argument = (ReplaceDataSelectionUpdateArgument) UpdateArgument;
					// Tag columns are remapped through the primary-key mapping only when the
					// argument asks for it.
					if (argument.UpdateTags)
					{
						foreach (DataColumn c in this.Columns)
						{
							var tagsColumn = c.Source as TagsColumnImpl;
							if (tagsColumn != null)
							{
								tagsColumn.HandleReplaceData(
									argument.PrimaryKeyMapping,
									this.RowCount);
							}
						}
					}
					break;
				case RowSelectionUpdateReason.RowsRemoved:
					var removeRowsArg = (RemoveRowsSelectionUpdateArgument) UpdateArgument;
					foreach (DataColumn c in this.Columns)
					{
						var tagsColumn = c.Source as TagsColumnImpl;
						if (tagsColumn != null)
						{
							tagsColumn.HandleRowsRemoved(
								removeRowsArg.RemovedRows);
						}
					}
					break;
				case RowSelectionUpdateReason.RowsAdded:
					foreach (DataColumn c in this.Columns)
					{
						var tagsColumn = c.Source as TagsColumnImpl;
						if (tagsColumn != null)
						{
							tagsColumn.HandleRowsAdded(this.RowCount);
						}
					}
					break;
				case RowSelectionUpdateReason.ColumnJoin:
					var addColumnsArg = (AddColumnsSelectionUpdateArgument) UpdateArgument;
					foreach (DataColumn c in this.Columns)
					{
						var tagsColumn = c.Source as TagsColumnImpl;
						if (tagsColumn != null)
						{
							tagsColumn.HandleJoinResult(
								addColumnsArg.JoinResult);
						}
					}
					break;
			}
		}

		/// <summary>
		/// Gets the order of the <see cref="IDataColumnProducer"/> in a topological sense.
		/// </summary>
		/// <remarks>
		/// Sorts topologically so that no producer in the output sequence references producers earlier in the sequence.
		/// If two producers have no relation, the order in columnProducers
		/// is used as secondary ordering criteria.
		/// </remarks>
		/// <returns>The <see cref="DataColumnProducer"/>s in a topological order.</returns>
		private IEnumerable<DataColumnProducer> SortProducersTopologically()
		{
			return SortProducersTopologically(this.columnProducers, false);
		}

		private ColumnsChangedResult ReplaceDataWithEmptyDataSource()
		{
			ColumnsChangedResult result = null;
			this.Transactions.ExecuteTransaction(
				() =>
				this.InternalTransaction(
					() =>
					{
						// The new producer is added before all others are removed, so the list
						// never becomes empty. Afterwards it holds only the empty-data-source
						// producer, which is also set as the current producer.
						var producer = SourceColumnProducerFactory.Create(new EmptyDataSource(Name));
						this.columnProducers.Add(producer);
						this.columnProducer.Value = producer;
						columnProducers.RemoveAll(dcp => !ReferenceEquals(dcp, producer));

						// ColumnsChangedBehavior.None sets no flag, so the columns are reconciled
						// without prompting, renaming or reordering. The result is captured
						// through the closure and returned after the transaction.
						result = this.ColumnProducerChanged(ColumnsChangedBehavior.None, DataColumnSignature.MatchBehavior.UseColumnProducerNameIfApplicable);
						this.SendReplaceDataEvent(null, this.RowCount);
					}));

			return result;
		}

		// added to get InDbConnection set on demand
		private void UpdateInDbConnection(DocumentNode node, PropertyName propertyName)
		{
			UpdateInDbConnection();
		}

		/// <summary>
		/// The value is the producer's data connection reference when the producer is a
		/// DataAccessColumnProducer; for any other producer, or none, it is null.
		/// </summary>
		private void UpdateInDbConnection()
		{
			var dataAccessProducer = Producer as DataAccessColumnProducer;
			inDbConnection.Value = dataAccessProducer != null ?
				dataAccessProducer.DataConnectionReference :
				null;
		}
    }
}
