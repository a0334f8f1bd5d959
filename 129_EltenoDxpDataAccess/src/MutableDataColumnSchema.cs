using Elteno.Dxp.Internal;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Elteno.Dxp.Data.Access
{
    /// <summary>
    /// Represents mutable data column schema.
    /// </summary>
    [DataAccessApi]
    public sealed class MutableDataColumnSchema
    {
        /// <summary>
        /// Both attribute dictionaries are created once and handed out directly, so callers edit
        /// them in place.
        /// </summary>
        private readonly IDictionary<string, string> attributes;
        private string name;
        private string uniqueDisplayName;
        private string displayName;
        private string caption;
        private DataValueType valueType;
        private string[] relationPath;
        private readonly IDictionary<string, string> userDefinedAttributes;

        /// <summary>
        /// Creates a new instance of the <see cref="MutableDataColumnSchema"/> type.
        /// </summary>
        public MutableDataColumnSchema(string name, DataValueType valueType)
        {
            attributes = new Dictionary<string, string>();
            this.name = name;
            this.valueType = valueType;
            userDefinedAttributes = new Dictionary<string, string>();
        }

        /// <summary>
        /// Gets or sets the name. This must not be null / empty.
        /// </summary>
        public string Name { get => name; set => name = value; }

        /// <summary>
        /// Gets or sets the unique display name. This is not required, but may be set to override otherwise default behavior.
        /// </summary>
        public string UniqueDisplayName { get => uniqueDisplayName; set => uniqueDisplayName = value; }

        /// <summary>
        /// Gets or sets the display name. Not required
        /// </summary>
        public string DisplayName { get => displayName; set => displayName = value; }

        /// <summary>
        /// Gets or sets the caption. Not required
        /// </summary>
        public string Caption { get => caption; set => caption = value; }

        /// <summary>
        /// Gets or sets the mutable data value type. This defines the actual data type.
        /// Important - when setting this to specific types such as Long, Integer, Single as opposed to Real, what it really means to a client is very different.
        /// </summary>
        public DataValueType ValueType { get => valueType; set => valueType = value; }

        /// <summary>
        /// Gets a dictionary type of attributes which contain metadata for column. It is up to the client to know how to interpret these properties
        /// </summary>
        public IDictionary<string, string> Attributes
        {
            get { return attributes; }
        }

        /// <summary>
        /// Stays null until it is set. The setter copies the given sequence into an array, so later
        /// changes to the source do not show, and a null value throws.
        /// </summary>
        internal IReadOnlyList<string> RelationPath
        {
            get { return relationPath; }
            set { relationPath = value.ToArray(); }
        }

        /// <summary>
        /// True only when the "Elteno.HideInUI" attribute equals "true", ignoring case. A missing
        /// or other value means false.
        /// </summary>
        internal bool HideInUi
        {
            get { return Attributes.TryGetValue("Elteno.HideInUI", out var s) && bool.TrueString.Equals(s, StringComparison.OrdinalIgnoreCase); }
        }

        /// <summary>
        /// Gets a dictionary of user defined attributes.
        /// </summary>
        public IDictionary<string, string> UserDefinedAttributes
        {
            get { return userDefinedAttributes; }
        }

        private bool GetBoolAttribute(string key, bool defaultValue)
        {
            if (attributes.TryGetValue(key, out var s) && bool.TryParse(s, out var value))
                return value;
            return defaultValue;
        }

        /// <summary>
        /// Returns an immutable version of this.
        /// </summary>
        /// <returns>Immutable version of the current data column schema.</returns>
        public DataColumnSchema AsImmutable()
        {
            // The attribute dictionaries are passed on as they are, not copied here.
            return new DataColumnSchema(Name, UniqueDisplayName, Caption, DisplayName, ValueType, Attributes, UserDefinedAttributes);
        }

        /// <summary>
        /// Falls back from DisplayName to Name to "", so the result is never null.
        /// </summary>
        internal string GetDisplayName()
        {
            return DisplayName ??
                   Name ??
                   string.Empty;
        }
    }
}
