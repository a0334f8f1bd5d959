/*
 * Typed validator that also satisfies the untyped one. It is contravariant in T, so a validator
 * for a base type also serves its derived types.
 */
using Elteno.Dxp.Framework.Automation;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data
{
	[ApiVersion("2.0", Status = ScriptApiStatus.Released)]
	public interface IValidator<in T> : IValidator
	{
		[ApiVersion("2.0")]
		bool Validate(T item, out string error);
	}
}
