/*
 * Captures, per data table, the filter settings and the related-rows propagation choices of a
 * filtering scheme, so a bookmark can store and restore them. Two dictionaries hold this state:
 * one maps a table to its filter setting items, the other maps it to pairs of related table and
 * propagation behaviour. Both constructors fill the two maps together, one table at a time, from a
 * live filter panel or from "FilterSettingsForDataTable" XML elements. Apply resets or keeps the
 * scheme according to the apply mode, pushes settings and propagations onto the tables still
 * present, and reports each piece it cannot place. WriteToXmlCore emits the format the XML
 * constructor reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using Elteno.Dxp.Application.Bookmarks;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Application.AnalyticItems.Filters
{
	/// <summary/>
	[DoNotUseOutsideAssemblyAttribute]
	internal sealed class FilterSettingsAnalyticItem : AnalyticItem
	{
		/// <summary>
		/// Add is used on both maps, so a key that compares equal to an existing one throws
		/// ArgumentException.
		/// </summary>
		readonly Dictionary<DataTableContextItem, FilterSettingAnalyticItem[]> dataTableToFilterSettingsMap = new Dictionary<DataTableContextItem, FilterSettingAnalyticItem[]>();
		/// <summary>
		/// Holds, for each filtered table, every related table with the propagation behaviour
		/// chosen for it. Its keys are added alongside those of the settings map.
		/// </summary>
		readonly Dictionary<DataTableContextItem, Pair<DataTableContextItem, RelatedRowsPropagation>[]> dataTableToRelatedRowsPropagationMapping = new Dictionary<DataTableContextItem, Pair<DataTableContextItem, RelatedRowsPropagation>[]>();

		/// <summary/>
		public FilterSettingsAnalyticItem(FilterPanel filterPanel)
		{
			FilteringScheme filteringScheme = filterPanel.FilteringSchemeReference;

			// Without a scheme, both maps stay empty.
			if (filteringScheme == null)
				return;

			DataFilteringSelection dataFilteringSelection = filteringScheme.FilteringSelectionReference;
			DataManager dataManager = filterPanel.Context.GetService<DataManager>();

			foreach (FilterCollection filterCollection in filteringScheme)
			{
				DataTable filterCollectionDataTable = filterCollection.DataTableReference;
				var dataTableContextItem = new DataTableContextItem(filterCollectionDataTable);
				var filterSettings = new List<FilterSettingAnalyticItem>();

				foreach (Filter filter in filterCollection)
				{
					// Only filters that were modified, or that are marked to be saved anyway, are
					// captured. The table still gets an entry, possibly empty, so that its
					// propagations are kept.
					if (filter.ModifiedSymbols || filter.IncludeInBookmarkWhenNotModified)
						filterSettings.Add(FilterSettingAnalyticItem.Create(filter.FilterBase));
				}

				this.dataTableToFilterSettingsMap.Add(dataTableContextItem, filterSettings.ToArray());

				var pairs = new List<Pair<DataTableContextItem, RelatedRowsPropagation>>();

				// Each relation found for the table is recorded together with the propagation
				// currently set between the two tables, read from the scheme's filtering
				// selection.
				foreach (DataRelation relation in dataManager.Relations.FindRelations(filterCollectionDataTable, true))
				{
					DataTable relatedTable = relation.GetRelatedTable(filterCollectionDataTable);
					var relatedTableContextItem = new DataTableContextItem(relatedTable);
					RelatedRowsPropagation propagationBehaviour = dataFilteringSelection.GetRelationPropagationBehaviour(filterCollectionDataTable, relatedTable);
					pairs.Add(new Pair<DataTableContextItem, RelatedRowsPropagation>(relatedTableContextItem, propagationBehaviour));
				}

				this.dataTableToRelatedRowsPropagationMapping.Add(dataTableContextItem, pairs.ToArray());
			}
		}

		/// <summary/>
		public FilterSettingsAnalyticItem(XmlElement xmlElement)
		{
			XmlNodeList filterSettingsForDataTableNodes = xmlElement.SelectNodes("FilterSettingsForDataTable");

			if (filterSettingsForDataTableNodes != null)
			{
				foreach (XmlElement filterSettingsForDataTableElement in filterSettingsForDataTableNodes)
				{
					var filterSettings = new List<FilterSettingAnalyticItem>();
					var pairs = new List<Pair<DataTableContextItem, RelatedRowsPropagation>>();
					DataTableContextItem contextDataTable = DataTableContextItem.ReadFromParent(filterSettingsForDataTableElement);

					foreach (XmlNode filterSettingsForDataTableChild in filterSettingsForDataTableElement.ChildNodes)
					{
						var child = filterSettingsForDataTableChild as XmlElement;

						if (child != null)
						{
							// Any child whose name is not one of the seven filter element names
							// yields null and is skipped. RelatedRowsPropagations is handled
							// separately below.
							FilterSettingAnalyticItem filterSetting = FilterSettingAnalyticItem.ReadFromXml(child, contextDataTable);

							if (filterSetting != null)
								filterSettings.Add(filterSetting);

							if (child.LocalName == "RelatedRowsPropagations")
							{
								foreach (XmlNode relatedRowsPropagationsChild in child.ChildNodes)
								{
									var relatedRowsPropagationsChildElement = relatedRowsPropagationsChild as XmlElement;

									if (relatedRowsPropagationsChildElement != null && relatedRowsPropagationsChildElement.LocalName == "RelatedRowsPropagation")
									{
										RelatedRowsPropagation propagation;
										// A missing Behavior attribute defaults to OnlyMatching, and an
										// unknown name also falls back to OnlyMatching. This keeps an
										// unreadable value from stopping the whole bookmark from
										// loading.
										string propagationString = relatedRowsPropagationsChildElement.ReadAttribute("Behavior", RelatedRowsPropagation.OnlyMatching.ToString());

										try
										{
											// Enum.Parse here is case-sensitive and also accepts
											// numeric strings, so a number parses even if it names
											// no defined member.
											propagation = (RelatedRowsPropagation)Enum.Parse(typeof(RelatedRowsPropagation), propagationString);
										}
										catch (ArgumentException)
										{
											propagation = RelatedRowsPropagation.OnlyMatching;
										}

										// Each propagation element carries its own related-table
										// reference as a child.
										var tableReferenceItem = DataTableContextItem.ReadFromParent(relatedRowsPropagationsChildElement);
										pairs.Add(new Pair<DataTableContextItem, RelatedRowsPropagation>(tableReferenceItem, propagation));
									}
								}
							}
						}
					}

					// Both maps get an entry for every table element, even when it holds no
					// filters or propagations, so their keys stay aligned.
					this.dataTableToFilterSettingsMap.Add(contextDataTable, filterSettings.ToArray());
					this.dataTableToRelatedRowsPropagationMapping.Add(contextDataTable, pairs.ToArray());
				}
			}
		}

		/// <summary/>
		public void Apply(BookmarkApplyContext context)
		{
			// This overload takes the scheme from the context and always reports when it is
			// missing. The panel overload stays silent when there is nothing to apply.
			if (context.FilteringScheme == null)
			{
				context.ReportIssue(Resources.BookmarkApplyIssueTheFilterSettingsCannotBeAppliedNoFilteringScheme);
				return;
			}

			this.Apply(context.FilteringScheme, context);
		}

		/// <summary/>
		public void Apply(FilterPanel filterPanel, BookmarkApplyContext context)
		{
			FilteringScheme filteringScheme = filterPanel.FilteringSchemeReference;

			if (filteringScheme == null)
			{
				if (this.dataTableToFilterSettingsMap.Count > 0)
					context.ReportIssue(Resources.BookmarkApplyIssueTheFilterSettingsCannotBeAppliedNoFilteringScheme);

				return;
			}

			this.Apply(filteringScheme, context);
		}

		void Apply(FilteringScheme filteringScheme, BookmarkApplyContext context)
		{
			DataManager dataManager = filteringScheme.Context.GetService<DataManager>();
			FilteringSchemeSnapshot snapshotBeforeReset = null;

			// In MarkRowsFromFiltering mode the current filter state is saved before any reset, so
			// it can be restored once the bookmark's filtering has been turned into a marking.
			if (context.BookmarkShouldBeApplied && context.FilterSettingsApplyMode == FilterBookmarkApplyMethod.MarkRowsFromFiltering)
				snapshotBeforeReset = filteringScheme.TakeSnapshot();

			// Every mode except SetOnlyAdjustedFilters starts from reset filters, so filters
			// missing from the bookmark end at their defaults. In SetOnlyAdjustedFilters those
			// filters keep their current state.
			if (context.BookmarkShouldBeApplied && context.FilterSettingsApplyMode != FilterBookmarkApplyMethod.SetOnlyAdjustedFilters)
				filteringScheme.ResetAllFilters();

			DataFilteringSelection dataFilteringSelection = filteringScheme.FilteringSelectionReference;

			foreach (KeyValuePair<DataTableContextItem, FilterSettingAnalyticItem[]> dataTableAndFilterSettings in this.dataTableToFilterSettingsMap)
			{
				DataTable dataTable;

				// When BookmarkShouldBeApplied is false the loop still runs, so missing tables,
				// columns and relations are reported without anything being changed.
				if (dataTableAndFilterSettings.Key.TryGet(dataManager, out dataTable))
				{
					FilterCollection filterCollection = filteringScheme[dataTable];

					foreach (FilterSettingAnalyticItem filterSetting in dataTableAndFilterSettings.Value)
					{
						DataColumn dataColumn;

						// A column that resolves but is no longer in the table's filter collection
						// is reported the same way as a missing column.
						if (filterSetting.DataColumnContextItem.TryGet(dataManager, context, out dataColumn) && filterCollection.Contains(dataColumn))
						{
							if (context.BookmarkShouldBeApplied)
							{
								Filter filter = filterCollection[dataColumn];
								filterSetting.ApplyTo(filter);
							}
						}
						else
						{
							context.ReportIssue(Resources.BookmarkApplyIssueFilterSettingsCannotBeAppliedMissingColumn, filterSetting.DataColumnContextItem.Name);
						}
					}

					Pair<DataTableContextItem, RelatedRowsPropagation>[] relatedTablesAndPropagations;

					// Both constructors add a propagation entry for every table key, so this
					// lookup normally succeeds, even if the array is empty.
					if (this.dataTableToRelatedRowsPropagationMapping.TryGetValue(dataTableAndFilterSettings.Key, out relatedTablesAndPropagations))
					{
						foreach (Pair<DataTableContextItem, RelatedRowsPropagation> tableAndPropagation in relatedTablesAndPropagations)
						{
							DataTable relatedDataTable;

							if (tableAndPropagation.First.TryGet(dataManager, out relatedDataTable))
							{
								// A saved related table that still exists but no longer has a
								// relation with this table is reported instead of being set.
								bool relatedTablesAreRelated = dataManager.Relations.FindRelation(dataTable, relatedDataTable) != null;

								if (relatedTablesAreRelated)
								{
									// The behaviour is written only when it differs from the
									// current one.
									if (context.BookmarkShouldBeApplied && dataFilteringSelection.GetRelationPropagationBehaviour(dataTable, relatedDataTable) != tableAndPropagation.Second)
										dataFilteringSelection.SetRelationPropagationBehavior(dataTable, relatedDataTable, tableAndPropagation.Second);
								}
								else
								{
									context.ReportIssue(Resources.BookmarkApplyIssueRelatedRowsPropagationCannotBeAppliedNoLongerRelated, tableAndPropagation.First.Name, dataTable.Name);
								}
							}
							else
							{
								context.ReportIssue(Resources.BookmarkApplyIssueRelatedRowsPropagationCannotBeAppliedMissingTable, tableAndPropagation.First.Name);
							}
						}
					}
				}
				else
				{
					context.ReportIssue(Resources.BookmarkApplyIssueFilterSettingsCannotBeAppliedMissingTable, dataTableAndFilterSettings.Key.Name);
				}
			}

 			// For each bookmarked table that still exists, the rows that pass the bookmark's
 			// filters replace the active marking. Then the earlier snapshot is applied again, so
 			// the filters return to their state from before the bookmark.
 			if (context.BookmarkShouldBeApplied && context.FilterSettingsApplyMode == FilterBookmarkApplyMethod.MarkRowsFromFiltering)
			{
				DataMarkingSelection activeMarkingSelectionReference = filteringScheme.Context.GetAncestor<Document>().ActiveMarkingSelectionReference;

				// Without an active marking no rows are marked, but the snapshot is still
				// restored.
				if (activeMarkingSelectionReference != null)
				{
					foreach (DataTableContextItem dataTable in this.dataTableToFilterSettingsMap.Keys)
					{
						DataTable dataTableToSet;

						if (dataTable.TryGet(dataManager, out dataTableToSet))
							activeMarkingSelectionReference.SetSelection(((DataSelection)filteringScheme.FilteringSelectionReference).GetSelection2(dataTableToSet), dataTableToSet, DataSelectionOperation.Replace);
					}
				}

                // This snapshot was taken under the same mode check at the start of the method, so
                // it is set on this path.
                filteringScheme.ApplySnapshot(new ExecutionContext(), snapshotBeforeReset, true);
			}
		}

		/// <summary/>
		public override void Accept(AnalyticItemVisitor visitor)
		{
			visitor.Visit(this);

			foreach (KeyValuePair<DataTableContextItem, FilterSettingAnalyticItem[]> dataTableToFilterSettings in this.dataTableToFilterSettingsMap)
			{
				dataTableToFilterSettings.Key.Accept(visitor);
				
				foreach (FilterSettingAnalyticItem filterSetting in dataTableToFilterSettings.Value)
				{
					filterSetting.Accept(visitor);
				}
			}

			foreach (KeyValuePair<DataTableContextItem, Pair<DataTableContextItem, RelatedRowsPropagation>[]> map in this.dataTableToRelatedRowsPropagationMapping)
			{
				foreach (Pair<DataTableContextItem, RelatedRowsPropagation> pair in map.Value)
				{
					pair.First.Accept(visitor);
				}
			}
		}

		/// <summary>
		/// Checks that every table in the other item has a counterpart here, matched by table Id,
		/// with the same number of filter settings. Each of the other item's settings must equal,
		/// ignoring UI names, some setting here, and the propagation pairs must match. Tables
		/// present only here are not checked, so the test runs one way only. Example: if this item
		/// has tables A and B and the other has only A with matching settings, the result is true;
		/// with the two swapped it is false.
		/// </summary>
		internal bool Contains(FilterSettingsAnalyticItem otherFilterSettingsAnalyticItem)
		{
			foreach (KeyValuePair<DataTableContextItem, FilterSettingAnalyticItem[]> otherDataTableToFilterSettings in otherFilterSettingsAnalyticItem.dataTableToFilterSettingsMap)
			{
				Guid otherDataTableId = otherDataTableToFilterSettings.Key.Id;
				DataTableContextItem dataTable = this.dataTableToFilterSettingsMap.Keys.FirstOrDefault(key => key.Id == otherDataTableId);

				if (dataTable == null)
					return false;

				if (otherDataTableToFilterSettings.Value.Length != this.dataTableToFilterSettingsMap[dataTable].Length)
					return false;

				foreach (FilterSettingAnalyticItem otherFilter in otherDataTableToFilterSettings.Value)
				{
					// Matching checks existence, not a one-to-one pairing. With equal lengths, two
					// equal settings in the other item can both match the same single setting
					// here.
					if (!this.dataTableToFilterSettingsMap[dataTable].Any(filter => filter.EqualsExcludingUiName(otherFilter)))
						return false;
				}

				Pair<DataTableContextItem, RelatedRowsPropagation>[] otherRelatedRowsPropagationMapping;
				
				// If the other item has no propagation entry for the table, propagations are not
				// compared at all.
				if (otherFilterSettingsAnalyticItem.dataTableToRelatedRowsPropagationMapping.TryGetValue(otherDataTableToFilterSettings.Key, out otherRelatedRowsPropagationMapping))
				{
					Pair<DataTableContextItem, RelatedRowsPropagation>[] relatedRowsPropagationMapping;
					
					if (!this.dataTableToRelatedRowsPropagationMapping.TryGetValue(dataTable, out relatedRowsPropagationMapping))
						return false;

					if (otherRelatedRowsPropagationMapping.Length != relatedRowsPropagationMapping.Length)
						return false;

					foreach (Pair<DataTableContextItem, RelatedRowsPropagation> otherPair in otherRelatedRowsPropagationMapping)
					{
						// Related tables must match ignoring UI names, and the behaviours must be
						// equal.
						if (!relatedRowsPropagationMapping.Any(pair => pair.First.EqualsExcludingUiName(otherPair.First) && pair.Second.Equals(otherPair.Second)))
							return false;
					}
				}
			}

			return true;
		}

		/// <summary/>
		protected override void WriteToXmlCore(XmlWriter writer)
		{
			writer.WriteStartElement("FilterSettings");

			foreach (KeyValuePair<DataTableContextItem, FilterSettingAnalyticItem[]> dataTableToFilterSettings in this.dataTableToFilterSettingsMap)
			{
				writer.WriteStartElement("FilterSettingsForDataTable");
				// The table reference is written first inside each element, and the XML
				// constructor reads it back from that parent.
				dataTableToFilterSettings.Key.WriteToXml(writer);

				foreach (FilterSettingAnalyticItem filterSetting in dataTableToFilterSettings.Value)
				{
					filterSetting.WriteToXml(writer);
				}

				Pair<DataTableContextItem, RelatedRowsPropagation>[] pair;

				// RelatedRowsPropagations is written whenever the table has an entry, even an
				// empty one.
				if (this.dataTableToRelatedRowsPropagationMapping.TryGetValue(dataTableToFilterSettings.Key, out pair))
				{
					writer.WriteStartElement("RelatedRowsPropagations");

					foreach (Pair<DataTableContextItem, RelatedRowsPropagation> p in pair)
					{
						writer.WriteStartElement("RelatedRowsPropagation");
						// The enum member name is written, and the XML constructor parses it back
						// with Enum.Parse.
						writer.WriteAttributeString("Behavior", p.Second.ToString());
						p.First.WriteToXml(writer);
						writer.WriteEndElement();
					}

					writer.WriteEndElement();
				}

				writer.WriteEndElement();
			}

			writer.WriteEndElement();
		}
	}
}
