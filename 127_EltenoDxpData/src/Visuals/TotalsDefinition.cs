/*
 * A mutable holder for grand total definitions and a string-to-string map. Both collections are
 * exposed directly, so callers fill them in place.
 */
using System.Collections.Generic;

namespace Elteno.Dxp.Data.Visuals {
	internal class TotalsDefinition {
		readonly List<PlotDataGrandTotalDefinition> grandTotalDefinitions = new List<PlotDataGrandTotalDefinition>();
		readonly Dictionary<string, string> calculateUsingPlotValues = new Dictionary<string, string>();

		public List<PlotDataGrandTotalDefinition> GrandTotalDefinitions {
			get { return grandTotalDefinitions; }
		}

		public Dictionary<string, string> CalculateUsingPlotValues {
			get { return calculateUsingPlotValues; }
		}
	}
}
