using Elteno.Dxp.Shared;
using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.ApplicationModel
{
	/// <summary>
	/// Represents an item in the Most Recently Used list with a file.
	/// May be Database query, Document or Query
	/// </summary>
	[Serializable]
	[PersistenceVersion(6, 0)]
	internal sealed class MRUListFileItem : MRUListItem, ISerializable
	{
		private readonly string filePath;

		/// <summary>
		/// Creates an instance of this object
		/// </summary>
		/// <param name="filePath">The path to the file</param>
		public MRUListFileItem(string filePath)
		{
			// Null is not rejected here; AddFilePath rejects null and empty before creating one.
			this.filePath = filePath;
		}

		MRUListFileItem(SerializationInfo info, StreamingContext context)
		{
			filePath = info.GetString("filePath");
		}

		/// <summary>
		/// The display name of the MRUItem
		/// </summary>
		public override string DisplayName
		{
			// A path with no file name part falls back to the full path.
			get { return System.IO.Path.GetFileNameWithoutExtension(filePath) ?? filePath; }
		}

		/// <summary>
		/// The full path to the item
		/// </summary>
		public string FilePath
		{
			get
			{
				return filePath;
			}
		}

		/// <summary>
		/// Determines whether the specified MRUListItem is equal to this instance
		/// </summary>
		/// <param name="obj">The object to compare with this instance</param>
		/// <returns>true if obj is equal to this instance; false otherwise</returns>
		public override bool Equals(object obj)
		{
			MRUListFileItem item = obj as MRUListFileItem;
			if (item == null)
			{
				return false;
			}
			// Paths compare ordinally and case-sensitively, so differently cased paths to the same
			// file become separate entries.
			return filePath.EqualsOrdinal(item.filePath);
		}

		/// <summary>
		/// Gets the hash code for this MRUListFileItem
		/// </summary>
		/// <returns>The hash code.</returns>
		public override int GetHashCode()
		{
			// Must stay consistent with the ordinal comparison in Equals.
			return filePath.GetHashCodeOrdinal();
		}

		/// <summary>
		/// Returns object data to serialize for this instance.
		/// </summary>
		/// <param name="info">Data container for serialization.</param>
		/// <param name="context">Describes the source and destination of the serialized stream.</param>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			// The key must match the one read by the deserializing constructor.
			info.AddValue("filePath", filePath);
		}
	}
}
