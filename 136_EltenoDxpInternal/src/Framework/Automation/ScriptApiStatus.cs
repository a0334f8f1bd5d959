namespace Elteno.Dxp.Framework.Automation
{
	/// <summary>
	/// The release status of a member of the scripting API, given with
	/// <see cref="Elteno.Dxp.Internal.ApiVersionAttribute"/>.
	/// </summary>
	public enum ScriptApiStatus
	{
		/// <summary>
		/// The member is released for use from scripts.
		/// </summary>
		Released = 0
	}
}
