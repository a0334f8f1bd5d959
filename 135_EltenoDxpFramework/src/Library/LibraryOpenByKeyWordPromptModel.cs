/*
 * Holds the fixed settings of a keyword-based library open prompt: which item types to search, an
 * extra search expression, which entry to match first, the title, help topic and label texts, and
 * the callback run when an entry is chosen. The two shorter constructors chain into the full one,
 * filling in an empty search expression and a selector that matches nothing. All values are
 * checked and stored once and exposed read-only, while service lookups are forwarded to the
 * wrapped provider.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.Library
{
    internal class LibraryOpenByKeyWordPromptModel : IServiceProvider
    {
        public delegate bool OnLibraryEntrySelectedExecutor(LibraryManager libraryManager, LibraryEntry libraryEntry);

        private readonly IServiceProvider serviceProvider;
        private readonly OnLibraryEntrySelectedExecutor onLibraryEntrySelectedExecutor;
        private readonly List<InternalLibraryItemType> searchTypes;
        private readonly string additionalSearchExpression;
        private readonly Predicate<LibraryEntry> initialSelector;
        private readonly string title;
        private readonly string helpTopicId;
        private readonly string availableItemsText;

        public LibraryOpenByKeyWordPromptModel(IServiceProvider serviceProvider, IEnumerable<InternalLibraryItemType> limitTo,
            OnLibraryEntrySelectedExecutor onLibraryEntrySelectedExecutor, string title, string helpTopicId,
            string availableItemsText)
            : this(serviceProvider, limitTo, onLibraryEntrySelectedExecutor, title, helpTopicId, availableItemsText, String.Empty,
                DefaultInitialSelector)
        {
        }

        /// <summary>
        /// Same as the first constructor but with a caller-supplied extra search expression; the
        /// initial selector still falls back to the default.
        /// </summary>
        public LibraryOpenByKeyWordPromptModel(IServiceProvider serviceProvider, IEnumerable<InternalLibraryItemType> limitTo,
            OnLibraryEntrySelectedExecutor onLibraryEntrySelectedExecutor, string title, string helpTopicId, string availableItemsText,
            string additionalSearchExpression)
            : this(serviceProvider, limitTo, onLibraryEntrySelectedExecutor, title, helpTopicId, availableItemsText,
                additionalSearchExpression, DefaultInitialSelector)
        {
        }

        public LibraryOpenByKeyWordPromptModel(IServiceProvider serviceProvider, IEnumerable<InternalLibraryItemType> limitTo,
            OnLibraryEntrySelectedExecutor onLibraryEntrySelectedExecutor, string title, string helpTopicId, string availableItemsText,
            string additionalSearchExpression, Predicate<LibraryEntry> initialSelector)
        {
            Robustness.ValidateArgumentNotNull(nameof(serviceProvider), serviceProvider);
            Robustness.ValidateArgumentNotNull(nameof(limitTo), limitTo);
            Robustness.ValidateArgumentNotNull(nameof(onLibraryEntrySelectedExecutor), onLibraryEntrySelectedExecutor);
            // The search expression must not be null but may be empty, unlike the three texts
            // checked below, which must be non-empty.
            Robustness.ValidateArgumentNotNull(nameof(additionalSearchExpression), additionalSearchExpression);
            Robustness.ValidateArgumentNotNull(nameof(initialSelector), initialSelector);
            Robustness.ValidateArgumentNotNullOrEmptyString(nameof(title), title);
            Robustness.ValidateArgumentNotNullOrEmptyString(nameof(helpTopicId), helpTopicId);
            Robustness.ValidateArgumentNotNullOrEmptyString(nameof(availableItemsText), availableItemsText);

            this.serviceProvider = serviceProvider;
            // Copies limitTo into a new list, so later changes to the caller's collection do not
            // alter SearchTypes; a duplicated type stays duplicated.
            this.searchTypes = new List<InternalLibraryItemType>(limitTo);
            this.onLibraryEntrySelectedExecutor = onLibraryEntrySelectedExecutor;
            this.additionalSearchExpression = additionalSearchExpression;
            this.initialSelector = initialSelector;
            this.title = title;
            this.helpTopicId = helpTopicId;
            this.availableItemsText = availableItemsText;
        }

        public OnLibraryEntrySelectedExecutor OnLibraryEntrySelected
        {
            get { return onLibraryEntrySelectedExecutor; }
        }

        /// <summary>
        /// Exposes the internal list typed as an enumerable; it holds the types in the order
        /// limitTo gave them.
        /// </summary>
        public IEnumerable<InternalLibraryItemType> SearchTypes
        {
            get { return searchTypes; }
        }

        public string AdditionalSearchExpression
        {
            get { return additionalSearchExpression; }
        }

        public Predicate<LibraryEntry> InitialSelector
        {
            get { return initialSelector; }
        }

        public string Title
        {
            get { return title; }
        }

        public string HelpTopicId
        {
            get { return helpTopicId; }
        }

        public string AvailableItemsText
        {
            get { return availableItemsText; }
        }

        /// <summary>
        /// Forwards every lookup to the provider given at construction, so this model can be passed
        /// wherever an IServiceProvider is expected.
        /// </summary>
        public object GetService(Type serviceType)
        {
            return serviceProvider.GetService(serviceType);
        }

        /// <summary>
        /// Default for InitialSelector: returns false for every entry, so no entry is matched
        /// initially.
        /// </summary>
        private static bool DefaultInitialSelector(LibraryEntry entry)
        {
            return false;
        }
    }
}
