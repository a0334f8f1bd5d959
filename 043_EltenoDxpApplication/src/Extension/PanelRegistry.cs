/*
 * Holds the registered panel factories and looks them up by panel type, type identifier or
 * identifier name. Each lookup is a linear scan that returns the first match or null. Register
 * refuses a factory whose panel type or type identifier is already taken, so both stay unique in
 * the list. When the base registry closes for modification, the list is reordered so the six
 * listed panels come first, in a fixed order.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Extension
{
    sealed class PanelRegistry
        : ExtensionRegistry
    {
        internal IEnumerable<PanelFactory> Factories
        {
            get
            {
                ValidateReadingAllowed();
                return factories;
            }
        }

        internal PanelFactory FindFactory(Type panelType)
        {
            ValidateReadingAllowed();
            foreach (var factory in factories)
            {
                if (factory.PanelType == panelType)
                    return factory;
            }
            return null;
        }

        internal PanelFactory FindFactory(TypeIdentifier typeId)
        {
            ValidateReadingAllowed();
            foreach (var factory in factories)
            {
                if (factory.TypeId == typeId)
                    return factory;
            }
            return null;
        }

        internal PanelFactory FindFactory(string typeIdName)
        {
            ValidateReadingAllowed();
            foreach (var factory in factories)
            {
                if (factory.TypeId.Name == typeIdName)
                    return factory;
            }
            return null;
        }

        internal void Register(PanelFactory factory)
        {
            Robustness.ValidateArgumentNotNull("factory", factory);
            ValidateModificationAllowed();
            foreach (var existing in factories)
            {
                // The panel type is checked before the identifier, so a factory that clashes on
                // both is reported as a duplicate type.
                if (existing.PanelType == factory.PanelType)
                    throw new ArgumentException(Localization.Format("A factory for the type \"{0}\" has already been registered.", factory.PanelType.FullName));
                if (existing.TypeId == factory.TypeId)
                    throw new ArgumentException(Localization.Format("The type name \"{0}\" has already been registered by the type \"{1}\".", factory.TypeId, existing.PanelType.FullName));
            }
            factories.Add(factory);
        }

        internal override void OnClosedForModification()
        {
            base.OnClosedForModification();
            var preferredOrder = new Dictionary<TypeIdentifier, int> {
                { PanelTypeIdentifiers.FilterPanel, 0 },
                { PanelTypeIdentifiers.DetailsOnDemandPanel, 1 },
                { PanelTypeIdentifiers.DataPanel, 2 },
                { PanelTypeIdentifiers.TagPanel, 3 },
                { PanelTypeIdentifiers.BookmarkPanel2, 4 },
                { PanelTypeIdentifiers.ListsPanel, 5 },
            };
            // Each factory's rank is its position in preferredOrder, or preferredOrder.Count (6)
            // when unlisted. For example, the filter panel ranks 0, the lists panel 5 and any
            // other panel 6, so unlisted panels sort after all listed ones.
            factories.Sort((a, b) => {
                int aIndex;
                if (!preferredOrder.TryGetValue(a.TypeId, out aIndex))
                    aIndex = preferredOrder.Count;
                int bIndex;
                if (!preferredOrder.TryGetValue(b.TypeId, out bIndex))
                    bIndex = preferredOrder.Count;
                if (aIndex == bIndex)
                    return 0;
                // Ranks lie between 0 and 6, so the subtraction cannot overflow, and its sign
                // orders the pair.
                return aIndex - bIndex;
            });
        }

        readonly List<PanelFactory> factories = new List<PanelFactory>();
    }
}
