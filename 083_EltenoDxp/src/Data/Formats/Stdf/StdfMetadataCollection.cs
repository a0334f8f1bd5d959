namespace Elteno.Dxp.Data.Formats.Stdf
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using Private;

    /// <summary>
    /// Defines a base class for metadata storage classes.
    /// All metadata must at a minimum be representable as text.
    /// Each instance of metadata contains the metadata's name, value, and value type (<see cref="StdfValueType"/>).
    /// </summary>
    [ApiVersion("3.1.0")]
    public abstract class StdfMetadataCollection : IEnumerable<StdfMetadataProperty>
    {
        /// <summary>
        /// OrderedDictionary keeps insertion order, so enumeration returns properties in the order
        /// they were first added. Keys match case-sensitively.
        /// </summary>
        private readonly OrderedDictionary properties = new OrderedDictionary();
        /// <summary>
        /// Once set, this is never cleared. There is no way to make an instance mutable again.
        /// </summary>
        private bool readOnly;

        internal StdfMetadataCollection()
        {
        }

        /// <summary>
        /// Gets the number of metadata properties contained in this instance.
        /// </summary>
        public int Count
        {
            [ApiVersion("3.1.0")]
            get
            {
                return properties.Count;
            }
        }

        /// <summary>
        /// Whether or not this instance has been marked read-only.
        /// This is set internally by the STDF library after it has been returned by the reader or writer.
        /// </summary>
        public bool IsImmutable
        {
            [ApiVersion("3.1.0")]
            get
            {
                return readOnly;
            }
        }

        /// <summary>
        /// Adds a string property to this instance.
        /// Note that <paramref name="name" /> must meet the criteria described in
        /// <see cref="StdfMetadataProperty"/>'s class description.
        /// </summary>
        /// <param name="name">The name of the property being added.</param>
        /// <param name="value">The value that is assigned to the property </param>
        /// <exception cref="T:System.ArgumentException">
        /// A property is added whose <paramref name="name" /> is already defined in this instance.
        /// </exception>
        /// <exception cref="T:System.ArgumentNullException">
        ///        <paramref name="name"/> or <paramref name="value"/> are <see langword="null"/> or <see cref="string.Empty"/>.
        ///    </exception>
        [ApiVersion("3.1.0")]
        public void AddProperty(string name, string value)
        {
            // The string overload rejects an empty value. The object constructor it calls would
            // accept null.
            Robustness.ValidateNotNullOrEmpty("name", name);
            Robustness.ValidateNotNullOrEmpty("value", value);
            AddProperty(new StdfMetadataProperty(name, value));
        }

        /// <summary>
        /// Adds an Integer property to this instance.
        /// Note that <paramref name="name"/> must meet the criteria described in
        /// <see cref="StdfMetadataProperty"/>'s class description.
        /// </summary>
        /// <param name="name">The name of the property being added.</param>
        /// <param name="value">The value that is assigned to the property.</param>
        /// <exception cref="T:System.ArgumentException">
        /// A property is added whose <paramref name="name" /> is already defined in this instance.
        /// </exception>
        /// <exception cref="T:System.ArgumentNullException">
        ///        <paramref name="name"/> is <see langword="null"/> or <see cref="string.Empty"/>.
        ///    </exception>
        [ApiVersion("3.1.0")]
        public void AddProperty(string name, int value)
        {
            Robustness.ValidateNotNullOrEmpty("name", name);
            AddProperty(new StdfMetadataProperty(name, value));
        }

        /// <summary>
        /// Add an existing <see cref="StdfMetadataProperty"/> instance to this instance.
        /// Note that <see cref="StdfMetadataProperty"/>'s name must meet the criteria described in
        /// <see cref="StdfMetadataProperty"/>'s class description.
        /// </summary>
        /// <param name="property">The instance of metadata to add.</param>
        /// <exception cref="T:System.ArgumentException">
        /// <paramref name="property"/> is added whose name is already defined in this instance.
        /// </exception>
        /// <exception cref="T:System.ArgumentNullException">
        ///        <paramref name="property"/> is <see langword="null"/> or <see cref="string.Empty"/>.
        ///    </exception>
        [ApiVersion("3.1.0")]
        public void AddProperty(StdfMetadataProperty property)
        {
            Robustness.ValidateNotNull("property", property);
            // Checked before the duplicate test, so a read-only instance throws
            // InvalidOperationException even for a duplicate name.
            ValidateModifiable();

            // Cannot override existing properties
            if (properties.Contains(property.Name))
            {
                throw Robustness.ArgumentException("The property {0} is already defined.", property.Name);
            }

            // The key is known to be absent here, so the indexer appends the property at the end.
            properties[property.Name] = property;
        }

        /// <summary>
        /// Add an existing <see cref="StdfMetadataProperty"/> instance to this instance.
        /// Note that <see cref="StdfMetadataProperty"/>'s name must meet the criteria described in
        /// <see cref="StdfMetadataProperty"/>'s class description.
        /// Any existing property with that name will be replaced by this property.
        /// </summary>
        /// <param name="property">The instance of metadata to add or replace.</param>
        /// <exception cref="T:System.ArgumentNullException">
        ///        <paramref name="property"/> is <see langword="null"/> or <see cref="string.Empty"/>.
        ///    </exception>
        [ApiVersion("3.1.0")]
        public void AddOrReplaceProperty(StdfMetadataProperty property)
        {
            Robustness.ValidateNotNull("property", property);
            ValidateModifiable();

            // An existing key keeps its original position, and only its property object is
            // swapped. A new key is appended.
            properties[property.Name] = property;
        }

        /// <summary>
        /// Removes a string property from this instance.
        /// </summary>
        /// <remarks>
        /// If the named property is not present, nothing happens.
        /// </remarks>
        /// <param name="name">The name of the property being removed.</param>
        /// <exception cref="T:System.ArgumentNullException">
        ///        <paramref name="name"/> is <see langword="null"/> or <see cref="string.Empty"/>.
        ///    </exception>
        [ApiVersion("3.1.0")]
        public void RemoveProperty(string name)
        {
            Robustness.ValidateNotNullOrEmpty("name", name);
            ValidateModifiable();
            // Removing a missing name does nothing. Later names move up one place in enumeration
            // order.
            properties.Remove(name);
        }

        /// <summary>
        /// Gets a metadata property by its name.
        /// </summary>
        /// <param name="name">The name of the property to return.</param>
        /// <param name="property">
        /// Will be set to the found property, or <see langword="null" /> if no property was found.</param>
        /// <returns><see langword="true" /> if the metadata property was found, otherwise <see langword="false" />.</returns>
        /// <exception cref="T:System.ArgumentNullException">
        ///        <paramref name="name"/> is <see langword="null"/> or <see cref="string.Empty"/>.
        ///    </exception>
        [ApiVersion("3.1.0")]
        public bool TryGetProperty(string name, out StdfMetadataProperty property)
        {
            Robustness.ValidateNotNullOrEmpty("name", name);
            // The OrderedDictionary indexer returns null for a missing key, so property is null
            // whenever false is returned.
            property = (StdfMetadataProperty)properties[name];
            return properties.Contains(name);
        }

        /// <summary>
        /// Gets the named property from this instance, if defined.
        /// </summary>
        /// <remarks>
        /// Note that this method casts the underlying property to type <typeparamref name="T"/>, which will
        /// cause an exception if the underlying value cannot be cast. It is the responsibility of the caller to
        /// use the correct type.
        /// </remarks>
        /// <typeparam name="T">The type of the value to retrieve.</typeparam>
        /// <param name="name">The name of the property to retrieve.</param>
        /// <param name="value">If <c>true</c> was returned, receives the value of the property.</param>
        /// <returns><c>true</c> if a value was defined for the named property, otherwise <c>false</c>.</returns>
        /// <exception cref="T:System.ArgumentNullException">
        ///        <paramref name="name"/> is <see langword="null"/> or <see cref="string.Empty"/>.
        ///    </exception>
        [ApiVersion("3.1.0")]
        public bool TryGetProperty<T>(string name, out T value)
        {
            // Name validation and the read happen in the non-generic overload.
            if (TryGetProperty(name, out StdfMetadataProperty property))
            {
                // The cast throws InvalidCastException when T does not match the stored value's
                // type. A null Value cast to a non-nullable value type also throws.
                value = (T)property.Value;
                return true;
            }
            else
            {
                value = default;
                return false;
            }
        }

        /// <summary>
        /// Gets the value of the named property, if defined.
        /// If the property is not defined, an exception is thrown.
        /// </summary>
        /// <remarks>
        /// Note that this method casts the underlying property to type <typeparamref name="T"/>, which will
        /// cause an exception if the underlying value cannot be cast. It is the responsibility of the caller to
        /// use the correct type.
        /// </remarks>
        /// <typeparam name="T">The type of the property value to return.</typeparam>
        /// <param name="name">The name of the property to return.</param>
        /// <returns>Retrieve the value of the named property.</returns>
        /// <exception cref="T:System.ArgumentNullException">
        ///        <paramref name="name"/> is <see langword="null"/> or <see cref="string.Empty"/>.
        ///    </exception>
        [ApiVersion("3.1.0")]
        public T GetProperty<T>(string name)
        {
            if (!TryGetProperty(name, out StdfMetadataProperty value))
            {
                // A missing property is reported as an ArgumentException, not
                // KeyNotFoundException.
                throw Robustness.ArgumentException("No value defined for property '{0}'", name);
            }

            // The same cast rules apply as in TryGetProperty<T>.
            return (T)value.Value;
        }

        /// <summary>
        /// Returns an iterator over the metadata properties defined by this instance.
        /// </summary>
        /// <returns>An iterator over the metadata properties defined by this instance</returns>
        [ApiVersion("3.1.0")]
        public IEnumerator<StdfMetadataProperty> GetEnumerator()
        {
            // The iterator walks the live dictionary. Adding or removing properties while
            // enumerating makes the next step throw.
            foreach (StdfMetadataProperty property in properties.Values)
            {
                yield return property;
            }
        }

        /// <summary>
        /// Returns an iterator over the metadata properties defined by this instance.
        /// </summary>
        /// <returns>An iterator over the metadata properties defined by this instance</returns>
        [ApiVersion("3.1.0")]
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Uses AddProperty, so the target must be mutable and any name already present throws.
        /// Properties are appended in the source's order and the property objects are shared, not
        /// copied.
        /// </summary>
        internal void AddMetadataCollection(StdfMetadataCollection source)
        {
            foreach (StdfMetadataProperty property in source)
            {
                AddProperty(property);
            }
        }

        /// <summary>
        /// Marks this instance as being read-only.
        /// </summary>
        protected void SetImmutable()
        {
            // One-way switch. After this every add, replace and remove throws.
            readOnly = true;
        }

        /// <summary>
        /// Validates whether this instance is in a state where it can be modified; otherwise throws an exception.
        /// </summary>
        /// <exception cref="T:System.InvalidOperationException">
        /// This instance is in a read-only state (<see cref="IsImmutable"/>).
        /// </exception>
        private void ValidateModifiable()
        {
            // Only write operations call this. Reads work in both states.
            if (readOnly)
            {
                throw Robustness.InvalidOperationException("This instance is read-only.");
            }
        }
    }
}
