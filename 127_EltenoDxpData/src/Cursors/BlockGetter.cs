/*
 * Delegate that receives a block of values together with a parallel validity array and a count of
 * entries.
 */
namespace Elteno.Dxp.Data.Cursors
{
	internal delegate void BlockGetter<T>(T[] values, bool[] valid, int count);
}
