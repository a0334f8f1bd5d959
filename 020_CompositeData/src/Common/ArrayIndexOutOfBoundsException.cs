/*
 * Declares a sealed exception type derived from ApplicationException whose three constructors pass
 * nothing, a message, or a message and an inner exception straight to the base class.
 */
using System;
namespace Composite.Data.Common
{

    public sealed class ArrayIndexOutOfBoundsException : System.ApplicationException
    {
        public ArrayIndexOutOfBoundsException()
            : base()
        {

        }

        public ArrayIndexOutOfBoundsException(String message)
            : base(message)
        {
        }

        public ArrayIndexOutOfBoundsException(String message, Exception innerException)
            :
                    base(message, innerException)
        {
        }
    }
}
