/*
 * ByteBuffer throws this sealed ApplicationException for a negative capacity or for putting a
 * buffer into itself, and SafeByteBuffer throws it for a null socket.
 */
using System;
namespace Composite.Data.Common
{

    public sealed class IllegalArgumentException : System.ApplicationException
    {
        public IllegalArgumentException()
            : base()
        {

        }

        public IllegalArgumentException(String message)
            : base(message)
        {
        }

        public IllegalArgumentException(String message, Exception innerException)
            :
                    base(message, innerException)
        {
        }
    }
}
