using System;
using System.Collections.Generic;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.Library
{
    /// <summary>
    /// Parameters for a library search.
    /// </summary>
    internal class SearchParameters
    {
        /// <summary>
        /// Defines which order the search result should be sorted.
        /// </summary>
        public enum OrderByColumn
        {
            /// <summary>
            /// No sorting is specified.
            /// </summary>
            NotSet,

            /// <summary>
            /// Sorting title applies
            /// </summary>
            Title,

            /// <summary>
            /// Sorting modifiedDate applies
            /// </summary>
            Modified,

            /// <summary>
            /// Sorting creationDate applies
            /// </summary>
            Created,

            /// <summary>
            /// Sorting accessedDate applies
            /// </summary>
            Accessed,

            /// <summary>
            /// Sorting contentsize applies
            /// </summary>
            Contentsize,

            /// <summary>
            /// Sorting description applies
            /// </summary>
            Description,

            /// <summary>
            /// Sorting usage applies
            /// </summary>
            Using
        }

        /// <summary>
        /// Defines a direction in which results may be sorted.
        /// </summary>
        public enum Direction
        {
            /// <summary>
            /// No sorting is specified.
            /// </summary>
            NotSet,

            /// <summary>
            /// Search result will be sorted with ascending order.
            /// </summary>
            Ascending,

            /// <summary>
            /// Search result will be sorted with descending order.
            /// </summary>
            Descending
        }

        /// <summary>
        /// Can be replaced through ItemTypes, even by null; AddItemType assumes it is not null.
        /// </summary>
        private IList<InternalLibraryItemType> itemTypes = new List<InternalLibraryItemType>();
        /// <summary>
        /// Readonly, so EntryIds always returns this same list, and callers may change it directly.
        /// </summary>
        private readonly List<Guid> entryIds = new List<Guid>();
        /// <summary>
        /// Null until SearchPattern is set; the setter never stores null or an empty string.
        /// </summary>
        private string searchPattern;
        /// <summary>
        /// Values below zero are rejected; zero is allowed.
        /// </summary>
        private int maxResults;
        private int timeout;
        private OrderByColumn orderBy;
        private Direction sortDirection;
        private bool includeHiddenItems;

        /// <summary>
        /// Get or set which types of library items will be searched for.
        /// </summary>
        public IList<InternalLibraryItemType> ItemTypes
        {
            get { return this.itemTypes; }
            set { this.itemTypes = value; }
        }

        /// <summary>
        /// A list of library entry ids that will, if any are present, replace the search pattern.
        /// </summary>
        public List<Guid> EntryIds
        {
            get
            {
                return this.entryIds;
            }
        }

        /// <summary>
        /// The search pattern can be a description of the library item, a keyword or the full name of the item, for example a script.
        /// You can also use the asterisk character (*) as a wild card in your search to represent multiple missing characters, for example music*.
        /// Finally, you can use multiple keywords and connect them using AND or OR to find items where both or either keyword applies. To search for 
        /// exact phrases, enclose the phrase in double quotes, for example "Analysis task".
        /// </summary>
        public string SearchPattern
        {
            get { return this.searchPattern; }
            // Null and empty both become "*", which matches everything.
            set { this.searchPattern = String.IsNullOrEmpty(value) ? "*" : value; }
        }

        /// <summary>
        /// Gets or sets the maximum number of results to return from the Search method.
        /// </summary>
        public int MaxResults
        {
            get { return this.maxResults; }
            set
            {
                // Zero is accepted; negative values throw.
                Robustness.ValidateArgumentNotNegative("maxResults", value);
                this.maxResults = value;
            }
        }

        /// <summary>
        /// Gets or sets the timeout to wait before returning any results from the Search method.
        /// </summary>
        public int Timeout
        {
            get { return this.timeout; }
            set
            {
                // Zero is accepted; negative values throw. No unit is applied here.
                Robustness.ValidateArgumentNotNegative("timeout", value);
                this.timeout = value;
            }
        }

        /// <summary>
        /// Gets or sets the option to include hidden library items in search, default is false.
        /// </summary>
        public bool IncludeHiddenItems
        {
            get { return this.includeHiddenItems; }
            set { this.includeHiddenItems = value; }
        }

        /// <summary>
        /// The column by which the query result will be sorted.
        /// The OrderBy can't be set without a non-null SortDirection.
        /// </summary>
        public OrderByColumn OrderBy
        {
            // Neither OrderBy nor SortDirection checks the other; the code does not enforce the
            // pairing.
            get { return this.orderBy; }
            set { this.orderBy = value; }
        }

        /// <summary>
        /// Direction to sort the query result set.
        /// The SortDirection can't be set without a non-null OrderBy.
        /// </summary>
        public Direction SortDirection
        {
            get { return this.sortDirection; }
            set { this.sortDirection = value; }
        }

        /// <summary>
        /// Add a library item type to search for. No action is taken if the type already was added or if the type is null.
        /// </summary>
        /// <param name="itemType">The library item type to search for.</param>
        public void AddItemType(InternalLibraryItemType itemType)
        {
            // Duplicates are found with Contains, which uses the type's equality.
            if (itemType != null && !this.itemTypes.Contains(itemType))
            {
                this.itemTypes.Add(itemType);
            }
        }

        /// <summary>
        /// Add a library item entry id to use in search. No action is taken if the entry id already was added.
        /// </summary>
        /// <param name="entryId">The library entry id.</param>
        public void AddEntryId(Guid entryId)
        {
            // Duplicate ids are ignored, so the list keeps the order in which ids were first
            // added.
            if (!this.entryIds.Contains(entryId))
            {
                this.entryIds.Add(entryId);
            }
        }
    }
}
