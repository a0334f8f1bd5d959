using System;
using System.Globalization;

namespace Elteno.Dxp.Data.Adapters.Internals
{
    /// <summary>
    /// Exception representing a switch on an enum where there is no legal switch case.
    /// This should scream very loudly that there is a logic error since adding a new
    /// case to an enum will likely break other parts of the code that could use
    /// this exception to remind the programmer to add the proper handling of the new case.
    /// </summary>
    /// <typeparam name="TEnumType">The enum that was being switched on.</typeparam>
    [Serializable]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1064:ExceptionsShouldBePublic")]
    internal sealed class EnumNotImplementedException<TEnumType> : Exception where TEnumType : struct
    {
        /// <summary>
        /// The message is formatted with the invariant culture, so it reads the same in every
        /// locale.
        /// </summary>
        internal EnumNotImplementedException(TEnumType enumValue)
            : base(string.Format(CultureInfo.InvariantCulture, "The enumeration value '{0}' of type '{1}' not implemented.", enumValue, typeof(TEnumType)))
        {
        }

        internal EnumNotImplementedException(TEnumType enumValue, string errorFunction)
            : base(string.Format(CultureInfo.InvariantCulture, "The enumeration value '{0}' of type '{1}' not implemented in '{2}'.", enumValue, typeof(TEnumType), errorFunction))
        {
        }

        /// <summary>
        /// Deserialization constructor required for a Serializable exception.
        /// </summary>
        EnumNotImplementedException(System.Runtime.Serialization.SerializationInfo info,
                                    System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }
}
