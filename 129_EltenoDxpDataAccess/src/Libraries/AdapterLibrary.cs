using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Elteno.Dxp.Data.Access.Adapters;
using log4net;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Access.Libraries
{
    /// <summary>
    /// Exposes external data to the client through browsing, searching and importing.
    /// Every concrete implementation must override the DisplayName member.
    /// </summary>
    [DataAccessApi]
    [ImmutableObject(true)]
    public abstract class AdapterLibrary
    {
        /// <summary>
        /// Shared across all library types; WrapException logs the wrapped failures of any derived
        /// library at debug level here.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(AdapterLibrary));

        /// <summary>
        /// Initializes a new instance of the <see cref="AdapterLibrary"/> class.
        /// </summary>
        protected AdapterLibrary()
        {
            // Deferred so the virtual GetCustomItemTypesCore runs on first use of ItemTypes rather
            // than during construction, before a derived constructor has set its own fields.
            // Lazy's default mode is thread-safe, so the custom types are computed once per
            // instance.
            this.supportedItemTypes = new Lazy<AdapterLibraryItemTypes>(this.GetSupportedItemTypes);
        }

        /// <summary>
        /// Gets the library's identifier.
        /// </summary>
        internal Guid Id { get; } = Guid.NewGuid();

        /// <summary>
        /// Gets the library name.
        /// </summary>
        public abstract string DisplayName { get; }

        /// <summary>
        /// Gets the <see cref="AdapterLibraryAuthentication"/> supported by this library.
        /// </summary>
        public virtual AdapterLibraryAuthentication Authentication => new NoAuthenticationHandler();

        /// <summary>
        /// Gets the icon that represents the library in the UI.
        /// </summary>
        public virtual AdapterLibraryIcon Icon { get; } = AdapterLibraryIcon.Default;

        /// <summary>
        /// Gets the <see cref="AdapterLibraryCapabilities"/> that this library supports.
        /// </summary>
        public virtual AdapterLibraryCapabilities Capabilities => AdapterLibraryCapabilities.Default;

        /// <summary>
        /// Gets the <see cref="AdapterLibraryResources"/> of this library - that is, strings and URLs that should be
        /// shown at certain points in the user interface in order to describe what the user is doing.
        /// </summary>
        public virtual AdapterLibraryResources LibraryResources => AdapterLibraryResources.Default;

        /// <summary>
        /// Gets a value indicating whether the library is visible at all. This can be set to <c>false</c> to temporarily disable
        /// a library during its development, without modifying the customization.
        /// </summary>
        public virtual bool IsVisible => true;

        /// <summary>
        /// Gets the set of <see cref="AdapterLibraryItemType"/> supported by this library. This is a combination
        /// of the item types that this library defines combined with the item types that Elteno supports by default for
        /// every library.
        /// </summary>
        public AdapterLibraryItemTypes ItemTypes => this.supportedItemTypes.Value;

        /// <summary>
        /// Browses the library, retrieving all <see cref="AdapterLibraryItem"/> within it on every call. This method might block for a long
        /// time due to having to retrieve the information from the external source. Implementations of this method
        /// monitor cancellation by checking <c>context.CancellationToken</c> periodically.
        /// </summary>
        /// <param name="context">The <see cref="AdapterLibraryExecutionContext"/> in which the library is executed.</param>
        /// <param name="parentItem">The parent folder of the folder to be browsed or null if referring to the top-level folder. The concrete library is only required to consider the parentItem.Id property; other properties might have been modified by the client and can thus be disregarded.</param>
        /// <returns>A <see cref="AdapterLibraryFolder"/> of all the <see cref="AdapterLibraryItem"/>s in the library (or sub-folder if a library supports sub-folders).</returns>
        /// <exception cref="AdapterLibraryException">Thrown in the error cases, that can be described by the AdapterLibraryException exception.</exception>
        public AdapterLibraryFolder Browse(AdapterLibraryExecutionContext context, AdapterLibraryItemInfo? parentItem)
        {
            // Every public entry point funnels failures through WrapException so callers see
            // cancellation exceptions unchanged and everything else as an AdapterLibraryException.
            try
            {
                return this.BrowseFolderCore(context, parentItem);
            }
            catch (Exception ex)
            {
                throw this.WrapException(nameof(this.Browse), ex);
            }
        }

        /// <summary>
        /// Converts an item retrieved by browsing or searching into a data source that yields data. Use the context and the engine
        /// to show UI to the user ("prompts") to assist in providing optional or required input to your data source.
        /// </summary>
        /// <param name="context">The <see cref="AdapterLibraryExecutionContext"/> in which the library is executed.</param>
        /// <param name="engine">An <see cref="IAddDataContext"/> to configure with the data source or sources that the item represents.</param>
        /// <param name="item">The item that should be opened.</param>
        /// <exception cref="AdapterLibraryException">Thrown in the error cases, that can be described by the AdapterLibraryException exception.</exception>
        public void OpenItem(AdapterLibraryExecutionContext context, IAddDataContext engine, AdapterLibraryItemInfo item)
        {
            try
            {
                this.OpenItemCore(context, engine, item);
            }
            catch (Exception ex)
            {
                throw this.WrapException(nameof(this.OpenItem), ex);
            }
        }

        /// <summary>
        /// Returns additional descriptive key/value pairs about a certain item. The returned collection must not contain null
        /// entries nor pairs with null or empty keys. Pairs with duplicate keys are allowed but depending on the client they
        /// might all be displayed or only a single one of them.
        /// </summary>
        public IReadOnlyList<LocalizedKeyValuePair> GetDetails(AdapterLibraryExecutionContext context, AdapterLibraryItemInfo item)
        {
            try
            {
                // ToList forces the lazy enumeration inside the try block, so exceptions thrown by
                // a yield-based GetDetailsCore are wrapped here and not at the caller's first
                // iteration.
                return this.GetDetailsCore(context, item).ToList();
            }
            catch (Exception ex)
            {
                throw this.WrapException(nameof(this.GetDetails), ex);
            }
        }

        /// <summary>
        /// Searches the library and returns <see cref="AdapterLibraryItem"/> objects of that are matching the <see cref="AdapterLibrarySearchExpression"/>
        /// that was given. The default implementation of this method only returns
        /// items from the library's top-level folder. Implementations of this method monitor cancellation by checking <c>context.CancellationToken</c>
        /// periodically.
        /// </summary>
        /// <param name="context">The <see cref="AdapterLibraryExecutionContext"/> in which the library is executed.</param>
        /// <param name="expression">The <see cref="AdapterLibrarySearchExpression"/> which should be matched by the returned items.</param>
        /// <returns>Matching <see cref="AdapterLibraryItem"/> objects; this collection should not be null.</returns>
        public IReadOnlyList<AdapterLibraryItem> Search(AdapterLibraryExecutionContext context, AdapterLibrarySearchExpression expression)
        {
            try
            {
                // ValidateItem runs on every result, and ToList materializes inside the try block,
                // so a null item or an item of an unregistered type fails here and is caught.
                return this.SearchCore(context, expression).Select(this.ValidateItem).ToList();
            }
            catch (Exception ex)
            {
                // Unlike the other entry points, Search throws nothing from the catch: the wrapped
                // exception is only used for its debug log entry, and any failure, cancellation
                // included, yields an empty result.
                this.WrapException(nameof(this.Search), ex);
                return Array.Empty<AdapterLibraryItem>();
            }
        }

        /// <summary>
        /// Browses the library, retrieving all <see cref="AdapterLibraryItem"/> within it. The result of this operation should be
        /// cached in the library implementation to avoid having to make expensive calls to the external source every time.
        /// Implementations of this method monitor cancellation by checking <c>context.CancellationToken</c>
        /// periodically.
        /// </summary>
        /// <param name="context">The <see cref="AdapterLibraryExecutionContext"/> in which the library is executed.</param>
        /// <returns>All items in the library; this collection should not be null.</returns>
        protected virtual IEnumerable<AdapterLibraryItem> BrowseCore(AdapterLibraryExecutionContext context)
        {
            // Thrown only when a library overrides neither browse method, since the default
            // BrowseFolderCore delegates here. Browse wraps this into an AdapterLibraryException
            // like any other failure.
            throw new NotImplementedException("The adapter library must implement either BrowseCore or BrowseFolderCore (if it supports folders).");
        }

        /// <summary>
        /// Library implementation of folder browsing. The default implementation returns a top-level folder
        /// holding the items from <see cref="BrowseCore(AdapterLibraryExecutionContext)"/>.
        /// Implementations of this method monitor cancellation by checking <c>context.CancellationToken</c>
        /// periodically.
        /// </summary>
        /// <param name="context">The <see cref="AdapterLibraryExecutionContext"/> in which the library is executed.</param>
        /// <param name="parentItem">The parent folder of the folder to be browsed or null if referring to the top-level folder. The concrete library is only required to consider the parentItem.Id property; other properties might have been modified by the client and can thus be disregarded.</param>
        /// <returns>The folder.</returns>
        protected virtual AdapterLibraryFolder BrowseFolderCore(AdapterLibraryExecutionContext context, AdapterLibraryItemInfo? parentItem)
        {
            // The default flat layout has no ancestors and ignores parentItem, so every folder
            // request returns the same top-level items.
            return this.CreateFolder(Array.Empty<AdapterLibraryItem>(), this.BrowseCore(context));
        }

        /// <summary>
        /// Returns additional descriptive key/value pairs about a certain item. The returned collection must not contain null
        /// entries nor pairs with null or empty keys. Pairs with duplicate keys are allowed but depending on the client they
        /// might all be displayed or only a single one of them. The default implementation returns an empty collection.
        /// </summary>
        /// <param name="context">The <see cref="AdapterLibraryExecutionContext"/> in which the library is executed.</param>
        /// <param name="item">The <see cref="AdapterLibraryItemInfo"/> for which to get details.</param>
        /// <returns>Additional <see cref="LocalizedKeyValuePair"/>s describing the item; this collection should not be null.</returns>
        protected virtual IEnumerable<LocalizedKeyValuePair> GetDetailsCore(AdapterLibraryExecutionContext context, AdapterLibraryItemInfo item)
        {
            yield break;
        }

        /// <summary>
        /// Searches the library and returns <see cref="AdapterLibraryItem"/> objects that matches the <see cref="AdapterLibrarySearchExpression"/>.
        /// The default implementation matches the expression against <see cref="BrowseFolderCore"/> for the top level folder.
        /// Implementations of this method monitor cancellation by checking <c>context.CancellationToken</c>
        /// periodically.
        /// </summary>
        /// <param name="context">The <see cref="AdapterLibraryExecutionContext"/> in which the library is executed.</param>
        /// <param name="expression">The <see cref="AdapterLibrarySearchExpression"/> which was entered.</param>
        /// <returns>All items in the library matching; this collection should not be null.</returns>
        protected virtual IEnumerable<AdapterLibraryItem> SearchCore(AdapterLibraryExecutionContext context, AdapterLibrarySearchExpression expression)
        {
            // With the default implementation, search only covers the top-level folder; items in
            // sub-folders are never matched unless a library overrides this.
            return this.BrowseFolderCore(context, null).Items.Where(expression.Matches);
        }

        /// <summary>
        /// In this method, the concrete library should return all custom <see cref="AdapterLibraryItemType"/>s that
        /// are associated with the items that it returns in the <see cref="BrowseCore(AdapterLibraryExecutionContext)"/> and
        /// <see cref="SearchCore(AdapterLibraryExecutionContext, AdapterLibrarySearchExpression)"/> methods. The default implementation
        /// returns an empty collection. This method will only be called once during the lifetime of a <see cref="AdapterLibrary"/> because
        /// of optimization reasons. The item types returned here, in conjunction with the ones defined in 
        /// <see cref="AdapterLibraryItemType"/>, must not contain any duplicate names.
        /// </summary>
        /// <returns>a collection of item types that this library supports</returns>
        protected virtual IEnumerable<AdapterLibraryItemType> GetCustomItemTypesCore()
        {
            yield break;
        }

        /// <summary>
        /// Convert an item retrieved by browsing or searching into a data source that yields data. Use the context and the engine
        /// to show UI to the user ("prompts") to assist in providing optional or required input to your data source.
        /// </summary>
        /// <param name="context">The execution context</param>
        /// <param name="engine">An <see cref="IAddDataContext"/> to configure with the data source or sources that the item represents</param>
        /// <param name="item">The item that should be opened</param>
        protected abstract void OpenItemCore(AdapterLibraryExecutionContext context, IAddDataContext engine, AdapterLibraryItemInfo item);

        /// <summary>
        ///  Convenience method to create an <see cref="AdapterLibraryFolder"/>, validating input items
        ///  </summary>
        /// <param name="ancestors">The ancestors forming the path to the folder.</param>
        /// <param name="items">The child items of the folder.</param>
        /// <returns>The folder</returns>
        protected AdapterLibraryFolder CreateFolder(IEnumerable<AdapterLibraryItem> ancestors, IEnumerable<AdapterLibraryItem> items)
        {
            // Select is lazy, so validation happens when the folder enumerates the sequences, not
            // necessarily at this call.
            return new AdapterLibraryFolder(ancestors.Select(this.ValidateItem), items.Select(this.ValidateItem));
        }

        /// <summary>
        /// Item types are looked up by name, so an item whose type has the same name as a
        /// registered one passes even if it is a different object.
        /// </summary>
        private AdapterLibraryItem ValidateItem(AdapterLibraryItem item)
        {
            // This check has to come first; the next line dereferences item and would otherwise
            // throw a NullReferenceException instead of a validation failure.
            Robustness.Validate(item != null, $"The library returned a null item.");
            Robustness.Validate(this.ItemTypes.ContainsKey(item.ItemType.Name), $"The library does not support items of type '{item.ItemType.Name}'.");
            return item;
        }

        /// <summary>
        /// Gets the types of <see cref="AdapterLibraryItem"/> supported by this library, which is a combination of the types of items
        /// that are supported by default by adapter libraries and the items the library defines.
        /// </summary>
        private AdapterLibraryItemTypes GetSupportedItemTypes()
        {
            // Custom types come before the built-in ones; the docs on GetCustomItemTypesCore
            // require that no name appears in both.
            return new AdapterLibraryItemTypes(this.GetCustomItemTypesCore().Concat(AdapterLibraryItemType.EnumerateDefaultItemTypes()));
        }

        private Lazy<AdapterLibraryItemTypes> supportedItemTypes;

        private Exception WrapException(string methodName, Exception ex)
        {
            // Cancellation is passed through unchanged, with no logging, so callers can tell a
            // user cancel from a failure. The true argument presumably also searches inner
            // exceptions.
            if (ExceptionHelper.IsOfType(typeof(OperationCanceledException), ex, true) || ExceptionHelper.IsOfType(typeof(CanceledException), ex, true))
            {
                return ex;
            }

            string reason = "An unexpected exception was thrown by '" + this.GetType().Name + "." + methodName + "'.";
            // An AdapterLibraryException thrown by the library is returned as is, keeping its
            // message; any other exception is wrapped with a message naming the concrete type and
            // method.
            if (ex is not AdapterLibraryException adapterError)
            {
                adapterError = new AdapterLibraryException(reason, ex);
            }
            // The reason text is logged even when the original AdapterLibraryException is the one
            // returned.
            Logger.Debug(reason, ex);
            return adapterError;
        }

        /// <summary>
        /// The default Authentication returns a new instance on every access; with no overrides it
        /// reports NoAuthentication as its credential source.
        /// </summary>
        private sealed class NoAuthenticationHandler : AdapterLibraryAuthentication
        {
        }
    }
}
