using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Computations.CurveFit {
	/// <summary>
	/// This class encapsulates an error message for an <see cref="OperationFailedException"/> to use when a
	/// curve fit failed with an internal error (doesn't converge, produces
	/// empty predicted values, etc.)
	/// </summary>
	internal class CurveFitError {
		/// <summary>
		/// Holds the error message explaining the problem.
		/// </summary>
		private readonly string message;

        /// <summary>
        /// Initializes and returns a new instance of the 
        /// <see cref="CurveFitError"/> class.
        /// </summary>
        /// <param name="message">
        /// The error message explaining why the curvefit caused an internal error.
		/// </param>
		/// <returns>
		/// The constructed <see cref="CurveFitError"/> object.
		/// </returns>
		public CurveFitError(string message) {
			// A null message is rejected so that Message never returns null.
			Robustness.ValidateArgumentNotNull("message", message);
			this.message = message;
		}

		/// <summary>
		/// Gets the error message.
		/// </summary>
		public string Message {
			get { return message; }
		}
	}
}
