namespace Elteno.Dxp.Internal.Utilities.CommandLine
{
	/// <summary>
	/// Generic base class for command line arguments
	/// </summary>
	internal abstract class Arguments<T> : Arguments
	{
	}
}
