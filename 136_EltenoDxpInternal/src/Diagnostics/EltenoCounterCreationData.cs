/*
 * Immutable description of a performance counter, holding its name, help text and counter type.
 */
using System;

namespace Elteno.Dxp.Internal.Diagnostics
{
	internal class EltenoCounterCreationData
	{
		public string Name { get; }
		public string Help { get; }
		public EltenoPerformanceCounterType Type { get; }

		public EltenoCounterCreationData(string counterName, string counterHelp, EltenoPerformanceCounterType counterType)
		{
			Name = counterName;
			Help = counterHelp;
			Type = counterType;
		}

		/// <summary>
		/// The help text falls back to the counter name when none is given.
		/// </summary>
		public EltenoCounterCreationData(string counterName, EltenoPerformanceCounterType counterType)
		{
			Name = counterName;
			Help = counterName;
			Type = counterType;
		}
	}
}
