/*
 * Argument checks and culture-independent formatting shared by the other classes. Both checks
 * build their messages through FormatInvariant and throw on failure instead of returning a result.
 */
namespace Elteno.Dxp.Automation.ClientJobSender
{
    using Elteno.Dxp.Internal.JetBrainsAnnotations;
    using System;
    using System.Globalization;

    internal static class Global
    {
        [AssertionMethod]
        internal static void ValidateArgumentNotNull([InvokerParameterName] string argumentName, [AssertionCondition(AssertionConditionType.IS_NOT_NULL)] object value)
        {
            if (value == null)
            {
                // The parameter name given to the exception is null, so the argument name appears
                // only inside the message text.
                throw new ArgumentNullException(null, Global.FormatInvariant("Null value not allowed for argument '{0}'.", new object[]
                {
        argumentName
                }));
            }
        }

        [AssertionMethod]
        internal static void ValidateArgumentNotNullOrEmptyString([InvokerParameterName] string argumentName, [AssertionCondition(AssertionConditionType.IS_NOT_NULL)] string value)
        {
            Global.ValidateArgumentNotNull(argumentName, value);
            // This runs only after the null check, so value is non-null here. A string made only
            // of whitespace still passes.
            if (value.Length == 0)
            {
                throw new ArgumentException(Global.FormatInvariant("Empty string value not allowed for argument '{0}'.", new object[]
                {
        argumentName
                }));
            }
        }

        [StringFormatMethod("format")]
        internal static string FormatInvariant(string format, params object[] args)
        {
            // The invariant culture keeps numbers and dates formatted the same whatever the
            // machine's locale.
            return string.Format(CultureInfo.InvariantCulture, format, args);
        }
    }
}
