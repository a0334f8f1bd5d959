/*
 * Sealed ApplicationException with no members of its own; each of its three constructors forwards
 * an optional message and inner exception to the base.
 */
using System;
namespace Composite.Data.Common
{

    public sealed class SQLException : System.ApplicationException
    {
        public SQLException()
            : base()
        {

        }

        public SQLException(String message)
            : base(message)
        {
        }

        public SQLException(String message, Exception innerException)
            :
                    base(message, innerException)
        {
        }
    }
}
