namespace Elteno.Dxp.Application.Visuals.MapComponents.Attributes
{
	using System;
	using System.Runtime.Serialization;
	using Elteno.Dxp.Framework.Persistence;
	using Elteno.Dxp.Framework.DocumentModel;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Utilities;

	/// <summary>
	/// Represents a <see cref="MapLabel"/> that has been moved by the user from its default placement.
	/// </summary>
	[Serializable]
	[PersistenceVersion(8, 0)]
	[DoNotUseOutsideAssembly]
    internal class MovedMapLabelData : ISerializable
	{
		private readonly double x;
		private readonly double y;

		/// <summary>
		/// Constructs a <see cref="MovedMapLabelData"/>.
		/// </summary>
		/// <param name="x">The X-coordinate.</param>
		/// <param name="y">The Y-coordinate.</param>
		public MovedMapLabelData(double x, double y)
		{
			this.x = x;
			this.y = y;
		}

		/// <summary>
		/// Used by deserialization; the "X" and "Y" keys must stay the same as in GetObjectData or
		/// stored documents will not load.
		/// </summary>
		private MovedMapLabelData(SerializationInfo info, StreamingContext context)
		{
			this.x = info.GetDouble("X");
			this.y = info.GetDouble("Y");
		}

		/// <summary>
		/// The X-coordinate.
		/// </summary>
		public double X
		{
			get
			{
				return this.x;
			}
		}

		/// <summary>
		/// The Y-coordinate.
		/// </summary>
		public double Y
		{
			get
			{
				return this.y;
			}
		}

		#region ISerializable Members

		/// <summary>
		/// Called when the object is being serialized.
		/// </summary>
		/// <param name="info">The serialization info.</param>
		/// <param name="context">The serialization context.</param>
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// The key names form the persisted format and must not be renamed.
			info.AddValue("X", this.x);
			info.AddValue("Y", this.y);
		}

		#endregion
	}
}
