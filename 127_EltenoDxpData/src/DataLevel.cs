using System;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Data.Formatters;
using System.Runtime.Serialization;

namespace Elteno.Dxp.Data
{
	/// <summary>
	/// Represents a level in a data hierarchy.
	/// </summary>
	/// <remarks>An hierarchy may have a maximum of 65535 nodes.</remarks>
	[ApiVersion("2.0")]
	[PersistenceVersion(2,0)]
	[Serializable]
	public abstract class DataLevel : ISerializable
	{
		/// <summary>
		/// Internal constructor, so only this assembly can derive through this constructor.
		/// </summary>
		[DoNotUseOutsideAssembly, Protected]
		internal DataLevel() { }
		
		/// <summary>
		/// Initializes a new instance of the DataLevel class.
		/// Only used for deserialization of serialized formats.
		/// </summary>
		// It is available to make it possible for customers to implement their own derived version of the class.
		// However, they must provide their implementation themselves, since no logic is contained here.
		protected DataLevel(SerializationInfo info, StreamingContext context)
		{
		}

		/// <summary>
		/// Specified by <see cref="ISerializable.GetObjectData"/>.
		/// </summary>
		[ApiVersion("2.0")]
		public virtual void GetObjectData(SerializationInfo info, StreamingContext context) { }

		#region Properties
		/// <summary>
		/// Gets the name of the level.
		/// </summary>
		[ApiVersion("2.0")]
		public abstract string Name
		{
			// DataLevelCollection uses Name as its lookup key, so names must be unique within one
			// collection.
			[ApiVersion("2.0")]
			get;
		}

		/// <summary>
		/// Gets the formatter for the level.
		/// </summary>
		[ApiVersion("2.1.0")]
		public abstract IDataFormatter Formatter
		{
			// Added in API 2.1.0, later than the other members.
			[ApiVersion("2.1.0")]
			get;
		}

		/// <summary>
		/// Gets the data type of the nodes in the level.
		/// </summary>
		[ApiVersion("2.0")]
		public abstract DataType NodeValueType
		{
			// Gives the type of node values, which can differ from the key type of the level.
			[ApiVersion("2.0")]
			get;
		}

		/// <summary>
		/// Returns if the nodes in a level are accessible, that is, if no DXP Server call will be needed to populate the
		/// collection.
		/// </summary>
		[ApiVersion("2.0")]
		[Obsolete("This property is irrelevant from 5.0")]
		public bool IsMaterialized
		{
			// Always true, whatever the derived type is.
			[ApiVersion("2.0")]
			get { return true; }
		}

		/// <summary>
		/// Tries to get the nodes of the level.
		/// </summary>
		/// <param name="nodeCountLimit">
		/// Node count limit for getting nodes. If the limit is exceeded, <code>null</code> will be returned.
		/// </param>
		/// <param name="nodes">The nodes in the level.</param>
		/// <returns>True if nodes were returned in <code>nodes</code>, otherwise false.</returns>
		[ApiVersion("2.0")]
		public abstract bool TryGetNodes(int nodeCountLimit, out DataNodeCollection nodes);

		#endregion
	}
}
