/*
 * ByteBuffer throws this sealed ApplicationException when reset finds no mark set, or when buffer
 * setup receives a mark beyond the position.
 */
using System;
namespace Composite.Data.Common
{

    public sealed class InvalidMarkException : System.ApplicationException
    {
        public InvalidMarkException()
            : base()
        {

        }

        public InvalidMarkException(String message)
            : base(message)
        {
        }

        public InvalidMarkException(String message, Exception innerException)
            :
                    base(message, innerException)
        {
        }
    }
}
