/*
 * Mutable holder that pairs a description with the DataConnectionLinkBuilder to use when a data
 * adapter is created. Both values are set by the constructor and can be replaced through the
 * properties, with no validation.
 */
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Data.Access.Modeling;
using Elteno.Dxp.Internal.Utilities;
using System.Diagnostics.CodeAnalysis;
using Elteno.Dxp.Xml;

#pragma warning disable 1591

namespace Elteno.Dxp.Data.Access.Adapters
{
    /// <summary>
    /// Holds what desciption and what connection link builder to be used when creating a data adapter.
    /// </summary>
    internal class DataConnectionSettingsBuilder
    {
        private string description;
        private DataConnectionLinkBuilder dataConnectionLinkBuilder;

        /// <summary>
        /// Creates a new instance of the <see cref="DataConnectionSettingsBuilder"/> class.
        /// </summary>
        /// <param name="description">The description for the settings.</param>
        /// <param name="dataConnectionLinkBuilder">The data connection link builder.</param>
        public DataConnectionSettingsBuilder(string description, DataConnectionLinkBuilder dataConnectionLinkBuilder)
        {
            // Stored as given, so null is accepted for either argument.
            this.description = description;
            this.dataConnectionLinkBuilder = dataConnectionLinkBuilder;
        }

        /// <summary>
        /// The desription to be used.
        /// </summary>
        public string Description
        {
            get
            {
                return description;
            }

            set
            {
                // Replacing the value sends no notification, so holders of this instance see the
                // new description only on their next read.
                description = value;
            }
        }

        /// <summary>
        /// A data connection link builder to use.
        /// </summary>
        public DataConnectionLinkBuilder DataConnectionLinkBuilder
        {
            get
            {
                return dataConnectionLinkBuilder;
            }

            set
            {
                dataConnectionLinkBuilder = value;
            }
        }
    }
}
#pragma warning restore 1591
