using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Data.Access.Adapters
{
    /// <summary>
    /// Defines a base class for database-based data adapters.
    /// </summary>
    [DataAccessApi]
    [ImmutableObject(true)]
    public abstract class DatabaseAdapter : DataAdapter
    {
        private readonly string? database;

        /// <summary>
        /// Constructor.
        /// </summary>
        protected DatabaseAdapter()
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="database">The identifier of the database to use.</param>
        protected DatabaseAdapter(string database)
        {
            this.database = database;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="adapterElement">The XML element that contains the data adapter representation.</param>
        protected DatabaseAdapter(XmlElement adapterElement)
        {
            // A missing Database element reads as an empty string, not null; only the
            // parameterless constructor leaves it null.
            database = adapterElement.ReadElementString("Database", string.Empty);
        }

        /// <summary>
        /// Gets the identifier of the used database.
        /// </summary>
        public string? Database
        {
            get { return database; }
        }

        /// <summary>
        /// Invoked by the ConnectionInfo public property.
        /// </summary>
        /// <returns>a DataSourceInfo instance</returns>
        protected override DataSourceInfo ConnectionInfoCore
        {
            // A new instance is made on each access; a null database is stored as a null value
            // under the "Database" key.
            get { return new DataSourceInfo(new Dictionary<string, string?>{{"Database", Database}}); }
        }

        /// <summary>
        /// <see cref="DataAdapter.WriteToXmlCore(System.Xml.XmlWriter)"/>
        /// </summary>
        protected override void WriteToXmlCore(XmlWriter writer)
        {
            // Base content is written first so the Database element follows it, in the order the
            // XML constructor reads back.
            base.WriteToXmlCore(writer);

            writer.WriteElementStringEncoded("Database", Database);
        }
    }
}
