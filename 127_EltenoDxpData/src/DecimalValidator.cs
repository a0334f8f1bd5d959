/*
 * Accepts every decimal with no error; the untyped overload unboxes first, so a null or
 * non-decimal object throws instead.
 */
namespace Elteno.Dxp.Data
{
	[Internal.DoNotUseOutsideAssembly]
	internal class DecimalValidator : IValidator<decimal>
	{
		public bool Validate(decimal item, out string error)
		{
			error = null;
			return true;
		}

		bool IValidator.Validate(object item, out string error)
		{
			return Validate((decimal) item, out error);
		}
	}
}
