using System;
using System.Collections.Generic;
using System.Text;
using Elteno.Dxp.Data.Adapters.Internals.JetBrainsAnnotations;

namespace Elteno.Dxp.Data.Adapters.Internals
{
    /// <summary>
    /// Adds methods to validate method arguments. Provide that and more than that for defensive programming.
    /// </summary>
    internal static class Robustness
    {
        #region Delegate types

        /// <summary>
        /// Represents any method that can throw upon validation failure. Useful when validating collections.
        /// </summary>
        /// <typeparam name="T">The type to be validated.</typeparam>
        /// <param name="argumentName">Name of the argument that is being validated.</param>
        /// <param name="argument">Value of the argument that is being validated.</param>
        internal delegate void ValidationFunction<in T>(string argumentName, T argument);

        #endregion

        #region Basic argument checks

        /// <summary>
        /// Validates that an argument is not null.
        /// </summary>
        /// <param name="argumentName">Name of the argument.</param>
        /// <param name="value">The value of the argument.</param>
        /// <exception cref="ArgumentNullException">If <paramref name="value"/> is <b>null</b>.</exception>
        [AssertionMethod]
        internal static void ValidateArgumentNotNull([InvokerParameterName] string argumentName, [AssertionCondition(AssertionConditionType.IS_NOT_NULL)] object value)
        {
            // Only null is rejected here; empty strings, empty collections and default values all
            // pass, so callers needing more should use the stricter checks below.
            if (value == null)
            {
                // The parameter name slot is passed as null and the name goes into the message
                // text instead, so ParamName on the exception is never set by this check.
                throw new ArgumentNullException(null, Localization.Format("Null value not allowed for argument '{0}'.", argumentName));
            }
        }

        /// <summary>
        /// Validates that an argument is not null.
        /// Use when the method has a contract block with ContractInvariantMethodAttribute.
        /// </summary>
        /// <param name="argumentName">Name of the argument.</param>
        /// <param name="value">The value of the argument.</param>
        /// <exception cref="ArgumentNullException">If <paramref name="value"/> is <b>null</b>.</exception>
        [AssertionMethod]
        internal static void ValidateArgumentNotNullAfterContractBlock([InvokerParameterName] string argumentName, [AssertionCondition(AssertionConditionType.IS_NOT_NULL)] object value)
        {
            // Same rule as ValidateArgumentNotNull: only null fails, and the argument name appears
            // only in the message, not in ParamName.
            if (value == null)
            {
                throw new ArgumentNullException(null, Localization.Format("Null value not allowed for argument '{0}'.", argumentName));
            }
        }

        /// <summary>
        /// Validates that an argument satisfies an arbitrary condition.
        /// </summary>
        /// <param name="condition">Condition to check.</param>
        /// <param name="argumentName">Name of the argument.</param>
        /// <param name="format">Error message.</param>
        /// <param name="args">Arguments for error message.</param>
        /// <exception cref="ArgumentException">If <paramref name="condition"/> is <b>false</b>.</exception>
        [AssertionMethod, StringFormatMethod("format")]
        internal static void ValidateArgumentSatisfiesCondition([AssertionCondition(AssertionConditionType.IS_TRUE)] bool condition, [InvokerParameterName] string argumentName, string format, params object[] args)
        {
            // The message is only formatted when the condition fails, so a costly or
            // side-effecting argument list is still built on every call but only read on failure.
            if (!condition)
            {
                // Unlike the null checks, the argument name is passed as ParamName here, so it
                // appears both in the exception property and after the message.
                throw new ArgumentException(Localization.Format(format, args), argumentName);
            }
        }

        /// <summary>
        /// Validates that a string argument is not null and not the empty string <c>("")</c>.
        /// </summary>
        /// <param name="argumentName">Name of the argument.</param>
        /// <param name="value">Value of the argument.</param>
        /// <exception cref="ArgumentException">If <paramref name="value"/> is <c>""</c>.</exception>
        /// <exception cref="ArgumentNullException">If <paramref name="value"/> is <b>null</b>.</exception>
        [AssertionMethod]
        internal static void ValidateArgumentNotNullOrEmptyString([InvokerParameterName] string argumentName, [AssertionCondition(AssertionConditionType.IS_NOT_NULL)] string value)
        {
            // Null is checked first so that the Length read below cannot throw a
            // NullReferenceException; null yields ArgumentNullException, not ArgumentException.
            ValidateArgumentNotNull(argumentName, value);
            // Only the zero-length string fails; a string of spaces such as "  " has length 2 and
            // passes.
            if (value.Length == 0)
            {
                throw new ArgumentException(Localization.Format("Empty string value not allowed for argument '{0}'.", argumentName));
            }
        }

        /// <summary>
        /// Validates that a string argument is not null and not the empty string <c>("")</c>.
        /// Use when the method has a contract block with ContractInvariantMethodAttribute.
        /// </summary>
        /// <param name="argumentName">Name of the argument.</param>
        /// <param name="value">Value of the argument.</param>
        /// <exception cref="ArgumentException">If <paramref name="value"/> is <c>""</c>.</exception>
        /// <exception cref="ArgumentNullException">If <paramref name="value"/> is <b>null</b>.</exception>
        [AssertionMethod]
        internal static void ValidateArgumentNotNullOrEmptyStringAfterContractBlock([InvokerParameterName] string argumentName, [AssertionCondition(AssertionConditionType.IS_NOT_NULL)] string value)
        {
            // Null must be rejected before reading Length, otherwise a null value would surface as
            // NullReferenceException instead of ArgumentNullException.
            ValidateArgumentNotNull(argumentName, value);
            // Whitespace-only strings are accepted; only "" is rejected.
            if (value.Length == 0)
            {
                throw new ArgumentException(Localization.Format("Empty string value not allowed for argument '{0}'.", argumentName));
            }
        }

        /// <summary>
        /// Validates that a Guid argument is not <see cref="Guid.Empty"/>.
        /// </summary>
        /// <param name="argumentName">Name of the argument.</param>
        /// <param name="value">Value of the argument.</param>
        /// <exception cref="ArgumentException">If <paramref name="value"/> is <see cref="Guid.Empty"/>.</exception>
        internal static void ValidateArgumentNotEmptyGuid([InvokerParameterName] string argumentName, Guid value)
        {
            // Only the all-zero Guid is rejected; any other Guid passes, whether or not it refers
            // to anything.
            if (Guid.Empty.Equals(value))
            {
                throw new ArgumentException(Localization.Format("Empty Guid value not allowed for argument '{0}'", argumentName));
            }
        }

        /// <summary>
        /// Validates that a Guid argument is not <see cref="Guid.Empty"/>.
        /// Use when the method has a contract block with ContractInvariantMethodAttribute.
        /// </summary>
        /// <param name="argumentName">Name of the argument.</param>
        /// <param name="value">Value of the argument.</param>
        /// <exception cref="ArgumentException">If <paramref name="value"/> is <see cref="Guid.Empty"/>.</exception>
        internal static void ValidateArgumentNotEmptyGuidAfterContractBlock([InvokerParameterName] string argumentName, Guid value)
        {
            // Same rule as ValidateArgumentNotEmptyGuid: only Guid.Empty fails.
            if (Guid.Empty.Equals(value))
            {
                throw new ArgumentException(Localization.Format("Empty Guid value not allowed for argument '{0}'", argumentName));
            }
        }

        /// <summary>
        /// Validates that an argument is within a given range, and throws if it's not valid.
        /// NaN (not a number) is never accepted, regardless of <paramref name="min"/> and <paramref name="max"/>.
        /// </summary>
        /// <param name="argumentName">Name of the argument.</param>
        /// <param name="min">Smallest allowed value.</param>
        /// <param name="max">Largest allowed value.</param>
        /// <param name="value">The value that is to be validated.</param>
        /// <exception cref="ArgumentOutOfRangeException">If <paramref name="value"/> is outside the allowed range or is not a number.</exception>
        internal static void ValidateArgumentRange([InvokerParameterName] string argumentName, double min, double max, double value)
        {
            // The NaN test is needed because every comparison with NaN is false, so NaN would pass
            // both bound checks without it. Both bounds are inclusive: with min 0 and max 1, both
            // 0 and 1 pass.
            if (value < min || value > max || double.IsNaN(value))
            {
                // If min is greater than max no value can pass, and the message then shows an
                // inverted range such as [5 - 2].
                throw new ArgumentOutOfRangeException(null, Localization.Format("Value of argument '{0}' is {1}, which is out of the allowed range [{2} - {3}].", argumentName, value, min, max));
            }
        }

        /// <summary>
        /// Validates that an argument is within a given range, and throws if it's not valid.
        /// NaN (not a number) is never accepted, regardless of <paramref name="min"/> and <paramref name="max"/>.
        /// Use when the method has a contract block with ContractInvariantMethodAttribute.
        /// </summary>
        /// <param name="argumentName">Name of the argument.</param>
        /// <param name="min">Smallest allowed value.</param>
        /// <param name="max">Largest allowed value.</param>
        /// <param name="value">The value that is to be validated.</param>
        /// <exception cref="ArgumentOutOfRangeException">If <paramref name="value"/> is outside the allowed range or is not a number.</exception>
        internal static void ValidateArgumentRangeAfterContractBlock([InvokerParameterName] string argumentName, double min, double max, double value)
        {
            // Bounds are inclusive, and NaN must be tested separately because it fails every
            // comparison and would otherwise slip through.
            if (value < min || value > max || double.IsNaN(value))
            {
                throw new ArgumentOutOfRangeException(null, Localization.Format("Value of argument '{0}' is {1}, which is out of the allowed range [{2} - {3}].", argumentName, value, min, max));
            }
        }

        /// <summary>
        /// Validates that an index is valid for a list with a certain length, i.e. larger than or equal to zero and less than the length of the list.
        /// </summary>
        /// <param name="argumentName">Name of the argument holding the value to be validated.</param>
        /// <param name="count">Length of the list.</param>
        /// <param name="index">The value that is to be validated.</param>
        /// <exception cref="ArgumentOutOfRangeException">If <paramref name="index"/> is outside the allowed range.</exception>
        internal static void ValidateArgumentIndex([InvokerParameterName] string argumentName, int count, int index)
        {
            // Valid indexes run from 0 to count - 1; with count 0 every index fails.
            if (index < 0 || index >= count)
            {
                // The reported upper bound is count - 1, so for an empty list the message reads [0
                // - -1].
                throw new ArgumentOutOfRangeException(null, Localization.Format("Value of argument '{0}' is {1}, which is out of the allowed range [{2} - {3}].", argumentName, index, 0, count - 1));
            }
        }

        /// <summary>
        /// Validates that an index is valid for a list with a certain length, i.e. larger than or equal to zero and less than the length of the list.
        /// Use when the method has a contract block with ContractInvariantMethodAttribute.
        /// </summary>
        /// <param name="argumentName">Name of the argument holding the value to be validated.</param>
        /// <param name="count">Length of the list.</param>
        /// <param name="index">The value that is to be validated.</param>
        /// <exception cref="ArgumentOutOfRangeException">If <paramref name="index"/> is outside the allowed range.</exception>
        internal static void ValidateArgumentIndexAfterContractBlock([InvokerParameterName] string argumentName, int count, int index)
        {
            // With count 3, indexes 0, 1 and 2 pass and 3 fails; with count 0 nothing passes.
            if (index < 0 || index >= count)
            {
                throw new ArgumentOutOfRangeException(null, Localization.Format("Value of argument '{0}' is {1}, which is out of the allowed range [{2} - {3}].", argumentName, index, 0, count - 1));
            }
        }

        /// <summary>
        /// Validates that an argument is not negative.
        /// </summary>
        /// <param name="argumentName">Name of the argument.</param>
        /// <param name="value">Value of the argument.</param>
        /// <exception cref="ArgumentOutOfRangeException">If <paramref name="value"/> is less than zero.</exception>
        internal static void ValidateArgumentNotNegative([InvokerParameterName] string argumentName, int value)
        {
            // Zero is allowed; only values below zero fail.
            if (value < 0)
            {
                throw new ArgumentOutOfRangeException(null, Localization.Format("Negative value not allowed for argument '{0}'.", argumentName));
            }
        }

        /// <summary>
        /// Validates that an enum argument has a valid value.
        /// </summary>
        /// <param name="argumentName">Name of the argument.</param>
        /// <param name="enumType">Type of the enum.</param>
        /// <param name="value">Value of the enum.</param>
        /// <exception cref="ArgumentException">If <paramref name="value"/> is not a valid value for <paramref name="enumType"/>.</exception>
        internal static void ValidateEnum([InvokerParameterName] string argumentName, Type enumType, object value)
        {
            // Enum.IsDefined matches only named members, so combined flag values such as A | B
            // fail unless that combination is itself a named member. The value must be of the enum
            // type or its underlying type, or IsDefined throws instead of returning false.
            if (!Enum.IsDefined(enumType, value))
            {
                throw new ArgumentException(Localization.Format("Value of argument '{0}' is '{1}', which is not a valid '{2}' enumeration value.", argumentName, value, enumType));
            }
        }

        /// <summary>
        /// Validates that an enum argument has a valid value.
        /// Use when the method has a contract block with ContractInvariantMethodAttribute.
        /// </summary>
        /// <param name="argumentName">Name of the argument.</param>
        /// <param name="enumType">Type of the enum.</param>
        /// <param name="value">Value of the enum.</param>
        /// <exception cref="ArgumentException">If <paramref name="value"/> is not a valid value for <paramref name="enumType"/>.</exception>
        internal static void ValidateEnumAfterContractBlock([InvokerParameterName] string argumentName, Type enumType, object value)
        {
            // Combined flag values that have no name of their own are rejected by this check.
            if (!Enum.IsDefined(enumType, value))
            {
                throw new ArgumentException(Localization.Format("Value of argument '{0}' is '{1}', which is not a valid '{2}' enumeration value.", argumentName, value, enumType));
            }
        }

        /// <summary>
        /// Validates that a service implementation is available in the service context.
        /// </summary>
        /// <param name="serviceImplementation">A service implementation which must not be <b>null</b>. See examples for specific behavior.</param>
        /// <typeparam name="T"> The type of the service to validate.</typeparam>
        /// <exception cref="InvalidOperationException">Thrown if the <paramref name="serviceImplementation"/> is <b>null</b>.</exception>
        /// <example>
        /// <para>Simple validation:</para>
        ///
        /// <code language="cs">
        /// using Elteno.Dxp.Data.Adapters.Internals;
        ///
        /// var serviceProvider = args.DataProxy.DataContext as IServiceProvider;
        /// var myService1 = serviceProvider.GetService&lt;IMyService1&gt;();
        ///
        /// Robustness.ValidateServiceAvailable(myService1);
        /// </code>
        /// 
        /// <para>Result of calling <see cref=" Robustness.ValidateServiceAvailable{T}"/> when the service is not available:</para>
        /// 
        /// <code>
        /// ---------- System.InvalidOperationException
        /// Service 'Elteno.Dxp.Data.IMyService1' is not available in the specified context (...)
        /// </code>
        /// </example>
        [AssertionMethod]
        internal static void ValidateServiceAvailable<T>([AssertionCondition(AssertionConditionType.IS_NOT_NULL)] T serviceImplementation)
        {
            // The static type T is used for the message, not the runtime type, so the error names
            // the requested service interface even when the value is null.
            ValidateServiceAvailable(typeof(T), serviceImplementation);
        }

        /// <summary>
        /// Validates that a service implementation is available in the service context.
        /// </summary>
        /// <param name="serviceType">A service type which must not be <b>null</b>.</param>
        /// <param name="serviceImplementation">A service implementation which must not be <b>null</b>.</param>
        /// <exception cref="InvalidOperationException">Thrown if the <paramref name="serviceImplementation"/> is <b>null</b>.</exception>
        [AssertionMethod]
        internal static void ValidateServiceAvailable(Type serviceType, [AssertionCondition(AssertionConditionType.IS_NOT_NULL)] object serviceImplementation)
        {
            // Throws InvalidOperationException rather than an argument exception, because a
            // missing service is a state of the context, not a bad argument.
            if (serviceImplementation == null)
            {
                // serviceType must not be null here, or building the message throws
                // NullReferenceException instead of the intended exception.
                throw new InvalidOperationException(Localization.Format("Service '{0}' is not available in the specified context.", serviceType.FullName));
            }
        }
        #endregion

        #region Compound argument checks

        /// <summary>
        /// Validates that an argument is a collection and that all its elements are valid.
        /// </summary>
        /// <typeparam name="T">Element type of the collection.</typeparam>
        /// <param name="argumentName">Name of the argument.</param>
        /// <param name="elements">The collection of elements to check.</param>
        /// <param name="validationFunction">Element validation function.</param>
        internal static void ValidateArgumentElements<T>([InvokerParameterName] string argumentName, IEnumerable<T> elements, ValidationFunction<T> validationFunction)
        {
            // The literal name "elements" is reported here, not argumentName, so a null collection
            // is reported under that fixed name.
            ValidateArgumentNotNull("elements", elements);

            // Any exception from the element checks, or from enumerating the collection, is
            // wrapped into one ArgumentException with the original as inner exception; this
            // reports only the first failing element.
            try
            {
                int index = 0;
                foreach (T element in elements)
                {
                    // Elements are named by position, so the first failure reads "Element 0", the
                    // second "Element 1", and so on, in enumeration order.
                    validationFunction("Element " + index, element);
                    ++index;
                }
            }
            catch (Exception e)
            {
                throw new ArgumentException(Localization.Format("Collection is not valid."), argumentName, e);
            }
        }

        #endregion

        #region Varying argument checks

        /// <summary>
        /// Validates that a certain condition holds, and throws <see cref="InvalidOperationException"/> if it does not.
        /// This method is intended as a robustness checker for use inside methods and constructors regardless of method
        /// and constructor arguments.
        /// </summary>
        /// <param name="condition">Condition to check.</param>
        /// <param name="format">Error message.</param>
        /// <param name="args">Arguments for error message.</param>
        /// <exception cref="InvalidOperationException">If <paramref name="condition"/> is <b>false</b>.</exception>
        [AssertionMethod, StringFormatMethod("format")]
        internal static void Validate([AssertionCondition(AssertionConditionType.IS_TRUE)] bool condition, string format, params object[] args)
        {
            // Used for internal state checks; failures surface as InvalidOperationException, not
            // as argument exceptions.
            if (!condition)
            {
                throw ExceptionHelper.InvalidOperation(format, args);
            }
        }

        /// <summary>
        /// Validates that a formatting string is valid for the specified argument list.
        /// </summary>
        /// <param name="argumentName">Name of the argument.</param>
        /// <param name="format">Formatting string that will be used when calling '<see cref="string.Format(string,object[])"/>'.</param>
        /// <param name="argsLength">Expected length of the argument array.</param>
        /// <exception cref="ArgumentNullException">If <paramref name="format"/> is <b>null</b>.</exception>
        /// <exception cref="FormatException">If <paramref name="format"/> is not valid for an argument array of length <paramref name="argsLength"/>.</exception>
        internal static void ValidateFormatString([InvokerParameterName] string argumentName, string format, int argsLength)
        {
            // The format string is tried once with dummy arguments: each slot holds its own index,
            // so slot 2 receives the value 2.
            ValidateArgumentNotNull(argumentName, format);
            // With argsLength 2, "{0} {1}" formats to "0 1" and passes, while "{2}" refers past
            // the end of the array and fails.
            object[] args = new object[argsLength];
            for (int i = 0; i < argsLength; ++i)
            {
                args[i] = i;
            }
            var exceptionMessage = new StringBuilder();
            bool passed = true;
            try
            {
                // The invariant culture is used so the test does not depend on the current
                // culture.
                exceptionMessage.AppendFormat(Localization.InvariantCulture, format, args);
            }
            catch (ArgumentOutOfRangeException) // If not valid format string
            {
                passed = false;
            }
            catch (FormatException) // If not valid format string
            {
                passed = false;
            }
            if (!passed)
            {
                // Placeholders that are valid but unused, such as "{0}" for argsLength 3, pass;
                // only references past the end or malformed syntax fail.
                throw new FormatException(Localization.FormatInvariant("Invalid format string '{0}' for argument '{1}'.", format, argumentName));
            }
        }
        
        #endregion
    }
}
