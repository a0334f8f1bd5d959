using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Data.InformationDesigner.Cache
{
    /// <summary>
    /// Base class for a cache object for a model element in the information model cache.
    /// </summary>
    [global::Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
    internal abstract class CachedModelElement : CachedItem
    {
        private Guid id;
        private Guid parentId;
        private CachedFolderElement parent;
        private bool? isIncomplete;
        private bool isDirty;
        private string name;
        private string description;
        private readonly ReplaceableDictionary<string, string> properties;
        private ElementType elementType;
        private string path;
        private string searchExpression;
        private bool needsLoading;

        /// <summary>
        /// Event that notifies when things might change for <see cref="IsIncomplete"/>.
        /// </summary>
        public event EventHandler IsIncompleteChanged;

        /// <summary>
        /// Event that notifies when things might change for <see cref="IsDirty"/>.
        /// </summary>
        public event EventHandler IsDirtyChanged;

        /// <summary>
        /// Event that notifies when the description is changed.
        /// </summary>
        public event EventHandler DescriptionChanged;

        /// <summary>
        /// Comparer that sorts <see cref="CachedModelElement"/>s in order that shows structure. Use this comparer
        /// when you want to sort a children list.
        /// Type order described in <see cref="CachedModelElement.ElementComparer"/>
        /// </summary>
        public static IComparer<CachedItem> Comparer = new ElementComparer();

        /// <summary>
        /// Comparer that sorts <see cref="CachedModelElement"/>s in order that shows structure.
        /// Type order described in <see cref="CachedModelElement.ElementComparer"/>
        /// </summary>
        private sealed class ElementComparer : IComparer<CachedModelElement>, IComparer<CachedItem>
        {
            /// <summary>
            /// Compares two <see cref="CachedModelElement"/> objects and returns an indication of their relative values.
            /// </summary>
            /// <param name="x"> The first object to compare.</param>
            /// <param name="y"> The second object to compare.</param>
            /// <returns>
            /// Value
            /// Condition
            /// Less than zero
            /// <paramref name="x"/> is less than <paramref name="y"/>.
            /// Zero
            /// <paramref name="x"/> equals <paramref name="y"/>.
            /// Greater than zero
            /// <paramref name="x"/> is greater than <paramref name="y"/>.
            /// </returns>
            public int Compare(CachedModelElement x, CachedModelElement y)
            {
                // Same type sorts by name. Across types the order is Folder, InformationLink,
                // Join, Procedure, Filter, Column, then any other type such as DataSource. Two
                // different types that are both outside that list fall through to a name
                // comparison.
                if (x.ElementType == y.ElementType)
                {
                    // This uses the culture-sensitive string.CompareTo, so the order follows the
                    // current culture. A null Name on x throws here.
                    return x.Name.CompareTo(y.Name);
                }
                else
                {
                    // Each pair of checks pulls one type ahead of every type not yet handled, so
                    // the order of these blocks is the display order. Moving a block changes where
                    // that type sorts.
                    if (x.ElementType == ElementType.Folder)
                    {
                        return -1;
                    }
                    else if (y.ElementType == ElementType.Folder)
                    {
                        return 1;
                    }

                    if (x.ElementType == ElementType.InformationLink)
                    {
                        return -1;
                    }
                    else if (y.ElementType == ElementType.InformationLink)
                    {
                        return 1;
                    }

                    if (x.ElementType == ElementType.Join)
                    {
                        return -1;
                    }
                    else if (y.ElementType == ElementType.Join)
                    {
                        return 1;
                    }

                    if (x.ElementType == ElementType.Procedure)
                    {
                        return -1;
                    }
                    else if (y.ElementType == ElementType.Procedure)
                    {
                        return 1;
                    }

                    if (x.ElementType == ElementType.Filter)
                    {
                        return -1;
                    }
                    else if (y.ElementType == ElementType.Filter)
                    {
                        return 1;
                    }

                    if (x.ElementType == ElementType.Column)
                    {
                        return -1;
                    }
                    else if (y.ElementType == ElementType.Column)
                    {
                        return 1;
                    }

                    return x.Name.CompareTo(y.Name);
                }
            }

            /// <summary>
            /// Compares two <see cref="CachedModelElement"/> objects and returns an indication of their relative values.
            /// </summary>
            /// <param name="x"> The first object to compare.</param>
            /// <param name="y"> The second object to compare.</param>
            /// <returns>
            /// Value
            /// Condition
            /// Less than zero
            /// <paramref name="x"/> is less than <paramref name="y"/>.
            /// Zero
            /// <paramref name="x"/> equals <paramref name="y"/>.
            /// Greater than zero
            /// <paramref name="x"/> is greater than <paramref name="y"/>.
            /// </returns>
            int IComparer<CachedItem>.Compare(CachedItem x, CachedItem y)
            {
                // Both arguments are cast directly, so passing a CachedItem that is not a
                // CachedModelElement throws InvalidCastException.
                return this.Compare((CachedModelElement)x, (CachedModelElement)y);
            }
        }

        /// <summary>
        /// Checks if the level of description is complete
        /// </summary>
        public abstract bool IsIncomplete { get; }

        /// <summary>
        /// Builds the <see cref="InformationModelElement"/> with the given id and parent id.
        /// </summary>
        /// <param name="id">Id of the element to build</param>
        /// <param name="parentId">Id of the parent folder</param>
        /// <returns>The built <see cref="InformationModelElement"/>.</returns>
        protected abstract InformationModelElement BuildCore(Guid id, Guid parentId);

        /// <summary>
        /// Constructor used by connector that reads the dxp-format when building the information model
        /// </summary>
        /// <param name="cache">Model cache the element should reside in</param>
        /// <param name="typeDisplayName">Type string representing this kind of element</param>
        /// <param name="initialProperties">Properties to initiate with</param>
        private CachedModelElement(InformationModelCache cache, string typeDisplayName, IDictionary<string, string> initialProperties)
            : base(typeDisplayName, cache)
        {
            properties = new ReplaceableDictionary<string, string>(initialProperties);
            properties.ItemsChanged += properties_ItemsChanged;
            // The Parent getter loads the parent folder lazily when this field is null, so it must
            // stay unset during construction.
            parent = null; // Initiating it here will cause the element to be loaded, which causes recursion
        }

        /// <summary>
        /// Constructor used by connector that reads the dxp-format when building the information model
        /// </summary>
        /// <param name="cache">Model cache the element should reside in</param>
        /// <param name="informationModelElement"><see cref="InformationModelElement"/> element to initiate with</param>
        /// <param name="typeDisplayName">Type string representing this kind of element</param>
        protected CachedModelElement(InformationModelCache cache, InformationModelElement informationModelElement, string typeDisplayName)
            : this(cache, typeDisplayName, new Dictionary<string, string>())
        {
            Robustness.ValidateArgumentNotNull("informationModelElement", informationModelElement);

            // This calls the private InitiateImpl rather than the virtual Initiate, so no derived
            // override runs before the derived constructor has executed.
            InitiateImpl(informationModelElement);
        }

        /// <summary>
        /// Constructor that takes a <see cref="LibraryEntry"/>, currently only used by Data Source screen in configuration view
        /// </summary>
        /// <param name="cache">Model cache the element should reside in</param>
        /// <param name="libraryItem"><see cref="LibraryEntry"/> that represents the information model element</param>
        /// <param name="typeDisplayName">Type string representing this kind of element</param>
        protected CachedModelElement(InformationModelCache cache, LibraryEntry libraryItem, string typeDisplayName)
            : this(cache, typeDisplayName, GetProperties(libraryItem))
        {
            description = libraryItem.Description;
            elementType = Convert(libraryItem.ItemType.Type);
            id = libraryItem.Id;
            // A library entry holds only summary fields. The element stays marked incomplete and
            // needsLoading until LoadIfNecessary or Refresh fetches the full element.
            isIncomplete = true;
            isDirty = false;
            name = libraryItem.Title;
            parentId = libraryItem.ParentId;
            needsLoading = true;
            // Path is only copied when the entry carries that field. Otherwise it stays null.
            if (libraryItem.HasField(LibraryEntry.Fields.Path)) path = libraryItem.Path;
        }

        /// <summary>
        /// Disposes properties
        /// </summary>
        protected override void DisposeCore()
        {
            properties.ItemsChanged -= properties_ItemsChanged;
        }

        private static IDictionary<string, string> GetProperties(LibraryEntry libraryItem)
        {
            Dictionary<string, string> properties = new Dictionary<string, string>();

            // An entry fetched without the Properties field yields an empty dictionary, not null.
            // Duplicate keys from Names would make Add throw.
            if (libraryItem.HasField(LibraryEntry.Fields.Properties))
            {
                foreach (string key in libraryItem.Properties.Names)
                {
                    properties.Add(
                        key,
                        LibraryPropertyCollection.MakeKeywordString(
                            libraryItem.Properties.GetProperty(key)
                        )
                    );
                }
            }

            return properties;
        }

        private void properties_ItemsChanged(object sender, EventArgs e)
        {
            SetDirty();
        }

        private static ElementType Convert(InternalLibraryItemType.KnownType libraryItemType)
        {
            switch (libraryItemType)
            {
                case InternalLibraryItemType.KnownType.Column:
                    return ElementType.Column;
                case InternalLibraryItemType.KnownType.Filter:
                    return ElementType.Filter;
                case InternalLibraryItemType.KnownType.InformationLink:
                    return ElementType.InformationLink;
                case InternalLibraryItemType.KnownType.Join:
                    return ElementType.Join;
                case InternalLibraryItemType.KnownType.Procedure:
                    return ElementType.Procedure;
                case InternalLibraryItemType.KnownType.Folder:
                    return ElementType.Folder;
                case InternalLibraryItemType.KnownType.DataSource:
                    return ElementType.DataSource;
                default:
                    // Any library type not listed here, including one added later, throws
                    // NotSupported instead of mapping to a default.
                    throw ExceptionHelper.NotSupported("{0} is not a supported itemtype", libraryItemType);
            }
        }

        /// <summary>
        /// Constructor used by UI when creating new nodes without information model
        /// </summary>
        /// <param name="cache">Model cache the element should reside in</param>
        /// <param name="name">Name of the node</param>
        /// <param name="type">Element type of new node</param>
        /// <param name="typeDisplayName">Type string representing this kind of element</param>
        protected CachedModelElement(InformationModelCache cache, string name, CachedFolderElement parent, ElementType type, string typeDisplayName)
            : this(cache, name, parent, type, typeDisplayName, false)
        { }

        /// <summary>
        /// Constructor used by UI when creating new nodes without information model
        /// </summary>
        /// <param name="cache">Model cache the element should reside in</param>
        /// <param name="name">Name of the node</param>
        /// <param name="type">type of new node</param>
        /// <param name="typeDisplayName">Type string representing this kind of element</param>
        /// <param name="initiallyDirty">If true, set the node as dirty from start</param>
        protected CachedModelElement(InformationModelCache cache, string name, CachedFolderElement parent, ElementType type, string typeDisplayName, bool initiallyDirty)
            : this(cache, typeDisplayName, new Dictionary<string, string>())
        {
            // Guid.Empty is the marker for "not yet saved". IsNew, Path and SearchExpression all
            // depend on it, and the id only gets a real value when the element is saved through
            // SaveTo or SaveAs.
            this.id = Guid.Empty;
            // The name must be non-null because Trim is called on it. SetName trims the same way,
            // so stored names never carry surrounding whitespace.
            this.name = name.Trim();
            this.description = string.Empty;
            this.parentId = Guid.Empty;
            this.elementType = type;

            // A new node has nothing on the server to load, so lazy loading must stay off.
            needsLoading = false;

            // The parent is assigned directly because a new node has no parentId to look up. The
            // Parent getter also skips lookup while IsNew is true.
            this.parent = parent;

            isDirty = initiallyDirty;
        }

        /// <summary>
        /// Initiate <see cref="CachedModelElement"/> with the values of the specified <see cref="InformationModelElement"/>.
        /// </summary>
        /// <param name="informationModelElement"></param>
        protected virtual void Initiate(InformationModelElement informationModelElement)
        {
            InitiateImpl(informationModelElement);
        }

        /// <summary>
        /// Initiate <see cref="CachedModelElement"/> with the values of the specified <see cref="InformationModelElement"/>.
        /// </summary>
        /// <param name="informationModelElement"></param>
        private void InitiateImpl(InformationModelElement informationModelElement)
        {
            id = informationModelElement.Id;
            parentId = informationModelElement.ParentId;
            name = informationModelElement.Name;
            description = informationModelElement.Description;
            // Events are suppressed around Replace so that loading server data does not raise
            // ItemsChanged, which would mark the element dirty through properties_ItemsChanged.
            properties.SuppressEvents();
            properties.Replace(informationModelElement.Properties);
            properties.ResumeEvents();
            elementType = informationModelElement.ElementType;
            path = informationModelElement.Path;

            searchExpression = informationModelElement.SearchExpression;

            needsLoading = false;

            // After loading, the element matches the server, so it is clean. isIncomplete is reset
            // to null so that the next UpdateIsIncomplete recomputes it and raises
            // IsIncompleteChanged. No event is raised here for either flag.
            isDirty = false;
            isIncomplete = null;
        }

        internal static CachedModelElement Create(InformationModelCache cache,
            InformationModelElement element)
        {
            switch (element.ElementType)
            {
                case ElementType.Folder:
                    return new CachedFolderElement(cache, (FolderElement)element);
                case ElementType.Column:
                    return new CachedColumnElement(cache, (ColumnElement)element);
                case ElementType.Filter:
                    return new CachedFilterElement(cache, (FilterElement)element);
                case ElementType.Join:
                    return new CachedJoinElement(cache, (JoinElement)element);
                case ElementType.Procedure:
                    return new CachedProcedureElement(cache, (ProcedureElement)element);
                case ElementType.InformationLink:
                    return new CachedInformationLinkElement(cache, (InformationLinkElement)element);
                case ElementType.DataSource:
                    return new CachedDataSource(cache, (DataSourceInformationElement)element);
                default:
                    throw ExceptionHelper.NotSupported("{0} is not a supported elementtype", element.ElementType);
            }
        }
        /// <summary>
        /// This mirrors the Create overload above for library entries. Columns are built the same
        /// way as the other types.
        /// </summary>
        internal static CachedModelElement Create(InformationModelCache cache,
            LibraryEntry libraryItem)
        {
            switch (libraryItem.ItemType.Type)
            {
                case InternalLibraryItemType.KnownType.Folder:
                    return new CachedFolderElement(cache, libraryItem);
                case InternalLibraryItemType.KnownType.Filter:
                    return new CachedFilterElement(cache, libraryItem);
                case InternalLibraryItemType.KnownType.Join:
                    return new CachedJoinElement(cache, libraryItem);
                case InternalLibraryItemType.KnownType.Procedure:
                    return new CachedProcedureElement(cache, libraryItem);
                case InternalLibraryItemType.KnownType.InformationLink:
                    return new CachedInformationLinkElement(cache, libraryItem);
                case InternalLibraryItemType.KnownType.DataSource:
                    return new CachedDataSource(cache, libraryItem);

                case InternalLibraryItemType.KnownType.Column:
                    return new CachedColumnElement(cache, libraryItem);
                default:
                    throw ExceptionHelper.NotSupported("{0} is not a supported itemtype", libraryItem.ItemType.Label);
            }
        }

        /// <summary>
        /// Description of the user interface element. May be empty but never null.
        /// </summary>
        public string Description
        {
            get
            {
                return description;
            }
            set
            {
                // A null stored description would throw here. The constructors set it from the
                // entry, the element, or string.Empty. A null value compares unequal and gets
                // stored.
                if (!description.Equals(value))
                {
                    description = value;
                    // DescriptionChanged is raised before SetDirty, so handlers of this event
                    // still see the old IsDirty value.
                    if (DescriptionChanged != null) DescriptionChanged(this, EventArgs.Empty);
                    SetDirty();
                }
            }
        }

        /// <summary>
        /// The parent folder of this model element.
        /// </summary>
        public sealed override CachedItem Parent
        {
            get
            {
                // New and root elements have no parent to resolve, so Parent returns whatever was
                // assigned, possibly null. For other elements, the first access looks the folder
                // up in the cache. If it is not cached, the folder is loaded from the server and
                // added, which means this getter can make a server call.
                if (parent == null && !IsNew && !IsRoot)
                {
                    if (!this.Cache.TryGetElement<CachedFolderElement>(parentId, out parent))
                    {
                        parent
                             = new CachedFolderElement(this.Cache, (FolderElement)this.Manager.LoadElement(parentId));
                        this.Cache.Add(parent);
                    }
                }

                return parent;
            }
        }

        /// <summary>
        /// Path for this element
        /// </summary>
        public sealed override string Path
        {
            get
            {
                // A new element has no server path, so this throws instead of returning null.
                if (IsNew)
                    throw ExceptionHelper.InvalidOperation("The path property should not be accessed for a new node since it has no meaning until it is saved.");

                return this.path;
            }
        }

        /// <summary>
        /// True if the element is a root.
        /// </summary>
        public virtual bool IsRoot
        {
            get { return false; }
        }

        /// <summary>
        /// Attribute dictonary for this element
        /// </summary>
        public ReplaceableDictionary<string, string> Properties
        {
            get { return properties; }
        }

        /// <summary>
        /// Convinience property for the keywords in the attribute dictionary
        /// </summary>
        public string Keywords
        {
            get
            {
                string keywords;
                if (properties.TryGetValue("keywords", out keywords))
                {
                    return keywords;
                }
                else
                {
                    return string.Empty;
                }
            }
            set
            {
                // The key is removed first so that an empty or null value leaves no "keywords"
                // entry. Each change raises ItemsChanged and marks the element dirty, even when
                // the value is unchanged.
                properties.Remove("keywords");
                if (!string.IsNullOrEmpty(value))
                {
                    properties["keywords"] = value;
                }
            }
        }

        /// <summary>
        /// <see cref="ElementType"/> of the element
        /// </summary>
        public ElementType ElementType
        {
            get
            {
                return elementType;
            }
        }

        /// <summary>
        /// SearchExpression for element, can't get until the element is saved
        /// </summary>
        public override string SearchExpression
        {
            get
            {
                // Unlike Path, this loads the element first, because searchExpression is only
                // filled by Initiate and is null for elements created from a library entry.
                if (IsNew)
                {
                    throw ExceptionHelper.InvalidOperation(
                        "SearchExpression has no meaning until the element is saved to the server");
                }

                LoadIfNecessary();

                return searchExpression;
            }
        }

        /// <summary>
        /// True if the node is newly created, but not saved on the server.
        /// </summary>
        public bool IsNew
        {
            get
            {
                // This is true for elements created by the UI constructors until they are saved.
                return id == Guid.Empty;
            }
        }

        /// <summary>
        /// True if the node has unsaved changes.
        /// </summary>
        public bool IsDirty
        {
            get { return isDirty; }
        }


        private void UpdateIsDirty(bool value)
        {
            if (isDirty != value)
            {
                isDirty = value;
                if (IsDirtyChanged != null) IsDirtyChanged(this, EventArgs.Empty);
            }
        }

        private void UpdateIsIncomplete()
        {
            // IsIncomplete is the abstract, freshly computed value, and isIncomplete is the last
            // reported one. The event fires only on a change, and also on the first call after a
            // reset to null.
            if (isIncomplete != IsIncomplete)
            {
                isIncomplete = IsIncomplete;
                if (IsIncompleteChanged != null) IsIncompleteChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Change the node as being moved by moving the node in the cached tree.
        /// </summary>
        /// <param name="folder">Folder that is the new parent</param>
        /// <param name="movedItem">Library item that represents what the node should look like</param>
        internal void MoveCacheElementTo(CachedFolderElement folder, LibraryEntry movedItem)
        {
            if (IsNew)
            {
                throw new InformationModelException(InformationModelExceptionFaultCode.InformationModelManagerError,
                    "Can't move a new element (that don't exist on the server yet).");
            }

            if (IsRoot)
            {
                throw new InformationModelException(InformationModelExceptionFaultCode.InformationModelManagerError,
                    "Can't move the root element.");
            }

            // When the parent has not been resolved yet, it is looked up in the cache, but it is
            // not loaded from the server. If it is not cached, there is no old child list to
            // remove this element from.
            if (parent != null || Cache.TryGetElement<CachedFolderElement>(parentId, out parent))
                parent.RemoveChild(this);

            this.parent = folder;
            // parentId is updated together with parent, so a later Build uses the new folder.
            this.parentId = folder.id;

            // The name and path come from the server's moved entry, because the server may have
            // renamed the item on the move.
            this.name = movedItem.Title;
            if (movedItem.HasField(LibraryEntry.Fields.Path)) this.path = movedItem.Path;
            folder.AddChild(this);

        }

        /// <summary>
        /// Id of the representing <see cref="InformationModelElement"/>
        /// </summary>
        public sealed override Guid Id
        {
            get { return id; }
        }

        /// <summary>
        /// Set the element to dirty. Used by event handlers that has access to a object that can be casted to CachedModelElement.
        /// </summary>
        protected void SetDirty(object sender, EventArgs e)
        {
            SetDirty();
        }

        /// <summary>
        /// Set the element to dirty.
        /// </summary>
        public void SetDirty()
        {
            // Dirty is set before the incompleteness is rechecked, so IsDirtyChanged handlers run
            // first.
            UpdateIsDirty(true);
            UpdateIsIncomplete();
        }

        /// <summary>
        /// The name of the element.
        /// </summary>
        public sealed override string Name
        {
            get { return name; }
        }

        /// <summary>
        /// Set the name of the element by changing the name and marked it dirty.
        /// </summary>
        /// <param name="name">Name to set.</param>
        public void SetName(string name)
        {
            // The comparison is made against the trimmed name, so a rename that only differs by
            // surrounding whitespace does nothing. A null name throws.
            if (!this.name.Equals(name.Trim()))
            {
                this.name = name.Trim();
                NameWasChanged();
                SetDirty();
            }
        }

        /// <summary>
        /// <see cref="object.Equals(object)"/>
        /// </summary>
        public override sealed bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        /// <summary>
        /// <see cref="object.GetHashCode"/>
        /// </summary>
        public override sealed int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Obtain the <see cref="DataSourceType"/> with the typeName. If the type is missing on the
        /// server a invalid DataSourceType will be returned. The type will always exist in the cache.
        /// </summary>
        /// <param name="typeName"></param>
        /// <returns></returns>
        protected DataSourceType GetDataSourceType(string typeName)
        {
            DataSourceType dataSourceType;
            // On a miss, the type list is refreshed from the server once. If the type is still
            // unknown, an invalid placeholder type is added, so the caller always gets a non-null
            // type that is present in the cache.
            if (!this.Cache.TryGetDataSourceType(typeName, out dataSourceType))
            {
                this.Cache.RefreshDataSourceTypes();
                if (!this.Cache.TryGetDataSourceType(typeName, out dataSourceType))
                {
                    dataSourceType = this.Cache.AddInvalidDataSourceType(typeName);
                }
            }
            return dataSourceType;
        }

        /// <summary>
        /// Build the <see cref="InformationModelElement"/>.
        /// </summary>
        /// <returns><see cref="InformationModelElement"/> matching the cached item.</returns>
        public InformationModelElement Build()
        {
            return BuildCore(this.Id, parentId);
        }

        /// <summary>
        /// Save the element to the placement it has.
        /// </summary>
        public void Save(bool ignoreWarnings)
        {
            // Build runs before the IsNew check, so BuildCore is still called for a new element
            // that is about to be rejected.
            InformationModelElement element = Build();

            if (this.IsNew)
                throw ExceptionHelper.InvalidOperation("To save a new element SaveAs should be used");

            element = this.Manager.UpdateElement(element, ignoreWarnings);
            // The server's returned element replaces the local state, and Initiate clears the
            // dirty flag.
            Initiate(element);

            this.RefreshChildren();
        }

        /// <summary>
        /// Save the element to another placement.
        /// </summary>
        /// <param name="destinationFolder">Folder where the element should be stored</param>
        /// <param name="newElement">The new CachedElement resulting from the save</param>
        public void SaveTo(CachedFolderElement destinationFolder, out CachedModelElement newElement)
        {
            // The current id is kept, even if it is Guid.Empty for a new node, and AddElement(…,
            // false) creates the server copy under the destination folder. The copy becomes a
            // separate cache element, while this one is left in place.
            InformationModelElement element = this.BuildCore(this.Id, destinationFolder.id);
            element = this.Manager.AddElement(element, false);

            newElement = CachedModelElement.Create(this.Cache, element);
            this.Cache.Add(newElement);
            destinationFolder.AddChild(newElement);

            // A saved source element is reloaded from the server, which throws away its unsaved
            // local edits. A new source element stays new and dirty.
            if (!this.IsNew) this.Refresh();
        }

        /// <summary>
        /// Overwrite another <see cref="CachedModelElement"/> with this element.
        /// </summary>
        /// <param name="nodeToOverwrite">Element to overwrite</param>
        public void SaveAs(CachedModelElement nodeToOverwrite)
        {
            // This element's content is built under the target's id and parent, so the server
            // entry of nodeToOverwrite is replaced while its placement is kept.
            InformationModelElement element = this.BuildCore(nodeToOverwrite.Id, nodeToOverwrite.parentId);
            element = this.Manager.UpdateElement(element, false);

            if (!this.IsNew) this.Refresh();

            nodeToOverwrite.Initiate(element);
            nodeToOverwrite.RefreshChildren();
        }

        /// <summary>
        /// All elements are assumed to share one Manager and Cache, since the last one seen is
        /// used. Duplicate ids throw on Add. If the batch load fails, only the already-loaded
        /// elements are returned, the error goes out through possibleException, and nothing is
        /// thrown.
        /// </summary>
        public static IEnumerable<T> EnsureLoaded<T>(IEnumerable<T> elements, out InformationModelException possibleException)
            where T : CachedModelElement
        {
            Dictionary<Guid, T> loadedElements = new Dictionary<Guid, T>();
            Dictionary<Guid, T> unloadedElements = new Dictionary<Guid, T>();
            List<T> elementsToReturn = new List<T>();

            InternalInformationModelManager manager = null;
            InformationModelCache cache = null;

            foreach (T element in elements)
            {
                manager = element.Manager;
                cache = element.Cache;

                if (element.needsLoading)
                {
                    unloadedElements.Add(element.Id, element);
                }
                else
                {
                    loadedElements.Add(element.Id, element);
                }
            }

            if (unloadedElements.Count > 0)
            {
                IList<InformationModelElement> elementsForUnloaded = null;
                try
                {
                    elementsForUnloaded =
                        manager.LoadElements(new List<Guid>(unloadedElements.Keys));
                }
                catch (InformationModelException e)
                {
                    foreach (T element in elements)
                    {
                        T fullyLoadedElement;
                        if (loadedElements.TryGetValue(element.Id, out fullyLoadedElement))
                        {
                            elementsToReturn.Add(fullyLoadedElement);
                        }
                    }

                    possibleException = e;
                    return elementsToReturn;
                }

                foreach (InformationModelElement element in elementsForUnloaded)
                {
                    T cachedElement = unloadedElements[element.Id];
                    cachedElement.Initiate(element);
                    loadedElements.Add(cachedElement.Id, cachedElement);
                    unloadedElements.Remove(cachedElement.Id);
                }

                // An id the server did not return is treated as deleted there and dropped from the
                // cache. Such elements are also left out of the result.
                foreach (T element in unloadedElements.Values)
                {
                    cache.Remove(element);
                }
            }

            foreach (T element in elements)
            {
                // The result keeps the input order. The input is enumerated several times, so it
                // must yield the same items each time.
                T loadedElement;
                if (loadedElements.TryGetValue(element.Id, out loadedElement))
                {
                    elementsToReturn.Add(loadedElement);
                }
            }

            possibleException = null;
            return elementsToReturn;
        }

        /// <summary>
        /// Load the node from the server if it hasn't already been loaded.
        /// </summary>
        public void LoadIfNecessary()
        {
            if (needsLoading)
            {
                InformationModelElement elementResponse = null;
                try
                {
                    elementResponse = Manager.LoadElement(id);
                }
                catch (Elteno.Dxp.Data.Exceptions.InformationModelException e)
                {
                    // Only these two request-information faults evict the element from the cache,
                    // since the server could not provide it. Every fault is rethrown.
                    if (e.FaultCode == InformationModelExceptionFaultCode.DataSourceError ||
                        e.FaultCode == InformationModelExceptionFaultCode.InformationModelManagerRequestInformationError)
                    {
                        Cache.Remove(this);
                    }
                    throw;
                }
                Initiate(elementResponse);
            }
        }

        /// <summary>
        /// Reloads the underlying information model element.
        /// </summary>
        protected sealed override void RefreshCore()
        {
            InformationModelElement elementResponse = null;
            try
            {
                elementResponse = Manager.LoadElement(id);
            }
            catch (Elteno.Dxp.Data.Exceptions.InformationModelException e)
            {
                if (e.FaultCode == InformationModelExceptionFaultCode.DataSourceError ||
                    e.FaultCode == InformationModelExceptionFaultCode.InformationModelManagerRequestInformationError)
                {
                    Cache.Remove(this);
                }
                throw;
            }
            Initiate(elementResponse);
        }

        /// <summary>
        /// Remove the node from the cache.
        /// </summary>
        protected override void RemoveFromCache()
        {
            Cache.Remove(this);
        }

        /// <summary>
        /// Returns true if a name is valid for the node. Finds out if the name contains any illegal characters.
        /// </summary>
        /// <param name="name">Name to be validated.</param>
        /// <param name="invalidCharacter">If the method returns false then this parameters is set to the illegal character.</param>
        /// <returns>True if the name is OK.</returns>
        public static bool ValidateName(string name, out char invalidCharacter)
        {
            return ValidateText(name, illegalNameCharacters, out invalidCharacter);
        }

        private static bool ValidateText(string text, string illegalCharacters, out char invalidCharacter)
        {
            // A null text throws. An empty name passes, because only the characters are checked
            // here.
            foreach (char c in text)
            {
                if (illegalCharacters.IndexOf(c) != -1)
                {
                    invalidCharacter = c;
                    return false;
                }
            }

            // The null character is only a placeholder, because an out parameter must be assigned
            // on success.
            invalidCharacter = '\0';
            return true;
        }

        private const string illegalNameCharacters = @"\/"":*?<>|";

        /// <summary>
        /// Returns the name and the state of the node.
        /// </summary>
        /// <returns>The name and the state of the node.</returns>
        public override string ToString()
        {
            // For example, "Sales*^" means an unsaved new node named Sales, and "Sales*" means a
            // saved node with unsaved edits.
            return Name + (IsDirty ? "*" : "") + (IsNew ? "^" : "");
        }

        /// <summary>
        /// If the node can have children returns true.
        /// </summary>
        public override bool CanHaveChildren
        {
            get { return false; /* By default children can't be added. Override if needed. */ }
        }

        /// <summary>
        /// Child Comparer that sorts <see cref="CachedModelElement">CachedModelElements</see> in order that shows structure.
        /// Use this comparer when you want to sort a children list.
        /// Type order described in <see cref="CachedModelElement.ElementComparer"/>
        /// </summary>
        protected sealed override bool SupportsChildSorting(out IComparer<CachedItem> childComparer)
        {
            // Derived classes opt in through SupportsChildSortingCore. When they do, the shared
            // ElementComparer is always used.
            if (SupportsChildSortingCore())
            {
                childComparer = Comparer;
                return true;
            }

            childComparer = null;
            return false;
        }

        /// <summary>
        /// Implemented by derived classes to allow child sorting. Default behavior is to not allow sorting
        /// children.
        /// </summary>
        protected virtual bool SupportsChildSortingCore()
        {
            return false;
        }
    }
}
