/*
 * Modes of nesting, marked NotPersisted.
 */
using Elteno.Dxp.Framework.Persistence;
using System;

namespace Elteno.Dxp.Data
{
	[Serializable]
	[NotPersisted]
	internal enum NestingMode
	{
		Nested,
		Cross,
		Dot,
		Derived
	}
}
