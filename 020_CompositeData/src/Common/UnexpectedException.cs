/*
 * Sealed ApplicationException marked Serializable; its three constructors only forward an optional
 * message and inner exception, and it adds no state of its own.
 */
using System;
namespace Composite.Data.Common
{

    [Serializable]
    public sealed class UnexpectedException : System.ApplicationException
    {
        public UnexpectedException()
            : base()
        {

        }

        public UnexpectedException(System.String message)
            : base(message)
        {
        }

        public UnexpectedException(System.String message, System.Exception innerException)
            :
                    base(message, innerException)
        {
        }
    }
}
