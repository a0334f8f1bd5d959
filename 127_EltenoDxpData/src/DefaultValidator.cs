/*
 * Accepts every value, null included, with no error; the untyped overload does not check that the
 * object is a T.
 */
namespace Elteno.Dxp.Data
{
	[Internal.DoNotUseOutsideAssembly]
	internal class DefaultValidator<T> : IValidator<T>
	{
		public bool Validate(T item, out string error)
		{
			error = null;
			return true;
		}

		bool IValidator.Validate(object item, out string error)
		{
			error = null;
			return true;
		}
	}
}
