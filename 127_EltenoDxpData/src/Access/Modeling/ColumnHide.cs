using System;
using System.Xml;

using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Data.Access.Modeling
{
    /// <summary>
    /// Contains a hide.
    /// </summary>
    [Serializable]
    internal sealed class ColumnHide : XmlSerializableObject
    {
        /// <summary>
        /// <see cref="XmlSerializableObject.WriteToXmlCore"/>
        /// </summary>
        /// <param name="writer"></param>
        protected override void WriteToXmlCore(XmlWriter writer)
        {
            writer.WriteStartElement(XmlName);
            
            // The name is written encoded, matching the other column classes.
            writer.WriteElementStringEncoded(ColumnNameName, this.columnName);
            
            writer.WriteEndElement();
        }


        #region Constructors

        /// <summary>
        /// Re-create a hide <see cref="XmlElement"/>, for internal use only
        /// </summary>
        /// <param name="element">An <see cref="XmlElement"/> representing the versioned object.</param>
        public ColumnHide(XmlElement element)
        {
            // A missing ColumnName element gives a null name; nothing is validated.
            this.columnName = element.ReadElementString(ColumnNameName, null);
        }

        /// <summary>
        /// Creates a new <see cref="ColumnHide"/>, for internal use only.
        /// </summary>
        /// <param name="columnName">The name of the column.</param>
        public ColumnHide(string columnName)
        {
            this.columnName = columnName;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the hidden column's name.
        /// </summary>
        public string ColumnName { get { return this.columnName; } }


        #endregion

        #region Fields

        private readonly string columnName;
        
        #endregion
        /// <summary>
        /// The expected xml name.
        /// </summary>
        public const string XmlName = "ColumnHide";
        /// <summary>
        /// The expected xml name of the column's name.
        /// </summary>
        public const string ColumnNameName = "ColumnName";
        /// <summary>
        /// The expected xml name of the collection holding the hides.
        /// </summary>
        public const string ColumnsHiddenName = "ColumnsHidden";
    }
}
