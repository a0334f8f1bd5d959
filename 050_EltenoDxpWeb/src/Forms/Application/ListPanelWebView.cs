/*
 * Connects a portfolio panel's script front end to the portfolio controller. The script calls
 * InvokeModifyImpl or InvokeReadImpl with a method name and JSON arguments. This class either
 * answers with JSON bundles or changes the portfolio, and Update pushes script calls back the
 * other way. GetLists rebuilds portfolioLookupTable by walking the portfolio tree, and nearly
 * every other handler resolves list ids through that table, so they only see lists serialized by
 * the latest GetLists. Selection is kept per list id as an IndexSet of element positions.
 * SearchElements sets searchResult and currentHitIndex, which the index requests then read and
 * step through. Controller events and document triggers wired in the constructor make the script
 * redraw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Portfolio;
using Elteno.Dxp.Application.Portfolio.DocumentModel;
using Elteno.Dxp.Application.Portfolio.Model;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Web.Forms.Application
{
    internal sealed class ListPanelWebView : WebView<PortfolioPanel>
    {
        /// <summary>
        /// Caps how many child lists PortfolioToJson serializes under one parent. The cap applies
        /// at every level, not to the tree as a whole. With 600 children, only the first 500 are
        /// sent and added to the lookup table, and tooManyLists is set to true.
        /// </summary>
        private const int ListRenderLimit = 500;
        private readonly PortfolioController controller;
        private readonly PortfolioService portfolioService;
        /// <summary>
        /// Keyed by list id; each IndexSet marks selected element positions within that list.
        /// Clearing keeps the keys. GetActiveSelection ignores entries whose list is not in the
        /// lookup table.
        /// </summary>
        private readonly Dictionary<Guid, IndexSet> selectedElements;
        /// <summary>
        /// Position within the hits filtered to the lists passed to GetSearchIndex, not within all
        /// hits. A new search or ClearSearchResult resets it to 0.
        /// </summary>
        private int currentHitIndex;
        private bool isDisposed;
        /// <summary>
        /// Filled only by PortfolioToJson during GetLists, after being cleared. Until the first
        /// GetLists, every id lookup fails.
        /// </summary>
        private Dictionary<Guid, PortfolioList> portfolioLookupTable;
        /// <summary>
        /// Null until SearchElements or ClearSearchResult assigns it; GetElementsInRange treats
        /// null as no hits.
        /// </summary>
        private SearchResult searchResult;
        /// <summary>
        /// Stored by UpdateSearch and handed back through GetRefreshedSearch after the script is
        /// told to refresh its search.
        /// </summary>
        private string searchText;
        /// <summary>
        /// String form of the service's selected column, returned by GetColumns; null when the
        /// service has none.
        /// </summary>
        private string selectedColumn;

        public ListPanelWebView(PortfolioPanel model) : base(model)
        {
            this.portfolioService = model.Context.GetService<PortfolioService>();

            var panel = model;
            var document = panel.GetService<Document>();
            var application = panel.GetService<AnalysisApplication>();
            // StartService runs with the application before GetPortfolioController below is called
            // on the same service.
            portfolioService.StartService(application);

            this.controller = portfolioService.GetPortfolioController();
            this.portfolioLookupTable = new Dictionary<Guid, PortfolioList>();
            this.selectedElements = new Dictionary<Guid, IndexSet>();
            this.selectedColumn = portfolioService.SelectedColumn != null
                ? (portfolioService.SelectedColumn.ToString())
                : null;
            this.isDisposed = false;

            // Every structural change to the portfolio redraws the whole view with the current
            // write access. Sorting only refreshes the elements.
            controller.ListsAdded += (sender, args) => UpdateView();
            controller.ListsDeleted += (sender, args) => UpdateView();
            controller.ElementsAdded += (sender, args) => UpdateView();
            controller.ElementsRemoved += (sender, args) => UpdateView();
            controller.ListPropertiesChanged += (sender, args) => UpdateView();
            controller.PortfolioChanged += (sender, args) => UpdateView();
            controller.ListsSorted += (sender, args) => UpdateElementsView();

            // Renaming a column, changing its source, or switching the active table re-reads the
            // selected column from the service before redrawing, so GetColumns reports a current
            // value.
            AddEventHandler(() =>
            {
                this.selectedColumn = portfolioService.SelectedColumn != null
                    ? (portfolioService.SelectedColumn.ToString())
                    : null;
                UpdateView();
            }, Trigger.CreateCompositeTrigger(
                Trigger.CreateSubTreeTrigger(document.Data.Tables, typeof(DataColumn),
                    DataColumn.PropertyNames.Name,
                    DataColumn.PropertyNames.Source),
                Trigger.CreatePropertyTrigger(document.PageManager.Document,
                    Document.PropertyNames.ActiveDataTableReference))
            );
            // Only an active table change refreshes the tag collection button;
            // CanCreateTagCollection below also depends only on the active table.
            AddEventHandler(() => Update("Elteno.Application.ListPanel.updateTagCollectionButton();"),
                Trigger.CreatePropertyTrigger(document, Document.PropertyNames.ActiveDataTableReference));
        }

        /// <summary>
        /// Only ReadWrite counts. ReadWithWriteAvailable still reports false until SyncInstance
        /// obtains the write lock.
        /// </summary>
        public bool HasWriteAccess => controller.AccessMode == PortfolioAccessMode.ReadWrite;

        public bool IsDisposed => isDisposed;

        public Dictionary<Guid, PortfolioList> PortfolioLookupTable
        {
            get { return portfolioLookupTable; }
            set { portfolioLookupTable = value; }
        }

        /// <summary>
        /// Union drops duplicates by equality and keeps first-seen order. An element found in two
        /// of the lists therefore appears once, at the position where it was first met.
        /// </summary>
        public static List<PortfolioElement> ConvertListsToElements(List<PortfolioList> selectedLists)
        {
            var selectedElementsInt = new List<PortfolioElement>();
            foreach (var list in selectedLists)
            {
                selectedElementsInt = selectedElementsInt.Union(list.Elements).ToList();
            }

            return selectedElementsInt;
        }

        /// <summary>
        /// Keeps only lists that do not appear in any other input list's pre-order traversal. For
        /// input {A, B, C} where B sits somewhere under A, the result is [A, C]. Each list is
        /// checked against every other, so the cost grows with the square of the count.
        /// </summary>
        public static List<PortfolioList> FilterSublists(ICollection<PortfolioList> lists)
        {
            var parentLists = new List<PortfolioList>();
            foreach (var portfolioList in lists)
            {
                var sublistOfAnother = false;
                foreach (var portfolioList2 in lists)
                {
                    // A list is never compared with itself. If its own traversal includes it, it
                    // would otherwise count as its own sublist and be dropped.
                    if (ReferenceEquals(portfolioList, portfolioList2))
                    {
                        continue;
                    }

                    if (portfolioList2.GetListsRecursively(TraversalMode.PreOrder).Contains(portfolioList))
                    {
                        sublistOfAnother = true;
                        break;
                    }
                }

                if (!sublistOfAnother)
                {
                    parentLists.Add(portfolioList);
                }
            }

            return parentLists;
        }

        public void AddAllElementsToSelection()
        {
            Update("Elteno.Application.ListPanel.addAllElementsToSelection();");
        }

        /// <summary>
        /// Turns stored indices back into elements. Indices at or beyond the list's current element
        /// count are dropped, because the IndexSet can be larger than the list after elements were
        /// removed. Results come grouped by list, in dictionary enumeration order.
        /// </summary>
        public List<PortfolioElement> GetActiveSelection()
        {
            var selected = new List<PortfolioElement>();
            foreach (var listPair in selectedElements)
            {
                PortfolioList list;
                if (!PortfolioLookupTable.TryGetValue(listPair.Key, out list))
                {
                    continue;
                }

                foreach (var index in listPair.Value)
                {
                    if (index < list.Elements.Count)
                    {
                        selected.Add(list.Elements[index]);
                    }
                }
            }

            return selected;
        }

        public void RequestAddMarkedToList()
        {
            Update("Elteno.Application.ListPanel.addMarkedToList();");
        }

        public void RequestNewListFromMarked()
        {
            Update("Elteno.Application.ListPanel.newListFromMarked();");
        }

        public void RequestRemoveMarkedFromList()
        {
            Update("Elteno.Application.ListPanel.removeMarkedFromList();");
        }

        public void ToggleAutoSelect()
        {
            Update("Elteno.Application.ListPanel.toggleAutoSelect();");
        }

        public void ToggleSearch()
        {
            Update("Elteno.Application.ListPanel.toggleSearch();");
        }

        public void ToggleSublists()
        {
            Update("Elteno.Application.ListPanel.toggleSublists();");
        }

        /// <summary>
        /// All or nothing: the first id missing from the lookup table returns false. In that case
        /// portfolioLists may still hold the lists resolved before it. An empty id array returns
        /// true with an empty list. A malformed id makes Guid.Parse throw a FormatException.
        /// </summary>
        public bool TryConvertMessageToPortfolioLists(JsonBundle bundle, string key,
            out List<PortfolioList> portfolioLists)
        {
            portfolioLists = new List<PortfolioList>();
            var listIds = bundle.GetStringArray(key, true);
            if (listIds == null)
            {
                return false;
            }

            foreach (var listIdString in listIds)
            {
                var listId = Guid.Parse(listIdString);
                PortfolioList list;
                if (PortfolioLookupTable.TryGetValue(listId, out list))
                {
                    portfolioLists.Add(list);
                }
                else
                {
                    return false;
                }
            }

            return true;
        }

        public void UpdateElementsView()
        {
            Update("Elteno.Application.ListPanel.updateElementsView();");
        }

        /// <summary>
        /// Null or empty text is ignored and the previous searchText is kept.
        /// </summary>
        public void UpdateSearch(string searchText)
        {
            if (string.IsNullOrEmpty(searchText))
            {
                return;
            }

            this.searchText = searchText;
            Update("Elteno.Application.ListPanel.refreshSearch();");
        }

        /// <summary>
        /// The write-access flag is serialized to a JSON boolean and placed into the updateView
        /// call's argument.
        /// </summary>
        public void UpdateView()
        {
            Update("Elteno.Application.ListPanel.updateView({0});",
                JsonSerializer.Serialize(HasWriteAccess));
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // Set after base disposal completes; IsDisposed reports it.
            isDisposed = true;
        }

        protected override void InvokeModifyImpl(string method, string args)
        {
            // Looks the column up by name in the active table. With no active table or an unknown
            // name, both the service and selectedColumn stay unchanged. No redraw is requested
            // here.
            if ("SetActiveColumn".Equals(method, StringComparison.Ordinal))
            {
                var bundle = JsonBundle.Deserialize(args);
                var columnName = bundle.GetString("columnName");
                var table = Model.Context.GetAncestor<Document>().ActiveDataTableReference;
                DataColumn column;
                if (table != null && table.Columns.TryGetValue(columnName, out column))
                {
                    portfolioService.SelectedColumn = column;
                    selectedColumn = column.ToString();
                }

                return;
            }

            if ("AddElementToSelection".Equals(method, StringComparison.Ordinal))
            {
                var bundle = JsonBundle.Deserialize(args);
                // A missing index defaults to 0; a missing listId makes the call do nothing.
                var index = bundle.GetInt("index", 0);
                Guid listId;
                if (bundle.TryGetGuid("listId", out listId))
                {
                    AddElementToSelection(listId, index);
                }

                return;
            }

            if ("AddSearchResultToActiveSelection".Equals(method, StringComparison.Ordinal))
            {
                var bundle = JsonBundle.Deserialize(args);
                List<PortfolioList> pLists;
                if (!TryConvertMessageToPortfolioLists(bundle, "listIds", out pLists))
                {
                    return;
                }

                // Selects elements whose name starts with searchText, using an ordinal,
                // case-sensitive comparison. This is independent of controller.Search. IndexOf
                // returns the first equal element, so duplicates map to the first position.
                var searchText = bundle.GetString("searchText");
                foreach (var list in pLists)
                {
                    foreach (var element in list.Elements)
                    {
                        if (element.Name.StartsWith(searchText, StringComparison.Ordinal))
                        {
                            AddElementToSelection(list.Id, list.Elements.IndexOf(element));
                        }
                    }
                }

                return;
            }

            if ("AddListsToActiveSelection".Equals(method, StringComparison.Ordinal))
            {
                var bundle = JsonBundle.Deserialize(args);
                List<PortfolioList> pLists;
                if (!TryConvertMessageToPortfolioLists(bundle, "listIds", out pLists))
                {
                    return;
                }

                foreach (var list in pLists)
                {
                    foreach (var element in list.Elements)
                    {
                        // IndexOf finds the first equal element. In a list holding equal elements,
                        // only that first position gets selected, once per duplicate.
                        AddElementToSelection(list.Id, list.Elements.IndexOf(element));
                    }
                }

                return;
            }

            if ("RemoveElementFromSelection".Equals(method, StringComparison.Ordinal))
            {
                var bundle = JsonBundle.Deserialize(args);
                Guid listId;
                // The result is ignored. Without a listId, the out value is Guid.Empty, and
                // nothing is removed unless selectedElements has that key.
                bundle.TryGetGuid("listId", out listId);
                var index = bundle.GetInt("index", 0);
                RemoveElementFromSelection(listId, index);
                return;
            }

            if ("ClearElementSelection".Equals(method, StringComparison.Ordinal))
            {
                ClearSelectedElements();
                return;
            }

            if ("SelectElementsInRange".Equals(method, StringComparison.Ordinal))
            {
                var bundle = JsonBundle.Deserialize(args);
                List<PortfolioList> pLists;
                if (!TryConvertMessageToPortfolioLists(bundle, "listIds", out pLists))
                {
                    return;
                }

                // from and to are inclusive positions in the concatenated elements of the given
                // lists; GetElementsInRange shows how they map. Every element in the range is
                // added.
                var from = bundle.GetInt("from", 0);
                var to = bundle.GetInt("to", 0);
                foreach (var element in GetElementsInRange(pLists, from, to))
                {
                    AddElementToSelection(element.ListId, element.Index);
                }

                return;
            }

            if ("MarkLists".Equals(method, StringComparison.Ordinal))
            {
                var bundle = JsonBundle.Deserialize(args);
                List<PortfolioList> pLists;
                if (!TryConvertMessageToPortfolioLists(bundle, "listIds", out pLists))
                {
                    return;
                }

                // Marks the union of the lists' direct elements in the dataset. MarkElements below
                // marks the current element selection instead.
                portfolioService.MarkItemsInDataset(ConvertListsToElements(pLists));
                return;
            }

            if ("MarkElements".Equals(method, StringComparison.Ordinal))
            {
                portfolioService.MarkItemsInDataset(GetActiveSelection());
                return;
            }

            if ("ClearSearchResult".Equals(method, StringComparison.Ordinal))
            {
                // Uses SearchResult.Empty rather than null, so later hit lookups see zero hits.
                searchResult = SearchResult.Empty;
                currentHitIndex = 0;
                return;
            }

            if ("MoveList".Equals(method, StringComparison.Ordinal))
            {
                // Without the write lock, every moving request returns silently.
                if (controller.AccessMode != PortfolioAccessMode.ReadWrite)
                {
                    return;
                }

                var bundle = JsonBundle.Deserialize(args);
                Guid dropListId;
                PortfolioList dropList;
                List<PortfolioList> dragLists;

                // Every key must be present and every list must resolve; otherwise the drop is
                // ignored.
                if (!bundle.TryGetGuid("dropListId", out dropListId) ||
                    !PortfolioLookupTable.TryGetValue(dropListId, out dropList) ||
                    !TryConvertMessageToPortfolioLists(bundle, "dragListsIds", out dragLists) ||
                    !bundle.ContainsKey("dropBelow") || !bundle.ContainsKey("dropIsCollapsed"))
                {
                    return;
                }

                var isDropCollapsed = bundle.GetBool("dropIsCollapsed");
                // Dropping below is honored only for a non-root target that has no sublists or is
                // collapsed. Otherwise the lists become its first children. Example: dropping
                // below an expanded list with children inserts them at index 0 of that list.
                var dropBelow = bundle.GetBool("dropBelow") && !dropList.IsRoot &&
                                ((dropList.Lists.Count == 0) || isDropCollapsed);

                var allIncLists = new List<PortfolioList> { dropList };
                allIncLists.AddRange(dragLists);
                // The drop target survives filtering only if it is not inside any dragged list.
                // This stops a list from being moved into its own descendant.
                if (FilterSublists(allIncLists).Contains(dropList))
                {
                    // Filter out any lists that are sublists of others.
                    var elementCountToMove = FilterSublists(dragLists);

                    // Deletion happens before the insertion index is computed, so IndexOf sees the
                    // parent without the dragged lists. Example: parent [X, D, Y], drag X below D:
                    // after deletion [D, Y], so the lists are inserted at 1, giving [D, X, Y].
                    controller.DeleteLists(this, portfolioService, elementCountToMove, false);
                    if (dropBelow)
                    {
                        // ParentList was assigned by PortfolioToJson during the last GetLists.
                        var insertionIndex = dropList.ParentList.Lists.IndexOf(dropList) + 1;
                        controller.AddLists(this, portfolioService, dropList.ParentList, insertionIndex,
                            elementCountToMove);
                    }
                    else
                    {
                        controller.AddLists(this, portfolioService, dropList, 0, elementCountToMove);
                    }
                }

                return;
            }

            if ("MoveElementsToList".Equals(method, StringComparison.Ordinal))
            {
                if (controller.AccessMode != PortfolioAccessMode.ReadWrite)
                {
                    return;
                }

                var bundle = JsonBundle.Deserialize(args);
                Guid dropListId;
                PortfolioList dropList;

                if (!bundle.TryGetGuid("dropListId", out dropListId) ||
                    !PortfolioLookupTable.TryGetValue(dropListId, out dropList))
                {
                    return;
                }

                // The selection is captured before it is cleared. It is then cut and appended to
                // the end of the drop list, and MoveSelection reselects it by name there.
                var elementsToMove = GetActiveSelection();
                ClearSelectedElements();
                controller.RemoveElements(this, portfolioService, elementsToMove, DeleteReason.Cut);
                controller.AddElementsToList(this, portfolioService, elementsToMove,
                    dropList.Elements.Count, dropList);
                MoveSelection(dropList, elementsToMove);
                return;
            }

            if ("MoveElementsInList".Equals(method, StringComparison.Ordinal))
            {
                if (controller.AccessMode != PortfolioAccessMode.ReadWrite)
                {
                    return;
                }

                var bundle = JsonBundle.Deserialize(args);
                // A missing insertIndex defaults to 0, which means inserting after the first
                // element.
                var insertIndex = bundle.GetInt("insertIndex", 0);
                Guid listId;
                PortfolioList insertList;

                if (!bundle.TryGetGuid("listId", out listId) ||
                    !PortfolioLookupTable.TryGetValue(listId, out insertList))
                {
                    return;
                }

                MoveElementsInList(insertList, insertIndex);
                return;
            }

            if ("SyncInstance".Equals(method, StringComparison.Ordinal))
            {
                // Only ReadWrite and ReadWithWriteAvailable attempt the lock. Other modes do
                // nothing, and the outcome of TryGetWriteLock is not checked here.
                var mode = controller.AccessMode;
                var tryGetLock = false;
                switch (mode)
                {
                    case PortfolioAccessMode.ReadWrite:
                    case PortfolioAccessMode.ReadWithWriteAvailable:
                        tryGetLock = true;
                        break;
                }

                if (tryGetLock)
                {
                    controller.TryGetWriteLock(portfolioService);
                }
            }
        }

        protected override IReadResult InvokeReadImpl(string method, string args, PortfolioPanel snapshotNode,
            ReadContext readContext)
        {
            if ("GetLists".Equals(method, StringComparison.Ordinal))
            {
                // Rebuilds the lookup table from the current tree. Then it gives every list
                // without a selection entry an empty IndexSet sized to its element count. Existing
                // entries keep their size even if the list has grown; AddElementToSelection
                // enlarges them on demand.
                var portfolio = controller.Portfolio;
                portfolioLookupTable.Clear();
                var lists = PortfolioToJson(portfolio);
                foreach (var portfolioPair in portfolioLookupTable)
                {
                    if (selectedElements.ContainsKey(portfolioPair.Key))
                    {
                        continue;
                    }

                    selectedElements.Add(portfolioPair.Key, new IndexSet(portfolioPair.Value.Elements.Count));
                }

                return lists.AsReadResult();
            }

            if ("GetColumns".Equals(method, StringComparison.Ordinal))
            {
                // Lists only columns of an acceptable data type that are not hierarchy columns.
                // With no active table the list is empty, while selectedColumn is still sent,
                // possibly as null.
                var table = snapshotNode.GetAncestor<Document>().ActiveDataTableReference;
                var columns = new List<string>();

                if (table != null)
                {
                    foreach (var column in table.Columns)
                    {
                        if (Dxp.Application.Portfolio.DocumentModel.PortfolioDocumentSettings.IsAcceptableDataType(column) && !column.IsHierarchyColumn)
                        {
                            columns.Add(column.Name);
                        }
                    }
                }

                return new JsonBundle
                {
                    { "selectedColumn", selectedColumn },
                    { "columns", columns }
                }.AsReadResult();
            }

            if ("GetElementsInRange".Equals(method, StringComparison.Ordinal))
            {
                var bundle = JsonBundle.Deserialize(args);
                List<PortfolioList> pLists;
                if (!TryConvertMessageToPortfolioLists(bundle, "listIds", out pLists))
                {
                    // Null tells the script the lists could not be resolved.
                    return null;
                }

                var from = bundle.GetInt("from", 0);
                var to = bundle.GetInt("to", 0);
                return GetElementsInRange(pLists, from, to).Select(e => e.ToJsonBundle()).AsReadResult();
            }

            if ("GetCurrentIndex".Equals(method, StringComparison.Ordinal))
            {
                var bundle = JsonBundle.Deserialize(args);
                List<PortfolioList> pLists;
                if (!TryConvertMessageToPortfolioLists(bundle, "listIds", out pLists))
                {
                    return null;
                }

                int index;
                // Current reads the hit at the cursor without moving it; the Next and Previous
                // handlers below move it with wraparound.
                if (!GetSearchIndex(pLists, IndexStrategy.Current, out index))
                {
                    return null;
                }

                return index.AsReadResult();
            }

            if ("GetNextIndex".Equals(method, StringComparison.Ordinal))
            {
                var bundle = JsonBundle.Deserialize(args);
                List<PortfolioList> pLists;
                if (!TryConvertMessageToPortfolioLists(bundle, "listIds", out pLists))
                {
                    return null;
                }

                int index;
                if (!GetSearchIndex(pLists, IndexStrategy.Next, out index))
                {
                    return null;
                }

                return index.AsReadResult();
            }

            if ("GetPreviousIndex".Equals(method, StringComparison.Ordinal))
            {
                var bundle = JsonBundle.Deserialize(args);
                List<PortfolioList> pLists;
                if (!TryConvertMessageToPortfolioLists(bundle, "listIds", out pLists))
                {
                    return null;
                }

                int index;
                if (!GetSearchIndex(pLists, IndexStrategy.Previous, out index))
                {
                    return null;
                }

                return index.AsReadResult();
            }

            if ("SearchElements".Equals(method, StringComparison.Ordinal))
            {
                var bundle = JsonBundle.Deserialize(args);
                var searchText = bundle.GetString("searchText");
                var addHitsToSelection = bundle.GetBool("addHitsToSelection");
                // A new search resets the hit cursor. firstIndex stays 0 if listIds is missing or
                // unknown, or if none of those lists has a hit.
                searchResult = controller.Search(searchText);
                currentHitIndex = 0;

                var firstIndex = 0;
                List<PortfolioList> pLists;
                if (TryConvertMessageToPortfolioLists(bundle, "listIds", out pLists))
                {
                    GetSearchIndex(pLists, IndexStrategy.Current, out firstIndex);
                }

                // Clearing happens after firstIndex is computed. Added hits come from the whole
                // portfolio, not just listIds. A hit on a list itself has no element, so IndexOf
                // gives -1 and AddElementToSelection skips it.
                ClearSelectedElements();
                if (addHitsToSelection)
                {
                    foreach (var hit in searchResult.Hits)
                    {
                        AddElementToSelection(hit.List.Id, hit.List.Elements.IndexOf(hit.Element));
                    }
                }

                var listsSearchInfo = GetListSearchInfo();

                return new JsonBundle
                {
                    { "firstIndex", firstIndex },
                    { "listSearchInfo", listsSearchInfo }
                }.AsReadResult();
            }

            if ("GetRefreshedSearch".Equals(method, StringComparison.Ordinal))
            {
                return searchText.AsReadResult();
            }

            if ("GetSelectionCount".Equals(method, StringComparison.Ordinal))
            {
                return GetActiveSelection().Count.AsReadResult();
            }

            if ("IsElementSelected".Equals(method, StringComparison.Ordinal))
            {
                var bundle = JsonBundle.Deserialize(args);
                var index = bundle.GetInt("index", 0);
                Guid listId;
                IndexSet selectedIndices;
                // Null when the list has no selection entry. False when the index lies beyond the
                // set's capacity.
                if (!bundle.TryGetGuid("listId", out listId) || !selectedElements.TryGetValue(listId, out selectedIndices))
                {
                    return null;
                }

                if (index < selectedIndices.Capacity)
                {
                    return selectedIndices[index].AsReadResult();
                }

                return false.AsReadResult();
            }

            if ("HasWriteAccess".Equals(method, StringComparison.Ordinal))
            {
                return (controller.AccessMode == PortfolioAccessMode.ReadWrite).AsReadResult();
            }

            if ("CanCreateTagCollection".Equals(method, StringComparison.Ordinal))
            {
                var document = snapshotNode.Context.GetService<Document>();
                // True only with an active table that is not external.
                return (document.ActiveDataTableReference != null &&
                        !document.ActiveDataTableReference.IsExternal).AsReadResult();
            }

            if ("GetTooltip".Equals(method, StringComparison.Ordinal))
            {
                var bundle = JsonBundle.Deserialize(args);
                Guid listId;
                PortfolioList list;
                if (bundle.TryGetGuid("listId", out listId) && portfolioLookupTable.TryGetValue(listId, out list))
                {
                    // Without elementIndex, null is passed instead of 0.
                    var hasElementIndex = bundle.TryGet("elementIndex", out int elementIndex);
                    return list.GetTooltipText(hasElementIndex ? elementIndex : (int?)null).AsReadResult();
                }

                return null;
            }

            return base.InvokeReadImpl(method, args, snapshotNode, readContext);
        }

        protected override void OnResize()
        {
            base.OnResize();
            Update("Elteno.Application.ListPanel.resize();");
        }

        /// <summary>
        /// Does nothing; redraws here come from the constructor's events and triggers and from
        /// explicit Update calls.
        /// </summary>
        protected override void OnUpdateRequired(bool isStreaming)
        {
        }

        /// <summary>
        /// Ignores negative indices, unknown lists and indices at or beyond the list's current
        /// element count. When the stored set is too small, its capacity grows to index + 1, and
        /// the old bits are copied back from a clone. Example: capacity 3 holding {0, 2}, index 5
        /// gives capacity 6 holding {0, 2, 5}. A list with no entry yet gets a set sized to its
        /// element count.
        /// </summary>
        private void AddElementToSelection(Guid listGuid, int index)
        {
            if (index < 0)
            {
                return;
            }

            PortfolioList list;
            if (!portfolioLookupTable.TryGetValue(listGuid, out list) || index >= list.Elements.Count)
            {
                return;
            }

            IndexSet selectedIndices;
            if (selectedElements.TryGetValue(listGuid, out selectedIndices))
            {
                if (index < selectedIndices.Capacity)
                {
                    selectedIndices[index] = true;
                }
                else
                {
                    var clone = selectedIndices.Clone();
                    selectedIndices.Capacity = index + 1;
                    foreach (var oldIndex in clone)
                    {
                        selectedIndices[oldIndex] = true;
                    }

                    selectedIndices[index] = true;
                }
            }
            else
            {
                var selectedIndexSet = new IndexSet(list.Elements.Count)
                {
                    [index] = true
                };
                selectedElements.Add(listGuid, selectedIndexSet);
            }
        }

        private void ClearSelectedElements()
        {
            // Keys are kept; only the marked indices are cleared.
            foreach (var pair in selectedElements)
            {
                pair.Value.Clear();
            }
        }

        /// <summary>
        /// Treats the lists as one concatenated run of elements, with no header rows, and returns
        /// positions from through to, inclusive. A negative from is clamped to 0. The first loop
        /// collects the lists overlapping the range. The gap between totalElementCount and
        /// fromElementCount is the number of elements before the first collected list. Example: A
        /// has 3 elements, B has 4, from = 2, to = 4. Both are collected, and the result is A[2],
        /// B[0], B[1].
        /// </summary>
        private List<Element> GetElementsInRange(List<PortfolioList> lists, int from, int to)
        {
            var elements = new List<Element>();
            from = from >= 0 ? from : 0;

            var totalElementCount = 0;
            var fromElementCount = 0;
            var intersection = new List<PortfolioList>();
            foreach (var list in lists)
            {
                if (totalElementCount + list.Elements.Count > from)
                {
                    intersection.Add(list);
                    fromElementCount += list.Elements.Count;
                }

                totalElementCount += list.Elements.Count;
                if (totalElementCount > to)
                {
                    break;
                }
            }

            var currElementCount = 0;
            foreach (var list in intersection)
            {
                // Elements still needed: the range size minus those already emitted. Example: from
                // 2 to 4 after one emitted gives 2.
                var throughRange = to + 1 - from - currElementCount;
                // Only the first emitting list starts mid-list, at from minus the elements of
                // skipped earlier lists; later lists start at 0.
                var firstElem = currElementCount == 0 ? from - (totalElementCount - fromElementCount) : 0;
                var countInList = (throughRange < (list.Elements.Count - firstElem))
                    ? throughRange
                    : list.Elements.Count - firstElem;
                for (var i = 0; i < countInList && i < list.Elements.Count; i++)
                {
                    currElementCount++;
                    var index = firstElem + i;
                    var element = list.Elements[index];
                    var inSelection = false;
                    var isSearchHit = false;
                    IndexSet selectedIndices;
                    if (selectedElements.TryGetValue(list.Id, out selectedIndices) && (index < selectedIndices.Capacity))
                    {
                        inSelection = selectedIndices[index];
                    }

                    if (searchResult != null)
                    {
                        isSearchHit = searchResult.Elements.Contains(element);
                    }

                    elements.Add(new Element(element.Name, list.Id, index, inSelection, isSearchHit));
                }
            }

            return elements;
        }

        /// <summary>
        /// Reports every list in the portfolio, in pre-order, with its hit count and whether the
        /// list itself is a result. It reads searchResult, which SearchElements assigns just before
        /// calling it.
        /// </summary>
        private List<JsonBundle> GetListSearchInfo()
        {
            var portfolioLists = controller.Portfolio.GetListsRecursively(TraversalMode.PreOrder);
            var listsSearchInfo = new List<JsonBundle>();
            var dummy = default(int);
            foreach (var portfolioList in portfolioLists)
            {
                // The hit count lands in dummy, which becomes the matches value below.
                searchResult.GetNumberOfHitsForList(portfolioList, out dummy);
                var isResult = searchResult.Lists.Contains(portfolioList);
                var listBundle = new JsonBundle
                {
                    { "name", portfolioList.Name },
                    { "id", portfolioList.Id },
                    { "matches", dummy },
                    { "isResult", isResult }
                };
                listsSearchInfo.Add(listBundle);
            }

            return listsSearchInfo;
        }

        /// <summary>
        /// Turns the hit at the cursor into a row position in the script's flattened view. Unlike
        /// GetElementsInRange, this view gives each list one header row followed by its elements.
        /// Example: lists A with 2 elements and B with 3, hit on B's element 1: A's header is 0,
        /// its elements 1 and 2, B's header 3, so the result is 5. Returns false with index 0 when
        /// none of the given lists has hits.
        /// </summary>
        private bool GetSearchIndex(List<PortfolioList> lists, IndexStrategy strategy, out int searchIndex)
        {
            searchIndex = 0;
            var hitsArray = searchResult.Hits.Where(h => lists.Contains(h.List)).ToArray();
            if (hitsArray.Length == 0)
            {
                return false;
            }

            switch (strategy)
            {
                case IndexStrategy.Previous:
                    // Previous and Next wrap around; with 4 hits, Next from 3 gives 0 and Previous
                    // from 0 gives 3.
                    currentHitIndex = (currentHitIndex - 1 < 0) ? (hitsArray.Length - 1) : (currentHitIndex - 1);
                    break;
                case IndexStrategy.Next:
                    currentHitIndex = (currentHitIndex + 1 >= hitsArray.Length) ? 0 : (currentHitIndex + 1);
                    break;
            }

            var hit = hitsArray[currentHitIndex];

            var currentIndex = -1;
            foreach (var list in lists)
            {
                ++currentIndex;
                if (ReferenceEquals(hit.List, list))
                {
                    // The header slot is currentIndex, so the element at position k within the
                    // list maps to currentIndex + 1 + k. A hit on the list itself has no element
                    // (IndexOf gives -1) and maps to the header.
                    searchIndex = currentIndex + 1 + list.Elements.IndexOf(hit.Element);
                    return true;
                }

                currentIndex += list.Elements.Count;
            }

            return false;
        }

        private void MoveElementsInList(PortfolioList insertList, int insertIndex)
        {
            // This local shadows the selectedElements field and holds elements, not index sets.
            var selectedElements = GetActiveSelection();
            // The target is captured before the cut, so its position after removal can be found
            // again. Example: [a, b, c, d] with b selected and insertIndex 2 (c): after the cut c
            // is at 1, so b is inserted at 2, giving [a, c, b, d]. If the cut removes the target
            // itself, IndexOf gives -1 and the insertion goes to position 0.
            var targetElement = insertList.Elements[insertIndex];
            controller.RemoveElements(this, portfolioService, selectedElements, DeleteReason.Cut);
            insertIndex = insertList.Elements.IndexOf(targetElement) + 1;
            controller.AddElementsToList(this, portfolioService, selectedElements, insertIndex, insertList);
            MoveSelection(insertList, selectedElements);
        }

        /// <summary>
        /// Reselects by name after clearing all lists' selections. Any element in the new list
        /// whose name matches a moved element becomes selected, including same-named elements that
        /// were not moved. Positions come from IndexOf and are added from highest to lowest.
        /// </summary>
        private void MoveSelection(PortfolioList newList, List<PortfolioElement> oldSelectedElements)
        {
            var selectedNames = oldSelectedElements.Select(e => e.Name).ToList();
            var selectedIndices = newList.Elements.Where(e => selectedNames.IndexOf(e.Name) != -1).Select(e =>
                newList.Elements.IndexOf(e)).OrderByDescending(i => i);

            ClearSelectedElements();
            foreach (var index in selectedIndices)
            {
                AddElementToSelection(newList.Id, index);
            }
        }

        /// <summary>
        /// Serializes a list and its sublists recursively. It registers each visited list in the
        /// lookup table; Dictionary.Add throws if an id repeats. As a side effect it sets
        /// ParentList on every serialized child, which MoveList relies on. Children past
        /// ListRenderLimit are neither sent nor registered, so later requests naming them fail to
        /// resolve.
        /// </summary>
        private JsonBundle PortfolioToJson(PortfolioList portfolio)
        {
            var bundle = new JsonBundle
            {
                { "name", portfolio.Name },
                { "isRoot", portfolio.IsRoot },
                { "id", portfolio.Id }
            };
            portfolioLookupTable.Add(portfolio.Id, portfolio);

            var lists = new List<JsonBundle>();
            bundle.Add("elementCount", portfolio.Elements.Count);
            bundle.Add("tooManyLists", false);

            for (var i = 0; i < portfolio.Lists.Count; i++)
            {
                if (i < ListRenderLimit)
                {
                    var list = portfolio.Lists[i];
                    list.ParentList = portfolio;
                    lists.Add(PortfolioToJson(list));
                }
                else
                {
                    bundle.Add("tooManyLists", true);
                    break;
                }
            }

            bundle.Add("lists", lists);

            return bundle;
        }

        /// <summary>
        /// An unknown list or an index at or beyond capacity leaves the selection unchanged.
        /// </summary>
        private void RemoveElementFromSelection(Guid listGuid, int index)
        {
            IndexSet selectedIndices;
            if (!selectedElements.TryGetValue(listGuid, out selectedIndices))
            {
                return;
            }

            if (index < selectedIndices.Capacity)
            {
                selectedIndices[index] = false;
            }
        }

        /// <summary>
        /// Current keeps the hit cursor; Previous and Next move it by one with wraparound in
        /// GetSearchIndex.
        /// </summary>
        private enum IndexStrategy
        {
            Previous,
            Current,
            Next
        }

        /// <summary>
        /// One element row returned by GetElementsInRange: its name, owning list, position in that
        /// list, and whether it is selected or a search hit.
        /// </summary>
        private class Element
        {
            private readonly bool inSelection;
            private readonly bool isSearchHit;
            private readonly string name;

            public Element(string name, Guid listId, int index, bool inSelection, bool isSearchHit)
            {
                this.name = name;
                ListId = listId;
                Index = index;
                this.inSelection = inSelection;
                this.isSearchHit = isSearchHit;
            }

            public int Index { get; }
            public Guid ListId { get; }

            public JsonBundle ToJsonBundle()
            {
                return new JsonBundle
                {
                    { "name", name },
                    { "listId", ListId },
                    { "index", Index },
                    { "inSelection", inSelection },
                    { "isSearchHit", isSearchHit }
                };
            }
        }
    }
}
