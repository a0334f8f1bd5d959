using System;


namespace Elteno.Dxp.Framework.Persistence
{
	[Serializable]
	internal sealed class FragmentHoleInfo
	{
		private Guid externalId;

		/// <summary>
		/// Starts at -1 until an id is assigned.
		/// </summary>
		private long id=-1;

		/// <summary>
		/// The replaced object is not written out, so after loading it is null and only the ids
		/// remain.
		/// </summary>
		[NonSerialized]
		private object replacedObj = null;

		internal FragmentHoleInfo(object replacedObject)
		{
			this.replacedObj = replacedObject;
		}

		internal object ReplacedObject
		{
			get
			{
				return replacedObj;
			}
		}

		internal void ClearReplacedObject()
		{
			replacedObj = null;
		}

		/// <summary>
		/// Gets or sets the internal ID of the object.
		/// </summary>
		internal long Id
		{
			get { return this.id; }
			set { this.id = value; }
		}

		/// <summary>
		/// Gets or sets the externally visible ID of the object.
		/// </summary>
		internal Guid ExternalId {
			get { return this.externalId; }
			set { this.externalId = value; }
		}
	}
}
