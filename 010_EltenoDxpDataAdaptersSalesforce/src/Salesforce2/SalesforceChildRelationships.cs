namespace Elteno.Dxp.Data.Adapters.Salesforce.Salesforce2
{
    using System.Collections.Generic;

    /// <summary>
    /// Class for Json de-serialization
    /// </summary>
    internal class SalesforceChildRelationships
    {
        /// <summary>
        /// Gets or sets the SalesforceTableName
        /// Since we fetch records from child tables, we save the name of the table to enable for fetching the child columns.
        /// </summary>
        public string SalesforceTableName { get; set; }

        /// <summary>
        /// Gets or sets the ChildRelationships
        /// </summary>
        public List<SalesforceRelationInformation> ChildRelationships { get; set; }

        /// <summary>
        /// Gets or sets the fields
        /// </summary>
        public List<SalesforceRelationField> Fields { get; set; }
    }
}
