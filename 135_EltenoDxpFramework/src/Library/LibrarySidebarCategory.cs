/*
 * Converts sidebar category DTOs into read-only objects, each carrying its items as
 * LibrarySideBarItem wrappers. The public Convert maps a category array; each category's
 * constructor calls the private Convert overload, chosen by the array type, to map its item array
 * the same way.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Services;
using Elteno.Dxp.Services.ZalviniaSoapServices;

namespace Elteno.Dxp.Framework.Library
{
    internal class LibrarySidebarCategory
    {
        public string Id { get;  }

        public string Name { get;  }

        public string Description { get;  }

        public bool Divider { get; }

        public List<LibrarySideBarItem> Items { get; }

        internal LibrarySidebarCategory(librarySidebarCategory category)
        {
            Robustness.ValidateArgumentNotNull(nameof(category), category);
            Id = category.id;
            Name = category.name;
            Description = category.description;
            Divider = category.divider;
            // Items is never null: a null or empty item array becomes an empty list.
            Items = Convert(category.items);
        }

        internal static List<LibrarySidebarCategory> Convert(librarySidebarCategory[] categories)
        {
            // As for items, a null or empty category array gives a new empty list; a null element
            // would reach the constructor's argument check.
            if (categories == null || categories.Length == 0)
            {
                return new List<LibrarySidebarCategory>();
            }
            List<LibrarySidebarCategory> res = new List<LibrarySidebarCategory>(categories.Length);
            foreach (librarySidebarCategory item in categories)
            {
                res.Add(new LibrarySidebarCategory(item));
            }
            return res;
        }

        private static List<LibrarySideBarItem> Convert(librarySidebarItem[] items)
        {
            if (items == null || items.Length == 0)
            {
                return new List<LibrarySideBarItem>();
            }
            List<LibrarySideBarItem> res = new List<LibrarySideBarItem>(items.Length);
            foreach (librarySidebarItem item in items)
            {
                res.Add(new LibrarySideBarItem(item));
            }
            return res;
        }
    }
}
