using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
    /// <summary>
    /// Provides access to properties which regard limiting for a data source, for example a visualization.
    /// </summary>
    internal interface IDataLimitingModel : IHasDataTableReference
    {
        /// <summary>
        /// Gets whether the point is limited by this data limiting model, i.e. whether it would have been filtered
        /// if the model was attached to a visualization.
        /// </summary>
        bool IsLimitedBy(DataSelection selection);

        /// <summary>
        /// Gets a trigger that triggers whenever any of the properties used by this data limiting model changes.
        /// </summary>
        /// <returns>The trigger.</returns>
        Trigger GetTrigger();

        /// <summary>
        /// Changes the reference to a marking that is limited on.
        /// </summary>
        /// <param name="newMarking">The new marking to use for limiting.</param>
        void SetMarkingReference(DataMarkingSelection newMarking);

        /// <summary>
        /// Gets or sets whether this data limiting model should use the active filtering, i.e. only the rows in the
        /// current selection, to limit visible points.
        /// </summary>
        bool UseActiveFiltering { get; set; }

        /// <summary>
        /// Gets whether the data limiting model has a valid data table reference attached.        
        /// </summary>
        bool IsAttached { get; }

        /// <summary>
        /// Gets or sets what operation to use when combining multiple data marking selections.
        /// </summary>
        DataSelectionCombinationMethod MarkingCombinationMethod { get; set; }

        /// <summary>
        /// Gets whether this limiting model supports specifying a WHERE clause expression for limiting points.
        /// </summary>
        bool SupportsWhereClauseExpression { get; }

        /// <summary>
        /// Gets or sets the WHERE clause expression. Note that it must be {@link #supportsWhereClauseExpression()} 
        /// supported for the set call to take effect.
        /// </summary>
        string WhereClauseExpression { get; set; }

        /// <summary>
        /// Gets whether this limiting model supports specifying when clauses for limiting points.
        /// </summary>
        bool SupportsWhenClause { get; }

        /// <summary>
        /// Gets the when clauses (if any) of this data limiting model.
        /// </summary>
        WhenClause WhenClause { get; }

        /// <summary>
        /// Gets a trigger that triggers whenever the data table used by this limiting model changes or properties of
        /// columns used by this limiting model changes. If your columns of interest are all included in this limiting
        /// model, then this trigger can be used instead of assigning triggers on declared columns yourself.
        /// </summary>
        /// <returns>The trigger.</returns>
        Trigger GetDataTableOrColumnsTrigger();

        /// <summary>
        /// Sets whether this data limiting model should limit by the specified data marking selection.
        /// </summary>
        /// <param name="dataSelection">The data marking selection to use for limiting.</param>
        /// <param name="isChecked">Whether that data marking selection is checked, i.e. should be used for limiting.</param>
        void LimitBy(DataSelection dataSelection, bool isChecked);

        /// <summary>
        /// Gets or sets what data limiting models should do when there are no visible points. Throws an exception if
        /// the specified behavior is not supported.
        /// </summary>
        LimitingMarkingsEmptyBehavior LimitingMarkingsEmptyBehavior { get; set; }

        /// <summary>
        /// Gets or sets the message to display instead of visualization content when there are no visible points. The
        /// LimitingMarkingsEmptyBehavior has to be set to e.g. DisplayMessage for this message to take effect. Throws an
        /// exception if the specified message is not supported
        /// </summary>
        string LimitingMarkingsEmptyMessage { get; set; }

        /// <summary>
        /// Gets the trigger which triggers if something visually significant happens to the visualization content in which case the message
        /// should be updated on the visualization side. For example this trigger should trigger when the
        /// <see cref="LimitingMarkingsEmptyMessage"/> changes.
        /// </summary>
        Trigger LimitingMarkingsEmptyAppearanceTrigger { get; }
        }
}
