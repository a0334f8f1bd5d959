/*
 * Rejects NaN and both infinities with the error text NA and accepts every other double; the
 * untyped overload unboxes, so it accepts only a boxed double.
 */
using System;

namespace Elteno.Dxp.Data
{
	[Internal.DoNotUseOutsideAssembly]
	internal class DoubleValidator : IValidator<double>
	{
		private const string NanError = "NA";

		public bool Validate(double item, out string error)
		{
			if (Double.IsNaN(item) || Double.IsInfinity(item))
			{
				error = NanError;
				return false;
			}

			error = null;
			return true;
		}

		bool IValidator.Validate(object item, out string error)
		{
			return Validate((double) item, out error);
		}
	}
}
