using System;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Collections
{
	/// <summary>
	/// A link in the data cache storage holding a cached payload together with its key, size and age.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class DataCacheStorageLink : DataStorageLink
	{
		#region static content
		private static class StaticContentWrapper
		{
			/// <summary>
			/// Fixed bookkeeping estimate per cached item, added to every size this link reports.
			/// </summary>
			public static int OverheadSize { get { return 60; } }
		}
		#endregion

		#region Member variables
		private object payload;
		private DateTime timeStamp;
		private object key;
		private int sizeWithChildren;
		private bool isRemoved;
		private TimeSpan maxAge;
		#endregion

		#region Constructor(s)

		/// <summary>
		/// The base byte size and sizeWithChildren start out equal; UpdateObject can change them
		/// separately.
		/// </summary>
		internal DataCacheStorageLink(object owningObject, object payload, object key, int sizeWithChildren, TimeSpan maxAge)
			: base(owningObject, null, sizeWithChildren)
		{
			this.payload = payload;
			this.key = key;
			timeStamp = DateTime.UtcNow;
			this.sizeWithChildren = sizeWithChildren;
			this.maxAge = maxAge;
		}

		#endregion

		#region Member properties

		internal object Payload
		{
			get
			{
				return payload;
			}
			set
			{
				payload = value;
			}
		}

		internal object Key
		{
			get
			{
				return key;
			}
			set
			{
				key = value;
			}
		}

		/// <summary>
		/// Gets the byte size of the payload including its children
		/// </summary>
		internal int SizeWithChildren
		{
			get
			{
				return sizeWithChildren + OverheadSize;
			}
			set
			{
				sizeWithChildren = value;
			}
		}

		internal DateTime TimeStamp
		{
			get
			{
				return timeStamp;
			}
		}

		internal TimeSpan MaxAge
		{
			get
			{
				return maxAge;
			}
			set
			{
				maxAge = value;
			}
		}

		internal bool IsRemoved
		{
			get
			{
				return isRemoved;
			}
			set
			{
				isRemoved = value;
			}
		}

		// Returns the recorded size of the class itself, without the object it references.
		internal override int OverheadSize
		{
			get
			{
				return StaticContentWrapper.OverheadSize;
			}
		}

		#endregion

		#region Utility methods

		internal void UpdateTimeStamp()
		{
			timeStamp = DateTime.UtcNow;
		}

		/// <summary>
		/// Returns true if the item has been in the cache longer than its max age since the last access.
		/// </summary>
		internal bool IsOutaged()
		{
			// A zero max age makes the item expire at once; the age is counted from creation or
			// from the last refresh.
			if (DateTime.UtcNow < timeStamp.Add(maxAge))
				return false;
			return true;
		}

		#endregion
	}
}
