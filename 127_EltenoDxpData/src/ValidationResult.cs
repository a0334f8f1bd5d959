using System;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data
{
    /// <summary>
    /// Pseudo-bool to simplify validation logic
    /// </summary>
    [DoNotUseOutsideAssembly]
    sealed class ValidationResult
    {
        /// <summary>
        /// absent error, valid by definition
        /// </summary>
        public static readonly ValidationResult Valid = new ValidationResult(true, null);

        /// <summary>
        /// absent error, invalid by definition
        /// </summary>
        public static readonly ValidationResult Invalid = new ValidationResult(false, null);

        private readonly Exception invalidReason;
        private readonly bool isValid;

        private ValidationResult(bool isValid, Exception invalidReason)
        {
            this.isValid = isValid;
            this.invalidReason = invalidReason;
        }

        /// <summary>
        /// Only results from Create(Exception) carry a reason, and those are always invalid. The
        /// shared Invalid instance has none.
        /// </summary>
        public bool HasException { get { return invalidReason != null; } }

        public Exception InvalidReason { get { return invalidReason; } }

        public bool IsValid { get { return isValid; } }

        public static ValidationResult Create(bool isValid)
        {
            // Returns the shared instances instead of allocating.
            return isValid ? Valid : Invalid; 
        }

        public static ValidationResult Create(Exception invalidReason)
        {
            Robustness.ValidateArgumentNotNull("invalidReason", invalidReason);
            return new ValidationResult(isValid: false, invalidReason: invalidReason);
        }

        /// <summary>
        /// Throws, if <code>HasException</code>
        /// </summary>
        /// <exception cref="InvalidReason"> if HasException == true <see cref="HasException"/></exception>
        public void Throw()
        {
            // Does nothing for a result without an exception, including Invalid. Rethrowing the
            // stored object replaces its stack trace.
            if (this.HasException)
                throw InvalidReason;
        }
    }
}
