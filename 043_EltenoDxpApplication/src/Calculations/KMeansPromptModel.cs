/*
 * Carries the state that the K-means dialog needs: the document, the candidate line charts, the
 * existing K-means calculations and the calculation being edited. The constructor copies the given
 * sequences into its own lists, so later changes to the sources do not affect the model. The tools
 * set Current before prompting and read it afterwards.
 */
using Elteno.Dxp.Application.Visuals;
using System.Collections.Generic;

namespace Elteno.Dxp.Application.Calculations
{
	internal sealed class KMeansPromptModel
	{
		private readonly List<KMeansCalculation> calculations;
		private readonly Document document;
		private readonly List<LineChart> lineCharts;
		private KMeansCalculation current;

		public KMeansPromptModel(Document serviceProvider, IEnumerable<LineChart> lineCharts, IEnumerable<KMeansCalculation> calculations)
		{
			document = serviceProvider;
			this.calculations = new List<KMeansCalculation>(calculations);
			this.lineCharts = new List<LineChart>(lineCharts);
		}

		#region Public properties

		public IEnumerable<KMeansCalculation> Calculations
		{
			get { return calculations; }
		}

		public KMeansCalculation Current
		{
			get { return current; }
			set { current = value; }
		}

		public Document Document
		{
			get { return document; }
		}

		public IList<LineChart> LineCharts
		{
			get { return lineCharts; }
		}

		#endregion Public properties
	}
}
