/*
 * Kinds of mod: visualization, action, or Unknown.
 */
namespace Elteno.Dxp.Framework.ModTrust
{
	enum ModType
	{
		Visualization,
		Action,
		Unknown
	}
}
