using System.Linq;

namespace Elteno.Dxp.Framework.License.Logging
{
	/// <summary>
	/// Members have no explicit values, so numbers follow declaration order. Inserting or
	/// reordering members renumbers every later one; add new operations at the end.
	/// </summary>
	enum Operation
	{
		/// <summary>
		/// The operation is 'created', which refers to creating an object.
		/// Examples of a target for this operation are: a visualization, a fitting model.
		/// </summary>
		Created,
		/// <summary>
		/// The operation is 'executed', which refers to the execution of something.
		/// Examples of a target for this operation are: a script, a calculation, a data function.
		/// </summary>
		Executed,
		/// <summary>
		/// The operation is 'opened', which refers to a document being opened.
		/// An example of a target for this operation is: an analysis.
		/// </summary>
		Opened,
		/// <summary>
		/// The operation is 'loaded', which refers to data being loaded.
		/// An example of a target for this operation is: an analysis.
		/// </summary>
		Loaded,
		/// <summary>
		/// The operation is 'saved', which refers to data/files being saved.
		/// </summary>
		Saved,
		/// <summary>
		/// The operation is 'edited', which refers to the configuration of a panel or a visualization.
		/// </summary>
		Edited,
		/// <summary>
		/// The operation is 'formatted', which refers to formatting something
		/// </summary>
		Formatted,
		/// <summary>
		/// The operation is 'invoked', which refers to the use of an action via a trigger.
		/// Examples of a target for this operation is: an external action.
		/// </summary>
		Invoked,
		/// <summary>
		/// The operation is 'viewed', which refers to something being viewed without any interactions.
		/// Examples of a target for this operation are: a visualization, a properties panel.
		/// </summary>
		Viewed,
		/// <summary>
		/// The operation is 'rendered', which refers to displaying data in a visualization.
		/// </summary>
		Rendered,
		/// <summary>
		/// The operation is 'interacted', which refers to some user selection or zooming operation.
		/// Examples of a target for this operation are: a visualization.
		/// </summary>
		Interacted,
		/// <summary>
		/// The operation is 'used', which refers to the use of some specific feature within an operation.
		/// Examples of a target for this operation are: a visualization.
		/// </summary>
		Used,
		/// <summary>
		/// The operation is 'deleted'. It is unclear how often this is used and this operation may be deprecated in the future.
		/// </summary>
		Deleted,
		/// <summary>
		/// The operation is 'moved'. It is unclear how often this is used and this operation may be deprecated in the future.
		/// </summary>
		Moved,
		/// <summary>
		/// The operation is 'unpivot'. It is unclear how often this is used and this operation may be deprecated in the future.
		/// </summary>
		UnpivotColumns,
		/// <summary>
		/// The operation is 'transformation'. It is unclear how often this is used and this operation may be deprecated in the future.
		/// </summary>
		Transformation,
		/// <summary>
		/// The operation is 'add rows'. It is unclear how often this is used and this operation may be deprecated in the future.
		/// </summary>
		AddRows,
		/// <summary>
		/// The operation is 'add columns'. It is unclear how often this is used and this operation may be deprecated in the future.
		/// </summary>
		AddColumns,
		/// <summary>
		/// The operation is 'instantiated', which refers to an object being initialized.
		/// Examples of a target for this operation are: a visualization, a fitting model.
		/// </summary>
		Instantiated,
		/// <summary>
		/// The operation is 'add', which refers to something being added.
		/// Examples of a target for this operation are: bookmark, flag/mark.
		/// </summary>
		Add,
		/// <summary>
		/// The operation is 'toggle',  which refers to a change from false to true of some property.
		/// Examples of a target for this operation are: bookmark, flag/mark.
		/// </summary>
		Toggle,
		/// <summary>
		/// The operation is 'rename', which refers to some text being changed.
		/// Examples of a target for this operation are: a visualization.
		/// </summary>
		Rename,
		/// <summary>
		/// The operation is 'refresh', which refers to refreshing data to update it.
		/// Examples of a target for this operation are: an analysis.
		/// </summary>
		Refresh,
		/// <summary>
		/// The operation is 'pinned', which refers to a visualization being pinned
		/// </summary>
		Pinned,
		/// <summary>
		/// The operation is 'unpinned', which refers to a visualization being unpinned
		/// </summary>
		Unpinned,
		/// <summary>
		/// The operation is 'duplicate', which refers to duplicating an object
		/// </summary>
		Duplicate,
		/// <summary>
		/// The operation is 'calculation', which refers processing of data
		/// </summary>
		Calculation
	}
}
