/*
 * Obsolete color scheme methods Value, Min and Max with values 0 to 2; the Obsolete attribute
 * flags each use and points to Coloring.
 */
using System;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
	[PersistenceVersion(2, 0)]
    [ApiVersion("2.0")]
    [Obsolete("Use Coloring instead.")]
	public enum ColorSchemeMethod
	{
        [ApiVersion("2.0")]
        Value = 0,

        [ApiVersion("2.0")]
        Min = 1,

        [ApiVersion("2.0")]
        Max = 2
    }
}
