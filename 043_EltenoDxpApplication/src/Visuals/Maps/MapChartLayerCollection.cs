using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Permissions;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Application.UserPreferences;
using Elteno.Dxp.Application.Visuals.MapComponents;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Application.Visuals.Maps
{
	/// <summary>
	/// Contains a collection of item layers in a map chart document node.
	/// They can be accessed through <see cref="MapChart.Layers"/>.
	/// </summary>
	/// <seealso cref="MapChartLayer"/>
	[Serializable]
	[ApiVersion("6.5.0")]
	[PersistenceVersion(14, 0)]
	public sealed class MapChartLayerCollection : DocumentNode, IEnumerable<MapChartLayer>
	{
		#region PropertyNames
		/// <summary>
		/// Provides names for document node properties on the <see cref="MapChartLayerCollection"/> class.
		/// For information about the properties, see the descriptions of the constructors
		/// or properties they are passed to.
		/// </summary>
		[ApiVersion("6.5.0")]
		public new abstract class PropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// Initializes a new instance of the <see cref="PropertyNames"/> class.
			/// </summary>
			protected PropertyNames()
			{
			}

			/// <summary>
			/// Gets the property name for the items of this node.
			/// </summary>
			[ApiVersion("6.5.0")]
			public static readonly PropertyName Items = DocumentNode.PropertyNames.CreatePropertyName("Items");
		}
		#endregion

		/// <summary>
		/// Gets the number of item layers in the document.
		/// </summary>
		[ApiVersion("6.5.0")]
		public int Count
		{
			get { return items.Count; }
		}

		/// <summary>
		/// Gets the item layer at the specified index.
		/// </summary>
		/// <param name="index">The zero-based index of the item layer to get.</param>
		/// <returns>The item layer at the specified index.</returns>
		/// <exception cref="System.ArgumentOutOfRangeException">
		/// <paramref name="index"/> was less than zero or was equal to or greater than <see cref="Count"/>.
		/// </exception>
		[ApiVersion("6.5.0")]
		public MapChartLayer this[int index]
		{
			get { return items[index]; }
		}

		/// <summary>
		/// The list is created as a document property so that adds, removes and moves are undoable
		/// and reach the document; it is never reassigned after construction or deserialization.
		/// </summary>
		private readonly UndoableList<MapChartLayer> items;

		[DoNotUseOutsideAssembly]
		internal MapChartLayerCollection()
		{
			CreateProperty(PropertyNames.Items, out this.items);
		}

		#region Methods
		/// <summary>
		/// Adds a new <see cref="StandardTileLayer">Standard Tile Layer</see> item to the collection.
		/// The new layer is set to the last layer and becomes active.
		/// </summary>
		/// <exception cref="System.InvalidOperationException">The current thread does not have write access.</exception>
		/// <exception cref="System.InvalidOperationException">The current map chart document node is not in a document.</exception>
		/// <exception cref="System.ArgumentOutOfRangeException">The specified indices are out of range.</exception>
		/// <returns>The new <see cref="StandardTileLayer"/> object.</returns>
		[ApiVersion("6.5.0")]
		public StandardTileLayer AddNewStandardTileLayer()
		{
			return (StandardTileLayer)AddNew(MapChartLayerTypeIdentifiers.StandardTileLayer);
		}

		/// <summary>
		/// Adds a new <see cref="WmsLayer">Web Map Service Layer</see> item to the collection.
		/// The new layer is set to the last layer and becomes active.
		/// </summary>
		/// <exception cref="System.InvalidOperationException">The current thread does not have write access.</exception>
		/// <exception cref="System.InvalidOperationException">The current map chart document node is not in a document.</exception>
		/// <exception cref="System.ArgumentOutOfRangeException">The specified indices are out of range.</exception>
		/// <returns>The new <see cref="WmsLayer"/> object.</returns>
		[ApiVersion("6.5.0")]
		public WmsLayer AddNewWmsLayer()
		{
			return (WmsLayer)AddNew(MapChartLayerTypeIdentifiers.WebMapServiceLayer);
		}

		/// <summary>
		/// Adds a new <see cref="FeatureLayerVisualization">Feature Layer</see> item to the collection.
		/// The new layer is set to the last layer and becomes active.
		/// </summary>
		/// <param name="featureTable">The data table with feature data.</param>
		/// <param name="featureLayerVisualization">The new feature layer visualization item created.</param>
		/// <exception cref="System.InvalidOperationException">The current thread does not have write access.</exception>
		/// <exception cref="System.InvalidOperationException">The current document is not in a document node.</exception>
		/// <exception cref="System.ArgumentOutOfRangeException">The specified indices are out of range.</exception>
		/// <returns>The new <see cref="MapChartDataLayer"/> object.</returns>
		[ApiVersion("6.5.0")]
		public MapChartDataLayer AddNewFeatureLayer(DataTable featureTable, out FeatureLayerVisualization featureLayerVisualization)
		{
			var layer = (MapChartDataLayer)null;
			Transactions.ExecuteTransaction(() =>
			{
				// AddNew already titles the layer, applies preferences and registers it with the
				// chart; only the data table is set afterwards, in the same transaction so one
				// undo removes both.
				layer = (MapChartDataLayer)AddNew(MapChartLayerTypeIdentifiers.FeatureLayer);
				layer.Visualization.Data.DataTableReference = featureTable;
			});
			// Read outside the transaction because the visualization created by AddNew is always a
			// FeatureLayerVisualization for this layer type.
			featureLayerVisualization = (FeatureLayerVisualization)layer.Visualization;
			return layer;
		}

		/// <summary>
		/// Adds a new <see cref="FeatureLayerVisualization">Feature Layer</see> item to the collection.
		/// The new layer is set to the last layer and becomes active. The feature data are loaded from the
		/// specified shape file.
		/// </summary>
		/// <param name="fileName">The full name of the shape file including path and extension.</param>
		/// <param name="featureLayerVisualization">The new feature layer visualization item created.</param>
		/// <exception cref="System.InvalidOperationException">The current thread does not have write access.</exception>
		/// <exception cref="System.InvalidOperationException">The current document is not in a document node.</exception>
		/// <exception cref="System.ArgumentOutOfRangeException">The specified indices are out of range.</exception>
		/// <exception cref="System.ArgumentNullException"><paramref name="fileName"/> is null.</exception>
		/// <returns>The new <see cref="MapChartDataLayer"/> object.</returns>
		[ApiVersion("6.5.0")]
		public MapChartDataLayer AddNewFeatureLayer(string fileName, out FeatureLayerVisualization featureLayerVisualization)
		{
			Robustness.ValidateArgumentNotNull("fileName", fileName);

			var result = (MapChartDataLayer)null;
			InternalTransaction(() =>
			{
				// The table is built before the layer exists, so a failure to read the shape file
				// leaves the collection unchanged.
				var featureTable = ShapeFile.CreateMapDataTable(fileName, Context.GetService<DataManager>());
				result = AddNewFeatureLayerInternal(featureTable);
				// AddNew already ran this setup; running it again after the internal helper
				// renamed the layer to the table name makes that name unique and reapplies the
				// preferences.
				SetupAfterAdding(result, applyPreferences: true);
				// This is default for reading shape files, loaded shape files regexp are always <baserowid()>
				result.Visualization.GeocodingAxis.Expression = "<baserowid()>";
			});
			featureLayerVisualization = (FeatureLayerVisualization)result.Visualization;
			return result;
		}


		/// <summary>
		/// Adds a new <see cref="MarkerLayerVisualization">Marker Layer</see> item to the collection.
		/// The new layer is set to the last layer and becomes active.
		/// </summary>
		/// <param name="dataTable">The data table with marker data.</param>
		/// <param name="markerLayerVisualization">The new marker layer visualization item created.</param>
		/// <exception cref="System.InvalidOperationException">The current thread does not have write access.</exception>
		/// <exception cref="System.InvalidOperationException">The current document is not in a document node.</exception>
		/// <exception cref="System.ArgumentOutOfRangeException">The specified indices are out of range.</exception>
		/// <returns>The new <see cref="MapChartDataLayer"/> object.</returns>
		[ApiVersion("6.5.0")]
		public MapChartDataLayer AddNewMarkerLayer(DataTable dataTable, out MarkerLayerVisualization markerLayerVisualization)
		{
			var layer = (MapChartDataLayer)null;
			Transactions.ExecuteTransaction(() =>
			{
				// As with feature layers, the data table is set in the same transaction as the add
				// so one undo removes both.
				layer = (MapChartDataLayer)AddNew(MapChartLayerTypeIdentifiers.MarkerLayer);
				layer.Visualization.Data.DataTableReference = dataTable;
			});
			markerLayerVisualization = (MarkerLayerVisualization)layer.Visualization;
			return layer;
		}

		/// <summary>
		/// Adds a new <see cref="ImageLayer">Image Layer</see> item to the collection.
		/// The new layer is set to the last layer and becomes active.
		/// </summary>
		/// <param name="fileName">The name of an existing image file to add.</param>
		/// <returns>The new <see cref="ImageLayer"/> object.</returns>
		/// <exception cref="System.ArgumentNullException"><paramref name="fileName"/> is a null reference.</exception>
		/// <exception cref="System.InvalidOperationException">The current thread does not have write access.</exception>
		/// <exception cref="System.InvalidOperationException">The current map chart document node is not in a document.</exception>
		/// <exception cref="System.ArgumentOutOfRangeException">The specified index is out of range.</exception>
		[ApiVersion("6.5.0")]
		public ImageLayer AddNewImageLayer(string fileName)
		{
			// Unlike the stream overload, an empty file name is also rejected here.
			Robustness.ValidateArgumentNotNullOrEmptyString("fileName", fileName);
			return AddNewImageLayer(Either<string, Stream>.CreateLeft(fileName));
		}

		/// <summary>
		/// Adds a new <see cref="ImageLayer">Image Layer</see> item to the collection.
		/// The new layer is set to the last layer and becomes active.
		/// </summary>
		/// <param name="stream">
		/// A stream containing an existing image file to add. The stream must remain valid for the whole lifetime
		/// of the visual, and it must be opened for <see cref="Stream.Read"/> and <see cref="Stream.Seek"/> operations.
		/// </param>
		/// <returns>The new <see cref="ImageLayer"/> object.</returns>
		/// <exception cref="System.ArgumentNullException"><paramref name="stream"/> is a null reference.</exception>
		/// <exception cref="System.InvalidOperationException">The current thread does not have write access.</exception>
		/// <exception cref="System.InvalidOperationException">The current map chart document node is not in a document.</exception>
		/// <exception cref="System.ArgumentOutOfRangeException">The specified index is out of range.</exception>
		/// <remarks>
		/// Do not dispose the <paramref name="stream"/> while the application is still using the visual.
		/// </remarks>
		[ApiVersion("6.5.0")]
		public ImageLayer AddNewImageLayer(Stream stream)
		{
			Robustness.ValidateArgumentNotNull("stream", stream);
			return AddNewImageLayer(Either<string, Stream>.CreateRight(stream));
		}

		/// <summary>
		/// Adds a new <see cref="TmsLayer">Tms Layer</see> item to the collection.
		/// The new layer is set to the last layer and becomes active.
		/// </summary>
		/// <exception cref="System.InvalidOperationException">The current thread does not have write access.</exception>
		/// <exception cref="System.InvalidOperationException">The current map chart document node is not in a document.</exception>
		/// <exception cref="System.ArgumentOutOfRangeException">The specified indices are out of range.</exception>
		/// <returns>The new <see cref="TmsLayer"/> object.</returns>
		[ApiVersion("7.7.0")]
		public TmsLayer AddNewTmsLayer()
		{
			return (TmsLayer)AddNew(MapChartLayerTypeIdentifiers.TmsLayer);
		}

		/// <summary>Removes all item layers from the map.</summary>
		/// <exception cref="System.InvalidOperationException">The current thread does not have write access.</exception>
		/// <exception cref="System.InvalidOperationException">The current map document node is not in a document.</exception>
		[ApiVersion("6.5.0")]
		public void Clear()
		{
			items.Clear();
		}

		/// <summary>
		/// Determines the index of the specified item layer.
		/// </summary>
		/// <param name="item">The specified item layer to get the index for.</param>
		/// <returns>The index of the specified item layer.</returns>
		/// <exception cref="System.InvalidOperationException">The current map document node is not in a document.</exception>
		[ApiVersion("6.5.0")]
		public int IndexOf(MapChartLayer item)
		{
			return items.IndexOf(item);
		}

		/// <summary>
		/// Moves the item at the specified index to a new location in the item collection.
		/// </summary>
		/// <param name="fromIndex">The zero-based index of the item to move.</param>
		/// <param name="toIndex">The zero-based index for the item to move to.</param>
		/// <exception cref="System.InvalidOperationException">The current thread does not have write access.</exception>
		/// <exception cref="System.InvalidOperationException">The current map document node is not in a document.</exception>
		/// <exception cref="System.ArgumentOutOfRangeException">The specified indices are out of range.</exception>
		[ApiVersion("6.5.0")]
		public void Move(int fromIndex, int toIndex)
		{
			items.Move(fromIndex, toIndex);
		}

		/// <summary>
		/// Removes the specified item layer from the map.
		/// </summary>
		/// <param name="item">The layer to remove from the map.</param>
		/// <returns>
		/// true if <paramref name="item"/> is successfully removed; otherwise, false.
		/// This method also returns false if <paramref name="item"/> is not found in the original collection.
		/// </returns>
		/// <exception cref="System.InvalidOperationException">The current thread does not have write access.</exception>
		/// <exception cref="System.InvalidOperationException">The current map document node is not in a document.</exception>
		/// <exception cref="System.ArgumentNullException"><paramref name="item"/> is null.</exception>
		[ApiVersion("6.5.0")]
		public bool Remove(MapChartLayer item)
		{
			Robustness.ValidateArgumentNotNull("item", item);
			// An item that is not in the collection throws rather than returning false, so in
			// practice false is returned only if the underlying list refuses the removal.
			Robustness.ValidateArgumentSatisfiesCondition(
				this.Contains(item), "item", "The specified item is not contained in this collection.");

			var result = false;
			Transactions.ExecuteTransaction(() =>
			{
				var mapChart = Context.GetAncestor<MapChart>();
				// Both checks must be made before removal, because afterwards the layer can no
				// longer be compared by its position in the collection.
				bool isTrellisLayer = item == mapChart.TrellisLayerReference;
				bool isInteractiveLayer = item == mapChart.InteractiveLayerReference;

				result = items.Remove(item);

				// The chart is asked to pick a new trellis or interactive layer only when the
				// removed layer held that role.
				if (isTrellisLayer)
				{
					mapChart.HandleTrellisLayer();
				}
				if (isInteractiveLayer)
				{
					mapChart.HandleInteractiveLayer();
				}
			});
			return result;
		}

		/// <summary>
		/// Removes the item layer at the specified index from the map.
		/// </summary>
		/// <param name="index">The zero-based index of the item to remove.</param>
		/// <exception cref="System.InvalidOperationException">The current thread does not have write access.</exception>
		/// <exception cref="System.InvalidOperationException">The current map document node is not in a document.</exception>
		/// <exception cref="System.ArgumentOutOfRangeException">The specified indices are out of range.</exception>
		[ApiVersion("6.5.0")]
		public void RemoveAt(int index)
		{
			Transactions.ExecuteTransaction(() =>
			{
				var mapChart = Context.GetAncestor<MapChart>();
				// An out-of-range index throws here, inside the transaction, before anything is
				// removed.
				bool isTrellisLayer = items[index] == mapChart.TrellisLayerReference;
				bool isInteractiveLayer = items[index] == mapChart.InteractiveLayerReference;

				items.RemoveAt(index);

				if (isTrellisLayer)
				{
					mapChart.HandleTrellisLayer();
				}
				if (isInteractiveLayer)
				{
					mapChart.HandleInteractiveLayer();
				}
			});
		}
		#endregion

		#region IEnumerable<MapChartLayer> Members
		/// <summary>
		/// Gets an <see cref="IEnumerator"/> that iterates through all <see cref="MapChartLayer">item layers</see>.
		/// </summary>
		/// <returns>An enumerator for all map layers.</returns>
		[ApiVersion("6.5.0")]
		public IEnumerator<MapChartLayer> GetEnumerator()
		{
			return items.GetEnumerator();
		}
		#endregion

		#region IEnumerable Members
		#pragma warning disable 1591
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		#pragma warning restore 1591
		{
			return GetEnumerator();
		}
		#endregion

		/// <summary>
		/// Creates a layer of the given type, appends it, and then runs the shared setup. The whole
		/// step is one internal transaction, so an unknown type throws before any layer is added.
		/// </summary>
		internal MapChartLayer AddNew(MapChartLayerTypeIdentifier layerType)
		{
			Robustness.ValidateArgumentNotNull("layerType", layerType);
			var result = (MapChartLayer)null;
			InternalTransaction(() =>
			{
				if (layerType == MapChartLayerTypeIdentifiers.FeatureLayer)
				{
					// The factory result is cast to the expected visualization type, so a factory
					// returning anything else throws instead of creating a mismatched layer.
					var layer = new MapChartDataLayer((LayerVisualization)(FeatureLayerVisualization)Context.GetService<VisualRegistry>().LookupFactory(VisualTypeIdentifiers.WebFeatureLayerVisualization).Create(this)) { Title = MapChartLayerTypeIdentifiers.FeatureLayer.DisplayName };

					items.Add(layer);
					result = layer;
				}
				else if (layerType == MapChartLayerTypeIdentifiers.MarkerLayer)
				{
					var layer = new MapChartDataLayer((LayerVisualization)(MarkerLayerVisualization)Context.GetService<VisualRegistry>().LookupFactory(VisualTypeIdentifiers.WebMarkerLayerVisualization).Create(this)) { Title = MapChartLayerTypeIdentifiers.MarkerLayer.DisplayName };

					items.Add(layer);
					result = layer;
				}
				else if (layerType == MapChartLayerTypeIdentifiers.WebMapServiceLayer)
				{
					var layer = new WmsLayer { Title = MapChartLayerTypeIdentifiers.WebMapServiceLayer.DisplayName };
					items.Add(layer);
					result = layer;
				}
				else if (layerType == MapChartLayerTypeIdentifiers.StandardTileLayer)
				{
					var layer = new StandardTileLayer { Title = MapChartLayerTypeIdentifiers.StandardTileLayer.DisplayName };

					items.Add(layer);
					result = layer;
				}
				else if (layerType == MapChartLayerTypeIdentifiers.TmsLayer)
				{
					var layer = new TmsLayer { Title = MapChartLayerTypeIdentifiers.TmsLayer.DisplayName };

					items.Add(layer);
					result = layer;
				}
				else if (layerType == MapChartLayerTypeIdentifiers.ImageLayer)
				{
					var layer = new ImageLayer { Title = MapChartLayerTypeIdentifiers.ImageLayer.DisplayName };

					items.Add(layer);
					result = layer;
				}
				else
				{
					throw ExceptionHelper.Argument("Unhandled LayerTypeIdentifier: {0}.", layerType);
				}

				// Runs for every branch; the layer must already be in the list because setup
				// checks titles against siblings and looks up the chart ancestor.
				SetupAfterAdding(result, applyPreferences: true);
			});
			return result;
		}

		internal MapChartLayer AddLayerWithHeuristics(MapChartLayerTypeIdentifier layerType, DataTable dataTable, bool performDataLayerAutoConfigWithProgress)
		{
			// When a command is already executing, no aggregated transaction is opened and the
			// outer command owns commit and rollback.
			AggregatedTransactionHandle batch =
							(CommandHistory.IsExecuting ? null : Transactions.BeginAggregatedTransaction());
			bool success = false;
			var layer = (MapChartLayer)null;
			try
			{
				InternalTransaction(() =>
				{
					// Create layer
					if (layerType == MapChartLayerTypeIdentifiers.FeatureLayer)
					{
						// Data layers are created through the internal helpers so they are
						// auto-configured and named after their table before the order heuristics
						// run.
						layer = AddNewFeatureLayerInternal(dataTable);
					}
					else if (layerType == MapChartLayerTypeIdentifiers.MarkerLayer)
					{
						layer = AddNewMarkerLayerInternal(dataTable);
					}
					else
					{
						layer = AddNew(layerType);
					}

					// Reordering happens before data is attached so the layer is moved while it is
					// still new in the same transaction.
					ApplyLayerOrderHeuristics(layer);

					var dataLayer = layer as MapChartDataLayer;
					if (dataLayer != null)
					{
						// Add data
						dataLayer.Visualization.Data.DataTableReference = dataTable;
					}
					// Configure
					layer.AutoConfigure();

					success = true;
				}
				);
				// The progress-reporting configuration runs outside the internal transaction, but
				// still inside the aggregated batch, so a failure there rolls back the added layer
				// too.
				if (performDataLayerAutoConfigWithProgress)
				{
					var dataLayer = layer as MapChartDataLayer;
					if (dataLayer != null)
					{
						dataLayer.Visualization.AutoConfigureWithProgress();
					}
				}
				// Commit
				if (batch != null && success) batch.Commit();
				return layer;
			}
			catch (Exception)
			{
				// Rollback
				if (batch != null) batch.Rollback();
				throw;
			}
		}

		internal MapChartDataLayer AddNewFeatureLayerInternal(DataTable featureTable)
		{
			var layer = (MapChartDataLayer)null;
			Transactions.ExecuteTransaction(() =>
			{
				layer = (MapChartDataLayer)AddNew(MapChartLayerTypeIdentifiers.FeatureLayer);
				layer.Visualization.Data.DataTableReference = featureTable;
				layer.Visualization.Data.AutoConfigure();
				// Overrides the default type title with the table name; the caller is responsible
				// for making it unique again.
				layer.Title = featureTable.Name;
			});
			return layer;
		}

		internal MapChartDataLayer AddNewMarkerLayerInternal(DataTable dataTable)
		{
			var layer = (MapChartDataLayer)null;
			Transactions.ExecuteTransaction(() =>
			{
				layer = (MapChartDataLayer)AddNew(MapChartLayerTypeIdentifiers.MarkerLayer);
				layer.Visualization.Data.DataTableReference = dataTable;
				layer.Visualization.Data.AutoConfigure();
				layer.Title = dataTable.Name;
			});
			return layer;
		}

		/// <summary>
		/// Adds a new feature layer loaded from the specified shape file and returns its visualization.
		/// Used by unit tests.
		/// </summary>
		internal FeatureLayerVisualization AddNewFeatureLayer_UNITTEST(string fileName)
		{
			FeatureLayerVisualization featureLayerVisualization;
			AddNewFeatureLayer(fileName, out featureLayerVisualization);
			return featureLayerVisualization;
		}

		/// <summary>
		/// Blank titles fall back to the layer type's display name, and only other layers with
		/// non-blank titles count as taken names. For example, adding a second layer titled "Roads"
		/// next to an existing "Roads" gives a different name from CreateUniqueName.
		/// </summary>
		internal void EnsureUniqueTitle(MapChartLayer layer)
		{
			string title = layer.Title;
			title = (!string.IsNullOrWhiteSpace(title)) ? title : MapChartLayerTypeIdentifiers.GetLayerType(layer).DisplayName;
			// The layer itself is excluded so that a title it already holds does not count as a
			// clash with itself.
			IEnumerable<string> names = this.Where(l => l != layer && !string.IsNullOrWhiteSpace(l.Title)).Select(l => l.Title);
			var newTitle = NameString.CreateUniqueName(title, names);
			layer.Title = newTitle;
		}

		/// <summary>
		/// Unlike the public add methods, the caller chooses whether user preferences are applied,
		/// for example when inserting a layer that already carries its own settings.
		/// </summary>
		internal void Insert(int index, MapChartLayer layer, bool applyPreferences)
		{
			items.Insert(index, layer);
			SetupAfterAdding(layer, applyPreferences);
		}

		/// <summary>
		/// Handles serialization of this node.
		/// </summary>
		/// <param name="info">Specifies where to serialize the contents of <paramref name="context"/>.</param>
		/// <param name="context">Specifies the serialization settings.</param>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			SerializeProperty(info, context, this.items);
		}

		private MapChartLayerCollection(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			DeserializeProperty(info, context, PropertyNames.Items, out this.items);
		}

		private ImageLayer AddNewImageLayer(Either<string, Stream> source)
		{
			var result = (ImageLayer)null;
			InternalTransaction(() =>
			{
				var layer = new ImageLayer { Title = MapChartLayerTypeIdentifiers.ImageLayer.DisplayName };
				// The layer is added before loading so that it is in the collection, and in the
				// transaction, when the image is read.
				items.Add(layer);
				if (source.IsLeft)
				{
					layer.Load(source.Left);
				}
				else
				{
					layer.Load(source.Right);
				}
				result = layer;
				SetupAfterAdding(result, applyPreferences: true);
			});
			return result;
		}

		/// <summary>
		/// Keeps the drawing order sensible: a new non-data layer is moved above the first data
		/// layer, and a new feature layer is moved above the first marker layer. Example: with
		/// [Tiles, Features, Markers] and a new WMS layer at index 3, it moves to index 1, giving
		/// [Tiles, WMS, Features, Markers].
		/// </summary>
		internal void ApplyLayerOrderHeuristics(MapChartLayer addedLayer)
		{
			// With zero or one layer there is nothing to reorder.
			if (Count < 2)
			{
				return;
			}

			int addedIndex = IndexOf(addedLayer);

			var dataLayer = addedLayer as MapChartDataLayer;
			if (dataLayer == null)
			{
				int firstLayerVisualizationIndex = GetFirstIndexOf<LayerVisualization>();
				// A layer is moved only toward the front; a layer already in front of the first
				// data layer stays where it is.
				if (-1 != firstLayerVisualizationIndex && addedIndex > firstLayerVisualizationIndex)
				{
					Move(addedIndex, firstLayerVisualizationIndex);
				}
			}
			else if (dataLayer.Visualization is FeatureLayerVisualization)
			{
				int firstMarkerLayer = GetFirstIndexOf<MarkerLayerVisualization>();
				if (-1 != firstMarkerLayer && addedIndex > firstMarkerLayer)
				{
					Move(addedIndex, firstMarkerLayer);
				}
			}
		}

		/// <summary>
		/// Returns the index of the first data layer whose visualization is of type T, or -1 when
		/// there is none.
		/// </summary>
		private int GetFirstIndexOf<T>() where T : LayerVisualization
		{
			MapChartDataLayer dataLayer = this.OfType<MapChartDataLayer>().FirstOrDefault(
						delegate (MapChartDataLayer l)
						{
							return (l.Visualization as T != null);
						});
			if (dataLayer == null)
			{
				return -1;
			}
			return IndexOf(dataLayer);
		}

		/// <summary>
		/// Order matters: the title is made unique before preferences are applied, and the chart
		/// hooks run last so they see the final layer settings.
		/// </summary>
		private void SetupAfterAdding(MapChartLayer layer, bool applyPreferences)
		{
			EnsureUniqueTitle(layer);
			if (applyPreferences)
			{
				var preferences = Context.GetService<PreferenceManager>().GetPreference<MapChartPreferences>();
				layer.ApplyUserPreferences(preferences);
			}
			var mapChart = Context.GetAncestor<MapChart>();
			// Lets the chart adopt the new layer as trellis or interactive layer when it
			// qualifies.
			mapChart.HandleTrellisLayer(layer);
			mapChart.HandleInteractiveLayer(layer);
		}

	}
}
