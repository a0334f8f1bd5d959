using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Elteno.Dxp.Data.Adapters.Internals;
using Elteno.Dxp.Data.Adapters.Mdolap;
using Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Environment;
using Elteno.Dxp.Data.Adapters.SapBw.Properties;

namespace Elteno.Dxp.Data.Adapters.SapBw
{
    using DataTable = System.Data.DataTable;
    using DataRow = System.Data.DataRow;
    /// <summary>
    /// Handles customized formatting of NVIZ dimensions.
    /// </summary>
    internal sealed class CustomValueDisplayFormat : ValueDisplayFormat
    {
        /// <summary>
        /// Create a new instance.
        /// </summary>
        private CustomValueDisplayFormat(string formatString, IList<object> format, IDictionary<string, MemberPropertyInfo> memberProperties)
        {
            this.FormatString = formatString;
            this.format = format;
            this.memberProperties = memberProperties;
        }

        /// <summary>
        /// For internal use only. If we cannot match a CD, we keep the external list identifier in an invalid object of this class.
        /// </summary>
        /// <param name="formatString">External list identifier.</param>
        private CustomValueDisplayFormat(string formatString)
        {
            this.FormatString = formatString;
            // An empty list makes Invalid true, since a compiled format holds at least one part.
            this.format = new List<object>(); // This is not strictly needed, but it allows Compile(...) to also return an empty list if we were to return it from that method.
            // Null member properties make AddDimensionPropertyIdentifiersTo and PrepareMetadata
            // throw for an invalid instance.
            this.memberProperties = null;
        }

        /// <summary>
        /// The external list identifier for this format.
        /// </summary>
        internal override string ExternalString { get { return "$" + this.FormatString; } }

        /// <summary>
        /// Whether this format failed to compile.
        /// </summary>
        internal override bool Invalid { get { return this.format.Count == 0; } }

        /// <summary>
        /// Gets the format string.
        /// </summary>
        internal string FormatString { get; }

        /// <summary>
        /// Factory method. Create an object of this class if the format has valid syntax.
        /// </summary>
        /// <param name="externalString">External list identifier.</param>
        /// <param name="metadata">The metadata to lookup dimension properties (attributes).</param>
        /// <param name="errorMessages">A list of error messages.</param>
        /// <returns>An instance of <see cref="CustomValueDisplayFormat"/>.</returns>
        internal static CustomValueDisplayFormat Make(string externalString, SapBwMetadata metadata, out IList<string> errorMessages)
        {
            IList<object> format;
            IDictionary<string, MemberPropertyInfo> memberProperties;
            // Any error message gives an invalid instance that keeps only the original string.
            return !Compile(externalString, metadata, out format, out memberProperties, out errorMessages) ? new CustomValueDisplayFormat(externalString) : new CustomValueDisplayFormat(externalString, format, memberProperties);
        }

        /// <summary>
        /// Create a new instance with the same properties as this instance.
        /// </summary>
        /// <returns>An instance of <see cref="CustomValueDisplayFormat"/>.</returns>
        internal CustomValueDisplayFormat Remake(SapBwMetadata metadata, out IList<string> errorMessages)
        {
            return Make(this.FormatString, metadata, out errorMessages);
        }

        /// <summary>
        /// Add the member property identifiers to the supplied collection.
        /// </summary>
        /// <param name="dimensionPropertiesIdentifiers">The collection of dimension property identifiers.</param>
        internal override void AddDimensionPropertyIdentifiersTo(SortedSet<string> dimensionPropertiesIdentifiers)
        {
            if (this.memberProperties == null)
            {
                throw ExceptionHelper.InvalidOperation("Member properties not valid. Compile(...) was probably not called.");
            }
            foreach (MemberPropertyInfo memberPropertyInfo in this.memberProperties.Values)
            {
                dimensionPropertiesIdentifiers.Add(memberPropertyInfo.MemberProperty.UniqueIdentifier);
            }
        }

        /// <summary>
        /// Stores a reference to the column in each row storing a dimension property (attribute) by its name.
        /// </summary>
        /// <param name="dataTable">The data table to use.</param>
        internal override void PrepareMetadata(DataTable dataTable)
        {
            if (this.memberProperties == null)
            {
                throw ExceptionHelper.InvalidOperation("Member properties not valid. Compile(...) was probably not called.");
            }
            foreach (MemberPropertyInfo memberPropertyInfo in this.memberProperties.Values)
            {
                // A null table or missing column sets the index to -1, and Format would then fail
                // on that index.
                memberPropertyInfo.ColumnIndex = dataTable?.Columns.IndexOf(memberPropertyInfo.ColumnName) ?? -1;
            }
        }

        /// <summary>
        /// Get the string value of the dimension that is set by the format.
        /// </summary>
        /// <param name="displayName">The display name (caption) of the member.</param>
        /// <param name="uniqueName">The member ID.</param>
        /// <param name="row">The row holding the attributes.</param>
        /// <returns>The string of the dimension.</returns>
        internal override object Format(string displayName, string uniqueName, DataRow row)
        {
            // Parts are appended in compile order: literal text, attribute values, or the member
            // key or caption.
            StringBuilder result = new StringBuilder(1024);
            foreach (object item in this.format)
            {
                // If it's a string we insert it unchanged, if it's an attribute (dimension property) we insert its string value.
                if (item is StringBuilder builder)
                {
                    result.Append(builder);
                }
                else if (item is MemberPropertyInfo memberProperty)
                {
                    object value = row.ItemArray[memberProperty.ColumnIndex];
                    // A DBNull attribute value is written as the text "<null>".
                    result.Append(value is DBNull ? "<null>" : value.ToString());
                }
                else if (item is KeyOrText keyOrText)
                {
                    result.Append(keyOrText.IsKey ? StandardValueDisplayFormat.GetKey(uniqueName) : displayName);
                }
                else
                {
                    throw ExceptionHelper.InvalidOperation("Illegal switch: " + item.GetType().Name);
                }
            }
            return result.ToString();
        }

        /// <summary>
        /// Determine if this instance is equal to another instance of the same type.
        /// </summary>
        /// <param name="obj">Another instance.</param>
        /// <returns>Whether the instances are equal.</returns>
        protected override bool EqualsCore(object obj)
        {
            CustomValueDisplayFormat instance = obj as CustomValueDisplayFormat;
            // Equality uses only the format string, so a valid and an invalid instance built from
            // the same text are equal.
            return instance != null ? this.FormatString == instance.FormatString : false;
        }

        /// <summary>
        /// Return a hash code for this instance.
        /// </summary>
        /// <returns>The hash code.</returns>
        protected override int GetHashCodeCore()
        {
            return this.FormatString.GetHashCode();
        }

        /// <summary>
        /// Find dimension references (surrounded by curly braces) and check if they are legal and can be found in the metadata.
        /// Escaped dimension references and escape sequences will be translated.
        /// </summary>
        private static bool Compile(string text, SapBwMetadata metadata, out IList<object> compiledFormat, out IDictionary<string, MemberPropertyInfo> referencedMemberProperties, out IList<string> errorMessages)
        {
            referencedMemberProperties = new Dictionary<string, MemberPropertyInfo>();
            compiledFormat = new List<object>();
            errorMessages = new List<string>();

            // Check for empty or null.
            if (string.IsNullOrEmpty(text))
            {
                errorMessages.Add(Resources.CustomValueDisplayFormatIsEmpty);
                return false;
            }

            // Indexes to current spot and the end of the list identifier string.
            int i = 0;
            int n = text.Length;

            // Create a collection that can be used to form the translated list identifier.
            StringBuilder builder = new StringBuilder();

            // Examine every character of the string.
            while (i < n)
            {
                // A literal escape sequence is initiated by a "\", which must be followed by another character.
                char c = text[i++];
                // A backslash makes the next character literal, so "\{" adds a "{" instead of
                // starting a reference.
                if (c == '\\')
                {
                    if (i == n)
                    {
                        errorMessages.Add(Resources.CustomValueDisplayFormatUnterminatedEscapeSequence);
                        return false;
                    }
                    builder.Append(text[i++]);
                    continue;
                }

                // Dimension references are initiated by a "{".
                if (c != '{')
                {
                    builder.Append(c);
                    continue;
                }

                // Read the dimension name until a "}" is spotted, all escape sequences starting with "\" will be skipped.
                StringBuilder memberPropertyIdentifier = new StringBuilder();
                // Inside braces a backslash also escapes the next character, so "\}" becomes part
                // of the name.
                while (i < n && text[i] != '}')
                {
                    if (text[i] == '\\')
                    {
                        if (i + 1 == n)
                        {
                            errorMessages.Add(Resources.CustomValueDisplayFormatUnterminatedEscapeSequence);
                            return false;
                        }
                        memberPropertyIdentifier.Append(text[++i]);
                    }
                    else
                    {
                        memberPropertyIdentifier.Append(text[i]);
                    }
                    ++i;
                }

                // Check for unterminated sequence, for example "#{Attribute". We must look for the "}" since it's a property reference.
                if (i == n)
                {
                    errorMessages.Add(Resources.CustomValueDisplayFormatUnterminatedIdentifier);
                    return false;
                }

                // We found the closing "}", so we can move to the first character after.
                ++i;

                // Special cases "Key" and "Text".
                string memberPropertyIdentifierString = memberPropertyIdentifier.ToString();
                // Only these three spellings each are special; other casings are looked up as
                // attribute names.
                switch (memberPropertyIdentifierString)
                {
                    case "Key":
                    case "key":
                    case "KEY":
                        if (builder.Length > 0)
                        {
                            // Pending literal text is flushed first so parts keep their order in
                            // the output.
                            compiledFormat.Add(builder);
                            builder = new StringBuilder();
                        }
                        compiledFormat.Add(new KeyOrText(true));
                        continue;
                    case "Text":
                    case "text":
                    case "TEXT":
                        if (builder.Length > 0)
                        {
                            compiledFormat.Add(builder);
                            builder = new StringBuilder();
                        }
                        compiledFormat.Add(new KeyOrText(false));
                        continue;
                }

                // Translate the dimension refrence into the corresponding dimension property (attribute). It must have a valid unique name.
                if (!(metadata.LookUpDimensionProperty(memberPropertyIdentifierString) is MdolapMemberPropertyMetadata memberProperty))
                {
                    errorMessages.Add(Localization.Format(Resources.ValueDisplayFormatUndefinedIdentifier, memberPropertyIdentifierString));
                    // An unknown name is recorded and compiling continues, so all unknown names
                    // are reported; the result is still invalid.
                    continue;
                }

                // Create a structure with member property information.
                MemberPropertyInfo info = new MemberPropertyInfo { MemberProperty = memberProperty, ColumnName = CreateColumnName(memberProperty) };

                // We need to map from the dimension property reference to the member property since multiple references can refer to the same property.
                referencedMemberProperties[info.MemberProperty.UniqueIdentifier] = info;

                // Create a list of objects (strings, properties etc.) defining how to create the resulting string formatting from any cube cell.
                if (builder.Length > 0)
                {
                    compiledFormat.Add(builder);
                    builder = new StringBuilder();
                }
                compiledFormat.Add(info);
            }

            // Add anything remaining to the result list.
            if (builder.Length > 0)
            {
                // Example: "{Key} - {Text}" compiles to key, literal " - ", text.
                compiledFormat.Add(builder);
            }

            return errorMessages.Count == 0;
        }

        /// <summary>
        /// Create the name of the column that holds the supplied member property.
        /// </summary>
        /// <param name="memberProperty">The member property.</param>
        /// <returns>The column name identifying the attribute.</returns>
        private static string CreateColumnName(MdolapMemberPropertyMetadata memberProperty)
        {
            // Must build the same column name as AttributeValueDisplayFormat so both find the same
            // data column.
            StringBuilder builder = new StringBuilder(string.IsNullOrWhiteSpace(memberProperty.LevelUniqueIdentifier) ? memberProperty.HierarchyUniqueIdentifier : memberProperty.LevelUniqueIdentifier);
            builder.Append('.').Append(MdolapUtilityMethods.MakeMdxSafeName(memberProperty.Name));
            return builder.ToString();
        }

        private sealed class KeyOrText
        {
            internal KeyOrText(bool isKey)
            {
                this.IsKey = isKey;
            }

            internal bool IsKey { get; }
        }

        private sealed class MemberPropertyInfo
        {
            internal MdolapMemberPropertyMetadata MemberProperty { get; set; }
            internal string ColumnName { get; set; }
            internal int ColumnIndex { get; set; }
        }

        private readonly IDictionary<string, MemberPropertyInfo> memberProperties;
        private readonly IList<object> format;
    }
}
