using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Services.ZalviniaSoapServices;

namespace Elteno.Dxp.Framework.Library
{
    /// <summary>
    /// Represents properties on a library item.
    /// </summary>
    internal class LibraryPropertyCollection : IPropertySink
    {
        #region *** Constants and static fields ***

        /// <summary>
        /// The property name that indicates the keywords.
        /// </summary>
        public const String KeywordsKey = "keywords";

        /// <summary>
        /// Joins keyword values in both the keyword string helpers and ToString.
        /// </summary>
        private const char KeywordsSeparatorChar = ';';

        #endregion

        #region *** Instance fields ***

        /// <summary>
        /// Maps a property name to its values. A stored list is never null or empty, and never
        /// contains a null or empty value; SetProperty ensures this.
        /// </summary>
        private readonly Dictionary<String, List<String>> properties;

        #endregion

        #region *** Constructors ***

        /// <summary>
        /// Initializes a new instance of the <see cref="LibraryPropertyCollection"/> class. 
        /// </summary>
        public LibraryPropertyCollection()
        {
            // Names match case-insensitively, so "Keywords" and "keywords" are the same property.
            this.properties = new Dictionary<String, List<String>>(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The server's key/value pairs are read through SetProperty, so the same name and value
        /// checks apply to them.
        /// </summary>
        internal LibraryPropertyCollection(PropertyKeyValuePair[] pairs)
            : this()
        {
            if (pairs != null)
            {
                foreach (PropertyKeyValuePair pair in pairs)
                {
                    // The value array is copied. A null array here throws from the List
                    // constructor.
                    SetProperty(pair.key, new List<String>(pair.value));
                }
            }
        }

        /// <summary>
        /// A later item with the same name, in any casing, replaces an earlier one.
        /// </summary>
        internal LibraryPropertyCollection(IEnumerable<LibraryItemProperty> items)
            : this()
        {
            if (items != null)
            {
                foreach (LibraryItemProperty property in items)
                {
                    SetProperty(property.Name, new List<String>(property));
                }
            }
        }

        #endregion

        #region *** Properties ***

        /// <summary>
        /// Gets the property names.
        /// </summary>
        public IEnumerable<String> Names
        {
            get { return this.properties.Keys; }
        }

        /// <summary>
        /// Gets or sets keywords for the library item.
        /// </summary>
        public List<string> Keywords
        {
            // Returns a copy each time, so changing the returned list does not change the
            // collection; a missing property gives an empty list.
            get
            {
                if (this.ContainsProperty(KeywordsKey) == false)
                {
                    return new List<string>(0);
                }
                return new List<string>(this.GetProperty(KeywordsKey));
            }
            set
            {
                // A null or empty list removes the keywords. The list itself is stored, not
                // copied, so later changes to it by the caller show up here.
                this.SetProperty(KeywordsKey, value);
            }
        }

        #endregion

        #region *** Methods ***

        /// <summary>
        /// Removes a given property. If the property doesn't exist no action is taken.
        /// </summary>
        /// <param name="name">The name of the property to remove.</param>
        public void RemoveProperty(String name)
        {
            ValidatePropertyName(name);
            this.properties.Remove(name);
        }

        /// <summary>
        /// Sets a given property.
        /// </summary>
        /// <param name="name">The property name.</param>
        /// <param name="values">The values.</param>
        public void SetProperty(String name, List<String> values)
        {
            ValidatePropertyName(name);
            // An empty value list counts as removal, so a property is never kept without values.
            if (values == null || values.Count == 0)
            {
                this.properties.Remove(name);
                return;
            }
            // All values are checked before anything is stored; one bad value leaves the existing
            // entry unchanged.
            foreach (String value in values)
            {
                if (String.IsNullOrEmpty(value))
                {
                    throw new ArgumentException(Localization.Format("Property value cannot be null or empty."));
                }
            }
            // The caller's list is stored by reference; ToServerType and Clone copy it.
            this.properties[name] = values;
        }

        /// <summary>
        /// Sets a given property.
        /// </summary>
        /// <param name="name">The property name.</param>
        /// <param name="value">The value.</param>
        public void SetProperty(String name, string value)
        {
            ValidatePropertyName(name);
            // A null or empty value removes the property rather than storing an empty string.
            if (String.IsNullOrEmpty(value))
            {
                this.properties.Remove(name);
                return;
            }

            this.properties[name] = new List<String> { value };
        }

        /// <summary>
        /// Gets the values assigned to the specified property name.
        /// </summary>
        /// <param name="name">The property name.</param>
        /// <returns>The values.</returns>
        /// <exception cref="KeyNotFoundException">The property does not exist.</exception>
        public List<String> GetProperty(String name)
        {
            // Returns the stored list itself, so changes to it go straight into the collection.
            return this.properties[name];
        }

        /// <summary>
        /// Tries to get the values assigned to the specified property name.
        /// </summary>
        /// <param name="name">The property name.</param>
        /// <param name="value">The values.</param>
        /// <returns>True if the property value was retrieved.</returns>
        public bool TryGetProperty(String name, out List<String> value)
        {
            return this.properties.TryGetValue(name, out value);
        }

        /// <summary>
        /// Verifies if the specified property is among the loaded properties.
        /// </summary>
        /// <param name="name">The property name.</param>
        /// <returns>True if the properties are loaded.</returns>
        public bool ContainsProperty(String name)
        {
            return this.properties.ContainsKey(name);
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString()
        {
            // Format is name:v1;v2|name2:v3, with each value cut to 100 characters; this is for
            // display only and cannot be parsed back.
            StringBuilder builder = new StringBuilder();

            // True means nothing has been written yet, so no '|' goes before the first entry.
            Boolean hasPrevious = true;
            foreach (var entry in this.properties)
            {
                if (!hasPrevious) { builder.Append('|'); }
                hasPrevious = false;

                builder.Append(entry.Key);
                builder.Append(':');
                var hasPreviousValue = true;
                foreach (string value in entry.Value)
                {
                    if (!hasPreviousValue) { builder.Append(KeywordsSeparatorChar); }
                    hasPreviousValue = false;
                    builder.Append(Strings.Truncate(value, 100));
                }
            }

            return builder.ToString();
        }

        [DoNotUseOutsideAssembly]
        internal PropertyKeyValuePair[] ToServerType()
        {
            // Entry order follows dictionary enumeration, which is not guaranteed to be stable.
            List<PropertyKeyValuePair> resultList = new List<PropertyKeyValuePair>();
            foreach (KeyValuePair<String, List<String>> propertyKeyvalue in this.properties)
            {
                PropertyKeyValuePair resultValue = new PropertyKeyValuePair();
                resultValue.key = propertyKeyvalue.Key;
                resultValue.value = propertyKeyvalue.Value.ToArray();
                resultList.Add(resultValue);
            }
            return resultList.ToArray();
        }

        [DoNotUseOutsideAssembly]
        internal LibraryPropertyCollection Clone()
        {
            LibraryPropertyCollection clone = new LibraryPropertyCollection();
            foreach (KeyValuePair<String, List<String>> kvp in this.properties)
            {
                // Each value list is copied, so the clone and the original do not share lists. The
                // copy's key comparer is also case-insensitive.
                clone.properties.Add(kvp.Key, new List<String>(kvp.Value));
            }
            return clone;
        }

        #endregion

        #region *** Static helper methods ***

        /// <summary>
        /// Converts the keywords that are separated by a ";" into a list of strings. Null and empty entries are removed.
        /// </summary>
        /// <param name="keywordString">The string containing the keywords.</param>
        /// <returns>The keywords in a list.</returns>
        internal static List<string> MakeKeywordList(string keywordString)
        {
            List<string> keywords = new List<string>();
            if (String.IsNullOrEmpty(keywordString))
            {
                return keywords;
            }
            // Empty pieces are dropped, but pieces are not trimmed: "a; b;;" gives ["a", " b"].
            keywords.AddRange(keywordString.Split(new[] { KeywordsSeparatorChar }, StringSplitOptions.RemoveEmptyEntries));
            return keywords;
        }

        /// <summary>
        /// Compares two keyword lists with a culture-sensitive comparison.
        /// </summary>
        /// <param name="l1">A keyword list.</param>
        /// <param name="l2">A keyword list.</param>
        /// <returns>True if the two lists are the same.</returns>
        internal static bool KeywordListEquals(IList<string> l1, IList<string> l2)
        {
            // A null list is never equal, not even to another null list.
            if (l1 == null || l2 == null)
            {
                return false;
            }
            if (l1.Count != l2.Count)
            {
                return false;
            }
            // The order matters: ["a","b"] and ["b","a"] are not equal.
            for (int i = 0; i < l1.Count; i++)
            {
                // The comparison uses the current culture and is case-sensitive, unlike the
                // property names.
                if (StringComparer.CurrentCulture.Equals(l1[i], l2[i]) == false)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Transforms a list of keywords into a string format separated by ";".
        /// </summary>
        /// <param name="keywords">The keyword strings to concatenate.</param>
        /// <returns>The keywords in a string.</returns>
        internal static string MakeKeywordString(IEnumerable<String> keywords)
        {
            // Null and empty keywords are skipped, so ["a", "", "b"] gives "a;b". A keyword that
            // itself contains ';' will split differently on reading back.
            if (keywords == null)
            {
                return string.Empty;
            }
            StringBuilder builder = new StringBuilder();
            foreach (string keyword in keywords)
            {
                if (!String.IsNullOrEmpty(keyword))
                {
                    if (builder.Length > 0)
                    {
                        builder.Append(KeywordsSeparatorChar);
                    }
                    builder.Append(keyword);
                }
            }
            return builder.ToString();
        }

        #endregion

        #region *** Private convenience methods ***

        private static void ValidatePropertyName(string name)
        {
            Robustness.ValidateArgumentNotNullOrEmptyString("name", name);

            // The length limit comes from LibraryEntry.Limitations and is shared with the rest of
            // the library code.
            if (name.Length > LibraryEntry.Limitations.MaxPropertyNameLength)
            {
                throw new ArgumentException(Localization.Format("Property name is too long, maximum allowed is {0} characters.", LibraryEntry.Limitations.MaxPropertyNameLength));
            }
        }
        #endregion
    }
}
