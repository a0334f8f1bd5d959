/*
 * Declares the recommendation result contract and two delegates: one delivers a single updated
 * result, the other a batch of results with a generation number, a has-more flag and an error
 * status.
 */
namespace Elteno.Dxp.Application.PlotHeuristics
{
    using System;
    using System.Drawing;
    using System.Xml.Serialization;

    using Elteno.Dxp.Application.Extension;
    using Elteno.Dxp.Application.Filters;
    using Elteno.Dxp.Application.Visuals;
    using Elteno.Dxp.Application.Visuals.Maps;
    using Elteno.Dxp.Application.Visuals.ConditionalColoring;
    using Elteno.Dxp.Data;
    using Elteno.Dxp.Data.Expressions;
    using Elteno.Dxp.Data.Import;
    using Elteno.Dxp.Data.Visuals;
    using Elteno.Dxp.Framework.DocumentModel;
    using Elteno.Dxp.Framework.Persistence;
    using Elteno.Dxp.Internal;
    using Elteno.Dxp.Json;

    internal delegate void UpdateRecommendationResult(IRecommendationResult updatedResult);

    /// <summary>
    /// Extends IDisposable, so a holder must dispose each result it owns once done with it.
    /// </summary>
    internal interface IRecommendationResult : IDisposable
    {
        string Id { get; }

        Recommendation Recommendation { get; }

        Size PreviewSize { get; }

        /// <summary>
        /// allowDrilling defaults to true when the caller omits it.
        /// </summary>
        JsonBundle CreateJsonBundle(bool allowDrilling = true);

        IRecommendationResult Clone();
    }

    internal delegate void ReturnRecommendations(
        IRecommendationResult[] results, int generation, bool hasMore, RecommendationErrorStatus recommendationErrorStatus);
}
