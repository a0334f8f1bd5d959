using System;
using System.Collections;
using System.Collections.Generic;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.Library
{
    /// <summary>
    /// Represents a collection of <see cref="LibraryItemProperty"/> objects.
    /// </summary>
    [Immutable]
    [ApiVersion("3.0.0")]
    public sealed class LibraryItemPropertyCollection : IEnumerable<LibraryItemProperty>
    {
        [DoNotUseOutsideAssembly]
        internal const string KeywordsKey = "keywords";

        private readonly Dictionary<string, LibraryItemProperty> properties;

        [DoNotUseOutsideAssembly]
        internal LibraryItemPropertyCollection(LibraryEntry entry)
        {
            // Lookups ignore case, so "Keywords" finds "keywords". If two entry names differ only
            // by case, the last one read overwrites the earlier one.
            properties = new Dictionary<string, LibraryItemProperty>(StringComparer.OrdinalIgnoreCase);
            if (entry.HasField(LibraryEntry.Fields.Properties))
            {
                // Each property gets its own array copy, so the entry and the collection share no
                // value storage.
                foreach (string name in entry.Properties.Names)
                    properties[name] = new LibraryItemProperty(name, entry.Properties.GetProperty(name).ToArray());
            }
        }

        /// <summary>
        /// Gets the <c>keywords</c> property.
        /// </summary>
        /// <since>3.0.0</since>
        public LibraryItemProperty Keywords
        {
            get
            {
                LibraryItemProperty prop;
                if (properties.TryGetValue(KeywordsKey, out prop))
                    return prop;

                // An absent keywords property gives an empty property rather than null, so callers
                // can always enumerate keywords. It is a new object on each call and is not
                // counted in Count.
                return new LibraryItemProperty(KeywordsKey, new string[0]);
            }
        }

        /// <summary>
        /// Unlike Keywords, indexing an absent name throws ArgumentException; use TryGetProperty to
        /// avoid catching it.
        /// </summary>
        public LibraryItemProperty this[string name]
        {
            get
            {
                LibraryItemProperty prop;
                if (properties.TryGetValue(name, out prop))
                    return prop;

                throw ExceptionHelper.Argument("The property {0} is not set.", name);
            }
        }

        /// <summary>
        /// Gets the number of elements contained in this <see cref="LibraryItemPropertyCollection"/>.
        /// </summary>
        /// <since>3.0.0</since>
        public int Count => properties.Count;

        /// <summary>
        /// Attempts to retrieve a property.
        /// </summary>
        /// <param name="name">The name of the property.</param>
        /// <param name="property">When this method returns, if the method returned <c>true</c>, holds the property; otherwise the value is undefined.</param>
        /// <returns><c>true</c> if the property is set; otherwise <c>false</c>.</returns>
        [ApiVersion("3.0.0")]
        public bool TryGetProperty(string name, out LibraryItemProperty property)
        {
            return properties.TryGetValue(name, out property);
        }

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// 
        /// <returns>
        /// A <see cref="IEnumerator{T}"/> that can be used to iterate through the collection.
        /// </returns>
        [ApiVersion("3.0.0")]
        public IEnumerator<LibraryItemProperty> GetEnumerator()
        {
            foreach (LibraryItemProperty property in properties.Values)
                yield return property;
        }

        /// <summary>
        /// Returns an enumerator that iterates through a collection.
        /// </summary>
        /// 
        /// <returns>
        /// An <see cref="IEnumerator"/> object that can be used to iterate through the
        /// collection.
        /// </returns>
        [ApiVersion("3.0.0")]
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
