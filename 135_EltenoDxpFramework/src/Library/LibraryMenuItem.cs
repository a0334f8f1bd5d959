/*
 * Wraps menu item DTOs from the SOAP service layer as immutable objects holding their id, text and
 * attribute, and Convert maps a whole DTO array in order, one wrapper per element.
 */
using System.Collections.Generic;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Services.ZalviniaSoapServices;

namespace Elteno.Dxp.Framework.Library
{
    internal class LibraryMenuItem
    {
        public string Id { get; }
        public string Text { get; }
        public string Attribute { get; }

        internal LibraryMenuItem(menuItemDTO menuItemDto)
        {
            Robustness.ValidateArgumentNotNull(nameof(menuItemDto), menuItemDto);
            Id = menuItemDto.id;
            Text = menuItemDto.text;
            Attribute = menuItemDto.attribute;
        }

        internal static List<LibraryMenuItem> Convert(menuItemDTO[] menuItems)
        {
            // A null or empty array yields a new empty list, so callers never get null back.
            if (menuItems == null || menuItems.Length == 0)
            {
                return new List<LibraryMenuItem>();
            }
            var res = new List<LibraryMenuItem>(menuItems.Length);
            foreach (var item in menuItems)
            {
                res.Add(new LibraryMenuItem(item));
            }
            return res;
        }
    }
}
