/*
 * Records the outcome of a hit test on a 2D plot. The query position and distance are set at
 * construction. Each SetResult overload then stores the hit object, sets or clears a handle to its
 * document node, usually sets the distance, and turns HasValue on. Callers check the kind through
 * a Has or Is property and then read it through the matching typed accessor, which casts the
 * stored object or the resolved node. Axis coordinates around the pick can be attached as
 * CoordinateDetails, and SetOffset moves the position to another origin.
 */
using System.Collections.Generic;
using System.Drawing;
using Elteno.Dxp.Application.Visuals.FittingModels;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Application.Visuals.HeatMapComponents;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals.Components
{
	internal class Plot2dPickInfo
	{
		private PointF position;
		/// <summary>
		/// Starts as the constructor's value. Most SetResult overloads reset it to 0; the
		/// ResizeHandle and category-list overloads take the caller's value instead.
		/// </summary>
		private float distance;
		/// <summary>
		/// Stays false until some SetResult overload runs, so HasValue tells a real hit from an
		/// empty query.
		/// </summary>
		private bool hasValue;
		/// <summary>
		/// Null when the hit has no owning node. PickedNode resolves the handle's Node on every
		/// read rather than caching the node.
		/// </summary>
		private DocumentNodeHandle<DocumentNode> pickedNodeHandle;
		/// <summary>
		/// Holds whatever the last SetResult stored. Its runtime type is what every Has property
		/// tests.
		/// </summary>
		private object pickedObject;
		ScaleAreaBase scaleAreaBase;
        private CoordinateDetails xCoordinateDetails;
        private CoordinateDetails yCoordinateDetails;

        internal Plot2dPickInfo(PointF position, float distance)
        {
            this.position = position;
            this.distance = distance;
        }

        public CoordinateDetails XCoordinateDetails
        {
            get { return this.xCoordinateDetails; }
            set { this.xCoordinateDetails = value; }
        }

        public CoordinateDetails YCoordinateDetails
        {
            get { return this.yCoordinateDetails; }
            set { this.yCoordinateDetails = value; }
        }

        public List<CategoryKey> CategoryKeys
		{
			get
			{
				// A rendered label carries its category list in Tag. Otherwise the list is the
				// picked object itself, as stored by the SetResult overload that takes a
				// List<CategoryKey>.
				var categoryKeys = this.HasRenderedLabel ? this.RenderedLabel.Tag as List<CategoryKey> : this.PickedObject as List<CategoryKey>;
				// Falls back to a fresh single-entry list holding CategoryKey.Empty, so callers
				// never get null or an empty list.
				if (categoryKeys == null)
				{
					categoryKeys = new List<CategoryKey>();
					categoryKeys.Add(CategoryKey.Empty);
				}
				return categoryKeys;
			}
		}

		public DendrogramArea DendrogramArea
		{
			// Casts the resolved node. This gives null when no node was stored and throws
			// InvalidCastException for any other node type, so check IsDendrogramArea first.
			get { return (DendrogramArea)this.PickedNode; }
		}

		public ScaleAreaBase ScaleAreaBase
		{
			get { return this.scaleAreaBase; }
			set { this.scaleAreaBase = value; }
		}

		public float Distance
		{
			get { return distance; }
		}

		public bool HasBaseTableSelectionProvider
		{
			get { return this.pickedObject is IBaseTableSelectionProvider; }
		}

		public bool HasIPlotDetails
		{
			get { return this.PickedObject is IPlotDetails; }
		}

		public bool HasIVisualizationTableSelectionProvider
		{
			get { return this.PickedObject is IVisualizationTableSelectionProvider; }
		}

		public bool HasMarker
		{
			get { return this.PickedObject is Marker; }
		}

		public bool HasMovedMapLabel
		{
			get { return this.PickedObject is MapComponents.MovedMapLabel; }
		}

		public bool HasPickedMarkerLabel
		{
			get { return this.PickedObject is Labels.PickedMarkerLabel; }
		}

		public bool HasPlot2dButton
		{
			get { return this.PickedObject is Plot2dButton; }
		}

		public bool HasPruneLine
		{
			get { return this.PickedObject is PruneLine; }
		}

		public bool HasRenderedLabel
		{
			get { return this.PickedObject is RenderedLabel; }
		}

		public bool HasTreemapHeaderButton
		{
			get { return this.PickedObject is TreemapComponents.TreemapHeaderButton; }
		}

		public bool HasValue
		{
			get { return hasValue; }
		}

		public IBaseTableSelectionProvider IBaseTableSelectionProvider
		{
			get { return (IBaseTableSelectionProvider)this.pickedObject; }
		}

		public IPlotDetails IPlotDetails
		{
			get { return (IPlotDetails)this.PickedObject; }
		}

		public IVisualizationTableSelectionProvider IVisualizationTableSelectionProvider
		{
			get { return (IVisualizationTableSelectionProvider)this.PickedObject; }
		}

		public bool IsDendrogramArea
		{
			get { return this.PickedNode is DendrogramArea; }
		}

		public bool IsScale
		{
			get { return this.PickedNode is Scale; }
		}

		/// <summary>
		/// Like every typed accessor here, this is a direct cast. It returns null when nothing was
		/// picked and throws InvalidCastException when a different kind was picked, so test the
		/// matching Has property before reading it.
		/// </summary>
		public Marker Marker
		{
			get { return (Marker)this.PickedObject; }
		}

		public MapComponents.MovedMapLabel MovedMapLabel
		{
			get { return (MapComponents.MovedMapLabel)this.PickedObject; }
		}

		public Labels.PickedMarkerLabel PickedMarkerLabel
		{
			get { return (Labels.PickedMarkerLabel)this.PickedObject; }
		}

		public Framework.DocumentModel.DocumentNode PickedNode
		{
			get
			{
				// Overloads that take no node set the handle to null, and then PickedNode is null
				// as well.
				if (pickedNodeHandle == null)
				{
					return null;
				}
				else
				{
					return pickedNodeHandle.Node;
				}
			}
		}

		public object PickedObject
		{
			get
			{
				return this.pickedObject;
			}
		}

		public Scale PickedScale
		{
			get { return (Scale)this.PickedNode; }
		}

		public Plot2dButton Plot2dButton
		{
			get { return (Plot2dButton)this.PickedObject; }
		}

		public PointF Position
		{
			get { return this.position; }
		}

		public PruneLine PruneLine
		{
			get { return (PruneLine)this.PickedObject; }
		}

		public RenderedLabel RenderedLabel
		{
			get { return (RenderedLabel)this.PickedObject; }
		}

		public TreemapComponents.TreemapHeaderButton TreemapHeaderButton
		{
			get { return (TreemapComponents.TreemapHeaderButton)this.PickedObject; }
		}

		public void SetResult(ParallelCoordinatePlotColumnScale scale)
		{
			// The scale is stored as both node and object, so both PickedNode and PickedObject
			// report it.
			pickedNodeHandle = new DocumentNodeHandle<DocumentNode>(scale);
			pickedObject = scale;
			distance = 0;
			hasValue = true;
		}

		public void SetResult(ScatterLayer.Marker pickedObject)
		{
			pickedNodeHandle = null;
			this.pickedObject = pickedObject;
			distance = 0;
			hasValue = true;
		}

		public void SetResult(Labels.PickedMarkerLabel pickedObject)
		{
			this.pickedObject = pickedObject;
			pickedNodeHandle = null;
			distance = 0;
			hasValue = true;
		}

		/// <summary>
		/// Resize handles keep the caller's distance instead of 0, so a near miss can still be
		/// ranked by how far away it is.
		/// </summary>
		public void SetResult(ResizeHandle pickedObject, float distance)
		{
			this.pickedObject = pickedObject;
			pickedNodeHandle = null;
			this.distance = distance;
			hasValue = true;
		}

		public void SetResult(MapComponents.MovedMapLabel pickedObject)
		{
			this.pickedObject = pickedObject;
			pickedNodeHandle = null;
			distance = 0;
			hasValue = true;
		}

		
		public void SetResult(LineChart.LineMarker pickedObject)
		{
			this.pickedObject = pickedObject;
			pickedNodeHandle = null;
			distance = 0;
			hasValue = true;
		}


        /// <summary>
        /// Set result where marker object refers to whole line from dense data points.
        /// </summary>
        /// <param name="pickedObject">The object</param>
        public void SetResult(LineChart.WholeLineMarker pickedObject)
        {
            this.pickedObject = pickedObject;
            pickedNodeHandle = null;
            distance = 0;
            hasValue = true;
        }

        public void SetResult(Plot2dButton pickedObject)
		{
			this.pickedObject = pickedObject;
			pickedNodeHandle = null;
			distance = 0;
			hasValue = true;
		}

		public void SetResult(TreemapComponents.TreemapHeaderButton pickedObject)
		{
			this.pickedObject = pickedObject;
			pickedNodeHandle = null;
			distance = 0;
			hasValue = true;
		}

		public void SetResult(Marker pickedObject)
		{
			this.pickedObject = pickedObject;
			distance = 0;
			pickedNodeHandle = null;
			hasValue = true;
		}

		public void SetResult(Labels.ReferenceItemLabel pickedObject)
		{
			this.pickedObject = pickedObject;
			distance = 0;
			pickedNodeHandle = null;
			hasValue = true;
		}

		public void SetResult(ReferenceItemPickResult pickedObject)
		{
			this.pickedObject = pickedObject;
			distance = 0;
			pickedNodeHandle = null;
			hasValue = true;
		}

		public void SetResult(RenderedLabel pickedObject)
		{
			this.pickedObject = pickedObject;
			distance = 0;
			hasValue = true;
			pickedNodeHandle = null;
		}

		public void SetResult(ResizeHandle pickedObject, float distance, ScaleBase pickedNode)
		{
			this.pickedObject = pickedObject;
			this.distance = distance;
			this.pickedNodeHandle = new DocumentNodeHandle<DocumentNode>(pickedNode);
			hasValue = true;
		}

		public void SetResult(ResizeHandle pickedObject, float distance, DendrogramArea pickedNode)
		{
			this.pickedObject = pickedObject;
			this.distance = distance;
			this.pickedNodeHandle = new DocumentNodeHandle<DocumentNode>(pickedNode);
			hasValue = true;
		}

		/// <summary>
		/// This overload does not touch distance, so the value from the constructor or an earlier
		/// SetResult remains.
		/// </summary>
		public void SetResult(RenderedLabel pickedObject, ScaleBase pickedNode)
		{
			this.pickedObject = pickedObject;
			this.pickedNodeHandle = new DocumentNodeHandle<DocumentNode>(pickedNode);
			hasValue = true;
		}

		/// <summary>
		/// This list is what CategoryKeys returns when the picked object is not a RenderedLabel.
		/// </summary>
		public void SetResult(List<CategoryKey> pickedObject, float distance, Scale pickedNode)
		{
			this.pickedObject = pickedObject;
			this.distance = distance;
			this.pickedNodeHandle = new DocumentNodeHandle<DocumentNode>(pickedNode);
			hasValue = true;
		}
		public void SetResult(PruneLine pickedObject, DendrogramArea pickedNode)
		{
			this.pickedObject = pickedObject;
			distance = 0;
			this.pickedNodeHandle = new DocumentNodeHandle<DocumentNode>(pickedNode);
			hasValue = true;
		}

		public void SetResult(Marker pickedObject, DendrogramArea pickedNode)
		{
			this.pickedObject = pickedObject;
			distance = 0;
			this.pickedNodeHandle = new DocumentNodeHandle<DocumentNode>(pickedNode);
			hasValue = true;
		}

		public void SetResult(Plot2dButton pickedObject, ScaleBase pickedNode)
		{
			this.pickedObject = pickedObject;
			distance = 0;
			this.pickedNodeHandle = new DocumentNodeHandle<DocumentNode>(pickedNode);
			hasValue = true;
		}

		public void SetResult(BoxPlot.BoxAreaPickMarker pickedObject)
		{
			this.pickedNodeHandle = null;
			this.pickedObject = pickedObject;
			distance = 0;
			hasValue = true;
		}

		public void SetOffset(PointF offset)
		{
			// Subtracts the offset. For example, position (50, 30) with offset (10, 5) becomes
			// (40, 25).
			this.position = new PointF(this.position.X - offset.X, this.position.Y - offset.Y);
		}

        public class CoordinateDetails
        {
            public double PickedCoordinate;
            public double Low;
            public double High;
            public CategoryKey CategoryKey;

            private bool isSet;

            public CoordinateDetails(double pickedCoordinate, double lowCoordinate, double highCoordinate, CategoryKey key=null)
            {
                this.Low = lowCoordinate;
                this.High = highCoordinate;
                this.PickedCoordinate = pickedCoordinate;
                // A null key is replaced with CategoryKey.Empty, so CategoryKey is never null.
                this.CategoryKey = key ?? CategoryKey.Empty;
                this.isSet = true;
            }

            public bool IsValid
            {
                // isSet is only assigned by the constructor, so in practice IsValid fails when any
                // of the three mapped coordinates is NaN.
                get { return isSet && !double.IsNaN(this.PickedCoordinate) && !double.IsNaN(this.Low) && !double.IsNaN(this.High); }
            }

            public static CoordinateDetails Create(DeviceMapper deviceMapper, Data.Visuals.ContinuousRowMapper rowMapper, float deviceValue, CategoryKey key=null)
            {
                // Two points around the picked coordinate is calculated to find a suitable range for the highest and lowest aggregated value in a bin/category.
                // 2 pixels is an arbitrary number (not too big, not too small)
                var lowCoordinate = ScaleBase.MapFromDevice(deviceMapper, rowMapper, deviceValue - 2);
                // Low and High are just the mappings of deviceValue - 2 and deviceValue + 2. No
                // ordering is enforced, so which one is smaller depends on the mapper's direction.
                var pickedCoordinate = ScaleBase.MapFromDevice(deviceMapper, rowMapper, deviceValue);
                var highCoordinate = ScaleBase.MapFromDevice(deviceMapper, rowMapper, deviceValue + 2);
                return new CoordinateDetails(pickedCoordinate, lowCoordinate, highCoordinate, key);
            }
        }
	}
}
