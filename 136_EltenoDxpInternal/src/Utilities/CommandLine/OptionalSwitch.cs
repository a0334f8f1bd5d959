/*
 * A switch that may be omitted. The two-argument constructor uses NoArgument, so that form acts as
 * a plain flag.
 */
namespace Elteno.Dxp.Internal.Utilities.CommandLine
{
	internal class OptionalSwitch : Switch
	{
		internal OptionalSwitch( string switchName, string description, Arguments arguments ) : base(switchName, description, arguments, true ){}

		internal OptionalSwitch( string switchName, string description ) : base( switchName, description, new NoArgument(), true )
		{
		}
	}
}
