/*
 * Exception for failures in the ODBC access layer, optionally carrying an ODBC SQLSTATE.
 */
namespace Elteno.Dxp.Data.Access.Odbc
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Represents an error encountered in the OdbcEnvironment connectivity layer.
    /// </summary>
    [Serializable]
    public class OdbcException : Exception
    {
        internal OdbcException()
        {
        }

        internal OdbcException(string message)
            : base(message)
        {
        }

        internal OdbcException(string message, SqlState state)
            : base(message)
        {
            this.State = state;
        }

        internal OdbcException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected OdbcException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Every constructor except the one taking a SqlState leaves this at "00000", the
        /// deserializing constructor included.
        /// </summary>
        internal SqlState State { get; } = (SqlState)"00000";
    }
}
