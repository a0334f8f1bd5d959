/*
 * A switch marked non-optional, so ValidateAllRequiredSwitchesProvided fails when it is absent.
 */
namespace Elteno.Dxp.Internal.Utilities.CommandLine
{
	internal class RequiredSwitch : Switch
	{
		internal RequiredSwitch( string switchName, string description, Arguments arguments )
			: base( switchName, description, arguments, false )
		{
		}
	}
}
