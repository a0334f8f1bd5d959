namespace Elteno.Dxp.Data.Adapters.Internals.TreeData.DataTree
{
    /// <summary>
    /// Types of nodes in data tree and common types of properties in generic hierarchical trees for data.
    /// </summary>
    public enum DataTreeNodeType
    {
        /// <summary>
        /// Null for none type. Used as initial state in JSON reader.
        /// </summary>
        None = 0,

        /// <summary>
        /// A node with children. Child are either unnamed or named properties.
        /// </summary>
        Object = 1,

        /// <summary>
        /// A node with an unnamed lists of children.
        /// </summary>
        Array = 2,

        /// <summary>
        /// An object constructor. e.g. <code>new Date()</code>.
        /// </summary>
        Constructor = 3,

        /// <summary>
        /// A named property with a single value.
        /// </summary>
        Property = 4,

        /// <summary>
        /// A comment. Not serialized or deserialized so probably not used very much.
        /// </summary>
        Comment = 5,

        /// <summary>
        /// An integer. In XML this would represent an attribute.
        /// </summary>
        Integer = 6, // XML attribute values

        /// <summary>
        /// Floating point number.
        /// </summary>
        Float = 7,

        /// <summary>
        /// A string value.
        /// </summary>
        String = 8,

        /// <summary>
        /// A Boolean value.
        /// </summary>
        Boolean = 9,

        /// <summary>
        /// A null value.
        /// </summary>
        Null = 10,

        /// <summary>
        /// An undefined value. Used in some APIs for missing values.
        /// </summary>
        Undefined = 11,

        // Types for leaf nodes to get back the same data
        /// <summary>
        /// A <see cref="System.DateTime"/>.
        /// </summary>
        Date = 12,

        /// <summary>
        /// A raw wrapper. Inline JSON as-is, bypassing parsing mechanism.
        /// </summary>
        Raw = 13,

        /// <summary>
        /// An array of bytes.
        /// </summary>
        Bytes = 14,

        /// <summary>
        /// A <see cref="System.Guid"/>.
        /// </summary>
        Guid = 15,

        /// <summary>
        /// A <see cref="System.Uri"/>.
        /// </summary>
        Uri = 16,

        /// <summary>
        /// A <see cref="System.TimeSpan"/>.
        /// </summary>
        TimeSpan = 17,
    }
}
