using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data
{
	/// <summary>
	/// A class representing a marking from a plot view.
	/// </summary>
	[Serializable]
	[InternalNotPersisted]
	internal class PlotViewIndexSetMarking : ISerializable
	{
		readonly ImmutableIndexSet mask;
		readonly CxxTableId plotViewId;

		/// <summary>
		/// Creates a new instance of the  PlotViewIndexSetMarking class.
		/// </summary>
		/// <param name="mask">The mask for the marking.</param>
		/// <param name="plotViewId">Id of the plot view defining the marking.</param>
		public PlotViewIndexSetMarking(IndexSet mask, CxxTableId plotViewId)
		{
			// Wrapped at construction so later changes to the caller's set do not alter the
			// marking.
			this.mask = new ImmutableIndexSet(mask);
			this.plotViewId = plotViewId;
		}

		/// <summary>
		/// Initializes a new instance of the PlotViewIndexSetMarking class.
		/// </summary>
		/// <param name="info">The data object with the serialized instance values.</param>
		/// <param name="context">The serialization context for the call.</param>
		public PlotViewIndexSetMarking(SerializationInfo info, StreamingContext context)
		{
			// The mask is rewrapped on load so a deserialized marking keeps the same immutability
			// as a constructed one.
			this.mask = new ImmutableIndexSet((IndexSet)info.GetValue("Mask", typeof(IndexSet)));
			plotViewId = (CxxTableId)info.GetValue("PlotViewId", typeof(CxxTableId));
		}
                
		/// <summary>
		/// The markings mask.
		/// </summary>
		public IndexSet Mask
		{
			get { return mask.IndexSet; }
		}

		/// <summary>
		/// The Id of the plot view defining the marking.
		/// </summary>
		public CxxTableId PlotViewId
		{
			get { return plotViewId; }
		}

		/// <summary>
		/// Returns the data object with the serialized instance values.
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Stored as a plain IndexSet; the constructor above rewraps it on load.
			info.AddValue("Mask", mask.IndexSet, typeof(IndexSet));
			info.AddValue("PlotViewId", plotViewId, typeof(CxxTableId));
		}
	}
}
