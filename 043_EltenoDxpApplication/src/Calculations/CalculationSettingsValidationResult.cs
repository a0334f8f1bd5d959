using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Application.Properties;

namespace Elteno.Dxp.Application.Calculations
{
	/// <summary>
	/// Holds the validation result of a calculation setting.
	/// </summary>
	[ApiVersion("2.0")]
	public class CalculationSettingsValidationResult
	{
		private readonly List<string> errors;

		private readonly List<string> warnings;

		/// <summary>
		/// Constructor for a calculation validation result
		/// </summary>
        internal CalculationSettingsValidationResult(IEnumerable<string> errors, IEnumerable<string> warnings)
		{
			// The given sequences are copied, so later changes to them do not reach this result,
			// and AddError and AddWarning never change the caller's collections.
			this.errors = new List<string>(errors);
			this.warnings = new List<string>(warnings);
		}

		/// <summary>
		/// Initializes an instance of <see cref="CalculationSettingsValidationResult"/>, with empty error and warning lists.
		/// </summary>
		internal CalculationSettingsValidationResult() : this(new List<string>(),new List<string>())
		{
		}

		/// <summary>
		/// Gets the errors of this validation result.
		/// </summary>
		public IList<string> Errors
		{
			// Errors exposes the inner list itself, so callers can add to it or clear it directly,
			// and that changes IsValid.
			[ApiVersion("2.0")]
			get { return errors; }
		}

		/// <summary>
		/// Gets the warnings of this validation result.
		/// </summary>
		public IList<string> Warnings
		{
			[ApiVersion("2.0")]
			get { return warnings; }
		}

		/// <summary>
		/// Adds an error message to this validation result.
		/// </summary>
        [ApiVersion("2.0")]
		public void AddError(string error)
		{
			errors.Add(error);
		}

		/// <summary>
		/// Adds an warning message to this validation result.
		/// </summary>
        [ApiVersion("2.0")]
        public void AddWarning(string warning)
		{
			// Warnings never affect IsValid; only errors do.
			warnings.Add(warning);
		}

		/// <summary>
		/// Checks if the validation succeeded, i.e., that no errors were reported.
		/// </summary>
		public bool IsValid
		{
			// Valid means no errors at all, even when warnings are present.
			[ApiVersion("2.0")]
			get { return errors.Count == 0; }
		}
	}

}
