namespace Elteno.Dxp.Data.Tools
{
    using System;
    using System.Runtime.Serialization;
    using System.Text;
    using Elteno.Dxp.Framework.Persistence;
    using Elteno.Dxp.Internal.Utilities;

    /// <summary>
    /// The master methods used in Cluster Rows.
    /// </summary>
    [PersistenceVersion(2, 0)]
    [Serializable]
    internal sealed class MasterMethod : ISerializable, IEquatable<MasterMethod>
    {
        /// <summary>
        /// First x-axis item from X-start to X-end.
        /// </summary>
        public static readonly MasterMethod Ascending = new MasterMethod("Ascending");

        /// <summary>
        /// First x-axis item ascending from X-start to X-end, then descend (hump pattern).
        /// </summary>
        public static readonly MasterMethod AscendingDescending = new MasterMethod("AscenedingDescending");

        /// <summary>
        /// X-axis item with highest average from start to end.
        /// </summary>
        public static readonly MasterMethod AscendingFlat = new MasterMethod("AscendingFlat");

        /// <summary>
        /// Average value on x-axis on the middle item.
        /// </summary>
        public static readonly MasterMethod Average = new MasterMethod("Average");

        /// <summary>
        /// First x-axis item from X-start to X-end.
        /// </summary>
        public static readonly MasterMethod Descending = new MasterMethod("Descending");

        /// <summary>
        /// First x-axis item descending from X-start to X-end, then ascend (bowl pattern).
        /// </summary>
        public static readonly MasterMethod DescendingAscending = new MasterMethod("DescendingAscending");

        /// <summary>
        /// X-axis item with highest average from start to end.
        /// </summary>
        public static readonly MasterMethod DescendingFlat = new MasterMethod("DescendingFlat");

        /// <summary>
        /// X-axis item with lowest average from start to end.
        /// </summary>
        public static readonly MasterMethod FlatAscending = new MasterMethod("FlatAscending");

        /// <summary>
        /// X-axis item with lowest average from start to end.
        /// </summary>
        public static readonly MasterMethod FlatDescending = new MasterMethod("FlatDescending");

        /// <summary>
        /// Largest value on x-axis.
        /// </summary>
        public static readonly MasterMethod MaximumValue = new MasterMethod("MaximumValue");

        /// <summary>
        /// Average value on middle x-axis.
        /// </summary>
        public static readonly MasterMethod MeanValue = new MasterMethod("MeanValue");

        /// <summary>
        /// Smallest x-axis value.
        /// </summary>
        public static readonly MasterMethod MinimumValue = new MasterMethod("MinimumValue");
        /// <summary>
        /// The name is the identity: Equals compares only this string, and it is what gets
        /// persisted.
        /// </summary>
        private readonly string masterMethod;

        #region Constructors

        /// <summary>
        /// Private so the static fields above are the only instances built from code;
        /// deserialization creates more through the other constructor.
        /// </summary>
        private MasterMethod(string name)
        {
            Robustness.ValidateArgumentNotNullOrEmptyString("name", name);

            masterMethod = name;
        }

        private MasterMethod(SerializationInfo info, StreamingContext context)
        {
            // A deserialized instance is a new object, not one of the static fields, so compare
            // with Equals, not by reference.
            masterMethod = info.GetString("MasterMethod");
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the name of the server master method.
        /// </summary>
        public string Name
        {
            get { return masterMethod; }
        }
        
        #endregion
        #region IEquatable<MasterMethod> Members

        /// <inheritdoc />
        public bool Equals(MasterMethod other)
        {
            // Value equality on Name; a null argument is never equal.
            return other == null ? false : this.Name == other.Name;
        }

        #endregion

        #region ISerializable Members

        /// <inheritdoc />
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("MasterMethod", masterMethod);
        }

        #endregion Serialization
    }
}
