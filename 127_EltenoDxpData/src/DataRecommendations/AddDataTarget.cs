/*
 * Base for the target of an add-data recommendation. Subclasses supply its loading view, metadata,
 * and hard and soft dependencies, which lets the target take part in dependency cycle checks.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Elteno.Dxp.Data.AsyncImport;
using Elteno.Dxp.Data.Persistence;

namespace Elteno.Dxp.Data.DataRecommendations;

/// <summary>
/// The target of an add data recommendation.
/// </summary>
internal abstract class AddDataTarget : IDependentComponent {

    protected AddDataTarget() {
    }

    public abstract LoadingView GetLoadingView();

    public abstract CxxViewResult Metadata { get; }

    [SuppressMessage("Performance", "CA1024:Use properties where appropriate", Justification = "Implements methods in IDependentComponent")]
    public abstract ICollection<IDependentComponent> GetHardDependencies();

    [SuppressMessage("Performance", "CA1024:Use properties where appropriate", Justification = "Implements methods in IDependentComponent")]
    public abstract ICollection<IDependentComponent> GetSoftDependencies();

    /// <summary>
    /// Through the interface, a target is left out of cycle descriptions and reports an empty
    /// display name.
    /// </summary>
    bool IDependentComponent.ShouldBePresentInCycleDescriptions => false;

    string IDependentComponent.DisplayName => string.Empty;
}
