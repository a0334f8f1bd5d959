using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Application.Visuals.Components;

namespace Elteno.Dxp.Application.Visuals.FittingModels
{
    /// <summary>
    /// Factory for creating ReferenceLineFittingModel instances.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class ReferenceLineFittingModelFactory : FittingModelFactory<ReferenceLineFittingModel>
    {
        /// <summary>
        /// The second base argument is null for both reference-line factories.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal ReferenceLineFittingModelFactory()
            : base(FittingModelTypeIdentifiers.ReferenceLineFittingModel, null)
        { }

        /// <summary>
        /// Creates a new instance of the fitting model.
        /// </summary>
        /// <returns>A new instance of the fitting model.</returns>
        protected override ReferenceLineFittingModel CreateCore()
        {
            // The flag is false here, giving a model whose value is entered by hand; the
            // table-based factory passes true instead.
            return new ReferenceLineFittingModel(false);
        }

        /// <summary>
        /// Get the context menu name.
        /// </summary>
        /// <returns>The context menu name.</returns>
        protected override string GetContextMenuName()
        {
            // The menu shows the display name of the type id passed to the base constructor, so
            // each factory's entry follows its own identifier.
            return ((IFittingModelFactory)this).TypeId.DisplayName;
        }
    }

    /// <summary>
    /// Factory for creating ReferenceLineFittingModel instances from table.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class ReferenceLineFromTableFittingModelFactory : FittingModelFactory<ReferenceLineFittingModel>
    {
        [DoNotUseOutsideAssembly]
        internal ReferenceLineFromTableFittingModelFactory()
            : base(FittingModelTypeIdentifiers.ReferenceLineFromTableFittingModel, null)
        { }

        /// <summary>
        /// Creates a new instance of the fitting model.
        /// </summary>
        /// <returns>A new instance of the fitting model.</returns>
        protected override ReferenceLineFittingModel CreateCore()
        {
            // The flag is true here, giving a model that reads its value from a table rather than
            // one entered by hand.
            return new ReferenceLineFittingModel(true);
        }

        /// <summary>
        /// Get the context menu name.
        /// </summary>
        /// <returns>The context menu name.</returns>
        protected override string GetContextMenuName()
        {
            return ((IFittingModelFactory)this).TypeId.DisplayName;
        }
    }
}
