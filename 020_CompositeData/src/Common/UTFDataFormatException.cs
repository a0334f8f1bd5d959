/*
 * Sealed ApplicationException with no members of its own; its three constructors only forward an
 * optional message and inner exception to the base.
 */
using System;
namespace Composite.Data.Common
{

    public sealed class UTFDataFormatException : System.ApplicationException
    {
        public UTFDataFormatException()
            : base()
        {

        }

        public UTFDataFormatException(String message)
            : base(message)
        {
        }

        public UTFDataFormatException(String message, Exception innerException)
            :
                    base(message, innerException)
        {
        }
    }
}
