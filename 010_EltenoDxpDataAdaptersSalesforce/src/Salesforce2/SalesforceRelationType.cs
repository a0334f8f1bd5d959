namespace Elteno.Dxp.Data.Adapters.Salesforce.Salesforce2
{
    /// <summary>
    /// Enumeration of all known relation types.
    /// </summary>
    internal enum SalesforceRelationType
    {
        /// <summary>
        /// A relation from a parent to a child.
        /// </summary>
        ParentToChildRelation = 0x0,

        /// <summary>
        /// A relation from a child to a parent
        /// </summary>
        ChildToParentRelation = 0x1,

        /// <summary>
        /// No relation found.
        /// </summary>
        None = 0x2,

        /// <summary>
        /// Known relation, but is not supported.
        /// </summary>
        NotSupported = 0x3,

        /// <summary>
        /// A relation that the user defined between two objects.
        /// </summary>
        CustomRelation = 0x4
    }
}
