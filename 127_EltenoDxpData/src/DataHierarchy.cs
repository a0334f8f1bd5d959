using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data
{
	/// <summary>
	/// Represents a data hierarchy. The data hierarchy is the actual grouping of rows into nodes. A node can be
	/// seen both as a "folder", from which you can get a sub-hierarchy, with a set of node values where there
	/// are folders below it, and as a "container", from which you can get a set of rows that that node contains.
	/// </summary>
	[ApiVersion("2.0")]
	[PersistenceVersion(2, 0)]
	[Serializable]
	public sealed class DataHierarchy : ISerializable
	{
		/// <summary>
		/// The only state; serialization writes and reads just this collection.
		/// </summary>
		private readonly DataLevelCollection levels;
		
		[DoNotUseOutsideAssembly]
		internal DataHierarchy(DataLevelCollection levels)
		{
			// Null is rejected at construction, so Levels is never null for instances built here.
			Robustness.ValidateArgumentNotNull("levels", levels);
			this.levels = levels;
		}
		/// <summary>
		/// Deserialization constructor; the "Levels" name must match the name used in
		/// GetObjectData.
		/// </summary>
		private DataHierarchy(SerializationInfo info, StreamingContext context)
		{
			// Unlike the internal constructor, no null check is made on the deserialized value.
			levels = (DataLevelCollection)info.GetValue("Levels", typeof(DataLevelCollection));
		}

		#region Properties
		/// <summary>
		/// Gets the levels defining the passed in hierarchy.
		/// </summary>
		public DataLevelCollection Levels
		{
			[ApiVersion("2.0")]
			get
			{
				// Returns the shared collection itself, not a copy.
				return levels;
			}
		}
		#endregion

		/// <summary>
		/// Specified by <see cref="ISerializable.GetObjectData"/>.
		/// </summary>
		[ApiVersion("2.0")]
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Stored under "Levels" with its declared type, matching the deserialization
			// constructor.
			info.AddValue("Levels", levels, typeof(DataLevelCollection));
		}
	}
}
