using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;


namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// The details for the Waterfall Chart.
	/// This type holds multiple instances of <see cref="NamedDetailItem"/> for each Waterfall Chart detail: 
	///<list type="bullet">
	///		<item><see cref="WaterfallChartDetails.X"/></item>
	///		<item><see cref="WaterfallChartDetails.Y"/></item>
	///		<item><see cref="WaterfallChartDetails.Color"/></item>
	///</list>
	/// </summary>
	[Serializable]
	[ApiVersion("7.6.0")]
	[PersistenceVersion(24)]
	[PersistenceCompatibilityTypeAdded(24)]
	public sealed class WaterfallChartDetails : Details
	{
		/// <summary>
		/// Created only by the document model inside this assembly; the chart owns a single
		/// instance.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal WaterfallChartDetails() { }

		/// <summary>
		/// Deserialization constructor; the detail items are restored by the base class.
		/// </summary>
		private WaterfallChartDetails(SerializationInfo info, StreamingContext context) : base(info, context) { }

		///<summary>
		/// Gets the x-value detail.
		///</summary>
		public NamedDetailItem X
		{
			[ApiVersion("7.6.0")]
			get { return GetDetailItem("X") as NamedDetailItem; }
		}

		///<summary>
		/// Gets the y-value detail.
		///</summary>
		public NamedDetailItem Y
		{
			[ApiVersion("7.6.0")]
			get { return GetDetailItem("Y") as NamedDetailItem; }
		}

		///<summary>
		/// Gets the color detail.
		///</summary>
		public NamedDetailItem Color
		{
			[ApiVersion("7.6.0")]
			get { return GetDetailItem("Color") as NamedDetailItem; }
		}
	}
}
