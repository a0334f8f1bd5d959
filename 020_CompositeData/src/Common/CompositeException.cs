/*
 * Serializable DbException carrying an error code, read through Number, and a fatal flag, read
 * internally through IsFatal. Only the errno constructors set the code and only the bool
 * constructor sets the flag, so each otherwise stays 0 or false. All constructors are internal or
 * private.
 */
using System;
namespace Composite.Data.Common
{

    [Serializable]
    public sealed class CompositeException : System.Data.Common.DbException
    {
        private readonly int errorCode;
        private readonly bool isFatal;

        internal CompositeException() : base()
        {

        }

        internal CompositeException(System.String msg)
            : base(msg)
        {
        }

        internal CompositeException(System.String msg, System.Exception ex)
            : base(msg, ex)
        {
        }

        internal CompositeException(System.String msg, bool isFatal, System.Exception inner)
            : base(msg, inner)
        {
            this.isFatal = isFatal;
        }

        internal CompositeException(System.String msg, int errno, System.Exception inner)
            : this(msg, inner)
        {
            this.errorCode = errno;
        }

        internal CompositeException(System.String msg, int errno)
            : this(msg)
        {
            this.errorCode = errno;
        }

        /// <summary>
        /// Restores only the base exception state, so after deserialization errorCode is 0 and
        /// isFatal is false.
        /// </summary>
        private CompositeException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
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
