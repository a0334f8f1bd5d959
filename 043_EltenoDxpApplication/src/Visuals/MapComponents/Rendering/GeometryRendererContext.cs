using System.Drawing;

using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.MapComponents.Rendering
{
    /// <summary>
    /// Shared context when rendering shape features
    /// </summary>
    [DoNotUseOutsideAssemblyAttribute]
    internal class GeometryRendererContext
    {
        /// <summary>
        /// Marked rows and row set are stored as given; the context only hands them on to
        /// renderers.
        /// </summary>
        private readonly PlotDataModel plotDataModel;
        private readonly IndexSet plotDataModelRows;

        /// <summary>
        /// The color axis is held through a document node handle rather than a direct reference,
        /// and is read back through ColorAxisSnapshot.
        /// </summary>
        private readonly DocumentNodeHandle<ColorAxis> colorAxis;
        private readonly GroupByAxis geometryByAxis;
        private readonly DataTable tableWithGeometries;
        private readonly bool geometryTableIsDataTable;
        private readonly MapColumnNameContainer mapColumnNames;
        private readonly ColorEffect markedColorEffect;
        private readonly ColorEffect unmarkedColorEffect;
        private readonly ColorEffect markedStrokeColorEffect;
        private readonly Matrix2D mapCrsToGdiTransform;
        private readonly CrsTransformation crsTransformation;
        private readonly Plot2dPanel panel;
        private readonly bool editLabelPositionsMode;
        private readonly FeatureRenderingInfo featureRenderingInfo;
        /// <summary>
        /// Created empty for each context, so issues reported while rendering one layer stay apart
        /// from other layers.
        /// </summary>
        private readonly VisualizationIssueCollection layerIssues;

        /// <summary>
        /// Initializes a new instance of the <see cref="GeometryRendererContext"/> class.
        /// </summary>
        /// <param name="plotDataModel">Plot data model to use.</param>
        /// <param name="plotDataModelRows">Plot data model rows to use.</param>
        /// <param name="mapCrsToGdiTransform">MapCrsToGdiTransform to use.</param>
        /// <param name="crsTransformation">CRS transformation to use.</param>
        /// <param name="panel">Panel to use.</param>
        /// <param name="colorAxis">Color axis to use.</param>
        /// <param name="geometryByAxis">Geometry group-by axis to use.</param>
        /// <param name="tableWithGeometries">Table with geometries to use.</param>
        /// <param name="geometryTableIsDataTable">Indicates whether the geometry table is the data table or not.</param>
        /// <param name="geometryColumnName">Name of geometry column.</param>
        /// <param name="xCenterColumnName">Name of xCenter column.</param>
        /// <param name="yCenterColumnName">Name of yCenter column.</param>
        /// <param name="xMinColumnName">Name of xMin column.</param>
        /// <param name="xMaxColumnName">Name of xMax column.</param>
        /// <param name="yMinColumnName">Name of yMin column.</param>
        /// <param name="yMaxColumnName">Name of yMax column.</param>
        /// <param name="markedColorEffect">Marked color effect to use.</param>
        /// <param name="unmarkedColorEffect">Unmarked color effect to use.</param>
        /// <param name="markedStrokeColorEffect">Marked outline color effect to use.</param>
        /// <param name="editLabelPositionsMode">Whether the renderer should be in edit label positions mode.</param>
        /// <param name="featureRenderingInfo">Feature rendering info to use.</param>
        public GeometryRendererContext(PlotDataModel plotDataModel, IndexSet plotDataModelRows, Matrix2D mapCrsToGdiTransform, CrsTransformation crsTransformation, Plot2dPanel panel,
                                         ColorAxis colorAxis, GroupByAxis geometryByAxis, DataTable tableWithGeometries, bool geometryTableIsDataTable, string geometryColumnName,
                                         string xCenterColumnName, string yCenterColumnName, string xMinColumnName, string xMaxColumnName, string yMinColumnName, string yMaxColumnName,
                                         ColorEffect markedColorEffect, ColorEffect unmarkedColorEffect, ColorEffect markedStrokeColorEffect, bool editLabelPositionsMode,
                                         FeatureRenderingInfo featureRenderingInfo)
        {
            this.plotDataModel = plotDataModel;
            this.plotDataModelRows = plotDataModelRows;

            this.mapCrsToGdiTransform = mapCrsToGdiTransform;
            this.crsTransformation = crsTransformation;
            this.panel = panel;
            // Wrapping the axis here means every read of ColorAxisSnapshot goes through the
            // handle's Node.
            this.colorAxis = new DocumentNodeHandle<ColorAxis>(colorAxis);
            this.geometryByAxis = geometryByAxis;
            this.tableWithGeometries = tableWithGeometries;
            this.geometryTableIsDataTable = geometryTableIsDataTable;
            this.markedColorEffect = markedColorEffect;
            this.unmarkedColorEffect = unmarkedColorEffect;
            this.markedStrokeColorEffect = markedStrokeColorEffect;
            this.editLabelPositionsMode = editLabelPositionsMode;
            this.featureRenderingInfo = featureRenderingInfo;

            // A fresh collection per context; callers read it through LayerIssues after rendering.
            this.layerIssues = new VisualizationIssueCollection();
            // The seven column names are grouped into one immutable container so renderers pass a
            // single object around. Names are stored as given, including null or empty ones.
            this.mapColumnNames = new MapColumnNameContainer(geometryColumnName, xCenterColumnName, yCenterColumnName, xMinColumnName, xMaxColumnName, yMinColumnName, yMaxColumnName);
        }

        /// <summary>
        /// Gets the issues reported during rendering.
        /// </summary>
        public VisualizationIssueCollection LayerIssues
        {
            get
            {
                // The same mutable collection is returned each time, so reports made by any
                // renderer sharing this context add up here.
                return this.layerIssues;
            }
        }

        /// <summary>
        /// Gets the plot data model.
        /// </summary>
        public PlotDataModel PlotDataModel
        {
            get
            {
                return this.plotDataModel;
            }
        }

        /// <summary>
        /// Gets the plot data model rows index set.
        /// </summary>
        public IndexSet PlotDataModelRows
        {
            get
            {
                return this.plotDataModelRows;
            }
        }

        /// <summary>
        /// Gets the MapCrsToGdiTransform.
        /// </summary>
        public Matrix2D MapCrsToGdiTransform
        {
            get
            {
                return this.mapCrsToGdiTransform;
            }
        }

        /// <summary>
        /// Gets the CRS transformation.
        /// </summary>
        public CrsTransformation CrsTransformation
        {
            get
            {
                return this.crsTransformation;
            }
        }

        /// <summary>
        /// Gets the color axis.
        /// </summary>
        public ColorAxis ColorAxisSnapshot
        {
            get
            {
                // Returns whatever the handle's Node holds at call time, not a value captured when
                // the context was built.
                return this.colorAxis.Node;
            }
        }

        /// <summary>
        /// Gets the geometry group-by axis.
        /// </summary>
        public GroupByAxis GeometryByAxis
        {
            get
            {
                return this.geometryByAxis;
            }
        }

        /// <summary>
        /// Gets the table with geometries.
        /// </summary>
        public DataTable TableWithGeometries
        {
            get
            {
                return this.tableWithGeometries;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the geometry table is a data table.
        /// </summary>
        public bool GeometryTableIsDataTable
        {
            get
            {
                // True when the geometries come from the data table itself rather than from a
                // separate geometry table.
                return this.geometryTableIsDataTable;
            }
        }

        /// <summary>
        /// Gets the map column names container.
        /// </summary>
        public MapColumnNameContainer MapColumnNames
        {
            get
            {
                return this.mapColumnNames;
            }
        }

        /// <summary>
        /// Gets the marked color effect.
        /// </summary>
        public ColorEffect MarkedColorEffect
        {
            get
            {
                return this.markedColorEffect;
            }
        }

        /// <summary>
        /// Gets the unmarked color effect.
        /// </summary>
        public ColorEffect UnmarkedColorEffect
        {
            get
            {
                return this.unmarkedColorEffect;
            }
        }

        /// <summary>
        /// Gets the marked stroke color effect.
        /// </summary>
        public ColorEffect MarkedStrokeColorEffect
        {
            get
            {
                return this.markedStrokeColorEffect;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the rendering should happen in edit label positions mode.
        /// </summary>
        public bool EditLabelPositionsMode
        {
            get
            {
                // Stored once at construction; switching edit label positions mode needs a new
                // context.
                return this.editLabelPositionsMode;
            }
        }

        /// <summary>
        /// Gets the feature rendering info.
        /// </summary>
        public FeatureRenderingInfo FeatureRenderingInfo
        {
            get
            {
                return this.featureRenderingInfo;
            }
        }

        /// <summary>
        /// Gets the panel.
        /// </summary>
        public Plot2dPanel Panel
        {
            get
            {
                return this.panel;
            }
        }

        /// <summary>
        /// Container for map column names.
        /// </summary>
        internal class MapColumnNameContainer
        {
            private readonly string geometryColumnName;
            private readonly string xCenterColumnName;
            private readonly string yCenterColumnName;
            private readonly string xMinColumnName;
            private readonly string xMaxColumnName;
            private readonly string yMinColumnName;
            private readonly string yMaxColumnName;

            /// <summary>
            /// Initializes a new instance of the <see cref="MapColumnNameContainer"/> class.
            /// </summary>
            /// <param name="geometryColumnName">Name of geometry column.</param>
            /// <param name="xCenterColumnName">Name of xCenter column.</param>
            /// <param name="yCenterColumnName">Name of yCenter column.</param>
            /// <param name="xMinColumnName">Name of xMin column.</param>
            /// <param name="xMaxColumnName">Name of xMax column.</param>
            /// <param name="yMinColumnName">Name of yMin column.</param>
            /// <param name="yMaxColumnName">Name of yMax column.</param>
            internal MapColumnNameContainer(string geometryColumnName, string xCenterColumnName, string yCenterColumnName, string xMinColumnName, string xMaxColumnName, string yMinColumnName, string yMaxColumnName)
            {
                // The container only stores the names and never checks them against the table.
                this.geometryColumnName = geometryColumnName;
                this.xCenterColumnName = xCenterColumnName;
                this.yCenterColumnName = yCenterColumnName;
                this.xMinColumnName = xMinColumnName;
                this.xMaxColumnName = xMaxColumnName;
                this.yMinColumnName = yMinColumnName;
                this.yMaxColumnName = yMaxColumnName;
            }

            /// <summary>
            /// Gets the geometry column name.
            /// </summary>
            public string GeometryColumnName
            {
                get
                {
                    return this.geometryColumnName;
                }
            }

            /// <summary>
            /// Gets the xCenter column name.
            /// </summary>
            public string XCenterColumnName
            {
                get
                {
                    return this.xCenterColumnName;
                }
            }

            /// <summary>
            /// Gets the yCenter column name.
            /// </summary>
            public string YCenterColumnName
            {
                get
                {
                    return this.yCenterColumnName;
                }
            }

            /// <summary>
            /// Gets the xMin column name.
            /// </summary>
            public string XMinColumnName
            {
                get
                {
                    return this.xMinColumnName;
                }
            }

            /// <summary>
            /// Gets the xMax column name.
            /// </summary>
            public string XMaxColumnName
            {
                get
                {
                    return this.xMaxColumnName;
                }
            }

            /// <summary>
            /// Gets the yMin column name.
            /// </summary>
            public string YMinColumnName
            {
                get
                {
                    return this.yMinColumnName;
                }
            }

            /// <summary>
            /// Gets the yMax column name.
            /// </summary>
            public string YMaxColumnName
            {
                get
                {
                    return this.yMaxColumnName;
                }
            }
        }
    }
}
