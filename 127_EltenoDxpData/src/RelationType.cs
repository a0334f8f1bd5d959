/*
 * Whether a relation was made automatically or manually; persisted, so order fixes values.
 */
using Elteno.Dxp.Framework.Persistence;
using System;

namespace Elteno.Dxp.Data
{
	[Serializable]
	[PersistenceVersion(12, 0)]
	internal enum RelationType
	{
		Automatic,

		Manual
	}
}
