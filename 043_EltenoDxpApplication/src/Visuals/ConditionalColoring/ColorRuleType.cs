/*
 * Kinds of color rule, each pinned to an explicit value from Boolean = 0 to Unknown = 19.
 */
using System;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.ConditionalColoring
{
	internal enum ColorRuleType
	{
		/// <summary>
		/// Because the values are explicit, adding a member never renumbers the existing ones.
		/// </summary>
		Boolean = 0,
		Date = 1,
		DateTime = 2,
		Multiple = 3,
		None = 4,
		Numeric = 5,
		String = 6,
		Time = 7,
		TimeSpan = 8,
		Advanced = 9,
		Categorical = 10,
		Category = 11,
		ConditionalColoring = 12,
		Custom = 13,
		Main = 14,
		Map = 15,
		NotDefined = 16,
		SingleColor = 17,
		TrafficLights = 18,
		Unknown = 19
	}
}
