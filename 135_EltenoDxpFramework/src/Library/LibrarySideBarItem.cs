/*
 * Copies a sidebar item DTO from the service layer into read-only properties, turning its library
 * id text into a Guid.
 */
using System;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Services;
using Elteno.Dxp.Services.ZalviniaSoapServices;

namespace Elteno.Dxp.Framework.Library
{
    internal class LibrarySideBarItem
    {
        public String Name { get; }
        public String Description { get; }
        public bool External { get; }
        public string Icon { get; }
        public string Id { get; }
        public Guid LibraryId { get; }
        public bool IsVisibleForAnonymous { get; }
        public string Url { get; }

        internal LibrarySideBarItem(librarySidebarItem item)
        {
            Robustness.ValidateArgumentNotNull(nameof(item), item);
            Name = item.name;
            Description = item.description;
            External = item.external;
            Icon = item.icon;
            Guid guid;
            // When the id text does not parse as a Guid, LibraryId keeps its default value and no
            // error is raised; the other fields are copied as given.
            if (GuidConverter.TryParseGuid(item.libraryId, out guid))
            {
                LibraryId = guid;
            }
            Id = item.id;
            IsVisibleForAnonymous = item.isVisibleForAnonymous;
            Url = item.url;
        }
    }
}
