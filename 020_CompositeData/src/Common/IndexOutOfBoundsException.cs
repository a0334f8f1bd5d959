/*
 * ByteBuffer throws this sealed ApplicationException from its absolute get and put index checks,
 * and from checkBounds on a negative offset or length.
 */
using System;
namespace Composite.Data.Common
{

    public sealed class IndexOutOfBoundsException : System.ApplicationException
    {
        public IndexOutOfBoundsException()
            : base()
        {

        }

        public IndexOutOfBoundsException(String message)
            : base(message)
        {
        }

        public IndexOutOfBoundsException(String message, Exception innerException)
            :
                    base(message, innerException)
        {
        }
    }
}
