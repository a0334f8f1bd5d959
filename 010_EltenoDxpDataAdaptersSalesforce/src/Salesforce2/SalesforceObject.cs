namespace Elteno.Dxp.Data.Adapters.Salesforce.Salesforce2
{
    using System.Collections.Generic;

    /// <summary>
    /// Class for Json de-serialization
    /// </summary>
    internal class SalesforceObject
    {
        /// <summary>
        /// Gets or sets the queryable s objects. This list can be quite long so it can take a while to de-serialize.
        /// </summary>
        public List<SalesforceObjectField> SObjects { get; set; }
    }
}
