using System;
using System.Collections.Generic;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.Library
{
    /// <summary>
    /// Represents metadata settings of a library item. These settings may, for example, be used to
    /// change metadata of a library item or when exporting svn files from IronPython.
    /// </summary>
    [ApiVersion("3.0.0")]
    public sealed class LibraryItemMetadataSettings
    {
        /// <summary>
        /// Holds only the properties the caller set explicitly, keyed by property name. A second
        /// set call for the same name replaces the earlier values instead of appending to them.
        /// </summary>
        private readonly Dictionary<string, string[]> propertiesToSet;
        private string description;
        
        /// <summary>
        /// Initializes a new <see cref="LibraryItemMetadataSettings"/>.
        /// </summary>
        /// <since>3.0.0</since>
        [ApiVersion("3.0.0")]
        public LibraryItemMetadataSettings()
        {
            propertiesToSet = new Dictionary<string, string[]>();
            // Null means "leave the description unchanged" when Update runs. An empty string is
            // different: it is a real value and is written.
            description = null;
        }

        /// <summary>
        /// Gets or sets the description of a library item (or most recent entry
        /// in case of versioned content) to be set. When the value is <code>null</code>
        /// no modification will take place when setting metadata.
        /// </summary>
        /// <since>3.0.0</since>
        [ApiVersion("3.0.0")]
        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        /// <summary>
        /// Sets the keywords to be set for this item.
        /// </summary>
        /// <param name="keywords">The keywords to set.</param>
        /// <exception cref="ArgumentException">Thrown when there is an error in the parameter.</exception>
        /// <exception cref="ArgumentNullException">Thrown when a required argument is null.</exception>
        /// <since>3.0.0</since>
        [ApiVersion("3.0.0")]
        public void SetKeywords(params string[] keywords)
        {
            // A null array throws, but an empty array is accepted and stores zero keywords, which
            // clears them on Update. Only individual null or empty entries are rejected.
            Robustness.ValidateArgumentNotNull("keywords", keywords);
            foreach (string s in keywords)
            {
                if (string.IsNullOrEmpty(s))
                    throw ExceptionHelper.Argument("Keywords are not allowed to be null or empty.");
            }
            // The caller's array is stored by reference, so changing it after this call also
            // changes what Update writes.
            propertiesToSet[LibraryItemPropertyCollection.KeywordsKey] = keywords;
        }

        /// <summary>
        /// Attempts to retrieve the keywords property.
        /// </summary>
        /// <param name="keywordsProperty">When this method returns, if the method returned <c>true</c>, holds the keywords; otherwise the value is undefined.</param>
        /// <returns><c>true</c> if keywords has been set; otherwise <c>false</c>.</returns>
        [ApiVersion("3.0.0")]
        public bool TryGetKeywords(out LibraryItemProperty keywordsProperty)
        {
            string[] values;
            // TryGetKeywords reads the same key as SetProperty("keywords", ...) would, so
            // whichever of the two ran last wins.
            if (propertiesToSet.TryGetValue(LibraryItemPropertyCollection.KeywordsKey, out values))
            {
                // The property copies the values array, so editing the returned property cannot
                // change this settings object.
                keywordsProperty = new LibraryItemProperty(LibraryItemPropertyCollection.KeywordsKey, values);
                return true;
            }

            keywordsProperty = null;
            return false;
        }

        /// <summary>
        /// Sets a property for this item. This will replace any previously set
        /// property with the specified name.
        /// </summary>
        /// <param name="propertyName">The name of the custom property.</param>
        /// <param name="values">The value(s) of the custom property.</param>
        /// <exception cref="ArgumentException">Thrown when there is an error in the parameter.</exception>
        /// <exception cref="ArgumentNullException">Thrown when a required argument is null.</exception>
        [ApiVersion("3.0.0")]
        public void SetProperty(string propertyName, params string[] values)
        {
            Robustness.ValidateArgumentNotNull("values", values);
            // The values array is checked before the name, so when both are invalid the null
            // values argument is reported first.
            Robustness.ValidateCustomPropertyNameArgument("propertyName", propertyName);
            foreach (string s in values)
            {
                if (string.IsNullOrEmpty(s))
                    throw ExceptionHelper.Argument("Property values are not allowed to be null or empty.");
            }

            propertiesToSet[propertyName] = values;
        }

        /// <summary>
        /// Attempts to retrieve a property.
        /// </summary>
        /// <param name="propertyName">The name of the custom property.</param>
        /// <param name="property">When this method returns, if the method returned <c>true</c>, holds the property; otherwise the value is undefined.</param>
        /// <returns><c>true</c> if the property is set; otherwise <c>false</c>.</returns>
        /// <exception cref="ArgumentException">Thrown when propertyName contains characters considered illegal.</exception>
        /// <exception cref="ArgumentNullException">Thrown when the keywords or a required argument is null.</exception>
        [ApiVersion("3.0.0")]
        public bool TryGetProperty(string propertyName, out LibraryItemProperty property)
        {
            Robustness.ValidateCustomPropertyNameArgument("propertyName", propertyName);

            string[] values;
            if (propertiesToSet.TryGetValue(propertyName, out values))
            {
                property = new LibraryItemProperty(propertyName, values);
                return true;
            }

            property = null;
            return false;
        }

        /// <summary>
        /// Writes only the keys that were set; any other property already on the entry is kept. The
        /// properties collection is created first when the entry was fetched without it, because
        /// SetProperty would otherwise have nothing to write into.
        /// </summary>
        internal void Update(LibraryEntry libraryEntry)
        {
            if (!libraryEntry.HasField(LibraryEntry.Fields.Properties))
                libraryEntry.Properties = new LibraryPropertyCollection();

            // Each value array is copied into a new list, so the entry does not share arrays with
            // this settings object.
            foreach (var keyValuePair in propertiesToSet)
                libraryEntry.Properties.SetProperty(keyValuePair.Key, new List<string>(keyValuePair.Value));

            if (Description != null)
                libraryEntry.Description = Description;
        }

        /// <summary>
        /// Flattens each multi-value property into one string through MakeKeywordString.
        /// Dictionary.Add cannot hit a duplicate key here, since the source map already has unique
        /// keys.
        /// </summary>
        internal IDictionary<string, string> GetInformationElementProperties()
        {
            Dictionary<string, string> map = new Dictionary<string, string>();
            foreach (var keyValuePair in propertiesToSet)
                map.Add(keyValuePair.Key, LibraryPropertyCollection.MakeKeywordString(keyValuePair.Value));

            return map;
        }
    }
}
