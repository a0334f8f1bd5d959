using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;


namespace Elteno.Dxp.Forms.Visuals.Plots
{
    /// <summary>
    /// Property page for the kpi chart.
    /// </summary>
    [System.ComponentModel.DesignTimeVisible(false)]
    [DoNotUseOutsideAssembly]
    internal partial class KpiChartAppearancePropertyPage : PropertyPage
    {

        /// <summary>
        /// Null only when the page is built by the designer constructor.
        /// </summary>
        private readonly KpiChart _plot;

        /// <summary>
        /// Do not remove this constructor, it is needed for the
        /// designer to find the correct at design time.
        /// </summary>
        private KpiChartAppearancePropertyPage()
        {
            // Ranges are set in code after InitializeComponent; keep them the same as in the
            // public constructor.
            InitializeComponent();
            preferedTileWidthNumericUpDown.Minimum = 10;
            preferedTileWidthNumericUpDown.Maximum = 9999;

            spacing.Minimum = 0;
            spacing.Maximum = 100;
        }

        /// <summary>
        /// Constructs a KpiChartAppearancePropertyPage
        /// </summary>
        /// <param name="plot">The KpiChart model</param>
        /// <param name="topicId">The help topic associated with this page. The topicId is mapped to an URL in the helpfile
        /// using the Help.txt manifest file</param>
        public KpiChartAppearancePropertyPage(KpiChart plot, string topicId)
            : base(topicId)
        {
            _plot = plot;
            InitializeComponent();
            // Ranges must be widened before UpdateControls runs. NumericUpDown.Value throws when
            // set outside Minimum..Maximum, and the designer leaves Maximum at its default of 100,
            // so a model width of 250 would fail.
            preferedTileWidthNumericUpDown.Minimum = 10;
            preferedTileWidthNumericUpDown.Maximum = 9999;
            spacing.Minimum = 0;
            spacing.Maximum = 100;
            // Only these properties refresh the page. A control bound to any other property needs
            // its property name added here.
            EventManager.AddEventHandler(
             UpdateControls,
             Trigger.CreatePropertyTrigger(_plot,
                                           Visualization.PropertyNames.UseSeparateColorForMarkedItems,
                                           KpiChart.PropertyNames.PreferredTileWidth,
                                           KpiChart.PropertyNames.NewRowPerKpi,
                                           KpiChart.PropertyNames.MinTilesPerRow,
                                           KpiChart.PropertyNames.MinVisibleTiles,
                                           KpiChart.PropertyNames.ShowTitlesForKpis,
                                           KpiChart.PropertyNames.AdditionalSpacingBetweenKpis));

            // Fills the controls once; the trigger covers later changes.
            UpdateControls();
        }

        /// <summary>
        /// Updates control contents based on the underlying model.
        /// </summary>
        protected override void OnUpdateControls()
        {
            base.OnUpdateControls();

            useSeparateColorForMarkedItems.Checked = _plot.UseSeparateColorForMarkedItems;
            preferedTileWidthNumericUpDown.Value = _plot.PreferredIntTileWidth;
            // minTilesPerRow and minVisibleTiles keep their designer ranges (1..100 and 0..100). A
            // model value outside them throws here.
            minTilesPerRow.Value = _plot.MinTilesPerRow;
            minVisibleTiles.Value = _plot.MinVisibleTiles;
            newRowPerKpi.Checked = _plot.NewRowPerKpi;
            showTitle.Checked = _plot.ShowTitlesForKpis;
            spacing.Value = _plot.AdditionalSpacingBetweenKpis;
            // Titles and spacing only take effect with one row per KPI, so their controls follow
            // NewRowPerKpi. NewRowPerKpi is in the trigger list, so this re-runs when it changes.
            showTitle.Enabled = _plot.NewRowPerKpi;
            spacing.Enabled = _plot.NewRowPerKpi;
            spacingLabel.Enabled = _plot.NewRowPerKpi;
        }

        /// <summary>
        /// Updates document based on changes to use separate color for marked items.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UseSeparateColorForMarkedItemsCheckedChanged(object sender, System.EventArgs e)
        {
            // Setting Value or Checked in OnUpdateControls raises this event. The guard keeps that
            // refresh from writing the same values back to the model.
            if (IsUpdating)
                return;

            _plot.UseSeparateColorForMarkedItems = useSeparateColorForMarkedItems.Checked;
        }

        /// <summary>
        /// Updates document based on changes to the preferred tile width.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PreferredTileWidthValueChanged(object sender, System.EventArgs e)
        {
            if (IsUpdating)
                return;

            // The cast drops any fraction; the control's range keeps the width within 10..9999.
            _plot.PreferredIntTileWidth = (int)preferedTileWidthNumericUpDown.Value;
        }

        /// <summary>
        /// Updates document based on changes to the minimum tiles per row.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MinPerRow_ValueChanged(object sender, System.EventArgs e)
        {
            if (IsUpdating)
                return;

            _plot.MinTilesPerRow = (int)minTilesPerRow.Value;
        }

        /// <summary>
        /// Updates document based on changes to the minimum visable tiles.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MinVisible_ValueChanged(object sender, System.EventArgs e)
        {
            if (IsUpdating)
                return;

            _plot.MinVisibleTiles = (int)minVisibleTiles.Value;
        }

        /// <summary>
        /// Updates document based on changes to new row per KPI.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NewRowPerKpi_CheckedChanged(object sender, System.EventArgs e)
        {
            if (IsUpdating)
                return;

            _plot.NewRowPerKpi = newRowPerKpi.Checked;
        }

        /// <summary>
        /// Updates document based on changes to "show title".
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ShowTitle_CheckedChanged(object sender, System.EventArgs e)
        {
            if (IsUpdating)
                return;

            _plot.ShowTitlesForKpis = showTitle.Checked;
        }

        /// <summary>
        /// Updates document based on changes to spacing.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Spacing_ValueChanged(object sender, System.EventArgs e)
        {
            if (IsUpdating)
                return;

            _plot.AdditionalSpacingBetweenKpis = (int)spacing.Value;
        }
    }
}
