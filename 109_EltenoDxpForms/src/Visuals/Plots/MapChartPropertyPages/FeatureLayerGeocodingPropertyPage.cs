/*
 * Lets the user choose the column and the geocoding tables that place a feature layer's
 * geometries, and start geocoding. List filling, adding, removing and loading of table references
 * are handed to static helpers on MarkerLayerPositionPropertyPage, which take the layer
 * visualization; this page supplies only the filter for valid feature-layer tables. A change to
 * the layer's geocoding configuration reruns OnUpdateControls, which refreshes the list, the
 * button states and the error shown beside the column tray.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Data;

namespace Elteno.Dxp.Forms.Visuals.Plots.MapChartPropertyPages
{
    [DesignTimeVisible(false)]
    [Internal.DoNotUseOutsideAssembly]
    internal partial class FeatureLayerGeocodingPropertyPage : PropertyPage
    {
        /// <summary>
        /// Not readonly because Dispose sets it to null.
        /// </summary>
        private FeatureLayerVisualization layerVisualization;

        private FeatureLayerGeocodingPropertyPage()
        {
            InitializeComponent();
        }

        public FeatureLayerGeocodingPropertyPage(FeatureLayerVisualization layerVisualization, string topicId)
            : base(topicId)
        {
            Robustness.ValidateArgumentNotNull("layerVisualization", layerVisualization);
            this.layerVisualization = layerVisualization;

            InitializeComponent();
            axisTrayControlGeocoding.AutoSize = false;
            axisTrayControlGeocoding.Init(this.layerVisualization.GeometryByAxis);
            // Overrides the designer's DisplayMember of Name, so the items show their Text.
            geocodingTablesListBox.DisplayMember = "Text";
            multipleTablesPropertyControl.HideShowMismatchedCategoriesControl();
            multipleTablesPropertyControl.Visualization = layerVisualization;
            EventManager.AddEventHandler(UpdateControls,
                                         Trigger.CreatePropertyTrigger(this.layerVisualization, LayerVisualization.PropertyNames.GeocodingConfiguration));
            geocodingTablesListBox.SelectedIndexChanged += OnGeocodingTablesSelectedIndexChanged;
            UpdateControls();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
                layerVisualization = null;
            }
            base.Dispose(disposing);
        }

        protected override void OnUpdateControls()
        {
            base.OnUpdateControls();
            MarkerLayerPositionPropertyPage.UpdateGeocodingTablesListBox(layerVisualization, geocodingTablesListBox);
            // Geocoding needs a column in the tray, so the button stays disabled while the plot
            // expression is empty; the remove button needs only a non-empty list.
            geocodeButton.Enabled = !layerVisualization.GeometryByAxis.PlotExpression.IsEmpty;
            removeGeocodingTableButton.Enabled = geocodingTablesListBox.Items.Count > 0;
            // An empty string, as when there are no issues, clears the error icon; with two issues
            // the tooltip shows both descriptions, each followed by a line break.
            errorProvider.SetError(axisTrayControlGeocoding, ConvertGeocodingIssues(layerVisualization.GeocodingConfiguration));
            UpdateLoadButtonEnabled();
        }

        private static string ConvertGeocodingIssues(global::Elteno.Dxp.Application.Visuals.MapComponents.GeocodingConfiguration geocodingConfiguration)
        {
            StringBuilder sb = new StringBuilder();
            foreach (var issue in geocodingConfiguration.Issues)
            {
                sb.AppendLine(issue.Description);
            }
            return sb.ToString();
        }

        private void OnRemoveGeocodingTableButtonClicked(object sender, EventArgs e)
        {
            MarkerLayerPositionPropertyPage.RemoveGeocodingTableReference(this.layerVisualization, GetSelectedTable());
        }

        /// <summary>
        /// The list holds ColorAndTextItem objects whose Tag is the table reference; only the first
        /// selected item counts, and null means nothing is selected.
        /// </summary>
        private GeocodingTableReference GetSelectedTable()
        {
            if (geocodingTablesListBox.SelectedIndices.Count > 0)
            {
                return (GeocodingTableReference)((ColorAndTextItem)geocodingTablesListBox.SelectedItems[0]).Tag;
            }
            return null;
        }

        private void OnAddGeocodingTableButtonClicked(object sender, EventArgs e)
        {
            // Anchors the menu at the button's bottom-left corner: Bounds are in this page's
            // client coordinates, and PointToScreen converts them to screen coordinates for the
            // menu.
            Point point = PointToScreen(new Point(addGeocodingTableButton.Bounds.Left, addGeocodingTableButton.Bounds.Bottom));
            // The document is found by walking up from the visualization's node context.
            Document document = ((DocumentNode)layerVisualization).Context.GetAncestor<Document>();
            MarkerLayerPositionPropertyPage.ShowAddGeocodingTableContextMenu(this.FindForm(), point, document, layerVisualization.GeocodingTableReferences, global::Elteno.Dxp.Application.Visuals.MapComponents.Geocoder.IsValidFeatureLayerGeocodingTable);
        }

        private void OnGeocodeButtonClick(object sender, EventArgs e)
        {
            layerVisualization.AutoConfigureGeocodingWithProgress(true, false, true);
        }

        private void OnLoadButtonClick(object sender, EventArgs e)
        {
            MarkerLayerPositionPropertyPage.LoadGeocodingTableReference(this.layerVisualization, GetSelectedTable());
        }

        private void OnGeocodingTablesSelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateLoadButtonEnabled();
        }

        private void UpdateLoadButtonEnabled()
        {
            var selectedTable = GetSelectedTable();

            // No selection, or a reference that already has a table, disables Load; a library
            // reference enables it; a selection with neither flag leaves the button as it was.
            if (selectedTable == null || selectedTable.HasTableReference)
            {
                loadButton.Enabled = false;
            }
            else if (selectedTable.HasLibraryReference)
            {
                loadButton.Enabled = true;
            }
        }
    }
}
