namespace Elteno.Dxp.Application.Visuals
{
	using Elteno.Dxp.Data;

	/// <summary>
	/// PickResult can contain either an IndexSet or a Marker.
	/// </summary>
	internal sealed class PickResult
	{
		/// <summary>
		/// Holds exactly one of the three kinds given at construction; a null argument makes every
		/// Is check false.
		/// </summary>
		private readonly object pickValue;

		/// <summary>
		/// Initializes a new instance of the <see cref="PickResult"/> class.
		/// </summary>
		public PickResult(IBaseTableSelectionProvider selectionProvider)
		{
			this.pickValue = selectionProvider;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PickResult"/> class.
		/// </summary>
		public PickResult(IndexSet selection)
		{
			this.pickValue = selection;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PickResult"/> class.
		/// </summary>
		/// <param name="marker">The marker.</param>
		public PickResult(Marker marker)
		{
			this.pickValue = marker;
		}

		public IndexSet IndexSet
		{
			// Throws InvalidCastException unless the value is an IndexSet; check IsIndexSet first.
			get { return (IndexSet)pickValue; }
		}

		public bool IsIndexSet
		{
			get { return pickValue is IndexSet; }
		}

		public bool IsMarker
		{
			get { return pickValue is Marker; }
		}

		public bool IsSelectionProvider
		{
			get { return pickValue is IBaseTableSelectionProvider; }
		}

		public Marker Marker
		{
			// Throws InvalidCastException unless the value is a Marker; check IsMarker first.
			get { return (Marker)pickValue; }
		}

		public IBaseTableSelectionProvider SelectionProvider
		{
			// Throws InvalidCastException unless the value is a selection provider; check
			// IsSelectionProvider first.
			get { return (IBaseTableSelectionProvider)pickValue; }
		}
	}
}
