namespace Elteno.Dxp.Application.Visuals
{
	using System;
	using System.Runtime.CompilerServices;
	using System.Runtime.Serialization;
	using System.Security;
	using Elteno.Dxp.Data;
	using Elteno.Dxp.Framework.DocumentModel;
	using Elteno.Dxp.Framework.Persistence;
	using Elteno.Dxp.Internal;

	/// <summary>
	/// The details of a parallel coordinate plot.
	/// </summary>
	[Serializable]
	[ApiVersion("2.0")]
	[PersistenceVersion(2, 0)]
	public sealed class ParallelCoordinatePlotDetails : Details
	{
		[DoNotUseOutsideAssembly]
		internal ParallelCoordinatePlotDetails()
			: base()
		{
		}

		/// <summary>
		/// Gets the line details.
		/// </summary>
		public NamedDetailItem Line
		{
			[ApiVersion("2.0")]
			get { return this.GetDetailItem("Line") as NamedDetailItem; }
		}

		/// <summary>
		/// Gets the color details.
		/// </summary>
		public NamedDetailItem Color
		{
			[ApiVersion("2.0")]
			get { return this.GetDetailItem("Color") as NamedDetailItem; }
		}

		/// <summary>
		/// Used by serialization to restore the details; all state is read by the base class.
		/// </summary>
		private ParallelCoordinatePlotDetails(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
