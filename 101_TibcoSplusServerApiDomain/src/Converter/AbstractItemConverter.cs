/*
 * Base for converters that turn a list of Item values into a typed array; subclasses implement
 * ToArray over the shared read-only Items view.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Tibco.SplusServer.Api.Domain.Converter
{
    public abstract class AbstractItemConverter : ItemConverter
    {
        private readonly ReadOnlyCollection<Item> _items;

        protected AbstractItemConverter(List<Item> items)
        {
            // The wrapper does not copy the list, so later changes to the passed list show through
            // Items.
            _items = new ReadOnlyCollection<Item>(items);
        }

        public ReadOnlyCollection<Item> Items
        {
            get
            {
                return _items;
            }
        }

        public abstract Array ToArray
        {
            get;
        }
    }
}
