/*
 * Fills a column's geocoding context menu. It adds a Geocode item for automatic classification and
 * a separator, then one submenu per hierarchy holding type submenus, each holding representation
 * items. Clicking a representation sets or clears the column's geocoding, then runs the optional
 * callback. A helper builds a hierarchy tooltip.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals.MapComponents;
using Elteno.Dxp.Application.Visuals.MapComponents.Geocoding;
using Elteno.Dxp.Data;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Internal.Utilities;
using FormsResources = Elteno.Dxp.Forms.Properties.Resources;

namespace Elteno.Dxp.Forms.Menu {
	[Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
	internal static class GeocodingHierarchyMenu {
		internal static void AddGeocodingHierarchyMenuItems(ToolStripItemCollection geocodingMenuRoot, ColumnGeocodingSettings columnGeocoding,
			Control parentControl, GeocodingLibraryEntryCacheService libraryEntryCacheService, Action itemSelectedCallback = null) {
			var hierarchyToTypeAndRepresentations
				= Geocoder.GetGeocodingHierachyTypeAndRepresentations(includeInvalid: true, libraryEntryCacheService);

			var geocodeItem = new ToolStripMenuItem(Resources.GecodingContextMenu_Geocode);
			// Automatic geocoding is offered only while the hierarchy name, type or representation
			// is missing; once all three are set the item is disabled.
			geocodeItem.Enabled = !columnGeocoding.HasHierarchyName || !columnGeocoding.HasType || !columnGeocoding.HasRepresentation;
			geocodeItem.Click += delegate {
				// Only this one column is classified. On failure a message naming the column is
				// shown and the callback is skipped.
				var success = Geocoder.TryClassifyColumnsForValues(new[] { columnGeocoding.DataColumn });

				if (!success) {
					string text = Localization.Format(Resources.GeocodingContextMenu_Geocode_Failed, columnGeocoding.DataColumn.Name);

					MessageBoxUtilities.ShowLocalized(parentControl, Resources.GecodingContextMenu_Geocode, MessageBoxButtons.OK,
						MessageBoxDefaultButton.Button1, MessageBoxIcon.None, text);
				} else {
					itemSelectedCallback?.Invoke();
				}
			};

			geocodingMenuRoot.Add(geocodeItem);
			geocodingMenuRoot.Add(new ToolStripSeparator());

			foreach (var hierarchyToTypeAndRepresentation in hierarchyToTypeAndRepresentations) {
				var hierarchyName = hierarchyToTypeAndRepresentation.Key;

				var typeMenu = new ToolStripMenuItem(hierarchyName);
				// These flags keep hierarchies with no types, or with no representations under any
				// type, out of the menu.
				var hasType = false;
				var hasRepresentation = false;
				foreach (var typeAndRepr in hierarchyToTypeAndRepresentation.Value) {
					var type = typeAndRepr.Key;
					hasType = true;
					var representationMenu = new ToolStripMenuItem(type);
					foreach (var representation in typeAndRepr.Value) {
						hasRepresentation = true;
						var reprMenu = new ToolStripMenuItem(representation.Key);
						representationMenu.DropDownItems.Add(reprMenu);

						var clearValue = false;
						// A representation matching the column's current setting is checked and
						// its parent submenus get the map image. Clicking it then clears the
						// setting, so the item acts as a toggle.
						if (columnGeocoding.AreEqual(hierarchyName, representation.Key, type)) {
							representationMenu.Image = FormsResources.MapChart;
							typeMenu.Image = FormsResources.MapChart;
							reprMenu.Checked = true;
							clearValue = true;
						}

						// The tooltip shows a heading followed by one example value per line. With
						// no examples, no tooltip is set.
						if (representation.Value.Count > 0) {
							var tooltip = Resources.GecodingContextMenu_ExampleData + Environment.NewLine +
										  string.Join(Environment.NewLine, representation.Value);
							reprMenu.ToolTipText = tooltip;
						}

						// The handler captures this local, so each item sets its own
						// representation.
						var representationCopy = representation.Key;
						reprMenu.Click += delegate {
							if (clearValue) {
								columnGeocoding.Clear();
							} else {
								columnGeocoding.Set(hierarchyName, representationCopy, type, clearTypeId: false);
							}

							itemSelectedCallback?.Invoke();
						};
					}
					typeMenu.DropDownItems.Add(representationMenu);
				}
				// A hierarchy whose only type has no representations is skipped. If one type has
				// representations, sibling types without any still appear as empty submenus,
				// because hasRepresentation spans all types.
				if (hasType && hasRepresentation) {
					geocodingMenuRoot.Add(typeMenu);
				}
			}
		}

		/// <summary>
		/// Builds three lines giving the table count, version text and priority, each after its
		/// label resource.
		/// </summary>
		internal static string GetHierarchyMenuToolip(GeocodingHierarchy hierarchy) {
			return FormsResources.Geocoding_AddHierarchyTooltip_Tables + hierarchy.Tables.Count() + Environment.NewLine +
				FormsResources.Geocoding_AddHierarchyTooltip_Version + hierarchy.VersionAsText + Environment.NewLine +
				FormsResources.Geocoding_AddHierarchyTooltip_Priority + hierarchy.Priority;
		}
	}
}
