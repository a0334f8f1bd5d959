/*
 * ByteBuffer throws this sealed ApplicationException when a relative or bulk put needs more bytes
 * than remain before the limit; the constructors only forward to the base class.
 */
using System;
namespace Composite.Data.Common
{

    public sealed class BufferOverflowException : System.ApplicationException
    {
        public BufferOverflowException()
            : base()
        {

        }

        public BufferOverflowException(String message)
            : base(message)
        {
        }

        public BufferOverflowException(String message, Exception innerException)
            :
                    base(message, innerException)
        {
        }
    }
}
