/*
 * Script-facing description of a calculation method: its name, display name, description, section
 * and category. Every getter is released in the script API.
 */
using Elteno.Dxp.Framework.Automation;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations
{
	[ApiVersion("2.0", Status = ScriptApiStatus.Released)]
	public interface IPublicMethod
	{
		string Description { [ApiVersion("2.0", Status = ScriptApiStatus.Released)] get; }
		string Section { [ApiVersion("2.0", Status = ScriptApiStatus.Released)] get; }
		DataMethodCategory MethodCategory { [ApiVersion("2.0", Status = ScriptApiStatus.Released)] get; }
		/// <summary>
		/// DisplayName and Name are separate, so the shown text can differ from Name.
		/// </summary>
		string DisplayName { [ApiVersion("2.0", Status = ScriptApiStatus.Released)] get; }
		string Name { [ApiVersion("2.0", Status = ScriptApiStatus.Released)] get; }
	}
}
