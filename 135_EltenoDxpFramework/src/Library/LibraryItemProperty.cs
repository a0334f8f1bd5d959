using System;
using System.Collections;
using System.Collections.Generic;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.Library
{
    /// <summary>
    /// Represents a library item property. Every property consists of a property
    /// name and one or multiple values.
    /// </summary>
    [Immutable]
    [ApiVersion("3.0.0")]
    public sealed class LibraryItemProperty : IEnumerable<string>
    {
        private readonly string name;
        private readonly string[] values;

        /// <summary>
        /// Takes a defensive copy, so later changes to the caller's array do not reach this
        /// immutable property. A null values array fails on the Length access.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal LibraryItemProperty(string name, params string[] values)
        {
            this.name = name;
            this.values = new string[values.Length];
            Array.Copy(values, this.values, values.Length);
        }

        /// <summary>
        /// Gets the name of this property.
        /// </summary>
        /// <since>3.0.0</since>
        public string Name => name;

        /// <summary>
        /// Gets the number of values of this <see cref="LibraryItemProperty"/>.
        /// </summary>
        /// <since>3.0.0</since>
        public int Count => values.Length;

        /// <summary>
        /// Gets the value at the specified index.
        /// </summary>
        /// <since>3.0.0</since>
        public string this[int index] => values[index];

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// 
        /// <returns>
        /// A <see cref="IEnumerator{T}"/> that can be used to iterate through the collection.
        /// </returns>
        [ApiVersion("3.0.0")]
        public IEnumerator<string> GetEnumerator()
        {
            foreach (var value in values)
                yield return value;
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
