/*
 * Holds one portfolio tree of nested lists and elements, guards every edit with a file write lock,
 * saves after each edit and tells subscribers what changed. SetPortfolio installs the root and the
 * lock and raises PortfolioChanged. After that, each editing method calls VerifyReadWriteAccess,
 * changes the tree, saves through the service's SavePortfolioSafely, and then usually raises one
 * specific event that carries the originator object. Lists and elements coming from callers are
 * cloned before insertion, and incoming elements whose names already exist in the target are
 * dropped. TryGetWriteLock recovers write access by releasing the lock, reloading through the
 * service and then trying to take the lock again.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Elteno.Dxp.Application.Portfolio.Functions;
using Elteno.Dxp.Application.Portfolio.Model;
using Elteno.Dxp.Application.Portfolio.Serialization;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Application.Portfolio
{
    internal class PortfolioController
    {
        /// <summary>
        /// Shared by every comparison that GetAscendingNaturalStringComparison returns, with string
        /// ordering taken from the current culture.
        /// </summary>
        private static readonly NaturalStringNonDataComparer naturalStringComparer = 
            new NaturalStringNonDataComparer(StringComparer.CurrentCulture);
        /// <summary>
        /// Stays null until SetPortfolio is called, and SetPortfolio may also set it to null.
        /// AccessMode reports a null lock as ReadWithWriteUnavailable, so all editing methods
        /// refuse to run.
        /// </summary>
        private IFileLock fileLock;
        /// <summary>
        /// Changed only through the internal setter of ElementListMode, which raises
        /// ElementListModeChanged.
        /// </summary>
        private ElementListMode elementListMode = ElementListMode.ElementsInSelectionOnly;
        /// <summary>
        /// Stays null until SetPortfolio is called. The Portfolio property checks for this, but the
        /// editing methods read the field directly and rely on VerifyReadWriteAccess having passed.
        /// </summary>
        private PortfolioRoot portfolio;

        /// <summary>
        /// Raised by SetPortfolio and by MergePortfolioListIntoList when the merge only adds
        /// annotations.
        /// </summary>
        public event EventHandler<EventArgs> PortfolioChanged;
        /// <summary>
        /// Apart from ElementListModeChanged, these events are raised with this controller as
        /// sender and arguments derived from OriginatorEventArgs.
        /// </summary>
        internal event ListsAddedEventHandler ListsAdded;
        internal event ListsDeletedEventHandler ListsDeleted;
        internal event ListsSortedEventHandler ListsSorted;
        internal event ElementsAddedEventHandler ElementsAdded;
        internal event ElementsRemovedEventHandler ElementsRemoved;
        internal event ElementListModeChangedHandler ElementListModeChanged;
        internal event ListPropertiesChangedEventHandler ListPropertiesChanged;
        internal event ElementPropertiesChangedEventHandler ElementPropertiesChanged;

        /// <summary>
        /// Checked in order: no lock gives ReadWithWriteUnavailable, a held lock gives ReadWrite, a
        /// lock that could be taken gives ReadWithWriteAvailable, and anything else gives
        /// ReadWithWriteUnavailable. Only ReadWrite lets the editing methods pass
        /// VerifyReadWriteAccess.
        /// </summary>
        public PortfolioAccessMode AccessMode
        {
            get
            {
                if (fileLock == null)
                {
                    return PortfolioAccessMode.ReadWithWriteUnavailable;
                }

                if (fileLock.HasLock)
                {
                    return PortfolioAccessMode.ReadWrite;
                }

                if (fileLock.CanGetLock)
                {
                    return PortfolioAccessMode.ReadWithWriteAvailable;
                }

                return PortfolioAccessMode.ReadWithWriteUnavailable;
            }
        }

        /// <summary>
        /// Throws InvalidOperationException until SetPortfolio has supplied a root, so callers such
        /// as Search fail early instead of working on null.
        /// </summary>
        public PortfolioRoot Portfolio
        {
            get
            {
                if (portfolio == null)
                {
                    throw ExceptionHelper.InvalidOperation("No portfolio loaded");
                }

                return portfolio;
            }
        }

        public ElementListMode ElementListMode
        {
            get
            {
                return elementListMode;
            }
            // Raises the event only on a real change, so setting the same mode twice notifies
            // once.
            internal set
            {
                if (elementListMode != value)
                {
                    elementListMode = value;
                    InvokeElementListModeChanged();
                }
            }
        }

        /// <summary>
        /// Compares only the Name of each node through the shared comparer, so the order is
        /// ascending. CreateListFromMarkedImpl uses it to sort grouped sublists.
        /// </summary>
        public static Comparison<T> GetAscendingNaturalStringComparison<T>() where T : PortfolioNode
        {
            return (x, y) => naturalStringComparer.Compare(x.Name, y.Name);
        }

        /// <summary>
        /// Provide test hook around the otherwise obfuscated, internal enum MenuCategory
        /// </summary>
        public static MenuCategory GetInternalMenuCategoryMarkedRows()
        {
            return MenuCategory.MarkedRows;
        }

        /// <summary>
        /// Provide test hook around the internal property InternalContent
        /// </summary>
        public static VisualContent GetInternalVisualInternalContent(Visual visual)
        {
            // Rejects a null visual before reading InternalContent.
            Robustness.ValidateArgumentNotNull("visual", visual);
            return visual.InternalContent;
        }

        /// <summary>
        /// Static and does not check the lock, because it writes a new root to the given file and
        /// does not touch this controller's tree.
        /// </summary>
        public static void CreateEmptyPortfolioFile(IFileWrapper file)
        {
            PortfolioSerializer deserializer = new PortfolioSerializer();
            deserializer.Save(CreateNewPortfolio(), file);
        }

        /// <summary>
        /// Builds the list under a progress dialog and then appends it to parentList through
        /// AddList, which checks access again and inserts a clone. Only ProgressCanceledException
        /// is caught, and it means nothing is added; any other exception propagates.
        /// </summary>
        public void CreateListFromMarked(IPortfolioService service, object originator, ListFromMarked listFromMarked,
                                            PortfolioList parentList)
        {
            VerifyReadWriteAccess();
            PortfolioList newList = null;
            try
            {
                // The delegate writes its result into the captured newList, which stays null if
                // building is canceled before it finishes.
                service.ExecuteWithProgress(Resources.PortfolioController_CreateListFromMarkedTitle,
                    Resources.PortfolioController_CreateListFromMarkedDescription, delegate
                        {
                            newList = CreateListFromMarkedImpl(service, listFromMarked);
                        });
            }
            catch (ProgressCanceledException)
            {
                // A canceled build discards any partial result, so the guard below skips AddList.
                newList = null;
            }

            if (newList != null)
            {
                AddList(originator, service, parentList, newList);
            }
        }

        /// <summary>
        /// insertionIndex may range from 0 to the current element count inclusive, and the count
        /// itself appends. Each element is cloned, names already present in parentList are dropped,
        /// and the rest are inserted as one block.
        /// </summary>
        public void AddElementsToList(object originator, IPortfolioService portfolioService, IEnumerable<PortfolioElement> elements, int insertionIndex, PortfolioList parentList)
        {
            VerifyReadWriteAccess();
            List<PortfolioElement> destinationElements = parentList.Elements;
            Robustness.ValidateArgumentRange("insertionIndex", 0, destinationElements.Count, insertionIndex);

            // Copying and then cloning means the tree owns its own element objects, so the
            // caller's elements are never inserted directly.
            List<PortfolioElement> elementsToAdd = new List<PortfolioElement>(elements);
            elementsToAdd = elementsToAdd.ConvertAll(o => (PortfolioElement) o.Clone());

            // Filters by name against the destination and within the batch. For example,
            // destination {A, B} with incoming [B, C] leaves [C] to insert.
            RemoveDuplicateElements(destinationElements, elementsToAdd);
            
            destinationElements.InsertRange(insertionIndex, elementsToAdd);
            SavePortfolio(portfolioService);
            // The count is taken after filtering, so it can be 0, and the event is still raised in
            // that case.
            InvokeElementsAdded(new ElementsAddedEventArgs(originator, parentList, insertionIndex, elementsToAdd.Count));
        }

        /// <summary>
        /// Appends at the end by passing the current child-list count as the insert position, which
        /// AddLists accepts as the upper bound.
        /// </summary>
        public void AddList(object originator, IPortfolioService portfolioService, PortfolioList parentList, PortfolioList newList)
        {
            VerifyReadWriteAccess();
            List<PortfolioList> lists = new List<PortfolioList> { newList };
            AddLists(originator, portfolioService, parentList, parentList.Lists.Count, lists);
        }

        /// <summary>
        /// Inserts clones one after another starting at insertPosition, which keeps the input
        /// order. For example, inserting [X, Y] at 1 into [A, B] gives [A, X, Y, B].
        /// </summary>
        public void AddLists(object originator, IPortfolioService portfolioService, PortfolioList parentList, int insertPosition, IEnumerable<PortfolioList> lists)
        {
            VerifyReadWriteAccess();
            Robustness.ValidateArgumentRange("insertPosition", 0, parentList.Lists.Count, insertPosition);
            // Collects the clones, not the inputs, because the clones are what the event must
            // report as now being in the tree.
            List<PortfolioList> addedLists = new List<PortfolioList>();
            int insertionPoint = insertPosition;
            foreach (PortfolioList list in lists)
            {
                PortfolioList clonedList = CloneList(list);
                addedLists.Add(clonedList);
                // The post-increment moves the next insertion one slot past the clone just
                // inserted.
                parentList.Lists.Insert(insertionPoint++, clonedList);
            }

            SavePortfolio(portfolioService);
            ListsAddedEventArgs e = new ListsAddedEventArgs(originator, parentList, addedLists);
            InvokeListsAdded(e);
        }

        /// <summary>
        /// Builds a new list named newListName from the result of the chosen set operation and
        /// appends it to parentList. onlyList is used only by the Only operation.
        /// </summary>
        public void AddListUsingListLogic(object originator, IPortfolioService portfolioService, ListLogicOperation operation, IEnumerable<PortfolioList> lists, PortfolioList onlyList, PortfolioList parentList, string newListName)
        {
            VerifyReadWriteAccess();
            PortfolioList result = new PortfolioList { Name = newListName };
            IEnumerable<PortfolioElement> resultsAsElements = null;
            switch (operation)
            {
                case ListLogicOperation.And:
                    resultsAsElements = ListLogicExecutor.PerformAndOperation(lists);
                    break;
                case ListLogicOperation.Or:
                    resultsAsElements = ListLogicExecutor.PerformOrOperation(lists);
                    break;
                case ListLogicOperation.Only:
                    resultsAsElements = ListLogicExecutor.PerformOnlyOperation(lists, onlyList);
                    break;
            }

            // result is not inserted itself: AddList clones it, so the event reports the clone.
            result.Elements.AddRange(resultsAsElements);
            AddList(originator, portfolioService, parentList, result);
        }

        /// <summary>
        /// Copies the name and cloned annotations from source onto target, so target keeps its
        /// identity in the tree. The event is chosen by runtime type: any PortfolioList, including
        /// a PortfolioRoot, raises ListPropertiesChanged, and anything else is treated as a
        /// PortfolioElement.
        /// </summary>
        public void ApplyNodeProperties(object originator, IPortfolioService portfolioService, PortfolioNode target, PortfolioNode source)
        {
            VerifyReadWriteAccess();
            target.Name = source.Name;
            // Cloning each annotation keeps source and target from sharing annotation objects
            // after the copy.
            target.Annotations = source.Annotations.ConvertAll(annotation => annotation.Clone());

            SavePortfolio(portfolioService);

            PortfolioList list = target as PortfolioList;
            if (list != null)
            {
                InvokeListPropertiesChanged(new ListPropertiesChangedEventArgs(originator, list));
            }
            else
            {
                InvokeElementPropertiesChanged(new ElementPropertiesChangedEventArgs(originator, (PortfolioElement)target));
            }
        }

        /// <summary>
        /// Walks every list in the tree and removes matching child lists from their parent's Lists,
        /// so a deleted list takes its whole subtree with it. The event carries the caller's lists
        /// as passed, including any that were not found.
        /// </summary>
        public void DeleteLists(object originator, IPortfolioService portfolioService, IEnumerable<PortfolioList> lists, bool adjustSelection)
        {
            VerifyReadWriteAccess();
            // Duplicates in the input collapse here. Matching uses PortfolioList's default
            // equality, and each match is removed from the set so later lists can skip the work.
            HashSet<PortfolioList> suggestedElements = new HashSet<PortfolioList>(new List<PortfolioList>(lists));

            portfolio.ForEach(
                delegate (PortfolioList list)
                {
                    // Once every requested list is found, the remaining lists in the walk do
                    // nothing, although ForEach still visits them.
                    if (suggestedElements.Count == 0)
                    {
                        return;
                    }

                    list.Lists.RemoveAll(pl =>
                    {
                        bool result = suggestedElements.Contains(pl);
                        if (result) suggestedElements.Remove(pl);
                        return result;
                    });
                });

            SavePortfolio(portfolioService);

            InvokeListsDeleted(new ListsDeletedEventArgs(originator, lists, adjustSelection));
        }

        /// <summary>
        /// Needs no write access: the elements are added by reference to a temporary unnamed list
        /// that is only serialized, and the tree is not changed.
        /// </summary>
        public void ExportElements(List<PortfolioElement> elements, IFileWrapper fileWrapper)
        {
            PortfolioList list = new PortfolioList();
            list.Elements.AddRange(elements);
            PortfolioSerializer.ExportList(list, fileWrapper);
        }

        /// <summary>
        /// A single exact PortfolioRoot is saved as it is, so exporting [root] writes the whole
        /// portfolio. Any other selection, for example [A, B], is cloned under a new root so the
        /// real lists are not moved. The exact type check sends subclasses of PortfolioRoot to the
        /// cloning branch.
        /// </summary>
        public void ExportLists(IList<PortfolioList> lists, IFileWrapper fileWrapper)
        {
            PortfolioRoot tempRoot;
            if (lists.Count == 1 && lists[0].GetType() == typeof(PortfolioRoot))
            {
                tempRoot = (PortfolioRoot)lists[0];
            }
            else
            {
                tempRoot = new PortfolioRoot();
                foreach (PortfolioList list in lists)
                {
                    tempRoot.Lists.Add((PortfolioList)list.Clone());
                }
            }

            PortfolioSerializer serializer = new PortfolioSerializer();
            serializer.Save(tempRoot, fileWrapper);
        }

        /// <summary>
        /// Returns the first list, in ForEach order, whose Elements contains the element, or null
        /// if none does. The early return stops later lists from replacing the first match.
        /// </summary>
        public PortfolioList GetParent(PortfolioElement element)
        {
            PortfolioList parent = null;
            portfolio.ForEach(
                delegate (PortfolioList list)
                    {
                        if (parent != null)
                        {
                            return;
                        }

                        if (list.Elements.Contains(element))
                        {
                            parent = list;
                        }
                    });
            return parent;
        }

        /// <summary>
        /// Merges a clone of sourceList into targetList. Name-duplicate elements are dropped, while
        /// sublists and annotations are appended without filtering. At most one event is raised,
        /// checked in this order: ListsAdded if sublists came along, otherwise ElementsAdded,
        /// otherwise PortfolioChanged if only annotations moved, otherwise none.
        /// </summary>
        public void MergePortfolioListIntoList(object originator, IPortfolioService portfolioService, PortfolioList sourceList, PortfolioList targetList)
        {
            VerifyReadWriteAccess();
            PortfolioList sourceListClone = CloneList(sourceList);
            // Taken before appending, so it is the index where the new elements begin. For
            // example, 3 existing and 2 new elements give ElementsAdded(index 3, count 2).
            int origElements = targetList.Elements.Count;
            List<PortfolioElement> elements = sourceListClone.Elements;
            RemoveDuplicateElements(targetList.Elements, elements);
            int numElements = elements.Count;
            targetList.Elements.AddRange(elements);
            targetList.Lists.AddRange(sourceListClone.Lists);
            targetList.Annotations.AddRange(sourceListClone.Annotations);

            SavePortfolio(portfolioService);

            // When sublists are added, no ElementsAdded is raised even if elements were appended
            // as well.
            if (sourceListClone.Lists.Count > 0)
            {
                ListsAddedEventArgs e = new ListsAddedEventArgs(originator, targetList, sourceListClone.Lists);
                InvokeListsAdded(e);
            }
            else if (elements.Count > 0)
            {
                ElementsAddedEventArgs e = new ElementsAddedEventArgs(originator, targetList, origElements, numElements);
                InvokeElementsAdded(e);
            }
            else if (sourceListClone.Annotations.Count > 0)
            {
                RaisePortfolioChangedEvent();
            }
        }

        /// <summary>
        /// Removes only from targetList's direct elements, and matches by content equality rather
        /// than identity. The save happens even if nothing matched, but the event is raised only
        /// when at least one element was removed.
        /// </summary>
        public void RemovePortfolioElementsFromList(object originator, IPortfolioService portfolioService, IEnumerable<PortfolioElement> suggestedElements, PortfolioList targetList)
        {
            VerifyReadWriteAccess();
            List<PortfolioElement> removedElements = Remove(suggestedElements, targetList.Elements);
            SavePortfolio(portfolioService);
            if (removedElements.Count > 0)
            {
                ElementsRemovedEventArgs e = new ElementsRemovedEventArgs(originator, removedElements, DeleteReason.Delete);
                InvokeElementsRemoved(e);
            }
        }

        /// <summary>
        /// Goes straight to the lock without checking the access mode.
        /// </summary>
        public void ReleaseWriteLock()
        {
            fileLock.ReleaseLock();
        }

        /// <summary>
        /// Searches the whole tree, and each requested element is removed only at its first match
        /// in walk order. Later copies in the same list or in other lists stay, because the match
        /// is dropped from the set. The event lists every requested element, found or not.
        /// </summary>
        public void RemoveElements(object originator, IPortfolioService portfolioService, IEnumerable<PortfolioElement> elements, DeleteReason deleteReason)
        {
            VerifyReadWriteAccess();
            // Matching here uses PortfolioElement's default equality, unlike the content equality
            // used by RemovePortfolioElementsFromList.
            HashSet<PortfolioElement> suggestedElements = new HashSet<PortfolioElement>(new List<PortfolioElement>(elements));
            portfolio.ForEach(delegate(PortfolioList list)
                              {
                                  if (suggestedElements.Count == 0)
                                  {
                                      return;
                                  }

                                  list.Elements.RemoveAll(pe =>
                                  {
                                      bool result = suggestedElements.Contains(pe);
                                      if(result) suggestedElements.Remove(pe);
                                      return result;
                                  });
                              });
            SavePortfolio(portfolioService);

            InvokeElementsRemoved(new ElementsRemovedEventArgs(originator, new List<PortfolioElement>(elements), deleteReason));
        }

        /// <summary>
        /// A public overload that writes the tree to a given file, and it still requires write
        /// access. The private static overload takes an IPortfolioService and is the one the
        /// editing methods call.
        /// </summary>
        public void SavePortfolio(IFileWrapper file)
        {
            VerifyReadWriteAccess();
            PortfolioSerializer serializer = new PortfolioSerializer();
            serializer.Save(portfolio, file);
        }

        /// <summary>
        /// Reads through the Portfolio property, so it throws when no portfolio is loaded instead
        /// of searching null.
        /// </summary>
        public virtual SearchResult Search(string match)
        {
            SearchExecutor executor = new SearchExecutor(match);
            return new SearchResult(executor.Search(this.Portfolio));
        }

        /// <summary>
        /// Replaces the tree and lock without any access check. The event is raised after both
        /// fields are assigned, so handlers see the new AccessMode and Portfolio together.
        /// </summary>
        public void SetPortfolio(PortfolioRoot portfolioRoot, IFileLock locker)
        {
            fileLock = locker;
            portfolio = portfolioRoot;
            this.RaisePortfolioChangedEvent();
        }

        /// <summary>
        /// Sorts only each list's direct Elements with the given comparison, and sublists are left
        /// in place. List.Sort is not stable, so elements that compare equal may change order.
        /// </summary>
        public void SortLists(object originator, IPortfolioService portfolioService, IEnumerable<PortfolioList> lists, Comparison<PortfolioElement> comparison)
        {
            VerifyReadWriteAccess();
            foreach (PortfolioList list in lists)
            {
                list.Elements.Sort(comparison);
            }

            SavePortfolio(portfolioService);

            InvokeListsSorted(new ListsSortedEventArgs(originator, lists));
        }

        /// <summary>
        /// This method is typically called when a read write lock is being claimed and there has been
        /// a conflict
        /// </summary>
        /// <returns>True if a lock was acquired, False if the locked just could not be got</returns>
        public bool TryGetWriteLock(IPortfolioService portfolioService)
        {
            // The order matters: the controller's own lock is dropped first, the tree is reloaded
            // through the service, and only then is the lock taken again. The result is whatever
            // TryGetLock reports.
            fileLock.ReleaseLock();
            portfolioService.ReloadPortfolio();
            return fileLock.TryGetLock();
        }

        /// <summary>
        /// With no group column, the result is one flat list built from the marked-element
        /// provider. With a group column, the service's dictionary must contain the empty-string
        /// key for the top list's own elements, or the indexer throws KeyNotFoundException. Every
        /// other key becomes a named sublist.
        /// </summary>
        internal static PortfolioList CreateListFromMarkedImpl(IPortfolioService service, ListFromMarked listFromMarked )
        {
	        string name = listFromMarked.ListName;
	        PortfolioList newList;
	        if( string.IsNullOrEmpty( listFromMarked.GroupByColumn ) )
	        {
		        IPortfolioElementProvider provider = service.GetMarkedElementProvider( listFromMarked.ColumnAndMarking );
		        newList = Functions.CreateListFromMarked.Execute( name, provider );
	        }
	        else
	        {
		        // Maps each group name to element names. For example, {"": [a, b], "X": [c], "A":
		        // [d]} gives a top list with a and b, plus sublists X and A that are then sorted.
		        IDictionary<string, List<string>> namesPerGroupName = service.GetGroupedMarkedElements( listFromMarked );

		        newList = Functions.CreateListFromMarked.Execute( name,
												        new ListAsElementProvider( namesPerGroupName[string.Empty] ) );
		        // Removing the empty key stops the loop from also creating an unnamed sublist.
		        // This changes the dictionary the service returned.
		        namesPerGroupName.Remove( string.Empty );

		        // Uses ProgressService.CurrentProgress, which is the progress opened by
		        // ExecuteWithProgress when this is reached through CreateListFromMarked.
		        ProgressService.CurrentProgress.ExecuteSubtask( Resources.PortfolioController_CreateListFromMarkedGrouped,
												        delegate
												        {
													        // IDictionary does not define the order of its keys,
													        // which is why the sublists are sorted afterwards.
													        foreach( string key in namesPerGroupName.Keys )
													        {
														        PortfolioList subList = Functions.CreateListFromMarked.Execute( key, new ListAsElementProvider( namesPerGroupName[key] ) );
														        newList.Lists.Add( subList );
													        }
												        } );

		        ProgressService.CurrentProgress.ExecuteSubtask( Resources.PortfolioController_CreateListFromMarkedSort, delegate { newList.Lists.Sort(GetAscendingNaturalStringComparison<PortfolioList>()); });
	        }

	        return newList;
        }

        /// <summary>
        /// Casts the result of Clone, which is typed loosely, back to PortfolioList.
        /// </summary>
        internal static PortfolioList CloneList(PortfolioList list)
        {
            return (PortfolioList)list.Clone();
        }

        /// <summary>
        /// A new root has only a name from resources and no lists or elements.
        /// </summary>
        internal static PortfolioRoot CreateNewPortfolio()
        {
            return new PortfolioRoot { Name = Resources.NewPortfolioName };
        }

        /// <summary>
        /// Changes listToReduce in place and returns how many entries it removed. Names are
        /// compared as dictionary keys with the default string comparer. Pass one drops names
        /// already in elements; for example, [A, B, C] against {A} becomes [B, C] and returns 1.
        /// Pass two drops later repeats of a name within listToReduce.
        /// </summary>
        internal static int RemoveDuplicateElements(ICollection<PortfolioElement> elements, List<PortfolioElement> listToReduce)
        {
            // Used only as a set of names. The indexer assignment below makes repeated names in
            // elements harmless.
            Dictionary<string, bool> existingElements = new Dictionary<string, bool>(elements.Count);
            foreach (PortfolioElement element in elements)
            {
                existingElements[element.Name] = true;
            }

            int removedCount = listToReduce.RemoveAll(element => existingElements.ContainsKey(element.Name));

            Dictionary<string, bool> added = new Dictionary<string, bool>();

            List<PortfolioElement> dupToRemove = new List<PortfolioElement>();
            foreach (PortfolioElement e in listToReduce)
            { 
                //If name already exists, dupToRemove, if not - list those names
                if (added.ContainsKey(e.Name)) { dupToRemove.Add(e); continue; }
                added[e.Name] = true;
            }

            // Collected entries are removed by element equality through Contains, and their count
            // is added to the count from pass one.
            removedCount += listToReduce.RemoveAll(dupToRemove.Contains);

            return removedCount;
        }

        /// <summary>
        /// A null name is stored as an empty string. The save and the event happen even when the
        /// name is unchanged.
        /// </summary>
        internal void RenameList(object originator, IPortfolioService portfolioSevice, PortfolioList portfolioList, string newName)
        {
            VerifyReadWriteAccess();
            if (newName == null)
            {
                newName = string.Empty;
            }

            portfolioList.Name = newName;
            SavePortfolio(portfolioSevice);
            InvokeListPropertiesChanged(new ListPropertiesChangedEventArgs(originator, portfolioList));
        }

        /// <summary>
        /// Matches by content equality. FindAll and RemoveAll share one predicate, so the returned
        /// list is exactly what was removed, in its original order. Unlike RemoveElements, every
        /// matching occurrence in targetToReduce is removed.
        /// </summary>
        private static List<T> Remove<T>(IEnumerable<T> suggested, List<T> targetToReduce) where T : IContentEquatable<T>
        {
            HashSet<T> suggetsedToRemove = new HashSet<T>(new ContentEqualityComparer<T>());
            suggetsedToRemove.AddRange(suggested);
            Predicate<T> match = element => suggetsedToRemove.Contains(element);
            List<T> removedElements = targetToReduce.FindAll(match);
            targetToReduce.RemoveAll(match);
            return removedElements;
        }

        /// <summary>
        /// Every editing method saves through this overload, so each change is written right after
        /// it is made.
        /// </summary>
        private static void SavePortfolio(IPortfolioService portfolioService)
        {
            portfolioService.SavePortfolioSafely(false);
        }

        /// <summary>
        /// Copying the event to a local first means a subscriber leaving between the null check and
        /// the call cannot cause a null call. All the Invoke helpers below do the same.
        /// </summary>
        private void InvokeElementListModeChanged()
        {
            ElementListModeChangedHandler handler = ElementListModeChanged;
            if (handler != null)
            {
                handler();
            }
        }

        private void InvokeElementPropertiesChanged(ElementPropertiesChangedEventArgs e)
        {
            ElementPropertiesChangedEventHandler handler = ElementPropertiesChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        private void InvokeElementsAdded(ElementsAddedEventArgs e)
        {
            ElementsAddedEventHandler handler = ElementsAdded;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        private void InvokeElementsRemoved(ElementsRemovedEventArgs e)
        {
            ElementsRemovedEventHandler handler = ElementsRemoved;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        private void InvokeListPropertiesChanged(ListPropertiesChangedEventArgs e)
        {
            ListPropertiesChangedEventHandler handler = ListPropertiesChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        private void InvokeListsAdded(ListsAddedEventArgs e)
        {
            ListsAddedEventHandler handler = ListsAdded;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        private void InvokeListsDeleted(ListsDeletedEventArgs e)
        {
            ListsDeletedEventHandler handler = ListsDeleted;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        private void InvokeListsSorted(ListsSortedEventArgs e)
        {
            ListsSortedEventHandler handler = ListsSorted;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Sends EventArgs.Empty, because PortfolioChanged carries no originator or details.
        /// </summary>
        private void RaisePortfolioChangedEvent()
        {
            EventHandler<EventArgs> handler = PortfolioChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Works out AccessMode from the lock on every call instead of caching it, so a change in
        /// the lock's state is seen by the next edit.
        /// </summary>
        private void VerifyReadWriteAccess()
        {
            if (AccessMode != PortfolioAccessMode.ReadWrite)
            {
                throw ExceptionHelper.InvalidOperation("Trying to modify or save portfolio without read/write access.");
            }
        }

        internal delegate void ListsSortedEventHandler(object sender, ListsSortedEventArgs e);

        internal delegate void ListsDeletedEventHandler(object sender, ListsDeletedEventArgs e);

        internal delegate void ListsAddedEventHandler(object sender, ListsAddedEventArgs e);

        internal delegate void ElementsRemovedEventHandler(object sender, ElementsRemovedEventArgs e);

        internal delegate void ElementsAddedEventHandler(object sender, ElementsAddedEventArgs e);

        /// <summary>
        /// Passes no sender or arguments, so subscribers read the new value from ElementListMode.
        /// </summary>
        internal delegate void ElementListModeChangedHandler();

        internal delegate void ListPropertiesChangedEventHandler(object sender, ListPropertiesChangedEventArgs e);

        internal delegate void ElementPropertiesChangedEventHandler(object sender, ElementPropertiesChangedEventArgs e);

        /// <summary>
        /// Holds the same enumerable that was given to SortLists, not a copy.
        /// </summary>
        internal class ListsSortedEventArgs : OriginatorEventArgs
        {
            private readonly IEnumerable<PortfolioList> sortedLists;

            public ListsSortedEventArgs(object originator, IEnumerable<PortfolioList> sortedLists)
                : base(originator)
            {
                this.sortedLists = sortedLists;
            }

            public IEnumerable<PortfolioList> SortedLists
            {
                get { return sortedLists; }
            }
        }

        /// <summary>
        /// DeletedLists is the caller's input as passed to DeleteLists. AdjustSelection is passed
        /// through unchanged.
        /// </summary>
        internal class ListsDeletedEventArgs : OriginatorEventArgs
        {
            private readonly bool adjustSelection;
            private readonly IEnumerable<PortfolioList> deletedLists;

            public ListsDeletedEventArgs(object originator, IEnumerable<PortfolioList> deletedLists, bool adjustSelection)
                : base(originator)
            {
                this.deletedLists = deletedLists;
                this.adjustSelection = adjustSelection;
            }

            public bool AdjustSelection
            {
                get { return adjustSelection; }
            }

            public IEnumerable<PortfolioList> DeletedLists
            {
                get { return deletedLists; }
            }
        }

        /// <summary>
        /// From AddLists, AddedLists holds the clones actually inserted. From a merge, it holds the
        /// cloned source's sublists.
        /// </summary>
        internal class ListsAddedEventArgs : OriginatorEventArgs
        {
            private readonly IEnumerable<PortfolioList> addedLists;
            private readonly PortfolioList parent;

            public ListsAddedEventArgs(object originator, PortfolioList parent, IEnumerable<PortfolioList> addedLists)
                : base(originator)
            {
                this.parent = parent;
                this.addedLists = addedLists;
            }

            public IEnumerable<PortfolioList> AddedLists
            {
                get { return addedLists; }
            }

            public PortfolioList Parent
            {
                get { return parent; }
            }
        }

        /// <summary>
        /// From RemoveElements, this holds every requested element. From
        /// RemovePortfolioElementsFromList, it holds only the elements actually removed.
        /// </summary>
        internal class ElementsRemovedEventArgs : OriginatorEventArgs
        {
            private readonly DeleteReason deleteReason;
            private readonly IEnumerable<PortfolioElement> removedElements;

            public ElementsRemovedEventArgs(object originator, IEnumerable<PortfolioElement> removedElements, DeleteReason deleteReason)
                : base(originator)
            {
                this.removedElements = removedElements;
                this.deleteReason = deleteReason;
            }

            public DeleteReason DeleteReason
            {
                get { return deleteReason; }
            }

            public IEnumerable<PortfolioElement> RemovedElements
            {
                get { return removedElements; }
            }
        }

        /// <summary>
        /// The new elements fill Parent.Elements from InsertIndex for NumberOfItemsAdded positions.
        /// For example, index 3 and count 2 cover positions 3 and 4.
        /// </summary>
        internal class ElementsAddedEventArgs : OriginatorEventArgs
        {
            private readonly int insertIndex;
            private readonly int numberOfItemsAdded;
            private readonly PortfolioList parent;

            public ElementsAddedEventArgs(object originator, PortfolioList parent, int insertIndex, int numberOfItemsAdded)
                : base(originator)
            {
                this.parent = parent;
                this.numberOfItemsAdded = numberOfItemsAdded;
                this.insertIndex = insertIndex;
            }

            public int InsertIndex
            {
                get { return insertIndex; }
            }

            public int NumberOfItemsAdded
            {
                get { return numberOfItemsAdded; }
            }

            public PortfolioList Parent
            {
                get { return parent; }
            }
        }

        internal class ListPropertiesChangedEventArgs : OriginatorEventArgs
        {
            private readonly PortfolioList changedList;

            public ListPropertiesChangedEventArgs(object originator, PortfolioList changedList)
                : base(originator)
            {
                this.changedList = changedList;
            }

            public PortfolioList ChangedList
            {
                get { return changedList; }
            }
        }

        /// <summary>
        /// Raised by ApplyNodeProperties when the target is not a list.
        /// </summary>
        internal class ElementPropertiesChangedEventArgs : OriginatorEventArgs
        {
            private readonly PortfolioElement changedElement;

            public ElementPropertiesChangedEventArgs(object originator, PortfolioElement changedElement)
                : base(originator)
            {
                this.changedElement = changedElement;
            }

            public PortfolioElement ChangedElement
            {
                get { return changedElement; }
            }
        }

        /// <summary>
        /// Base for every argument type above. Originator is whatever object the caller passed in,
        /// possibly null, so subscribers can compare it with themselves to tell their own changes
        /// from others'.
        /// </summary>
        internal class OriginatorEventArgs : EventArgs
        {
            private readonly object originator;

            public OriginatorEventArgs(object originator)
            {
                this.originator = originator;
            }

            public object Originator
            {
                get { return originator; }
            }
        }
    }
}
