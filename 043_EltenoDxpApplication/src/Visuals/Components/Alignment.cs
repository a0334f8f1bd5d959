/*
 * Lists four persisted sides: bottom, left, top and right.
 */
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Application.Visuals.Components
{
	[PersistenceVersion(2, 0)]
	internal enum Alignment
	{
		Bottom,
		Left,
		Top,
		Right
	}
}
