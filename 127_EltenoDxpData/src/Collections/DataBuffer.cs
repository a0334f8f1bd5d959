using System;
using System.Collections.Generic;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Collections
{
	/// <summary>
	/// Base for data buffers; every instance is registered with the tracker so live buffers can be
	/// counted for diagnostics.
	/// </summary>
	[Serializable]
	internal abstract class DataBuffer 
	{
		internal DataBuffer()
		{
			// Registration happens in the base constructor, so every subclass instance is counted.
			ObjectTracker<DataBuffer>.Add(this);
		}

		///<summary>
		/// Returns the total number of DataBuffers tracked.
		/// </summary>
		public static int ObjectTrackerCount
		{
			get { return ObjectTracker<DataBuffer>.ObjectTrackerCount; }
		}

		/// <summary>
		/// A list of all the live DataBuffer objects.
		/// </summary>
		public static List<DataBuffer> LiveObjects()
		{
			return ObjectTracker<DataBuffer>.LiveObjects();
		}
	}
}
