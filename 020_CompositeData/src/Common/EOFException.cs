/*
 * Sealed ApplicationException with no members of its own; its three constructors only forward an
 * optional message and inner exception to the base class.
 */
using System;
namespace Composite.Data.Common
{

    public sealed class EOFException : System.ApplicationException
    {
        public EOFException()
            : base()
        {

        }

        public EOFException(string message)
            : base(message)
        {
        }

        public EOFException(System.String message, Exception innerException)

            :
            base(message, innerException)
        {

        }
    }
}
