/*
 * Graded health of a data stream in three levels, plus Unknown.
 */
namespace Elteno.Dxp.Data.Access.AddData
{
	internal enum DataStreamHealth
	{
		Good,
		Fair,
		Bad,
		Unknown
	}
}
