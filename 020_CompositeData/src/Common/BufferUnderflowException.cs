/*
 * ByteBuffer throws this sealed ApplicationException when a relative or bulk get asks for more
 * bytes than remain before the limit; the constructors only forward to the base class.
 */
using System;
namespace Composite.Data.Common
{

    public sealed class BufferUnderflowException : System.ApplicationException
    {
        public BufferUnderflowException()
            : base()
        {

        }

        public BufferUnderflowException(String message)
            : base(message)
        {
        }

        public BufferUnderflowException(String message, Exception innerException)
            :
                    base(message, innerException)
        {
        }
    }
}
