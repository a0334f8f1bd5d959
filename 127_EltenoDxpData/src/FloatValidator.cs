/*
 * Rejects NaN and both infinities with the error text NA and accepts every other float; the
 * untyped overload unboxes, so it accepts only a boxed float.
 */
using System;

namespace Elteno.Dxp.Data
{
	[Internal.DoNotUseOutsideAssembly]
	internal class FloatValidator : IValidator<float>
	{
		private const string NanError = "NA";
		public bool Validate(float item, out string error)
		{
			if (Single.IsNaN(item) || Single.IsInfinity(item))
			{
				error = NanError;
				return false;
			}

			error = null;
			return true;
		}

		bool IValidator.Validate(object item, out string error)
		{
			return Validate((float)item, out error);
		}
	}
}
