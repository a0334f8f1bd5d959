using System;
using Elteno.Dxp.Framework.Persistence;
using System.Runtime.Serialization;
using Elteno.Dxp.Internal;


namespace Elteno.Dxp.Data.VirtualColumns
{
    /// <summary>
    /// Identifies an input to a virtual column. It is unique for a given
    /// virtual column. It is also persistable so that it can be migrated between
    /// different instances of a virtual column.
    /// </summary>
	[ApiVersion("2.2.0")]
	[PersistenceVersion(4, 30)]
	[Serializable]
	public sealed class VirtualColumnInputIdentifier : IComparable<VirtualColumnInputIdentifier>, ISerializable
	{
        /// <summary>
        /// Equality, hashing, ordering and persistence all depend only on this name.
        /// </summary>
        private readonly string name;

		[DoNotUseOutsideAssembly]
		internal VirtualColumnInputIdentifier(string name)
		{
			this.name = name;
		}
		
		#region IComparable<VirtualColumnInputIdentifier> Members

		/// <summary>
		/// Performs a comparison of this and other.
		/// </summary>
		/// <param name="other">The VirtualColumnInputIdentifier to compare to.</param>
		/// <returns>A value of 0 if they are equal, less than 0 if this is less than the other or more than 0 if this is greater than the other or the other is null.</returns>
        [ApiVersion("2.2.0")]
        public int CompareTo(VirtualColumnInputIdentifier other)
		{
			if (other == null)
			{
				// A non-null identifier sorts after null, matching the documented contract.
				return 1;
			}
			// Throws if this identifier's name is null; Equals and GetHashCode do accept a null
			// name.
			return this.name.CompareTo(other.name);
		}
		#endregion
		
		/// <summary>
		/// Determines whether the specified System.Object is equal to this instance.
		/// </summary>
		/// <param name="obj">The System.Object to compare with this instance.</param>
		/// <returns>true if the specified System.Object is equal to this instance, otherwise false.</returns>
        [ApiVersion("2.2.0")]
        public override bool Equals(object obj)
		{
			VirtualColumnInputIdentifier other = obj as VirtualColumnInputIdentifier;
			// object.Equals lets two identifiers with null names count as equal.
			return other != null && object.Equals(this.name, other.name);
		}

		/// <summary>
		/// Serves as a hash function for a particular type.
		/// </summary>
		/// <returns>A hash code for the current <see cref="T:System.Object"/>.</returns>
        [ApiVersion("2.2.0")]
        public override int GetHashCode()
		{
			if (this.name == null)
			{
				return 0;
			}
			return this.name.GetHashCode();
		}

		#region ISerializable Members

		[ApiVersion("2.2.0")]
		void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// The key "name" must match the one read in the deserializing constructor, or saved
			// documents will fail to load.
			info.AddValue("name", this.name);
		}
		#endregion

		#region Serialization
		/// <summary>
		/// Internal constructor for serialization purposes.
		/// </summary>
		/// <param name="info">SerializationInfo needed to construct.</param>
		/// <param name="context">StreamingContext needed to construct.</param>
		private VirtualColumnInputIdentifier(SerializationInfo info, StreamingContext context)
		{
			this.name = info.GetString("name");
		}
		#endregion
	}
}
