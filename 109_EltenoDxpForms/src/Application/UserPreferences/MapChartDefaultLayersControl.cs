/*
 * Lets the user build an ordered list of default map chart layer preferences. A list view shows
 * the layers, an add menu creates standard tile, TMS and, unless serverless, feature layers, and
 * buttons remove, reorder or open a per-type settings dialog. Every edit changes the private
 * layers collection, and UpdateControls then rebuilds the list view from it and sets which buttons
 * are enabled. The list shows layers in reverse collection order, so the last layer appears at the
 * top. Init must be called with the map chart preferences before a feature layer is added or any
 * settings dialog opens, since both read them.
 */
namespace Elteno.Dxp.Forms.Application.UserPreferences
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.ComponentModel;
	using System.Linq;
	using System.Windows.Forms;
	using Elteno.Dxp.Application.Properties;
	using Elteno.Dxp.Application.UserPreferences;
	using Elteno.Dxp.Data;
	using Elteno.Dxp.Forms.Application.UserPreferences;
	using Elteno.Dxp.Internal;

	[DoNotUseOutsideAssembly]
	internal partial class MapChartDefaultLayersControl : UserControl
	{
		private string standardTileLayerDefaultServiceBaseUrl;
		/// <summary>
		/// Working collection that every edit changes; the list view is only ever rebuilt from it,
		/// never read back into it.
		/// </summary>
		private MapChartLayerPreferenceCollection layers;
        /// <summary>
        /// Set by Init; read for the fixed color of a new feature layer and to pick the service
        /// list URL passed to the standard tile dialog.
        /// </summary>
        private MapChartPreferences mapChartPreferences;
        /// <summary>
        /// Read only when the add menu is built, so a change takes effect the next time the menu
        /// opens.
        /// </summary>
        private bool serverLess;

        public MapChartDefaultLayersControl()
		{
			this.InitializeComponent();
			this.layers = new MapChartLayerPreferenceCollection();
		}

        public string StandardTileLayerDefaultServiceBaseUri
        {
            get { return this.standardTileLayerDefaultServiceBaseUrl; }
            set
            {
                this.standardTileLayerDefaultServiceBaseUrl = value;
                // Setting this also repopulates the list view and refreshes the button states.
                this.UpdateControls(true);
            }
        }

        public bool ServerLess
        {
            get { return this.serverLess; }
            set { this.serverLess = value; }
        }

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public ReadOnlyCollection<MapChartLayerPreference> Layers
		{
			// Wraps the live collection without copying it, so later edits in the control show
			// through the returned view; the setter instead builds a new collection from the given
			// items and rebuilds the list.
			get { return new ReadOnlyCollection<MapChartLayerPreference>(this.layers); }
            set
            {
                this.layers = new MapChartLayerPreferenceCollection(value);
                this.UpdateControls(true);
            }
		}

        /// <summary>
        /// Must run before a feature layer is added or a settings dialog opens, as both dereference
        /// the stored preferences.
        /// </summary>
        public void Init(MapChartPreferences mapChartPreferences)
        {
            this.mapChartPreferences = mapChartPreferences;
        }

        /// <summary>
        /// Maps a layer preference type to its resource title for the list's type column; any other
        /// type yields an empty string, leaving that column blank.
        /// </summary>
        private static string GetLayerTypeDisplayName(Type layerPreferenceType)
		{
			if (layerPreferenceType == typeof(FeatureLayerPreference))
			{
				return Elteno.Dxp.Application.Properties.Resources.MapChartFeatureLayerDefaultTitle;
			}

			if (layerPreferenceType == typeof(TmsLayerPreference))
			{
				return Elteno.Dxp.Application.Properties.Resources.MapChartTmsLayerDefaultTitle;
			}

			if (layerPreferenceType == typeof(StandardTileLayerPreference))
			{
				return Elteno.Dxp.Application.Properties.Resources.MapChartStandardTileLayerDefaultTitle;
			}

			return string.Empty;
		}

		/// <summary>
		/// Data layers are appended at the end. Other layers go at the index of the last feature
		/// layer, pushing that feature layer and everything after it back one place; with no
		/// feature layer they are appended too. Example: for [Tile, Feature, Tile2] a new non-data
		/// layer lands at index 1, giving [Tile, New, Feature, Tile2].
		/// </summary>
		private static int GetInsertionIndex(MapChartLayerPreferenceCollection layers, MapChartLayerPreference newLayer)
		{
			if (newLayer.IsDataLayer)
			{
				return layers.Count;
			}

			MapChartLayerPreference lastFeatureLayer = layers.LastOrDefault(layer => layer is FeatureLayerPreference);
			int lastFeatureLayerIndex = lastFeatureLayer != null ? layers.IndexOf(lastFeatureLayer) : -1;
			
            if (lastFeatureLayerIndex != -1)
			{
				return lastFeatureLayerIndex;
			}
			return layers.Count;
		}

		/// <summary>
		/// Makes the suggested title unique against the titles of all current layers.
		/// </summary>
		private string GenerateUniqueTitle(string suggestedTitle)
		{
			return NameString.CreateUniqueName(suggestedTitle, this.layers.Select(layer => layer.Title));
		}

		/// <summary>
		/// Runs after a menu item has inserted a new layer: rebuilds the list, selects the row
		/// whose Tag equals the new layer, then opens its settings with removeLayerOnCancel set, so
		/// cancelling the dialog discards the new layer.
		/// </summary>
		private void AddLayerPostAction(MapChartLayerPreference layer)
		{
			this.UpdateControls();

            if (this.defaultLayersListView.Items.Count > 0 && this.defaultLayersListView.Items.Count > 0)
            {
                foreach (var item in this.defaultLayersListView.Items)
                {
                    var listViewItem = item as ListViewItem;
                    if (listViewItem != null && listViewItem.Tag != null && listViewItem.Tag.Equals(layer))
                    {
                        this.defaultLayersListView.SelectedIndices.Add(listViewItem.Index);
                    }
                }

                this.OpenLayerSettings(layer, true);
            }
		}

		/// <summary>
		/// The standard tile and TMS items share one submenu; the feature layer item is added at
		/// top level only when not serverless.
		/// </summary>
		private ToolStripItem[] CreateAddLayerMenuItems(Action<MapChartLayerPreference> additionalOnClickHandler)
		{
			var toolStripMenuItems = new List<ToolStripItem>();

			var standardTileLayerItem = new ToolStripMenuItem(Elteno.Dxp.Forms.Properties.Resources.MapChartLayersContextMenu);

			var standardTileLayer = this.CreateInsertLayerItem(typeof(StandardTileLayerPreference), additionalOnClickHandler);

            var tileLayer = this.CreateInsertLayerItem(typeof(TmsLayerPreference), additionalOnClickHandler);

            if (standardTileLayer != null)
            {
                standardTileLayerItem.DropDownItems.Add(standardTileLayer);
            }

            if (tileLayer != null)
            {
                standardTileLayerItem.DropDownItems.Add(tileLayer);
            }

            toolStripMenuItems.Add(standardTileLayerItem);
            if (!this.serverLess)
            {
                toolStripMenuItems.Add(this.CreateInsertLayerItem(typeof(FeatureLayerPreference), additionalOnClickHandler));
            }

			return toolStripMenuItems.ToArray();
		}

		/// <summary>
		/// Each click handler creates a layer with a unique default title and empty remaining
		/// fields, inserts it where GetInsertionIndex says, then calls the optional extra handler.
		/// Any other type returns null.
		/// </summary>
		private ToolStripMenuItem CreateInsertLayerItem(Type layerPreferenceType, Action<MapChartLayerPreference> additionalOnClickHandler)
		{
			if (layerPreferenceType == typeof(StandardTileLayerPreference))
			{
                return new ToolStripMenuItem(GetLayerTypeDisplayName(typeof(StandardTileLayerPreference)), null, delegate
                    {
                        var newTitle = this.GenerateUniqueTitle(Elteno.Dxp.Application.Properties.Resources.MapChartStandardTileLayerDefaultTitle);
                        var newLayer = new StandardTileLayerPreference(string.Empty, string.Empty, newTitle);
                        var insertionIndex = GetInsertionIndex(this.layers, newLayer);
                        this.layers.Insert(insertionIndex, newLayer);
                        additionalOnClickHandler?.Invoke(newLayer);
                    });
            }

			if (layerPreferenceType == typeof(TmsLayerPreference))
			{
                return new ToolStripMenuItem(GetLayerTypeDisplayName(typeof(TmsLayerPreference)), null, delegate
                    {
                        var newTitle = this.GenerateUniqueTitle(Elteno.Dxp.Application.Properties.Resources.MapChartTmsLayerDefaultTitle);
                        var newLayer = new TmsLayerPreference(string.Empty, string.Empty, string.Empty, newTitle);
                        var insertionIndex = MapChartDefaultLayersControl.GetInsertionIndex(this.layers, newLayer);
                        this.layers.Insert(insertionIndex, newLayer);
                        additionalOnClickHandler?.Invoke(newLayer);
                    });
			}

            if (layerPreferenceType == typeof(FeatureLayerPreference))
            {
                return new ToolStripMenuItem(GetLayerTypeDisplayName(typeof(FeatureLayerPreference)), null, delegate
                    {
                        // Depends on Init having run, as the fixed color comes from the stored map
                        // chart preferences.
                        MapChartLayerPreference newLayer = new FeatureLayerPreference(this.GenerateUniqueTitle(Elteno.Dxp.Application.Properties.Resources.MapChartFeatureLayerDefaultTitle), string.Empty, this.mapChartPreferences.FeatureLayerFixedColor);
                        var insertionIndex = MapChartDefaultLayersControl.GetInsertionIndex(this.layers, newLayer);
                        this.layers.Insert(insertionIndex, newLayer);
                        additionalOnClickHandler?.Invoke(newLayer);
                    });
            }

			return null;
		}

		/// <summary>
		/// Uses only the first selected row; its Tag holds the layer object.
		/// </summary>
		private MapChartLayerPreference GetSelectedLayer()
		{
            if (this.defaultLayersListView.SelectedIndices.Count > 0)
            {
                return this.defaultLayersListView.SelectedItems[0].Tag as MapChartLayerPreference;
            }

            return null;
		}

        /// <summary>
        /// This is the row index in the list view, which runs in reverse of the layers collection.
        /// </summary>
        private int GetSelectedLayerIndex()
        {
            if (this.defaultLayersListView.SelectedIndices.Count > 0)
            {
                return this.defaultLayersListView.SelectedIndices[0];
            }

            return -1;
        }

        private void OnAddButtonClicked(object sender, EventArgs e)
		{
			// Shows the menu just below the button.
			this.addButtonContextMenuStrip.Show(this.addButton, 0, this.addButton.Height);
		}

		private void OnAddButtonContextMenuStripOpening(object sender, CancelEventArgs e)
		{
			// Rebuilt on every opening so the items reflect the current serverless setting.
			this.addButtonContextMenuStrip.Items.Clear();

			this.addButtonContextMenuStrip.Items.AddRange(this.CreateAddLayerMenuItems(this.AddLayerPostAction));

			e.Cancel = this.addButtonContextMenuStrip.Items.Count == 0;
		}

        private void OnDefaultLayersListViewDoubleClicked(object sender, MouseEventArgs e)
        {
            var layer = this.GetSelectedLayer();

            if (layer != null)
            {
                this.OpenLayerSettings(layer, removeLayerOnCancel: false);
            }
        }

		private void OnDefaultLayersListViewSelectedIndexChanged(object sender, EventArgs e)
		{
			// A selection change only affects button states, so the list is not repopulated, which
			// would clear and reselect the rows.
			this.UpdateControls(repopulateLayerList: false);
		}

		/// <summary>
		/// Moving forward lowers the layer's collection index, which moves it one row down in the
		/// reversed list; at index 0 nothing moves. Example: [A, B, C] with C selected becomes [A,
		/// C, B].
		/// </summary>
		private void OnMoveForwardButtonClicked(object sender, EventArgs e)
		{
			MapChartLayerPreference layer = this.GetSelectedLayer();
			if (layer != null)
			{
				int oldIndex = this.layers.IndexOf(layer);
				if (oldIndex > 0)
				{
					this.layers.Remove(layer);
					this.layers.Insert(oldIndex - 1, layer);
				}

				// Repopulation restores the selection by reference, so the moved layer stays
				// selected.
				this.UpdateControls();
			}
		}

		/// <summary>
		/// Raises the collection index by one. Example: [A, B, C] with A selected gives [B, A, C];
		/// with B, after removal [A, C] has count 2, so 2 &lt; 2 fails and B is appended, giving
		/// [A, C, B].
		/// </summary>
		private void OnMoveBackwardButtonClicked(object sender, EventArgs e)
		{
			MapChartLayerPreference layer = this.GetSelectedLayer();
			if (layer != null)
			{
				int oldIndex = this.layers.IndexOf(layer);
				if (oldIndex < this.layers.Count - 1)
				{
					this.layers.Remove(layer);

					if (oldIndex + 1 < this.layers.Count)
					{
						this.layers.Insert(oldIndex + 1, layer);
					}
					else
					{
						this.layers.Add(layer);
					}
				}

				this.UpdateControls();
			}
		}

        /// <summary>
        /// Removes from the collection the layer tagged on each selected row, rebuilding the list
        /// after each removal.
        /// </summary>
        private void OnRemoveButtonClicked(object sender, EventArgs e)
		{
            foreach (var item in this.defaultLayersListView.SelectedItems)
            {
                var listViewItem = item as ListViewItem;
                if (listViewItem != null)
                {
                    var layer = listViewItem.Tag as MapChartLayerPreference;
                    if (layer != null)
                    {
                        this.layers.Remove(layer);
                        this.UpdateControls();
                    }
                }
            }
		}

        private void OnSettingsButtonClicked(object sender, EventArgs e)
		{
			MapChartLayerPreference layer = this.GetSelectedLayer();
			if (layer == null)
			{
				return;
			}

			this.OpenLayerSettings(layer, removeLayerOnCancel: false);
		}

		/// <summary>
		/// Opens the dialog that matches the layer's runtime type and, if it was cancelled and
		/// removeLayerOnCancel is true, drops the layer; a layer of any other type gets no dialog
		/// and the result stays None. The list is rebuilt afterwards so title changes show.
		/// </summary>
		private void OpenLayerSettings(MapChartLayerPreference layer, bool removeLayerOnCancel)
		{
			DialogResult result = DialogResult.None;
			StandardTileLayerPreference stl = layer as StandardTileLayerPreference;
			TmsLayerPreference tl = layer as TmsLayerPreference;
			FeatureLayerPreference fl = layer as FeatureLayerPreference;
			// Leaves out every layer sharing the edited layer's current title, so keeping its own
			// title is not a clash. The query is lazy and runs when the dialog enumerates it.
			IEnumerable<string> existingTitles = this.layers.Where(l => l.Title != layer.Title).Select(l => l.Title);

            // Precedence: the default HTTPS service URL, then the default plain service URL,
            // otherwise the custom list URL from the preferences.
            string defaultWebMapServiceListUrl = this.mapChartPreferences.UseDefaultHttpsWebMapService ? MapChartPreferences.StandardTileLayerDefaultHttpsServiceUrl :
                this.mapChartPreferences.UseDefaultWebMapService ? MapChartPreferences.StandardTileLayerDefaultServiceUrl : this.mapChartPreferences.CustomWebMapServiceListUrl;

            if (stl != null)
			{
                using (StandardTileLayerPreferenceDialog dialog = new StandardTileLayerPreferenceDialog(defaultWebMapServiceListUrl, stl, existingTitles))
				{
					dialog.ShowDialog(this);
					result = dialog.DialogResult;
				}
			}
			else if (tl != null)
			{
				using (TmsLayerPreferenceDialog dialog = new TmsLayerPreferenceDialog(tl, existingTitles))
				{
					dialog.ShowDialog(this);
					result = dialog.DialogResult;
				}
			}
			else if (fl != null)
			{
				using (FeatureLayerPreferenceDialog dialog = new FeatureLayerPreferenceDialog(fl, existingTitles))
				{
					dialog.ShowDialog(this);
					result = dialog.DialogResult;
				}
			}

			if (result == DialogResult.Cancel && removeLayerOnCancel)
			{
				this.layers.Remove(layer);
			}

            this.UpdateControls();
		}

        /// <summary>
        /// Buttons use list-view indices: since the list is reversed, forward needs a row above the
        /// bottom (collection index above 0) and backward needs a row below the top (collection
        /// index below the last).
        /// </summary>
        private void UpdateControls(bool repopulateLayerList = true)
        {
            if (repopulateLayerList)
            {
                this.UpdateLayerList();
            }

            int index = this.GetSelectedLayerIndex();

            this.removeButton.Enabled = index != -1;
            this.settingsButton.Enabled = index != -1;
            this.moveForwardButton.Enabled = index != -1 && index < this.layers.Count - 1;
            this.moveBackwardsButton.Enabled = index != -1 && index > 0;
        }

        /// <summary>
        /// Reads the selection before Clear discards it, then adds rows from the last layer to the
        /// first, reselecting and scrolling to the row holding the same layer object.
        /// </summary>
        private void UpdateLayerList()
        {
            MapChartLayerPreference selectedLayer = this.GetSelectedLayer();

            this.defaultLayersListView.Items.Clear();

            foreach (var layer in this.layers.Reverse())
            {
                ListViewItem listViewItem = new ListViewItem(new[] { layer.ToString(), GetLayerTypeDisplayName(layer.GetType()) }) { Tag = layer };
                this.defaultLayersListView.Items.Add(listViewItem);

                if (layer == selectedLayer)
                {
                    this.defaultLayersListView.SelectedIndices.Add(listViewItem.Index);
                    listViewItem.EnsureVisible();
                }
            }
        }
    }
}
