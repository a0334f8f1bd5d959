using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Provides a way to specify which details that should be shown in a boxplot.
	/// </summary>
	[Serializable]
	[ApiVersion("2.0")]
	[PersistenceVersion(2)]
    	public sealed class BoxPlotDetails : Details
	{
		[DoNotUseOutsideAssembly]
		internal BoxPlotDetails()
		{
		}

		/// <summary>
		/// Nothing extra is stored, so the base constructor restores all of the state.
		/// </summary>
		private BoxPlotDetails(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		/// <summary>
		/// Gets the color axis detail item used when calculating the details.  
		/// </summary>
		[ApiVersion("2.0")]
		public NamedDetailItem Color
		{
			// Each getter looks its item up by a fixed key and returns null when the item is
			// missing or is not a NamedDetailItem.
			get { return this.GetDetailItem("Color") as NamedDetailItem; }
		}


		/// <summary>
		/// Gets the 'Statistical Measures detail item used when calculating the details.
		/// </summary>
		[ApiVersion("2.0")]
		public NamedDetailItem StatisticalMeasures
		{
			get { return this.GetDetailItem("StatisticalMeasures") as NamedDetailItem; }
		}

		/// <summary>
		/// Gets the X axis detail item used when calculating the details.  
		/// </summary>
		[ApiVersion("2.0")]
		public NamedDetailItem X
		{
			get { return this.GetDetailItem("X") as NamedDetailItem; }
		}

		/// <summary>
		/// Gets the Y axis detail item used when calculating the details.  
		/// </summary>
		[ApiVersion("2.0")]
		public NamedDetailItem Y
		{
			get { return this.GetDetailItem("Y") as NamedDetailItem; }
		}
	}
}
