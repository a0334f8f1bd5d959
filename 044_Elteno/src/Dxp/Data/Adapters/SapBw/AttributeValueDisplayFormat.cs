using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Adapters.Internals;
using Elteno.Dxp.Data.Adapters.Mdolap;
using Elteno.Dxp.Data.Adapters.SapBw.Properties;

namespace Elteno.Dxp.Data.Adapters.SapBw
{
    using DataTable = System.Data.DataTable;
    using DataRow = System.Data.DataRow;
    /// <summary>
    /// Handles customized formatting of NVIZ attribute values.
    /// </summary>
    internal sealed class AttributeValueDisplayFormat : ValueDisplayFormat
    {
        /// <summary>
        /// Create a new instance.
        /// </summary>
        /// <param name="attribute">The SapBw attribute to use.</param>
        internal AttributeValueDisplayFormat(MdolapMemberPropertyMetadata attribute)
        {
            this.attribute = attribute;
            // The column name is the level identifier, or the hierarchy identifier when the level
            // has none, then "." and the MDX-safe attribute name; it must match the column name
            // that CustomValueDisplayFormat.CreateColumnName builds for the same property.
            System.Text.StringBuilder builder = new System.Text.StringBuilder(string.IsNullOrWhiteSpace(attribute.LevelUniqueIdentifier) ? attribute.HierarchyUniqueIdentifier : attribute.LevelUniqueIdentifier);
            builder.Append('.').Append(MdolapUtilityMethods.MakeMdxSafeName(attribute.Name));
            this.attributeColumnName = builder.ToString();
        }

        /// <summary>
        /// For internal use only. If we cannot match an attribute, we keep the external list identifier in an invalid object of this class.
        /// </summary>
        /// <param name="formatString">External list identifier.</param>
        private AttributeValueDisplayFormat(string formatString)
        {
            // An instance built here has no attribute, so Invalid is true and ExternalFormat
            // returns this string unchanged, which keeps the user's identifier for a later Remake.
            this.invalidExternalString = formatString;
        }

        /// <summary>
        /// The external list identifier for this format.
        /// </summary>
        internal override string ExternalString { get { return "#" + this.ExternalFormat; } }

        /// <summary>
        /// Whether this format failed to compile.
        /// </summary>
        internal override bool Invalid { get { return this.attribute == null; } }

        /// <summary>
        /// The external list identifier or the fallback if the format is illegal.
        /// </summary>
        private string ExternalFormat { get { return this.invalidExternalString ?? CreateExternalRepresentation(this.attribute.UniqueIdentifier, this.attribute.Caption); } }

        /// <summary>
        /// Factory method. Create an object of this class if the external format has valid syntax.
        /// </summary>
        /// <param name="externalString">External list identifier.</param>
        /// <returns>An instance of <see cref="AttributeValueDisplayFormat"/>.</returns>
        internal static AttributeValueDisplayFormat Make(string externalString, SapBwMetadata metadata, out string errorMessage)
        {
            string uniqueName;
            string caption;
            // Throws InvalidOperationException when the string has no single unescaped '#'; that
            // exception is not caught here.
            UnpackExternalRepresentation(externalString, out uniqueName, out caption);

            // A lookup that finds nothing, or finds a property of another type, both end in the
            // invalid instance below.
            MdolapMemberPropertyMetadata attribute = metadata.LookUpDimensionProperty(uniqueName) as MdolapMemberPropertyMetadata;
            if (attribute != null)
            {
                errorMessage = null;
                return new AttributeValueDisplayFormat(attribute);
            }

            errorMessage = Localization.Format(Resources.ValueDisplayFormatUndefinedAttribute, caption, uniqueName);
            // The whole external string is kept, not the unpacked parts, so Remake can retry the
            // lookup against new metadata.
            return new AttributeValueDisplayFormat(externalString);
        }

        /// <summary>
        /// Create a new instance with the same properties as this instance.
        /// </summary>
        /// <returns>An instance of <see cref="AttributeValueDisplayFormat"/>.</returns>
        internal AttributeValueDisplayFormat Remake(SapBwMetadata metadata, out string errorMessage)
        {
            // Rebuilding from ExternalFormat works for both valid and invalid instances, because
            // an invalid one returns its stored string.
            return Make(this.ExternalFormat, metadata, out errorMessage);
        }

        /// <summary>
        /// Add the attribute identifier to the supplied collection.
        /// </summary>
        /// <param name="dimensionPropertiesIdentifiers">The collection of dimension property identifiers.</param>
        internal override void AddDimensionPropertyIdentifiersTo(SortedSet<string> dimensionPropertiesIdentifiers)
        {
            // Only valid instances have an attribute; calling this on an invalid instance
            // dereferences null.
            dimensionPropertiesIdentifiers.Add(this.attribute.UniqueIdentifier);
        }

        /// <summary>
        /// Stores a reference to the column that represents the attribute.
        /// </summary>
        /// <param name="dataTable">The data table to use.</param>
        internal override void PrepareMetadata(System.Data.DataTable dataTable)
        {
            // A null table or a missing column leaves the index at -1, which makes Format throw.
            this.attributeColumnIndex = dataTable?.Columns.IndexOf(this.attributeColumnName) ?? -1;
        }

        /// <summary>
        /// Get the attribute member property with the supplied unique identifier (ID).
        /// </summary>
        /// <param name="displayName">The display name (caption) of the member.</param>
        /// <param name="uniqueName">The member ID.</param>
        /// <param name="row">The row holding the attribute.</param>
        /// <returns>The string of the attribute.</returns>
        internal override object Format(string displayName, string uniqueName, System.Data.DataRow row)
        {
            if (this.attributeColumnIndex == -1)
            {
                throw ExceptionHelper.InvalidOperation("Attribute index is not valid. PrepareMetadata was probably not called.");
            }

            // A DBNull value is returned as is, so callers can tell a missing attribute from an
            // empty string.
            object item = row.ItemArray[this.attributeColumnIndex];
            if (item is DBNull)
            {
                return item;
            }
            return item.ToString();
        }

        /// <summary>
        /// Determine if this instance is equal to another instance of the same type.
        /// </summary>
        /// <param name="obj">Another instance.</param>
        /// <returns>Whether the instances are equal.</returns>
        protected override bool EqualsCore(object obj)
        {
            AttributeValueDisplayFormat instance = obj as AttributeValueDisplayFormat;
            if (instance == null)
            {
                return false;
            }

            // First deal with the situation that one or both of the objects are invalid.
            if (this.attribute == null)
            {
                // Two invalid instances are equal only when they came from the same external
                // string; a valid and an invalid instance are never equal.
                return instance.attribute == null && this.invalidExternalString == instance.invalidExternalString;
            }
            return instance.attribute != null && this.attribute.UniqueIdentifier == instance.attribute.UniqueIdentifier;
        }

        /// <summary>
        /// Return a hash code for this instance.
        /// </summary>
        /// <returns>The hash code.</returns>
        protected override int GetHashCodeCore()
        {
            // Uses the same key as EqualsCore, so equal instances hash alike.
            return (this.attribute != null ? this.attribute.UniqueIdentifier : this.invalidExternalString).GetHashCode();
        }

        /// <summary>
        /// Combine the arguments into the external representation of an attribute value display format.
        /// </summary>
        /// <param name="uniqueName">The MDX unique name.</param>
        /// <param name="caption">The caption (or user name).</param>
        /// <returns>A packed string representation.</returns>
        /// <example>'CreateExternalRepresentation("[0CALMONTH]", "Month") -> "[0CALMONTH]#Month"'.</example>
        private static string CreateExternalRepresentation(string uniqueName, string caption)
        {
            // Since we use the "#" character as delimiter the user may have inserted this character.
            // If so, they will be escaped for the external representation because we need to keep them for metadata matching.
            return uniqueName.Replace("#", "##") + "#" + caption.Replace("#", "##");
        }

        /// <summary>
        /// Upacks the external (packed) representation of a CD and returns the unique name and caption.
        /// </summary>
        /// <param name="externalString">The external representation.</param>
        /// <param name="uniqueName">The MDX unique name.</param>
        /// <param name="caption">The user defined caption (also called the user name).</param>
        /// <example>'UnpackExternalRepresentation("[0CALMONTH]#Month", out uniqueName, out caption) -> uniqueName = "[0CALMONTH]" and caption = "Month"'.</example>
        private static void UnpackExternalRepresentation(string externalString, out string uniqueName, out string caption)
        {
            // Scans for the first '#' that is not part of a "##" pair; that one splits unique name
            // from caption, and "##" in either part turns back into "#".
            int i = 0;
            while (i < externalString.Length)
            {
                if (externalString[i] == '#')
                {
                    if (i + 1 < externalString.Length && externalString[i + 1] == '#')
                    {
                        // Skipping both characters keeps the second '#' of a pair from being taken
                        // as the delimiter.
                        i += 2; // Endures two '#' as part of the name.
                    }
                    else
                    {
                        uniqueName = externalString.Substring(0, i).Replace("##", "#");
                        caption = externalString.Substring(i + 1).Replace("##", "#");
                        return;
                    }
                }
                else
                {
                    i++;
                }
            }
            // Reached when the string holds no lone '#', including the empty string.
            throw new InvalidOperationException("UnpackExternalRepresentation: The external representation is illegal: " + externalString);
        }

        private readonly MdolapMemberPropertyMetadata attribute;
        private readonly string attributeColumnName;
        private int attributeColumnIndex;
        private readonly string invalidExternalString;
    }
}
