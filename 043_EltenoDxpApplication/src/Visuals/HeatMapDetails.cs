using Elteno.Dxp.Application.Visuals;

namespace Elteno.Dxp.Application.Visuals
{
	using System;
	using System.Runtime.Serialization;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Utilities;
	using Elteno.Dxp.Framework.Persistence;

	/// <summary>
	/// Represents a collection of <see cref="DetailItem"/>'s.
	/// </summary>
	[Serializable]
	[PersistenceVersion(6, 0)]
	[ApiVersion("3.1.0")]
	public sealed class HeatMapDetails : Details
	{
		#region Construction
		/// <summary>
		/// Instances are created only inside this assembly; outside code gets the details from the
		/// visual that owns them.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal HeatMapDetails()
		{ }

		/// <summary>
		/// Deserialization constructor; all state is restored by the base class, so this type adds
		/// no fields of its own.
		/// </summary>
		private HeatMapDetails(SerializationInfo info, StreamingContext context) : base(info, context)
		{ }
		#endregion


		/// <summary>
		/// Gets details for the X-axis. Null if axis configuration is not set.
		/// </summary>
		public NamedDetailItem X
		{
			// The cast yields null both when no "X" item exists and when the stored item is not a
			// NamedDetailItem.
			[ApiVersion("3.1.0")]
			get { return GetDetailItem("X") as NamedDetailItem; }
		}

		/// <summary>
		/// Gets details for the Y-axis. Null if axis configuration is not set.
		/// </summary>
		public NamedDetailItem Y
		{
			// Same lookup as X but keyed on "Y"; callers must handle a null result.
			[ApiVersion("3.1.0")]
			get { return GetDetailItem("Y") as NamedDetailItem; }
		}
	}
}
