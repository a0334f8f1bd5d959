/*
 * Argument and state checks that throw when a condition fails, with messages formatted by
 * Localization.Format in the current thread culture. Several checks come in pairs: one ends with
 * Contract.EndContractBlock, which binds to the nested private Contract class and does nothing,
 * and an AfterContractBlock twin leaves that call out and otherwise behaves identically. Bad
 * arguments raise ArgumentNullException, ArgumentException or ArgumentOutOfRangeException.
 * Validate and the service checks raise InvalidOperationException, and ValidateFormatString raises
 * FormatException.
 */
using System;
using System.Diagnostics.Contracts;
using System.Collections.Generic;
using Elteno.Dxp.Internal.JetBrainsAnnotations;

namespace Elteno.Dxp.Internal.Utilities
{
	internal static class Robustness
	{
		[AssertionMethod]
		internal static void ValidateArgumentNotNull([InvokerParameterName] string argumentName, [AssertionCondition(AssertionConditionType.IS_NOT_NULL)] object value)
		{
			if (value == null)
			{
				// The parameter name is passed as null, so ParamName stays null and the argument
				// name appears only in the message.
				throw new ArgumentNullException(null, Localization.Format("Null value not allowed for argument '{0}'.", argumentName));
			}
			// Binds to the nested Contract class at the end of this type, not to
			// System.Diagnostics.Contracts, and has no run-time effect.
			Contract.EndContractBlock();
		}

		[AssertionMethod]
		internal static void ValidateArgumentNotNullAfterContractBlock([InvokerParameterName] string argumentName, [AssertionCondition(AssertionConditionType.IS_NOT_NULL)] object value)
		{
			if (value == null)
			{
				throw new ArgumentNullException(null, Localization.Format("Null value not allowed for argument '{0}'.", argumentName));
			}
		}

		[AssertionMethod]
		[StringFormatMethod("format")]
		internal static void ValidateArgumentSatisfiesCondition([AssertionCondition(AssertionConditionType.IS_TRUE)] bool condition, [InvokerParameterName] string argumentName, string format, params object[] args)
		{
			if (!condition)
			{
				// The message is built from the caller's format and args in the current culture,
				// and argumentName becomes ParamName.
				throw new ArgumentException(Localization.Format(format, args), argumentName);
			}
		}

		[AssertionMethod]
		internal static void ValidateArgumentNotNullOrEmptyString([InvokerParameterName] string argumentName, [AssertionCondition(AssertionConditionType.IS_NOT_NULL)] string value)
		{
			// Null fails first with ArgumentNullException, so the length test below only sees a
			// non-null string.
			Robustness.ValidateArgumentNotNull(argumentName, value);

			if (value.Length == 0)
			{
				throw new ArgumentException(Localization.Format("Empty string value not allowed for argument '{0}'.", argumentName));
			}
			Contract.EndContractBlock();
		}

		[AssertionMethod]
		internal static void ValidateArgumentNotNullOrEmptyStringAfterContractBlock([InvokerParameterName] string argumentName, [AssertionCondition(AssertionConditionType.IS_NOT_NULL)] string value)
		{
			Robustness.ValidateArgumentNotNull(argumentName, value);

			if (value.Length == 0)
			{
				throw new ArgumentException(Localization.Format("Empty string value not allowed for argument '{0}'.", argumentName));
			}
		}

		internal static void ValidateArgumentNotEmptyGuid([InvokerParameterName] string argumentName, Guid value)
		{
			Guid empty = Guid.Empty;
			// Only Guid.Empty is rejected.
			if (empty.Equals(value))
			{
				throw new ArgumentException(Localization.Format("Empty Guid value not allowed for argument '{0}'", argumentName));
			}
			Contract.EndContractBlock();
		}

		internal static void ValidateArgumentNotEmptyGuidAfterContractBlock([InvokerParameterName] string argumentName, Guid value)
		{
			Guid empty = Guid.Empty;
			if (empty.Equals(value))
			{
				throw new ArgumentException(Localization.Format("Empty Guid value not allowed for argument '{0}'", argumentName));
			}
		}

		internal static void ValidateArgumentRange([InvokerParameterName] string argumentName, double min, double max, double value)
		{
			// NaN compares false against any bound, so the IsNaN test is what rejects it. Both
			// bounds are inclusive: with min 0 and max 1, the value 1 passes and 1.5 fails.
			if (value < min || value > max || double.IsNaN(value))
			{
				// Numbers in the message follow the current culture, e.g. 1.5 may appear as 1,5.
				throw new ArgumentOutOfRangeException(null, Localization.Format("Value of argument '{0}' is {1}, which is out of the allowed range [{2} - {3}].", argumentName, value, min, max));
			}
			Contract.EndContractBlock();
		}

		internal static void ValidateArgumentRangeAfterContractBlock([InvokerParameterName] string argumentName, double min, double max, double value)
		{
			if (value < min || value > max || double.IsNaN(value))
			{
				throw new ArgumentOutOfRangeException(null, Localization.Format("Value of argument '{0}' is {1}, which is out of the allowed range [{2} - {3}].", argumentName, value, min, max));
			}
		}

		internal static void ValidateArgumentIndex([InvokerParameterName] string argumentName, int count, int index)
		{
			// Valid indices run from 0 to count - 1. With count 3, index 3 fails and the message
			// shows [0 - 2]; with count 0, every index fails.
			if (index < 0 || index >= count)
			{
				throw new ArgumentOutOfRangeException(null, Localization.Format("Value of argument '{0}' is {1}, which is out of the allowed range [{2} - {3}].", argumentName, index, 0, count - 1));
			}
			Contract.EndContractBlock();
		}

		internal static void ValidateArgumentIndexAfterContractBlock([InvokerParameterName] string argumentName, int count, int index)
		{
			if (index < 0 || index >= count)
			{
				throw new ArgumentOutOfRangeException(null, Localization.Format("Value of argument '{0}' is {1}, which is out of the allowed range [{2} - {3}].", argumentName, index, 0, count - 1));
			}
		}

		internal static void ValidateArgumentNotNegative([InvokerParameterName] string argumentName, int value)
		{
			// Zero passes; only values below zero throw.
			if (value < 0)
			{
				throw new ArgumentOutOfRangeException(null, Localization.Format("Negative value not allowed for argument '{0}'.", argumentName));
			}
			Contract.EndContractBlock();
		}

		internal static void ValidateEnum([InvokerParameterName] string argumentName, Type enumType, object value)
		{
			// IsDefined requires a declared member, so a flags combination that is not itself
			// declared fails; a value of an unrelated type makes IsDefined throw
			// ArgumentException.
			if (!Enum.IsDefined(enumType, value))
			{
				throw new ArgumentException(Localization.Format("Value of argument '{0}' is '{1}', which is not a valid '{2}' enumeration value.", argumentName, value, enumType));
			}
			Contract.EndContractBlock();
		}

		internal static void ValidateEnumAfterContractBlock([InvokerParameterName] string argumentName, Type enumType, object value)
		{
			if (!Enum.IsDefined(enumType, value))
			{
				throw new ArgumentException(Localization.Format("Value of argument '{0}' is '{1}', which is not a valid '{2}' enumeration value.", argumentName, value, enumType));
			}
		}

		[AssertionMethod]
		internal static void ValidateServiceAvailable<T>([AssertionCondition(AssertionConditionType.IS_NOT_NULL)] T serviceImplementation)
		{
			// typeof(T) is the static type at the call site, so the message names the requested
			// service even when the argument is null.
			Robustness.ValidateServiceAvailable(typeof(T), serviceImplementation);
		}

		[AssertionMethod]
		internal static void ValidateServiceAvailable(Type serviceType, [AssertionCondition(AssertionConditionType.IS_NOT_NULL)] object serviceImplementation)
		{
			if (serviceImplementation == null)
			{
				// A missing service is reported as InvalidOperationException rather than as an
				// argument error.
				throw new InvalidOperationException(Localization.Format("Service '{0}' is not available in the specified context.", serviceType.FullName));
			}
		}

		internal delegate void ValidationFunction<T>(string argumentName, T argument);

		internal static void ValidateArgumentElements<T>([InvokerParameterName] string argumentName, IEnumerable<T> elements, ValidationFunction<T> validationFunction)
		{
			// The null check reports the fixed name "elements" rather than argumentName.
			Robustness.ValidateArgumentNotNull("elements", elements);
			try
			{
				int elementIndex = 0;
				foreach (T arg in elements)
				{
					// Elements are named by position, so the second one is reported as "Element
					// 1".
					validationFunction("Element " + elementIndex, arg);
					elementIndex++;
				}
			}
			catch (Exception innerException)
			{
				// Any exception from the callback or from enumeration is wrapped with argumentName
				// as ParamName and the original as InnerException; the first failure stops the
				// loop.
				throw new ArgumentException(Localization.Format("Collection is not valid."), argumentName, innerException);
			}
		}

		[AssertionMethod]
		internal static void Validate([AssertionCondition(AssertionConditionType.IS_TRUE)] bool condition, string message)
		{
			if (!condition)
			{
				throw new InvalidOperationException(message);
			}
		}

		internal static void ValidateFormatString([InvokerParameterName] string argumentName, string format, int argsLength)
		{
			Robustness.ValidateArgumentNotNull(argumentName, format);
			// The integers 0 to argsLength - 1 fill the array, since only the placeholders'
			// indexes and syntax are tested. For example, "{0} {2}" with argsLength 2 fails, while
			// "{1}" passes.
			object[] array = new object[argsLength];
			for (int i = 0; i < argsLength; i++)
			{
				array[i] = i;
			}
			System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
			bool isValid = true;
			try
			{
				// The built text is never read; only whether AppendFormat throws matters.
				stringBuilder.AppendFormat(Localization.InvariantCulture, format, array);
			}
			catch (ArgumentOutOfRangeException) { isValid = false; } // an argument index was probably out of range
			catch (FormatException) { isValid = false; }             // an invalid format string probably caused this 
			if (!isValid)
			{
				// Either caught failure becomes one FormatException with an invariant-culture
				// message naming the format string and the argument.
				throw new FormatException(Localization.FormatInvariant("Invalid format string '{0}' for argument '{1}'.", format, argumentName));
			}
		}

		internal static void ValidateHasElements<T>(IEnumerable<T> elements, string message)
		{
			using (IEnumerator<T> enumerator = elements.GetEnumerator())
			{
				// One MoveNext is enough to tell empty from non-empty, and the using block
				// disposes the enumerator.
				Validate(enumerator.MoveNext(), message);
			}
		}

		/// <summary>
		/// Found before namespace imports during name lookup, so Contract.EndContractBlock in this
		/// class binds here; its method is empty.
		/// </summary>
		private static class Contract
		{
			public static void EndContractBlock()
			{ }
		}
	}
}
