/*
 * Caches insights per input, grouped by module type and then by module instance id. One lock
 * guards every read and write, so calls from different threads don't interleave. AddInsights
 * replaces or removes one instance's list, and GetInsights flattens every list for an input into a
 * sorted array. ClearInvalidEntries drops inputs whose columns are no longer attached.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Elteno.Dxp.Application.Insights
{
	/// <summary>
	/// Cache for generated insights. Uses InsightInput as key, and stores a list of
	/// all found insights that can be derived from that input. 
	/// </summary>
	internal class InsightCache
	{
        /// <summary>
        /// The nesting is input, then module type, then module ModelId, then insights. Two
        /// instances of the same module type keep separate lists under their own ModelId.
        /// </summary>
        private readonly Dictionary<InsightInput, Dictionary<Type, Dictionary<Guid, List<Insight>>>> cache = new Dictionary<InsightInput, Dictionary<Type, Dictionary<Guid, List<Insight>>>>();
        private readonly object lockRef = new object();

        internal Insight[] GetInsights(InsightInput input)
        {
            List<Insight> foundInsights = new List<Insight>();
            lock (lockRef)
            {
                if (this.cache.ContainsKey(input))
                {
                    foreach (var perType in this.cache[input].Values)
                    {
                        foreach (var predictions in perType.Values)
                        {
                            foundInsights.AddRange(predictions.Where(IncludeInsight));
                        }
                    }
                }
                else
                {
                    // Null means the input has no entry at all. Once AddInsights has run for an
                    // input, even with no insights, an empty array comes back instead.
                    return null;
                }
            }
            // Sorting runs outside the lock on the local copy, using the default comparer for
            // Insight.
            foundInsights.Sort();
            return foundInsights.ToArray();

            bool IncludeInsight(Insight insight)
            {
                // Correlation insights are hidden while any predicting column is detached or is no
                // longer a valid predictor. They stay in the cache, so they can show again later.
                if (insight is DataCorrelation.DataCorrelationInsight corr)
                {
                    return corr.PredictingColumns.All(c =>
                        c.LiveNode != null && c.LiveNode.IsAttached && InsightService.IsValidInsightPredictor(c.Node)
                        );
                }

                return true;
            }
        }

        internal void AddInsights(InsightInput input, InsightModuleBase module, Insight[] insights)
        {
            lock (this.lockRef)
            {
                Dictionary<Type, Dictionary<Guid, List<Insight>>> perType;
                if (this.cache.ContainsKey(input))
                {
                    perType = this.cache[input];
                }
                else
                {
                    perType = new Dictionary<Type, Dictionary<Guid, List<Insight>>>();
                    this.cache.Add(input, perType);
                }
                Dictionary<Guid, List<Insight>> perModuleInstance;
                if (perType.ContainsKey(module.GetType()))
                {
                    perModuleInstance = perType[module.GetType()];
                }
                else
                {
                    perModuleInstance = new Dictionary<Guid, List<Insight>>();
                    perType.Add(module.GetType(), perModuleInstance);
                }
                // A null or empty result removes the instance's entry instead of storing an empty
                // list. The input and type entries created above remain.
                if (insights != null && insights.Length > 0)
                {
					perModuleInstance[module.ModelId] = new List<Insight>(insights);
                }
                else
                {
                    perModuleInstance.Remove(module.ModelId);
                }
            }
        }

        public void Clear()
        {
            lock (this.lockRef)
            {
                this.cache.Clear();
            }
        }

		public void ClearInvalidEntries()
		{
			lock (this.lockRef)
			{
				foreach (InsightInput input in this.cache.Keys.ToArray())
				{
					if (!input.ValidInLive)
					{
						this.cache.Remove(input);
					}
				}
			}
		}
	}
}
