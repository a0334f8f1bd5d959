/*
 * Fixed add-data target that returns the loading view, metadata and hard dependencies it was given
 * at construction, and reports no soft dependencies.
 */
using Elteno.Dxp.Data.AsyncImport;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using System.Collections.Generic;

namespace Elteno.Dxp.Data.DataRecommendations
{
    internal sealed class OutputActionTarget : AddDataTarget
    {
        private readonly LoadingView loadingView;
        private readonly ICollection<IDependentComponent> hardDependencies;

        public OutputActionTarget(LoadingView loadingView, CxxViewResult metadata, ICollection<IDependentComponent> hardDependencies)
        {
            this.loadingView = loadingView;
            Metadata = metadata;
            this.hardDependencies = hardDependencies;
        }

        public override CxxViewResult Metadata { get; }

        public override LoadingView GetLoadingView()
        {
            return loadingView;
        }

        public override ICollection<IDependentComponent> GetHardDependencies()
        {
            // Returns the caller's collection itself, so later changes to that collection show
            // through here.
            return hardDependencies;
        }

        public override ICollection<IDependentComponent> GetSoftDependencies()
        {
            // Soft dependencies are always the shared empty immutable list.
            return ImmutableList<IDependentComponent>.Empty;
        }
    }
}
