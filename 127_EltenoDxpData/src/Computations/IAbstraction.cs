/*
 * Exposes one flag telling whether the object is an abstraction.
 */
namespace Elteno.Dxp.Data.Computations
{
	internal interface IAbstraction
	{
		bool Abstraction { get; }
	}
}
