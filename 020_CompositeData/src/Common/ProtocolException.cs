/*
 * Has the same shape as CompositeException: an error code set only by the errno constructors and a
 * fatal flag set only by the bool constructor, each otherwise 0 or false.
 */
using System;

namespace Composite.Data.Common
{
	/// <summary> Exception thrown when the server protocol has a violation.</summary>
	[Serializable]
	public sealed class ProtocolException:System.Data.Common.DbException
	{
		private readonly int errorCode;
		private readonly bool isFatal;

		internal ProtocolException(System.String msg):base(msg)
		{
		}
		
		internal ProtocolException(System.String msg, System.Exception ex):base(msg, ex)
		{
		}
		
		internal ProtocolException(System.String msg, bool isFatal, System.Exception inner):base(msg, inner)
		{
			this.isFatal = isFatal;
		}
		
		internal ProtocolException(System.String msg, int errno, System.Exception inner):this(msg, inner)
		{
			errorCode = errno;
		}
		
		internal ProtocolException(System.String msg, int errno):this(msg)
		{
			errorCode = errno;
		}

        /// <summary>
        /// Restores only the base exception state, so errorCode and isFatal come back as their
        /// defaults.
        /// </summary>
        private ProtocolException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }

		
		public int Number
		{
			get
			{
				return errorCode;
			}
			
		}

		internal bool IsFatal 
		{
			get
			{
				return isFatal;
			}
			
		}
	}
}
