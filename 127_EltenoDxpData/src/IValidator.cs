/*
 * Script-facing check of an object that returns whether it is valid and passes an error message
 * out.
 */
using System.Diagnostics.CodeAnalysis;

using Elteno.Dxp.Framework.Automation;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data
{
	[ApiVersion("2.0", Status = ScriptApiStatus.Released)]
	public interface IValidator
	{
		[ApiVersion("2.0", Status = ScriptApiStatus.Released)]
		bool Validate(object item, out string error);
	}
}
