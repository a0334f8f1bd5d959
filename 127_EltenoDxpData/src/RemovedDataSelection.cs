using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data
{
	/// <summary>
	/// Holds information about a removed data selection to support undo.
	/// </summary>
	[Immutable]
	[Serializable]
	[PersistenceVersion(3, 10)]
	[DoNotUseOutsideAssembly]
	internal class RemovedDataSelection : ISerializable
	{
		readonly string name;

		/// <summary>
		/// Only the name is kept, so undo can identify the selection without holding the object
		/// itself.
		/// </summary>
		private RemovedDataSelection(DataSelection dataSelection)
		{
			name = dataSelection.Name;
		}

		private RemovedDataSelection(SerializationInfo info, StreamingContext context)
		{
			// Key must match the one written in GetObjectData.
			name = info.GetString("Name");
		}

		/// <summary>
		/// Gets serialization data.
		/// </summary>
		/// <param name="info">The serialization information to fill.</param>
		/// <param name="context">The serialization context.</param>
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("Name", name);
		}

		[DoNotUseOutsideAssembly]
		internal static RemovedDataSelection Create(DataSelection dataSelection)
		{
			return new RemovedDataSelection(dataSelection);
		}
	}
}
