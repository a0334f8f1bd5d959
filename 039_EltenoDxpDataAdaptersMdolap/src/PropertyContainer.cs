namespace Elteno.Dxp.Data.Adapters.Mdolap
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Xml;
    using Elteno.Dxp.Data.Adapters.Internals.Common;
    using Elteno.Dxp.Xml;
    using XmlExtensions = Elteno.Dxp.Xml.XmlExtensions;

    /// <summary>
    /// Holder of properties as XML.
    /// </summary>
    internal class PropertyContainer : IEnumerable<KeyValuePair<string, string>>, IXmlSerializableObject
    {
        /// <summary>
        /// Initializes a new instance of the PropertyContainer class.
        /// </summary>
        public PropertyContainer()
        {
            // A sorted dictionary keeps enumeration, the written XML and the order of
            // CopyToAttributes in ordinal key order.
            this.Properties = new SortedDictionary<string, string>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PropertyContainer"/> class.
        /// </summary>
        /// <remarks>
        /// Copy constructor.
        /// </remarks>
        /// <param name="original">Object to copy (not null).</param>
        public PropertyContainer(PropertyContainer original)
        {
            // The entries are copied into a new dictionary, so changes to either container do not
            // show in the other.
            this.Properties = new SortedDictionary<string, string>(original.Properties);
        }

        /// <summary>
        /// Initializes a new instance of the PropertyContainer class.
        /// </summary>
        /// <param name="element">OlapProperties XMLElement.</param>
        public PropertyContainer(XmlElement element)
        {
            // Reads the "Prop" entries under the "Properties" child, the same layout that
            // WriteToXml produces.
            var dictionary = XmlExtensions.ReadStringDictionary(element, "Properties/Prop");

            this.Properties = new SortedDictionary<string, string>(dictionary);
        }

        /// <summary>
        /// Gets the properties.
        /// </summary>
        public IDictionary<string, string> Properties { get; private set; }

        /// <summary>
        /// Enumerates the properties.
        /// </summary>
        /// <returns>A key value pair of properties.</returns>
        public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
        {
            return this.Properties.GetEnumerator();
        }

        /// <summary>Writes the objects contents.</summary>
        /// <param name="writer">The XML writer.</param>
        public void WriteToXml(XmlWriter writer)
        {
            // Writes one "Prop" entry per property inside a "Properties" element, in sorted key
            // order.
            XmlExtensions.WriteStringDictionary(writer, "Properties", "Prop", this.Properties);
        }

        /// <summary>
        /// Enumerates the properties.
        /// </summary>
        /// <returns>The enumeration.</returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        /// <summary>
        /// Add a new property.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        public void Add(string name, string value)
        {
            // A null value is stored as an empty string, so reads never see null. A duplicate name
            // throws instead of overwriting.
            this.Properties.Add(name, value ?? string.Empty);
        }

        /// <summary>
        /// Determines if the property container contains a property key.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <returns>True if it does otherwise false.</returns>
        public bool ContainsProperty(string propertyName)
        {
            return this.Properties.ContainsKey(propertyName);
        }

        /// <summary>
        /// Tries to get the specified parameter.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="propertyValue">The property value.</param>
        /// <returns>True if the property can be retrieved.</returns>
        public bool TryGetValue(string propertyName, out string propertyValue)
        {
            return this.Properties.TryGetValue(propertyName, out propertyValue);
        }

        /// <summary>
        /// Gets the specified parameter as an Enum.
        /// </summary>
        /// <typeparam name="T">The Enum type to convert to.</typeparam>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="defaultValue">The default value to return if the property can not be interpreted correctly.</param>
        /// <returns>The overriden value or the default value provided.</returns>
        public T GetEnumValue<T>(string propertyName, T defaultValue) 
            where T : struct
        {
            if (!this.TryGetValue(propertyName, out string propertyValue)
                || !System.Enum.TryParse(propertyValue, out T value)
                || !System.Enum.IsDefined(typeof(T), value))
            {
                return defaultValue;
            }
         
            return value;
        }
        /// <summary>
        /// Gets the specified parameter as an Int32.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="defaultValue">The default value to return if the property can not be interpreted correctly.</param>
        /// <returns>The overriden value or the default value provided.</returns>
        public int GetIntegerValue(string propertyName, int defaultValue)
        {
            if (!this.TryGetValue(propertyName, out string propertyValue)
                || !int.TryParse(propertyValue, out int integerValue))
            {
                return defaultValue;
            }
            else
            {
                return integerValue;
            }
        }

        /// <summary>
        /// Gets the specified parameter as an Int64.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="defaultValue">The default value to return if the property can not be interpreted correctly.</param>
        /// <returns>The overriden value or the default value provided.</returns>
        public long GetLongIntegerValue(string propertyName, long defaultValue)
        {
            if (!this.TryGetValue(propertyName, out string propertyValue)
                || !long.TryParse(propertyValue, out long integerValue))
            {
                return defaultValue;
            }
            else
            {
                return integerValue;
            }
        }

        /// <summary>
        /// Gets the specified parameter as an Boolean.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="defaultValue">The default value to return if the property can not be interpreted correctly.</param>
        /// <returns>The overriden value or the default value provided.</returns>
        public bool GetBooleanValue(string propertyName, bool defaultValue)
        {
            if (!this.TryGetValue(propertyName, out string propertyValue)
                || !bool.TryParse(propertyValue, out bool resultBool))
            {
                return defaultValue;
            }

            return resultBool;
        }

        /// <summary>
        /// Gets the specified parameter as a String.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="defaultValue">The default value to return if the property can not be interpreted correctly.</param>
        /// <returns>The overriden value or the default value provided.</returns>
        public string GetStringValue(string propertyName, string defaultValue)
        {
            // A missing key, an empty value and a value of only spaces all give the default, so a
            // setting cannot be deliberately set to blank text through this getter.
            if (string.IsNullOrWhiteSpace(this.TryGetValue(propertyName, out string propertyValue) ? propertyValue : null))
            {
                return defaultValue;
            }
          
            return propertyValue;
        }


        /// <summary>
        /// Adds a range of properties.
        /// </summary>
        /// <param name="properties">The properties to add to this collection.</param>
        public void AddRange(IEnumerable properties)
        {
            foreach(dynamic property in properties)
            {
                // Dynamic dispatch means any element with readable Name and Value members works; a
                // missing member fails at run time, not compile time. Add throws on a duplicate
                // name, so properties already added are kept and the rest skipped.
                this.Properties.Add(property.Name, (property.Value != null) ? property.Value.ToString() : string.Empty);
            }
        }

        /// <summary>
        /// Copies the properties to an object's attribute collection.
        /// </summary>
        /// <param name="targetAttributes">The target attribute collection to add to.</param>
        public void CopyToAttributes(IDictionary<string, string> targetAttributes)
        {
            foreach (var attribute in this)
            {
                // Underscores are dropped and the name upper-cased with the invariant culture, so
                // "max_rows" becomes "MAXROWS". Names that differ only by underscores or case
                // collapse to one key, and the later one in sorted order wins.
                string name = attribute.Key.ReplaceOrdinal("_", string.Empty).ToUpper(CultureInfo.InvariantCulture);
                // The indexer overwrites an existing target entry rather than throwing as Add
                // would.
                targetAttributes[name] = attribute.Value;
            }
        }
    }
}
