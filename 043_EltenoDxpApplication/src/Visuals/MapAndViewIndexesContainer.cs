using Elteno.Dxp.Application.Visuals.MapComponents;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Holds the map rows and the view rows mapped to each other for a map layer.
	/// </summary>
	[DoNotUseOutsideAssembly]
	[Immutable]
	internal sealed class MapAndViewIndexesContainer
	{
		#region FIELDS

		/// <summary>
		/// The two lists are paired; an entry in MapRows matches the entry at the same position in
		/// ViewRows, and that mapping can be many-to-many.
		/// </summary>
		private readonly ImmutablePair<ImmutableChunkedList, ImmutableChunkedList> mapAndViewRows;

		#endregion FIELDS

		/// <summary>
		/// Initializes a new instance of the <see cref="MapAndViewIndexesContainer"/> class
		/// by calculating the mapping for the given map layer.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal MapAndViewIndexesContainer(MapLayer mapLayer)
		{
			ImmutableChunkedList mapRows;
			ImmutableChunkedList viewRows;
			// The mapping is computed once at construction; since this container is immutable, a
			// changed layer needs a new instance.
			MapDataModel.CalculateManyToManyMapchartMapping(mapLayer, out mapRows, out viewRows);
			mapAndViewRows = new ImmutablePair<ImmutableChunkedList, ImmutableChunkedList>(mapRows, viewRows);
		}

		/// <summary>
		/// Gets the map rows.
		/// </summary>
		[DoNotUseOutsideAssembly]
		public ImmutableChunkedList MapRows
		{
			get { return mapAndViewRows.First; }
		}

		/// <summary>
		/// Gets the view rows.
		/// </summary>
		[DoNotUseOutsideAssembly]
		public ImmutableChunkedList ViewRows
		{
			get { return mapAndViewRows.Second; }
		}
	}
}
