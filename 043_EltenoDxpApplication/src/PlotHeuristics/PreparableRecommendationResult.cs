/*
 * Wraps one Recommendation with a fallback title, a preview size and a generation number under an
 * id generated at construction, and converts it into a JsonBundle for display. Clone makes a
 * shallow copy, so the copy keeps the same Id and shares the same Recommendation instance.
 */
using System;
using System.Drawing;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Application.PlotHeuristics
{
    [DoNotUseOutsideAssembly]
    internal class PreparableRecommendationResult : IRecommendationResult, IDisposable
    {
        private readonly string id;
        private readonly Recommendation recommendation;
        private readonly string title;
        private readonly Size previewSize;
        private readonly int generation;

        public PreparableRecommendationResult(Recommendation recommendation, string title, Size previewSize, int generation)
        {
            this.recommendation = recommendation;
            this.title = title;
            // The "N" format produces 32 hex digits without hyphens, and each new instance gets a
            // fresh value.
            this.id = Guid.NewGuid().ToString("N");
            this.previewSize = previewSize;
            this.generation = generation;
        }

        public string Id => this.id;

        public int Generation => this.generation;

        public Recommendation Recommendation => this.recommendation;

        public Size PreviewSize => this.previewSize;

        public IRecommendationResult Clone()
        {
            // MemberwiseClone copies every field, including id, so a clone cannot be told apart
            // from its source by Id.
            return this.MemberwiseClone() as PreparableRecommendationResult;
        }

        /// <summary>
        /// CanDrill is true only when the caller allows drilling and the recommendation's
        /// DrillDownInfo reports it can drill. The constructor title is used only when the
        /// recommendation's own Title is null, and Draggable is true only for the Visualization
        /// type.
        /// </summary>
        public virtual JsonBundle CreateJsonBundle(bool allowDrilling = true)
        {
            return new JsonBundle
            {
                // If a prepared recommendation does not have a visible visualization, we disable the drilling here
                // even if it is drillable per se.
                ["Id"] = this.Id,
                ["CanDrill"] = (allowDrilling && this.Recommendation.DrillDownInfo.CanDrill),
                ["Title"] = this.recommendation.Title ?? this.title,
                ["Description"] = this.recommendation.Description,
                ["Skeleton"] = this.recommendation.SkeletonPath,
                ["Type"] = this.recommendation.Type.ToString(),
                ["Draggable"] = this.recommendation.Type == RecommendationType.Visualization
            };
        }

        public void Dispose()
        {
        }
    }
}
