using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Framework.ApplicationModel
{
	/// <summary>
	/// Represents an item in the Most Recently Used list
	/// </summary>
	[Serializable]
	[PersistenceVersion(6, 0)]
	internal abstract class MRUListItem : ISerializable
	{
		/// <summary>
		/// Constructs a new MRUListItem.
		/// </summary>
		protected MRUListItem()
		{
		}

		#region Public members

		/// <summary>
		/// This is the same as calling ToString.
		/// </summary>
		public abstract string DisplayName
		{
			get;
		}

		/// <summary>
		/// Returns a string that represents the current object.
		/// </summary>
		public override string ToString()
		{
			// ToString and DisplayName are kept identical.
			return DisplayName;
		}

		/// <summary>
		/// Returns object data to serialize for this instance.
		/// </summary>
		/// <param name="info">Data container for serialization.</param>
		/// <param name="context">Describes the source and destination of the serialized stream.</param>
		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
		}

		#endregion
	}
}
