/*
 * Collects help menu entries in a dictionary keyed by menu text, each entry holding a menu text, a
 * resource name and a topic id. GetHelpItems yields them in the dictionary's sorted key order
 * rather than in registration order. Count reports how many are registered.
 */
using System.Collections.Generic;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Extension
{
    class HelpRegistry
    {
        [DoNotUseOutsideAssembly]
        internal HelpRegistry()
        {
            helpItems = new SortedDictionary<string, HelpItem>();
        }

        internal void Register(string menuText, string resourceName, string topicId)
        {
            // All three values must be non-null and non-empty before anything is stored.
            Robustness.ValidateArgumentNotNullOrEmptyString("menuText", menuText);
            Robustness.ValidateArgumentNotNullOrEmptyString("resourceName", resourceName);
            Robustness.ValidateArgumentNotNullOrEmptyString("topicId", topicId);

            // SortedDictionary.Add throws ArgumentException when the menu text is already
            // registered, so each menu text maps to exactly one entry.
            helpItems.Add(menuText, new HelpItem(menuText, resourceName, topicId));
        }

        internal IEnumerable<HelpItem> GetHelpItems()
        {
            // Iterates lazily, so registering an item while a caller is still enumerating makes
            // the enumerator throw.
            foreach (var helpItem in helpItems.Values)
                yield return helpItem;
        }

        public int Count
        {
            get { return helpItems.Count; }
        }

        public struct HelpItem
        {
            private readonly string menuText;
            private readonly string resourceName;
            private readonly string topicId;

            public HelpItem(string menuText, string resourceName, string topicId)
            {
                this.menuText = menuText;
                this.resourceName = resourceName;
                this.topicId = topicId;
            }

            public string MenuText
            {
                get { return menuText; }
            }

            public string ResourceName
            {
                get { return resourceName; }
            }

            public string TopicId
            {
                get { return topicId; }
            }
        }

        private SortedDictionary<string, HelpItem> helpItems;
    }
}
