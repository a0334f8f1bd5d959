namespace Elteno.Dxp.Data.Adapters.Salesforce.Salesforce2
{
    using System.Linq;

    /// <summary>
    /// Class for Json de-serialization
    /// </summary>
    internal class SalesforceObjectField
    {
        /// <summary>
        /// Gets or sets the name field
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the queryable field
        /// </summary>
        public bool Queryable { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the field is custom.
        /// </summary>
        public bool Custom { get; set; }
    }
}
