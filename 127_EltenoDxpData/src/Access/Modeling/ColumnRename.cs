using System;
using System.Xml;

using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Data.Access.Modeling
{
    /// <summary>
    /// Contains a column's original and renamed name.
    /// </summary>
    [Serializable]
    internal sealed class ColumnRename : XmlSerializableObject
    {
        /// <summary>
        /// <see cref="XmlSerializableObject.WriteToXmlCore"/>
        /// </summary>
        /// <param name="writer"></param>
        protected override void WriteToXmlCore(XmlWriter writer)
        {
            writer.WriteStartElement(XmlName);

            // Both names are written encoded, matching how the other column classes write names.
            writer.WriteElementStringEncoded(OriginalColumnNameName, this.originalColumnName);
            writer.WriteElementStringEncoded(RenamedColumnNameName, this.renamedColumnName);

            writer.WriteEndElement();
        }

        #region Constructors

        /// <summary>
        /// Re-create a column rename from an <see cref="XmlElement"/>, for internal use only
        /// </summary>
        /// <param name="element">An <see cref="XmlElement"/> representing the versioned object.</param>
        public ColumnRename(XmlElement element)
        {
            this.originalColumnName = element.ReadElementString(OriginalColumnNameName, null);
            // If no renamed name is stored, the original name is used, so the rename reads back as
            // a no-op.
            this.renamedColumnName = element.ReadElementString(RenamedColumnNameName, this.originalColumnName);
        }

        /// <summary>
        /// Creates a new <see cref="ColumnRename"/>, for internal use only.
        /// </summary>
        /// <param name="originalColumnName">The original name of the column.</param>
        /// <param name="renamedColumnName">The renamed name of the column.</param>
        public ColumnRename(string originalColumnName, string renamedColumnName)
        {
            this.originalColumnName = originalColumnName;
            this.renamedColumnName = renamedColumnName;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the original column name.
        /// </summary>
        public string OriginalColumnName { get { return this.originalColumnName; } }

        /// <summary>
        /// Gets the renamed/new column name.
        /// </summary>
        public string RenamedColumnName { get { return this.renamedColumnName; } }

        #endregion

        #region Methods
#pragma warning disable 1591
        public const string XmlName = "ColumnRename";
        public const string OriginalColumnNameName = "OriginalColumnName";
        public const string RenamedColumnNameName = "RenamedColumnName";
        public const string ColumnRenamesName = "ColumnRenames";
        public const string HierarchyRenamesName = "HierarchyRenames";
#pragma warning restore 1591
        #endregion

        #region Private fields

        private readonly string originalColumnName;
        private readonly string renamedColumnName;

        #endregion
    }
}
