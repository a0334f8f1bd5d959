namespace Elteno.Dxp.Application.Visuals
{
	using System;
	using System.Runtime.Serialization;
	using Elteno.Dxp.Application.Visuals.Components;
	using Elteno.Dxp.Framework.Persistence;
	using Elteno.Dxp.Internal;

	/// <summary>
	/// Represents a scale element for a visualization with scatter plot charts in 3D.
	/// </summary>
	[Serializable]
	[ApiVersion("2.2.0")]
	[PersistenceVersion(4, 0)]
	public sealed class Scale3D : ScaleBase
	{
		/// <summary>
		/// Adds nothing to ScaleBase; all state lives in the base class.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal Scale3D(string name, Alignment alignment)
			: base(name, alignment)
		{
		}

		private Scale3D(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		/// <inheritdoc />
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// No own fields to write; the override only forwards to the base.
			base.GetObjectData(info, context);
		}
	}
}
