namespace Elteno.Dxp.Application.Visuals
{
	using System;
	using Elteno.Dxp.Framework.Persistence;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Data;
	using System.Runtime.Serialization;

    ///<summary>
    ///Provides access to selected details of a Bar Chart.
    ///</summary>
	[Serializable]
	[ApiVersion("2.0")]
	[PersistenceVersion(2, 0)]
	public sealed class BarChartDetails : Details
	{
		/// <summary>
		/// Parameterless construction is kept internal, so outside code never creates instances
		/// directly.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal BarChartDetails()
		{
		}

		/// <summary>
		/// Deserialization constructor: restoring a saved document calls this, and the base
		/// rebuilds the detail state from the stored data, so it must stay even with no direct
		/// callers.
		/// </summary>
		private BarChartDetails(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
    	///<summary>
		///Abstract class containing the names for all top-level detail items of a BarChart.
		///</summary>
		[ApiVersion("2.0")]
        public abstract class PropertyNames : Details.PropertyNames
		{
			/// <exclude />
			protected PropertyNames()
			{
			}
		}

		///<summary>
		///The X detail.
		///</summary>
		public NamedDetailItem X
		{
			[ApiVersion("2.0")]
			get
			{
				// The `as` cast yields null when no "X" item exists or it is not a
				// NamedDetailItem; callers must check for null.
				return GetDetailItem("X") as NamedDetailItem;
			}
		}

		///<summary>
		///The Y detail.
		///</summary>
		public NamedDetailItem Y
		{
			[ApiVersion("2.0")]
			get
			{
				return GetDetailItem("Y") as NamedDetailItem;
			}
		}

		///<summary>
		///The Color detail.
		///</summary>
		public NamedDetailItem Color
		{
			[ApiVersion("2.0")]
			get
			{
				return GetDetailItem("Color") as NamedDetailItem;
			}
		}
	}
}
