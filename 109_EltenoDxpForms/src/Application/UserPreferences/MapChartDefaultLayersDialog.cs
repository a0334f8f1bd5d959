/*
 * Hosts the default layers control in a fixed-size dialog with OK and Cancel buttons, passing its
 * constructor arguments through to the control.
 */
namespace Elteno.Dxp.Forms.Application.UserPreferences
{
	using System.Collections.ObjectModel;
	using System.Windows.Forms;
	using Elteno.Dxp.Application.UserPreferences;

	[Internal.DoNotUseOutsideAssembly]
	internal partial class MapChartDefaultLayersDialog : Form
	{
		public MapChartDefaultLayersDialog()
		{
			this.InitializeComponent();
		}

        /// <summary>
        /// A null layers collection becomes an empty list. Layers is set before the URL, whose
        /// setter rebuilds the list again.
        /// </summary>
        public MapChartDefaultLayersDialog(MapChartLayerPreferenceCollection layers, string defaultWebMapServiceListUrl, MapChartPreferences mapChartPreferences, bool serverLess)
            : this()
		{
            if (layers != null)
            {
                this.defaultLayersControl.Layers = new ReadOnlyCollection<MapChartLayerPreference>(layers);
            }
            else
            {
                this.defaultLayersControl.Layers = new ReadOnlyCollection<MapChartLayerPreference>(System.Array.Empty<MapChartLayerPreference>());
            }
            this.defaultLayersControl.StandardTileLayerDefaultServiceBaseUri = defaultWebMapServiceListUrl;
            this.defaultLayersControl.Init(mapChartPreferences);
            this.defaultLayersControl.ServerLess = serverLess;
		}

        /// <summary>
        /// Exposes the control's live working collection, so it reflects every edit made in the
        /// dialog, including after Cancel.
        /// </summary>
        public ReadOnlyCollection<MapChartLayerPreference> Layers
        {
            get { return this.defaultLayersControl.Layers; }
        }
    }
}
