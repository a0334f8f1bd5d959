/*
 * Abstract base for data recommendation heuristics. The constructor stores the data manager and
 * output type, then resolves the CxxSession and global method registry once from the data
 * manager's context and exposes them to subclasses. Each subclass supplies a maximum confidence
 * and a quick check on column counts. It also supplies the routine that builds a recommendation
 * from target and input samples, with a minimum confidence, a sample cache and a timeout.
 */
using Elteno.Dxp.Data.AsyncImport;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;
using System;
using System.Collections.Generic;

namespace Elteno.Dxp.Data.DataRecommendations
{
	[DoNotUseOutsideAssembly]
	internal abstract class DataRecommendationHeuristic
	{
		private readonly DataManager dataManager;
		private readonly AddDataOutputType addDataOutputType;
		private readonly CxxSession session;
		private readonly Computations.GlobalMethodRegistry globalMethodRegistry;

		protected DataRecommendationHeuristic(DataManager dataManager, AddDataOutputType addDataOutputType)
		{
			this.dataManager = dataManager;
			this.addDataOutputType = addDataOutputType;
			// Both services are looked up at construction, so the data manager's context must
			// already provide them when a heuristic is created.
			this.session = this.dataManager.Context.GetService<CxxSession>();
			this.globalMethodRegistry = this.dataManager.Context.GetService<Computations.GlobalMethodRegistry>();
		}

		public DataManager DataManager => this.dataManager;

		public CxxSession Session => this.session;

		public Computations.GlobalMethodRegistry GlobalMethodRegistry => this.globalMethodRegistry;

		public AddDataOutputType Type => this.addDataOutputType;

		public abstract uint MaxConfidence { get; }

		/// <summary>
		/// Subclasses answer this from column counts alone, so callers can avoid building samples
		/// for a recommendation that could not reach minConfidence.
		/// </summary>
		public abstract bool CannotReachMinConfidence(uint targetColumnCount, uint inputColumnCount, int minConfidence);

		public abstract AddDataOutputAction CreateRecommendation(LoadingView target,
			CxxViewResult targetSample,
			AddDataInput input,
			CxxViewResult inputSample,
			NotificationService notificationService,
			int minConfidence, Dictionary<LoadingView, CxxViewResult> dataSamplesCache, int sampleTimeout);
	}
}
