/*
 * Carries the inputs and the selection of the line similarity prompt: the document, the candidate
 * line charts, the existing calculations and the calculation currently chosen. The tools set that
 * calculation before prompting and read it afterwards to execute it.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Calculations {

	[PersistenceVersion(2, 10)]
	[DoNotUseOutsideAssembly]
	[Serializable]
	internal class LineSimilarityPromptModel {
		private readonly List<LineSimilarityCalculation> calculations;
		private readonly Document document;
		private readonly List<LineChart> lineCharts;
		private LineSimilarityCalculation current;

		public LineSimilarityPromptModel(Document serviceProvider, IEnumerable<LineChart> lineCharts, IEnumerable<LineSimilarityCalculation> calculations) {
			this.document = serviceProvider;
			// Both sequences are copied into new lists, so later changes to the caller's sources
			// do not alter what the prompt offers.
			this.calculations = new List<LineSimilarityCalculation>(calculations);
			this.lineCharts = new List<LineChart>(lineCharts);
		}

		public IEnumerable<LineSimilarityCalculation> Calculations {
			get { return this.calculations; }
		}

		public LineSimilarityCalculation Current {
			get { return this.current; }

			set { this.current = value; }
		}

		public Document Document {
			get { return this.document; }
		}

		public IList<LineChart> LineCharts {
			get { return this.lineCharts; }
		}
	}
}
