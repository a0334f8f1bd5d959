/*
 * Keeps the server-side state of a two-list column picker and answers the client script's calls.
 * The "available" list holds one entry per column, and the "selected" list holds the user's chosen
 * columns in order. Modify calls change each entry's Selected and Hidden flags or the selected
 * list, then InvalidateControl asks the client to redraw and, when the selection itself moved,
 * raises Changed. Read calls return a window of rows, or counts together with button states. An
 * available entry whose name is in selectedColumnsSet is marked Hidden rather than removed, so
 * selectedColumnsSet must stay in step with selectedItems. Row indexes from the client refer to
 * the search-filtered, non-hidden entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Web.Forms.Data
{
    internal sealed class SimpleSelectColumnsControlWebView : WebView<DataTable>
    {
        /// <summary>
        /// Base for entries in both lists. Selected is the client's highlight, and Hidden hides an
        /// available entry while a same-named entry sits in the selected list. Entries are matched
        /// across the two lists by Name.
        /// </summary>
        private abstract class ListItem: INamable
        {
            private readonly string name;
            private readonly bool isMissing;

            protected ListItem(string name, bool isMissing)
            {
                this.name = name;
                this.isMissing = isMissing;
                this.Selected = false;
            }

            public string Name { get { return name; } }
            public bool Selected { get; set; }
            public bool Hidden { get; set; }
            public bool IsMissing { get { return isMissing; } }

            /// <summary>
            /// Gives the per-row JSON that GetVisibleItems returns. Hidden is not sent because
            /// hidden entries are filtered out before rows are built.
            /// </summary>
            public JsonBundle ToBundle()
            {
                return new JsonBundle
                {
                    ["Text"] = Name,
                    ["Selected"] = Selected,
                    ["IsMissing"] = IsMissing,
                };
            }
        }

        /// <summary>
        /// Holds the column through a DocumentNodeHandle and exposes the column's property values
        /// by name, so search expressions can be matched against them.
        /// </summary>
        private class DataColumnItem: ListItem, ISearchablePropertyContainer
        {
            private readonly DocumentNodeHandle<DataColumn> column; 

            public DataColumnItem(DataColumn column): base(column.Name, false)
            {
                this.column = new DocumentNodeHandle<DataColumn>(column);
            }

            public DataColumn Column { get { return this.column.Node; } }
            public object GetPropertyValue(string propertyName)
            {
                return this.Column.Properties.GetProperty(propertyName);
            }

            public bool HasPropertyValue(string propertyName)
            {
                return this.Column.Properties.HasPropertyValue(propertyName);
            }
        }

        /// <summary>
        /// Selected-list entry for a column reference that no longer resolves. It keeps the removed
        /// name, appears in SelectedMissingColumns and SelectedColumnNames, and is left out of
        /// SelectedColumns.
        /// </summary>
        private class MissingColumnItem: ListItem
        {
            public MissingColumnItem(string name): base(name, true) {}
        }

        /// <summary>
        /// Names from these lists feed selectedColumnsSet. Because it is a set, duplicate names
        /// collapse, so its Count can be lower than selectedItems.Count.
        /// </summary>
        private readonly List<DataColumnItem> availableItems;
        private readonly List<ListItem> selectedItems;
        private readonly HashSet<string> selectedColumnsSet;

        private readonly bool hideMoveButtons;
        private readonly bool hideAddAllButton;

        public event EventHandler Changed;

        /// <summary>
        /// Wraps every given column as a DataColumnItem, so no missing entries come from this
        /// overload.
        /// </summary>
        public SimpleSelectColumnsControlWebView(DataTable sourceTable, IEnumerable<DataColumn> allColumns, IEnumerable<DataColumn> selectedColumns, bool hideMoveButtons, bool hideAddAllButton) : this(sourceTable, allColumns, from col in selectedColumns select (ListItem) new DataColumnItem(col), hideMoveButtons, hideAddAllButton)
        {
        }
        
        /// <summary>
        /// A reference whose HasReference is true becomes a DataColumnItem for the resolved column.
        /// Any other reference becomes a MissingColumnItem carrying RemovedColumnName.
        /// </summary>
        public SimpleSelectColumnsControlWebView(DataTable sourceTable, IEnumerable<DataColumn> allColumns, IEnumerable<DataColumnReference> selectedColumns, bool hideMoveButtons, bool hideAddAllButton) : this(sourceTable, allColumns, from col in selectedColumns select (((MapperReference)col).HasReference ? (ListItem) new DataColumnItem(col.Reference) : new MissingColumnItem(col.RemovedColumnName)), hideMoveButtons, hideAddAllButton)
        {
        }
        
        /// <summary>
        /// selectedItems and selectedColumnsSet must be filled before CreateAvailableItems runs,
        /// because that method reads the set to decide which available entries start Hidden.
        /// </summary>
        private SimpleSelectColumnsControlWebView(DataTable sourceTable, IEnumerable<DataColumn> allColumns, IEnumerable<ListItem> selectedColumns, bool hideMoveButtons, bool hideAddAllButton): base(sourceTable)
        {
            this.selectedItems = selectedColumns.ToList();
            this.selectedColumnsSet = new HashSet<string>(from i in selectedItems select i.Name);
            this.hideMoveButtons = hideMoveButtons;
            this.hideAddAllButton = hideAddAllButton;
            this.availableItems = CreateAvailableItems(allColumns);
        }

        /// <summary>
        /// Builds a new settings object on each read from the view Id and the two hide flags.
        /// </summary>
        public SimpleSelectColumnsControl.Settings Settings
        {
            get
            {
                return new SimpleSelectColumnsControl.Settings(base.Id, hideMoveButtons, hideAddAllButton);
            }
        }
        
        /// <summary>
        /// Rebuilds the available entries, recomputing Hidden from the current selected names, so
        /// earlier highlights in the available list are dropped. The selected list is untouched, so
        /// InvalidateControl is called with false and Changed is not raised.
        /// </summary>
        public void SetAvailableColumns(IEnumerable<DataColumn> allColumns)
        {
            this.availableItems.Clear();
            this.availableItems.AddRange(CreateAvailableItems(allColumns));
            InvalidateControl(false);
        }

        /// <summary>
        /// An entry is hidden when the column's Properties.Name is already among the selected
        /// names.
        /// </summary>
        private List<DataColumnItem> CreateAvailableItems(IEnumerable<DataColumn> allColumns)
        {
            return (from col in allColumns select new DataColumnItem(col) {Hidden = this.selectedColumnsSet.Contains(col.Properties.Name)}).ToList();
        }
        
        /// <summary>
        /// These queries are lazy, so each enumeration reads the current selected list in its
        /// current order.
        /// </summary>
        public IEnumerable<DataColumn> SelectedColumns
        {
            get
            {
                return from i in this.selectedItems where i is DataColumnItem select ((DataColumnItem) i).Column;
            }
        }
        
        public IEnumerable<string> SelectedMissingColumns
        {
            get
            {
                return from i in this.selectedItems where i.IsMissing select i.Name;
            }
        }

        public IEnumerable<string> SelectedColumnNames
        {
            get
            {
                return from i in this.selectedItems select i.Name;
            }
        }

        /// <summary>
        /// Replace clears every highlight in the target list before applying its range. Add
        /// highlights the range and Remove clears it. None, which any unknown operation string maps
        /// to, is skipped.
        /// </summary>
        private enum SelectionOperation
        {
            Replace,
            Remove,
            Add,
            None
        }

        /// <summary>
        /// Dispatches on the exact, case-sensitive method name. Select only changes highlights, so
        /// it redraws without raising Changed. Every other handled method edits the selected list
        /// and raises Changed. An unknown method throws.
        /// </summary>
        protected override void InvokeModifyImpl(string method, string args)
        {
            if (method.EqualsOrdinal("Select"))
            {
                SelectColumnsInList(JsonBundle.Deserialize(args));
                InvalidateControl(false);
                return;
            }
            if (method.EqualsOrdinal("Add"))
            {
                MoveColumnsFromAvailableToSelected(SimpleSelectColumnsControl.IOnClickArg.FromJson(args).SearchExpression);
                InvalidateControl(true);
                return;
            }
            if (method.EqualsOrdinal("AddAll"))
            {
                MoveAllColumnsToSelected(SimpleSelectColumnsControl.IOnClickArg.FromJson(args).SearchExpression);
                InvalidateControl(true);
                return;
            }
            if (method.EqualsOrdinal("Remove"))
            {
                MoveColumnsFromSelectedToAvailable(SimpleSelectColumnsControl.IOnClickArg.FromJson(args).SearchExpression);
                InvalidateControl(true);
                return;
            }
            if (method.EqualsOrdinal("RemoveAll"))
            {
                MoveAllColumnsToAvailable(SimpleSelectColumnsControl.IOnClickArg.FromJson(args).SearchExpression);
                InvalidateControl(true);
                return;
            }
            if (method.EqualsOrdinal("MoveUp"))
            {
                MoveSelectedUp(SimpleSelectColumnsControl.IOnClickArg.FromJson(args).SearchExpression);
                InvalidateControl(true);
                return;
            }

            if (method.EqualsOrdinal("MoveDown"))
            {
                MoveSelectedDown(SimpleSelectColumnsControl.IOnClickArg.FromJson(args).SearchExpression);
                InvalidateControl(true);
                return;
            }
            throw new InvalidOperationException();
        }
        
        /// <summary>
        /// Always queues the client invalidate script, and raises Changed only when the caller
        /// reports that the selected list changed.
        /// </summary>
        private void InvalidateControl(bool selectedColumnsChanged)
        {
            base.Update("Elteno.Data.SimpleSelectColumnsControl.invalidate();");
            
            if (selectedColumnsChanged)
            {
                var ev = this.Changed;
                if (ev != null)
                    ev(this, EventArgs.Empty);
            }
        }
        
        /// <summary>
        /// Takes only highlighted available entries that match the search. Each one is hidden,
        /// un-highlighted, and a new DataColumnItem for it is appended to the end of the selected
        /// list. The new item means its highlight on the selected side starts false and is
        /// independent of the available entry.
        /// </summary>
        private void MoveColumnsFromAvailableToSelected(string searchExpression)
        {
            SearchableCollection.FindAll(searchExpression, this.availableItems.Where(i => i.Selected)).ForEach(i =>
            {
                i.Hidden = true;
                i.Selected = false;
                this.selectedItems.Add(new DataColumnItem(i.Column));
                this.selectedColumnsSet.Add(i.Name);
            });
        }

        /// <summary>
        /// Like the Add move, but takes every non-hidden matching entry whether highlighted or not.
        /// </summary>
        private void MoveAllColumnsToSelected(string searchExpression)
        {
            SearchableCollection.FindAll(searchExpression, this.availableItems.Where(i => !i.Hidden)).ForEach(i =>
            {
                i.Hidden = true;
                i.Selected = false;
                this.selectedItems.Add(new DataColumnItem(i.Column));
                this.selectedColumnsSet.Add(i.Name);
            });
        }
        
        /// <summary>
        /// First collects the names of highlighted matching selected entries. It then removes every
        /// selected entry with one of those names, duplicates included, and un-hides available
        /// entries of the same name. Missing entries have no available counterpart, so they simply
        /// disappear.
        /// </summary>
        private void MoveColumnsFromSelectedToAvailable(string searchExpression)
        {
            var toRemove = new HashSet<string>();
            SearchableCollection.FindAll(searchExpression, this.selectedItems.Where(i => i.Selected)).ForEach(i => toRemove.Add(i.Name));
            this.selectedItems.RemoveAll(i => toRemove.Contains(i.Name));
            this.selectedColumnsSet.RemoveWhere(name => toRemove.Contains(name));
            this.availableItems.Where(i => toRemove.Contains(i.Name)).ForEach(i => i.Hidden = false);
        }
        
        /// <summary>
        /// An empty search clears the whole selection and un-hides every available entry. Otherwise
        /// only selected entries matching the search are removed, using the same name-based steps
        /// as Remove.
        /// </summary>
        private void MoveAllColumnsToAvailable(string searchExpression)
        {
            if (string.IsNullOrEmpty(searchExpression))
            {
                this.availableItems.ForEach(i => i.Hidden = false);
                this.selectedItems.Clear();
                this.selectedColumnsSet.Clear();
                return;
            }
            var toRemove = new HashSet<string>();
            SearchableCollection.FindAll(searchExpression, this.selectedItems).ForEach(i => toRemove.Add(i.Name));
            this.selectedItems.RemoveAll(i => toRemove.Contains(i.Name));
            this.selectedColumnsSet.RemoveWhere(name => toRemove.Contains(name));
            this.availableItems.Where(i => toRemove.Contains(i.Name)).ForEach(i => i.Hidden = false);
        }
        
        /// <summary>
        /// If the first entry of the search pool is highlighted, nothing moves at all. Each
        /// highlighted pool entry, scanned from the top, jumps above the nearest pool entry before
        /// it; entries outside the pool that lie between shift down one place. Example: [A,B,C,D]
        /// with a pool of A and C, and C highlighted, gives j=0, and swaps at k=1 then k=0 produce
        /// [C,A,B,D].
        /// </summary>
        private void MoveSelectedUp(string searchExpression)
        {
            var searchpool = string.IsNullOrEmpty(searchExpression) ? this.selectedItems : SearchableCollection.FindAll(searchExpression, this.selectedItems).ToList();
            if (!searchpool.Any() || searchpool.First().Selected)
                return;
            // This set holds entries, not names, so membership is by object reference. Without a
            // search it holds every selected entry.
            var selectedSet = searchpool.ToHashSet();
            for (var i = 1; i < this.selectedItems.Count; ++i)
            {
                if (selectedSet.Contains(this.selectedItems[i]) && this.selectedItems[i].Selected)
                {
                    for (var j = i-1; j >= 0; --j)
                    {
                        if (selectedSet.Contains(this.selectedItems[j]))
                        {
                            for (var k = i-1; k >= j; --k)
                                (this.selectedItems[k], this.selectedItems[k+1]) = (this.selectedItems[k+1], this.selectedItems[k]);
                            break;
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Mirrors MoveSelectedUp, scanning from the bottom and stopping when the pool's last entry
        /// is highlighted. Example: [A,B,C,D] with no search and B highlighted gives i=1 and j=2,
        /// and one swap yields [A,C,B,D].
        /// </summary>
        private void MoveSelectedDown(string searchExpression)
        {
            var searchpool = string.IsNullOrEmpty(searchExpression) ? this.selectedItems : SearchableCollection.FindAll(searchExpression, this.selectedItems).ToList();
            if (!searchpool.Any() || searchpool.Last().Selected)
                return;
            var selectedSet = searchpool.ToHashSet();
            for (var i = this.selectedItems.Count - 2; i >= 0; --i)
            {
                if (selectedSet.Contains(this.selectedItems[i]) && this.selectedItems[i].Selected)
                {
                    for (var j = i+1; j < this.selectedItems.Count; ++j)
                    {
                        if (selectedSet.Contains(this.selectedItems[j]))
                        {
                            for (var k = i+1; k <= j; ++k)
                                (this.selectedItems[k], this.selectedItems[k-1]) = (this.selectedItems[k-1], this.selectedItems[k]);
                            break;
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Applies each selection entry in order to the list named by elementId. low and high are
        /// inclusive positions among the non-hidden entries that match the search. Example: a
        /// replace with low 2 and high 4 clears all highlights, then highlights the third through
        /// fifth visible matches.
        /// </summary>
        private void SelectColumnsInList(JsonBundle args)
        {
            var list = GetListFromId(args.GetString("elementId")).ToList();
            var searchPattern = args.GetString("searchExpression");

            args.GetBundles("selection").ForEach(selection =>
            {
                var operation = GetSelectionOperation(selection.GetString("operation"));
                var low = selection.GetInt("low");
                var high = selection.GetInt("high");

                if (operation == SelectionOperation.None)
                    return;
                
                if (operation == SelectionOperation.Replace)
                    list.ForEach(i => i.Selected = false);
                
                // When high is less than low no range is touched, so a Replace only clears the
                // highlights.
                if (high >= low)
                    SearchableCollection.FindAll(searchPattern, list.Where(i => !i.Hidden)).Skip(low).Take(high - low + 1).ForEach(i => i.Selected = !(operation == SelectionOperation.Remove));
            });
        }

        /// <summary>
        /// Handles GetVisibleItems and GetColumnCounts, and passes any other read method to the
        /// base class.
        /// </summary>
        protected override IReadResult InvokeReadImpl(string method, string args, DataTable snapshotNode,
            ReadContext readContext)
        {
            if (method.EqualsOrdinal("GetVisibleItems"))
                return GetVisibleItems(JsonBundle.Deserialize(args)).AsReadResult();
            if (method.EqualsOrdinal("GetColumnCounts"))
                return GetColumnCounts(SimpleSelectColumnsControl.IColumnCountsArg.FromJson(args)).AsReadResult();
            return base.InvokeReadImpl(method, args, snapshotNode, readContext);
        }

        /// <summary>
        /// Does nothing here; client redraws are triggered through InvalidateControl instead.
        /// </summary>
        protected override void OnUpdateRequired(bool isStreaming) { }

        /// <summary>
        /// Without a search, the counts are the non-hidden available entries and the distinct
        /// selected names. With a search, each count is the number of matches. The filtered lists,
        /// or null when there is no search, are passed to GetButtonStatus so button states follow
        /// the same filter.
        /// </summary>
        private SimpleSelectColumnsControl.IColumnCounts GetColumnCounts(SimpleSelectColumnsControl.IColumnCountsArg columnCountsArg)
        {
            var search = columnCountsArg.Search;
            var available = this.availableItems.Count(i => !i.Hidden);
            var availableSearch = search?.Available;
            List<DataColumnItem> availableColumnsAfterSearch = null;

            if (!string.IsNullOrEmpty(availableSearch))
            {
                availableColumnsAfterSearch = SearchableCollection.FindAll(availableSearch, this.availableItems.Where(i => !i.Hidden))
                    .ToList();
                available = availableColumnsAfterSearch.Count;
            }
                

            var selected = this.selectedColumnsSet.Count;
            var selectedSearch = search?.Selected;
            List<ListItem> selectedColumnsAfterSearch = null;

            if (!string.IsNullOrEmpty(selectedSearch))
            {
                selectedColumnsAfterSearch = SearchableCollection.FindAll(selectedSearch, this.selectedItems).ToList();
                selected = selectedColumnsAfterSearch.Count;
            }
            
            return new SimpleSelectColumnsControl.IColumnCounts(available, selected, GetButtonStatus(columnCountsArg.ButtonArgs, availableColumnsAfterSearch, selectedColumnsAfterSearch));
        }

        /// <summary>
        /// Returns the inclusive window from low to high of the non-hidden search matches. For
        /// example, low 10 and high 19 give up to ten rows starting at the eleventh match, and
        /// TopIndex echoes low so the client can place them.
        /// </summary>
        private JsonBundle GetVisibleItems(JsonBundle args)
        {
            var list = GetListFromId(args.GetString("elementId"));
            var topRow = args.GetInt("low");
            var bottomRow = args.GetInt("high");
            var searchPattern = args.GetString("searchExpression");
            
            var visible = SearchableCollection.FindAll(searchPattern, list.Where(i => !i.Hidden)).Skip(topRow).Take(bottomRow - topRow + 1).Select(i => i.ToBundle());

            return new JsonBundle {["TopIndex"] = topRow, ["Items"] = visible.ToArray()};
        }
        
        /// <summary>
        /// Only buttons the client listed are in buttonStatusList, so setting any other button does
        /// nothing.
        /// </summary>
        private void SetButtonEnabled(List<SimpleSelectColumnsControl.ButtonStatus> buttonStatusList, SimpleSelectColumnsControl.ButtonName name, bool enabled)
        {
            var button = buttonStatusList.Find(b => b.Name == name);
            if (button != null)
                button.Enable = enabled;
        }

        /// <summary>
        /// Every requested button starts disabled. With no search, the null lists fall back to the
        /// full lists.
        /// </summary>
        private SimpleSelectColumnsControl.ButtonStatus[] GetButtonStatus(SimpleSelectColumnsControl.IButtonArgs buttonArgs,
            List<DataColumnItem> availableColumnsAfterSearch, 
            List<ListItem> selectedColumnsAfterSearch)
        {
            var buttonStatusList = buttonArgs.ButtonNames.Select(buttonName => new SimpleSelectColumnsControl.ButtonStatus(buttonName, false)).ToList();
            var availableItems = availableColumnsAfterSearch ?? this.availableItems;
            var selectedItems = selectedColumnsAfterSearch ?? this.selectedItems;

            // AddAll needs at least one non-hidden available entry, and Add also needs at least
            // one highlighted entry.
            if (availableItems.Any(i=> !i.Hidden))
            {
                this.SetButtonEnabled(buttonStatusList, SimpleSelectColumnsControl.ButtonName.AddAll, true);
                this.SetButtonEnabled(buttonStatusList, SimpleSelectColumnsControl.ButtonName.Add, availableItems.Any(item => item.Selected));
            }

            // RemoveAll needs any selected entry and Remove needs a highlighted one. MoveUp and
            // MoveDown are enabled only when the first or last entry is not highlighted, which
            // matches the early returns in MoveSelectedUp and MoveSelectedDown.
            if (selectedItems.Count > 0)
            {
                this.SetButtonEnabled(buttonStatusList, SimpleSelectColumnsControl.ButtonName.RemoveAll, true);
                bool selected = false;
                selected = selectedItems.Any(item => item.Selected);
                this.SetButtonEnabled(buttonStatusList, SimpleSelectColumnsControl.ButtonName.Remove, selected);
                
                if (selected)
                {
                    this.SetButtonEnabled(buttonStatusList, SimpleSelectColumnsControl.ButtonName.MoveUp, !selectedItems.First().Selected);
                    this.SetButtonEnabled(buttonStatusList, SimpleSelectColumnsControl.ButtonName.MoveDown, !selectedItems.Last().Selected);
                }
            }

            return buttonStatusList.ToArray();
        }

        /// <summary>
        /// Maps the client's list id to the backing list and throws for any id other than
        /// "available" or "selected".
        /// </summary>
        private IEnumerable<ListItem> GetListFromId(string listboxId)
        {
            if (listboxId.EqualsOrdinal("available"))
                return this.availableItems;
            if (listboxId.EqualsOrdinal("selected"))
                return this.selectedItems;
            throw new InvalidOperationException();
        }
        
        private static SelectionOperation GetSelectionOperation(string operation)
        {
            if (operation.EqualsOrdinal("replace"))
                return SelectionOperation.Replace;
            if (operation.EqualsOrdinal("remove"))
                return SelectionOperation.Remove;
            if (operation.EqualsOrdinal("add"))
                return SelectionOperation.Add;
            return SelectionOperation.None;
        }
    }
}
