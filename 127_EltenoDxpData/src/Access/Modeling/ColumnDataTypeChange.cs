using System.ComponentModel;
using System.Xml;

using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Data.Access.Modeling
{
    /// <summary>
    /// Describes the previous and new column data type.
    /// </summary>
    [ImmutableObject(true)]
    internal sealed class ColumnDataTypeChange : XmlSerializableObject
    {
        #region Constructors

        /// <summary>
        /// Re-create a column data type change <see cref="XmlElement"/>, for internal use only
        /// </summary>
        /// <param name="element">An <see cref="XmlElement"/> representing the versioned object.</param>
        public ColumnDataTypeChange(XmlElement element)
        {
            columnName = element.ReadElementString(ColumnNameXmlName, (string)null);
            // The column name is required when reading; the type names are not checked here but
            // passed straight to FromTypeName.
            Robustness.Validate(columnName != null, "Missing element '{0}'.".Printf(ColumnNameXmlName));

            string originalTypeName = element.ReadElementString(OriginalTypeXmlName, (string)null);
            string newTypeName = element.ReadElementString(NewTypeXmlName, (string)null);

            originalType = DataValueType.FromTypeName(originalTypeName);
            newType = DataValueType.FromTypeName(newTypeName);
        }

        /// <summary>
        /// Creates a new <see cref="ColumnDataTypeChange"/>, for internal use only.
        /// </summary>
        /// <param name="columnName">The name of the column that got changed.</param>
        /// <param name="originalType">The original type of the column.</param>
        /// <param name="newType">The new type of the column.</param>
        public ColumnDataTypeChange(string columnName, DataValueType originalType, DataValueType newType)
        {
            Robustness.ValidateArgumentNotNull("columnName", columnName);
            Robustness.ValidateArgumentNotNull("originalType", originalType);
            Robustness.ValidateArgumentNotNull("newType", newType);

            this.columnName = columnName;
            this.originalType = originalType;
            this.newType = newType;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the name of the changed column.
        /// </summary>
        public string ColumnName { get { return this.columnName; } }

        /// <summary>
        /// Gets the original colum type.
        /// </summary>
        public DataValueType OriginalType { get { return this.originalType; } }

        /// <summary>
        /// Gets the new column type.
        /// </summary>
        public DataValueType NewType { get { return this.newType; } }

        #endregion

        #region Methods

        #region Serialization

        /// <summary>
        /// Gets the name to store the change.
        /// </summary>
        public const string ColumnDataTypeChangesName = "ColumnDataTypeChanges";

        /// <summary>
        /// The element to write the instance to.
        /// </summary>
        public const string XmlName = "ColumnDataTypeChange";
        private const string ColumnNameXmlName = "ColumnName";
        private const string OriginalTypeXmlName = "OriginalType";
        private const string NewTypeXmlName = "NewType";

        /// <summary>
        /// Writes the changes to the element.
        /// </summary>
        /// <param name="writer">The XML writer to which the xml representation of this object should be written.</param>
        protected override void WriteToXmlCore(XmlWriter writer)
        {
            writer.WriteStartElement(XmlName);

            // Only the column name is written encoded; type names are written as they are.
            writer.WriteElementStringEncoded(ColumnNameXmlName, this.columnName);
            writer.WriteElementString(OriginalTypeXmlName, this.originalType.TypeName);
            writer.WriteElementString(NewTypeXmlName, this.newType.TypeName);

            writer.WriteEndElement(); // XmlName
        }
        #endregion

        #endregion

        #region Private fields

        private readonly string columnName;
        private readonly DataValueType originalType;
        private readonly DataValueType newType;

        #endregion
    }
}
