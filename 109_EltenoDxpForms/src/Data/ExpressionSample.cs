using System;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Data {
	/// <summary>
	/// A abstract sample value of a calculated column
	/// </summary>
	[Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
	internal sealed class ExpressionSample {
		private readonly IDataFormatter formatter;
		private readonly string invalidCause;
		private readonly DataType resultDataType;
		private readonly object sampleValue;
		private readonly Exception exception;

		/// <summary>
		/// Creates a new valid sample value
		/// </summary>
		/// <param name="sampleValue">The evaluation result expressed in the proper type</param>
		/// <param name="dataType">The data type of the evaluation</param>
		/// <param name="formatter">The data formatter that should be used by calculated column.</param>
		public ExpressionSample(object sampleValue, DataType dataType, IDataFormatter formatter) {
			this.sampleValue = sampleValue;
			resultDataType = dataType;
			// A valid sample always carries an empty invalid cause.
			invalidCause = string.Empty;
			this.formatter = formatter;
			// With no formatter, only a string survives as the value. Any other object becomes
			// empty, so an int 5 is shown as "".
			if (this.formatter is null) {
				this.sampleValue = this.sampleValue as string ?? string.Empty;
			}
		}

		/// <summary>
		/// Creates a new invalid sample value
		/// </summary>
		/// <param name="sampleValue">The evaluation result expressed as a single-line string, can be empty or null</param>
		/// <param name="dataType">The data type of the evaluation</param>
		/// <param name="invalidCause">The reason for the invalid sample result, can be empty or null.</param>
		/// <param name="formatter">The data formatter that should be used by calculated column.</param>
		public ExpressionSample(string sampleValue, DataType dataType, string invalidCause, IDataFormatter formatter) {
			this.sampleValue = sampleValue;
			resultDataType = dataType;
			this.invalidCause = invalidCause;
			this.formatter = formatter;
			// A null sample string is stored as empty, so this constructor never leaves the value
			// null.
			if (sampleValue is null) {
				this.sampleValue = string.Empty;
			}
		}

		/// <summary>
		/// Creates a new invalid sample value
		/// </summary>
		/// <param name="e">The exception that caused the expression to become invalid</param>
		public ExpressionSample(Exception e)
			: this(Resources.ColumnExpressionSampleValueInvalid, DataType.Undefined, GetExceptionUserMessage(e), null) {
			// The user message is already in InvalidCause; the original exception is kept for
			// callers that need details.
			exception = e;
		}

		/// <summary>
		/// Gets the formatter that should be used by calculated column.
		/// </summary>
		public IDataFormatter Formatter {
			get {
				return formatter;
			}
		}

		/// <summary>
		/// Gets the reason for an invalid sample result
		/// </summary>
		public string InvalidCause {
			get { return invalidCause; }
		}

		/// <summary>
		/// Gets the type of value resulting from the expression evaluation
		/// </summary>
		public DataType ResultType {
			get { return resultDataType; }
		}

		/// <summary>
		/// Gets the sampled value resulting from the expression evaluation, evaluated towards a data row. Null implies
		/// that the samling process was inconclusive
		/// </summary>
		public object Value {
			get { return sampleValue; }
		}

		/// <summary>
		/// Gets the exception that was thrown from executing the expression.
		/// </summary>
		public Exception Exception {
			get { return exception; }
		}

		/// <summary>
		/// Gets a user friendly description of the error.
		/// </summary>
		/// <param name="ex">The exception to interpret.</param>
		/// <returns>An error message, or an empty string.</returns>
		static string GetExceptionUserMessage(Exception ex) {
			string message = ExceptionHelper.GetUserMessage(ex);
			// When the helper has no message, the general error text is used, so the exception
			// constructor always gets a non-empty cause.
			if (string.IsNullOrEmpty(message)) {
				message = Resources.ExpressionDialogGeneralErrorMessage;
			}
			return message;
		}
	}
}
