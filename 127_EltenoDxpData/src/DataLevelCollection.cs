using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data
{
	/// <summary>
	/// Represents a collection of levels. A level defines a part of an hierarchy.
	/// Use the indexer to access a certain level in the collection.
	/// </summary>
	[ApiVersion("2.0")]
	[PersistenceVersion(2, 0)]
	[Serializable]
	public sealed class DataLevelCollection : IEnumerable<DataLevel>, ISerializable
	{
		/// <summary>
		/// Index order runs from root at 0 to leaf at Count - 1.
		/// </summary>
		private readonly List<DataLevel> levels;

		/// <summary>
		/// The name lookup is not serialized and is rebuilt by every constructor, including the
		/// deserialization one.
		/// </summary>
		[NonSerialized]
		private IDictionary<string, DataLevel> mapping;

		[DoNotUseOutsideAssembly]
		internal DataLevelCollection(IEnumerable<DataLevel> levels)
		{
			// Copies the levels into a new list, so later changes to the source sequence do not
			// affect this collection.
			this.levels = new List<DataLevel>(levels);
			// Must run after levels is set, because it reads the list.
			InitRuntimeProperties();
		}

		internal DataLevelCollection(DataLevel level)
		{
			// A single level is both the root level and the leaf level.
			levels = new List<DataLevel> {level};
			InitRuntimeProperties();
		}

		private DataLevelCollection(SerializationInfo info, StreamingContext context)
		{
			levels = (List<DataLevel>)info.GetValue("Levels", typeof(List<DataLevel>));
			// Rebuilds the name lookup that serialization skipped.
			InitRuntimeProperties();
		}

		#region Properties

		/// <summary>
		/// Gets the number of elements in the collection.
		/// </summary>
		public int Count
		{
			[ApiVersion("2.0")]
			get { return levels.Count; }
		}

		/// <summary>
		/// Gets the leaf level.
		/// </summary>
		public DataLevel LeafLevel
		{
			// Throws when the collection is empty, because Count - 1 is -1.
			[ApiVersion("2.0")]
			get { return this[Count - 1]; }
		}

		/// <summary>
		/// Gets the root level.
		/// </summary>
		public DataLevel RootLevel
		{
			// Throws when the collection is empty.
			[ApiVersion("2.0")]
			get { return this[0]; }
		}

		/// <summary>
		/// Gets the level with the given index.
		/// </summary>
		public DataLevel this[int index]
		{
			[ApiVersion("2.0")]
			get { return levels[index]; }
		}

		/// <summary>
		/// Gets the level with the given name.
		/// </summary>
		public DataLevel this[string name]
		{
			// Lookup uses the key comparison of LinearSearchDictionary; an unknown name fails
			// there.
			[ApiVersion("2.0")]
			
			get { return mapping[name]; }
		}
		#endregion

		#region Methods

		/// <summary>
		/// Gets an enumerator to enumerate all levels from the root to the leaf.
		/// </summary>
		/// <returns>An enumerator.</returns>
		[ApiVersion("2.0")]
		public IEnumerator<DataLevel> GetEnumerator()
		{
			// Enumerates in index order, from root to leaf.
			return levels.GetEnumerator();
		}

		/// <summary>
		/// The non-generic enumerator forwards to the generic one.
		/// </summary>
		[ApiVersion("2.0")]
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// Specified by <see cref="ISerializable.GetObjectData"/>.
		/// </summary>
		[ApiVersion("2.0")]
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Only the list is written; the name mapping is rebuilt on read.
			info.AddValue("Levels", levels, typeof(List<DataLevel>));
		}

		private void InitRuntimeProperties()
		{
			// A linear search dictionary, since level counts are small.
			mapping = new LinearSearchDictionary<string, DataLevel>();
			// Add fails on a duplicate level name, so each level name must be unique.
			foreach(DataLevel level in levels)
				mapping.Add(level.Name, level );
		}
		#endregion
	}
}
