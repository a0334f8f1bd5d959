/*
 * Reads a data column's geocoding settings once, at construction, into read-only fields: hierarchy
 * name, representation, type and map column type id. It then offers transactional writes that set,
 * toggle or clear those column properties. The toggle methods register the "MapChart.ColumnTypeId"
 * property on first use, flip it between a value and empty, and then run a callback that may blank
 * the hierarchy properties and, for geometry, the content type. CreateGeocodingHierarchyMenuItems
 * combines the stored values with the geocoding library's hierarchy, type and representation tree
 * to build a nested MenuEntry tree whose checks and enabled flags reflect the current settings. An
 * instance never sees its own writes, so a new instance is needed to read the updated state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Elteno.Dxp.Application.Visuals.MapComponents.Geocoding;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Internal;

#nullable enable

namespace Elteno.Dxp.Application.Visuals.MapComponents
{
	internal class ColumnGeocodingSettings
	{
		/// <summary>
		/// Immutable node of a context menu tree. Group entries have children and a null command
		/// id, while leaf entries carry one of the ids below.
		/// </summary>
		internal class MenuEntry
		{
			// Explicit command id's.
			// In case other's than SetGeocoding in the future - then need a more generic solution (the key must be the command id + params i.e. command-synatx)			
			public const string SetGeocodingId = "SetGeocoding";
			/// <summary>
			/// The menu entries built in CreateGeocodingHierarchyMenuItems carry these ids as
			/// CommandId.
			/// </summary>
			public const string AutoMatchId = "AutomatchGeocoding";
			public const string NoneId = "NoGeocoding";
			public const string LongitudeId = "SetLongitude"; // X
			public const string LatitudeId = "SetLatitude"; // Y
			public const string GeometryId = "SetGeometry";

			/// <summary>
			/// Shared instance with no title, no children, no command id and disabled; it is placed
			/// after the auto-match entry in the hierarchy submenu.
			/// </summary>
			public static readonly MenuEntry Separator = new MenuEntry(null, ImmutableList<MenuEntry>.Empty, false, null, false, null);

			/// <summary>
			/// The last three arguments are only filled for representation leaves that carry
			/// SetGeocodingId, so that entry alone holds the triple to apply.
			/// </summary>
			public MenuEntry(string? title, ImmutableList<MenuEntry> children, bool enabled, string? tooltip, bool check, string? commandId,
							 string? hierarchyName = null, string? representation = null, string? type = null)
			{
				this.title = title;
				this.children = children;
				this.enabled = enabled;
				this.tooltip = tooltip;
				this.check = check;
				this.commandId = commandId;
				this.hierarchyName = hierarchyName;
				this.representation = representation;
				this.type = type;
			}


			public string? Title => title;
			public ImmutableList<MenuEntry> Children => children;
			public bool Enabled => enabled;
			public string? Tooltip => tooltip;
			public bool Check => check;
			public string? CommandId => commandId;
			public string? HierarchyName => hierarchyName;
			public string? Representation => representation;
			public string? Type => type;

			private readonly string? title;
			private readonly bool enabled;
			private readonly ImmutableList<MenuEntry> children;
			private readonly string? tooltip;
			private readonly bool check;
			private readonly string? commandId;
			private readonly string? hierarchyName;
			private readonly string? representation;
			private readonly string? type;
		}

		public ColumnGeocodingSettings(DataColumn dataColumn)
		{
			this.dataColumn = dataColumn;

			// A property counts as present only if it exists and is not blank, so the empty
			// strings written by ClearHierarchy read back as absent. The out variable still keeps
			// a blank value even when the flag is false.
			hasHierarchyName = dataColumn.Properties.TryGetProperty("GeocodingHierarchyName", out hierarchyName) && !string.IsNullOrWhiteSpace(hierarchyName);
			hasRepresentation = dataColumn.Properties.TryGetProperty("GeocodingRepresentation", out representation) && !string.IsNullOrWhiteSpace(representation);
			hasType = dataColumn.Properties.TryGetProperty("GeocodingType", out type) && !string.IsNullOrWhiteSpace(type);

			// The table-level value is used only when the column has a type but no hierarchy name.
			// If that value is also blank, hasHierarchyName stays false.
			if (!hasHierarchyName && hasType)
			{
				// Fallback using deprecated table properties
				var table = dataColumn.Context.GetAncestor<DataTable>();
				hierarchyName = Geocoder.GetPropertyValueOrDefault(table.Properties, "MapChart.GeocodingHierarchyName", string.Empty);
				hasHierarchyName = !string.IsNullOrWhiteSpace(hierarchyName);
			}

			// Only the three recognized ids set the flag. Any other stored value, including the
			// empty string left by clearing, gives false, but mapColumnTypeId still holds the raw
			// string.
			hasMapColumnTypeId = dataColumn.Properties.TryGetProperty("MapChart.ColumnTypeId", out mapColumnTypeId) && (
				MapDataSourceColumn.XCenter.Name.EqualsOrdinal(mapColumnTypeId) ||
				MapDataSourceColumn.YCenter.Name.EqualsOrdinal(mapColumnTypeId) ||
				MapDataSourceColumn.Geometry.Name.EqualsOrdinal(mapColumnTypeId));
		}

		public bool HasHierarchyName => hasHierarchyName;

		public bool HasRepresentation => hasRepresentation;

		public bool HasType => hasType;

		public bool HasMapColumnTypeId => hasMapColumnTypeId;

		public string? HierarchyName => hierarchyName;

		public string? Representation => representation;

		public string? Type => type;

		public DataColumn DataColumn => dataColumn;

		/// <summary>
		/// Checks the raw id regardless of hasMapColumnTypeId and maps it to a localized label. An
		/// unrecognized id returns false with a null name.
		/// </summary>
		public bool TryGetMapColumnTypeIdDisplayName(out string? displayName)
		{
			if (MapDataSourceColumn.XCenter.Name.EqualsOrdinal(mapColumnTypeId))
			{
				displayName = Properties.Resources.DataPanel_ContextMenu_Geocoding_Longitude;
				return true;
			}
			else if (MapDataSourceColumn.YCenter.Name.EqualsOrdinal(mapColumnTypeId))
			{
				displayName = Properties.Resources.DataPanel_ContextMenu_Geocoding_Latitude;
				return true;
			}
			else if (MapDataSourceColumn.Geometry.Name.EqualsOrdinal(mapColumnTypeId))
			{
				displayName = Properties.Resources.DataPanel_ContextMenu_GeocodingGeometry;
				return true;
			}

			displayName = null;
			return false;
		}

		public void Set(string geocodingHierarchyName, string geocodingRepresentation, string geocodingType, bool clearTypeId)
		{
			// All three properties, and the optional type id clear, are written in one transaction
			// so they take effect together.
			dataColumn.Transactions.ExecuteTransaction(() =>
			{
				dataColumn.Properties.SetProperty("GeocodingHierarchyName", geocodingHierarchyName);
				dataColumn.Properties.SetProperty("GeocodingRepresentation", geocodingRepresentation);
				dataColumn.Properties.SetProperty("GeocodingType", geocodingType);

				if (clearTypeId)
				{
					ClearTypeId();
				}
			});
		}

		public void Clear()
		{
			// Clears only the hierarchy triple and leaves the map column type id in place;
			// ClearAll clears both.
			dataColumn.Transactions.ExecuteTransaction(ClearHierarchy);
		}

		private void ClearHierarchy()
		{
			dataColumn.Properties.SetProperty("GeocodingHierarchyName", string.Empty);
			dataColumn.Properties.SetProperty("GeocodingRepresentation", string.Empty);
			dataColumn.Properties.SetProperty("GeocodingType", string.Empty);
		}

		public void ClearAll()
		{
			dataColumn.Transactions.ExecuteTransaction(() =>
			{
				ClearHierarchy();
				ClearTypeId();
			});
		}

		private void ClearTypeId()
		{
			// Uses the value read at construction, not the current property, so a type id set
			// after this instance was created is not cleared here.
			if (hasMapColumnTypeId)
			{
				if (mapColumnTypeId.EqualsOrdinal(MapDataSourceColumn.Geometry.Name))
				{
					// Should also clear geometry content type
					dataColumn.Properties.SetProperty("ContentType", string.Empty);
				}
				dataColumn.Properties.SetProperty("MapChart.ColumnTypeId", string.Empty);
			}
		}

		public bool AreEqual(string geocodingHierarchyName, string geocodingRepresentation, string geocodingType)
		{
			// All three stored values must be present. The hierarchy name is compared ordinally,
			// while the representation and the type use current-culture comparison.
			return HasHierarchyName && HasRepresentation && HasType &&
				   string.Equals(geocodingHierarchyName, HierarchyName, StringComparison.Ordinal) &&
					string.Equals(geocodingRepresentation, Representation, StringComparison.CurrentCulture) &&
					string.Equals(geocodingType, Type, StringComparison.CurrentCulture);
		}

		public void ToggleLongitude(bool clearHierarchy)
		{
			// Calling this twice with the same column state turns longitude on and then off.
			// clearHierarchy applies in both directions.
			RegisterAndSetMapColumnTypeIdProperty(MapDataSourceColumn.XCenter.Name, _ =>
			{
				if (clearHierarchy)
				{
					ClearHierarchy();
				}
			});
		}

		public void ToggleLatitude(bool clearHierarchy)
		{
			RegisterAndSetMapColumnTypeIdProperty(MapDataSourceColumn.YCenter.Name, _ =>
			{
				if (clearHierarchy)
				{
					ClearHierarchy();
				}
			});
		}


		public void ToggleGeometry(bool clearHierarchy)
		{
			RegisterAndSetMapColumnTypeIdProperty(MapDataSourceColumn.Geometry.Name, toggledOn =>
			{
				if (clearHierarchy)
				{
					ClearHierarchy();
				}
				// Gets the WKB MIME type when toggled on and is emptied when toggled off.
				dataColumn.Properties.SetProperty("ContentType", toggledOn ? "application/x-wkb" : string.Empty);
			});
		}

		private void RegisterAndSetMapColumnTypeIdProperty(string value, Action<bool> afterToggle)
		{
			// If the column lacks the property, it is first registered on the DataManager as a
			// propagated string column property, and the value is then set, which always counts as
			// on. Example: a column holding the longitude id gets the empty string from
			// ToggleLongitude and the callback receives false. ToggleLatitude instead replaces the
			// id with the latitude id and passes true.
			dataColumn.Transactions.ExecuteTransaction(() =>
			{
				bool toggledOn = true;
				if (!dataColumn.Properties.PropertyExists("MapChart.ColumnTypeId"))
				{
					var dataManager = dataColumn.Context.GetService<DataManager>();
					var propertyPrototype = DataProperty.CreateCustomPrototype("MapChart.ColumnTypeId", DataType.String, DataProperty.DefaultAttributes | DataPropertyAttributes.IsPropagated);
					dataManager.Properties.AddProperty(DataPropertyClass.Column, propertyPrototype);
				}
				else if (value.EqualsOrdinal((string?)dataColumn.Properties.GetProperty("MapChart.ColumnTypeId")))
				{
					// toggle off
					value = string.Empty;
					toggledOn = false;
				}

				dataColumn.Properties.SetProperty("MapChart.ColumnTypeId", value);
				// Runs inside the same transaction after the set, so its writes commit together
				// with the id change.
				afterToggle(toggledOn);
			});
		}

		internal IEnumerable<MenuEntry> CreateGeocodingHierarchyMenuItems(GeocodingLibraryEntryCacheService libraryEntryCacheService)
		{
			var toplevelMenu = new List<MenuEntry>();

			// Enabled only when some geocoding setting is present, since choosing it would
			// otherwise change nothing.
			var noneMenuEntry = new MenuEntry(Properties.Resources.DataPanel_ContextMenu_Geocoding_None, ImmutableList<MenuEntry>.Empty, // none
											   enabled: HasMapColumnTypeId || HasHierarchyName || HasType || HasRepresentation, null, false, MenuEntry.NoneId);
			toplevelMenu.Add(noneMenuEntry);

			// The check compares against the raw stored id, so a stale or unknown value leaves
			// every entry unchecked.
			var longitudeMenuEntry = new MenuEntry(Properties.Resources.DataPanel_ContextMenu_Geocoding_Longitude, ImmutableList<MenuEntry>.Empty,
				enabled: true, null, MapDataSourceColumn.XCenter.Name.Equals(mapColumnTypeId), MenuEntry.LongitudeId);

			var latitudeMenuEntry = new MenuEntry(Properties.Resources.DataPanel_ContextMenu_Geocoding_Latitude, ImmutableList<MenuEntry>.Empty,
				enabled: true, null, MapDataSourceColumn.YCenter.Name.Equals(mapColumnTypeId), MenuEntry.LatitudeId);

			// The Coordinates group has no command of its own and is checked when either child is
			// checked.
			var coordinateMenuEntry = new MenuEntry(Properties.Resources.DataPanel_ContextMenu_Geocoding_Coordinates, new ImmutableList<MenuEntry>(new MenuEntry[] { longitudeMenuEntry, latitudeMenuEntry }),
				enabled: true, null, MapDataSourceColumn.XCenter.Name.Equals(mapColumnTypeId) || MapDataSourceColumn.YCenter.Name.Equals(mapColumnTypeId), null);

			toplevelMenu.Add(coordinateMenuEntry);

			var geometryMenuEntry = new MenuEntry(Properties.Resources.DataPanel_ContextMenu_GeocodingGeometry, ImmutableList<MenuEntry>.Empty,
				enabled: true, null, MapDataSourceColumn.Geometry.Name.Equals(mapColumnTypeId), MenuEntry.GeometryId);

			toplevelMenu.Add(geometryMenuEntry);

			// When offline, the hierarchy submenu stays empty and disabled and shows the offline
			// tooltip.
			var online = libraryEntryCacheService.LibraryManager.IsOnline();

			var builder = ImmutableList<MenuEntry>.Empty.ToBuilder();

			if (online)
			{
				var hierarchyTypeRepre = Geocoder.GetGeocodingHierachyTypeAndRepresentations(includeInvalid: true, libraryEntryCacheService);
				// Enabled only while the hierarchy, type and representation triple is incomplete.
				var automatchMenuEntry = new MenuEntry(Properties.Resources.GecodingContextMenu_Geocode, ImmutableList<MenuEntry>.Empty,
					enabled: !HasHierarchyName || !HasType || !HasRepresentation, null, false, MenuEntry.AutoMatchId);
				builder.Add(automatchMenuEntry);
				builder.Add(MenuEntry.Separator);


				// The library result nests hierarchy name, then type, then representation, which
				// maps to its example values.
				foreach (var h in hierarchyTypeRepre)
				{
					var hierarchyMenu = h.Key;
					var hierarchyChildEntriesAdded = false;
					var hierarchyHasTypeChildren = false;

					var typeChildEntriesBuilder = ImmutableList<MenuEntry>.Empty.ToBuilder();
					var isCurrent = false;
					foreach (var ty in h.Value)
					{
						var typeMenu = ty.Key;
						hierarchyHasTypeChildren = true;

						var representationChildEntriesAdded = false;
						var typeIsCurrent = false;

						var representationChildEntriesBuilder = ImmutableList<MenuEntry>.Empty.ToBuilder();

						foreach (var val in ty.Value)
						{
							representationChildEntriesAdded = true;
							hierarchyChildEntriesAdded = true;

							// The argument order is hierarchy, representation, type, matching
							// AreEqual's signature rather than the loop nesting.
							var columnGeocodingHierarchyEqual = AreEqual(hierarchyMenu, val.Key, typeMenu);
							if (columnGeocodingHierarchyEqual)
							{
								typeIsCurrent = true;
								isCurrent = true;
							}

							// The tooltip is a header followed by one example value per line;
							// there is no tooltip when the example list is empty.
							var repreMenu = new MenuEntry(val.Key, ImmutableList<MenuEntry>.Empty, true,
								val.Value.Count > 0 ? $"{Properties.Resources.GecodingContextMenu_ExampleData}{Environment.NewLine}{string.Join(Environment.NewLine, val.Value.Select(v => v))}" : null, columnGeocodingHierarchyEqual,
								MenuEntry.SetGeocodingId, hierarchyMenu, val.Key, typeMenu);

							representationChildEntriesBuilder.Add(repreMenu);
						}

						// A type is checked when any of its representations matches the column,
						// and isCurrent carries the same fact up to the hierarchy.
						var typeMenuEntry = new MenuEntry(typeMenu, representationChildEntriesAdded ? representationChildEntriesBuilder.Build() : ImmutableList<MenuEntry>.Empty,
							true, null, typeIsCurrent, null);
						typeChildEntriesBuilder.Add(typeMenuEntry);
					}

					var hierarchyMenuEntry = new MenuEntry(hierarchyMenu, hierarchyHasTypeChildren ? typeChildEntriesBuilder.Build() : ImmutableList<MenuEntry>.Empty,
						true, null, isCurrent, null);

					// Because hierarchyChildEntriesAdded implies hierarchyHasTypeChildren, a
					// hierarchy is kept once any representation exists under it. Types without
					// representations still appear there as childless entries.
					if (hierarchyChildEntriesAdded && hierarchyHasTypeChildren)
					{
						builder.Add(hierarchyMenuEntry);
					}
				}
			}

			// The submenu is checked only when all three settings are present, the same condition
			// that disables auto-match.
			var geocodingHierarchyMenuEntry = new MenuEntry(Properties.Resources.DataPanel_ContextMenu_Geocoding_Hierarchy, builder.Build(),
				enabled: online,
				tooltip: online ? null : Properties.Resources.DataPanel_ContextMenu_Geocoding_OfflineMessage,
				check: HasHierarchyName && HasType && HasRepresentation,
				null);

			toplevelMenu.Add(geocodingHierarchyMenuEntry);

			return toplevelMenu;
		}

		/// <summary>
		/// These fields hold the values read at construction and are never updated by the methods
		/// that write properties.
		/// </summary>
		private readonly bool hasHierarchyName;
		private readonly bool hasRepresentation;
		private readonly bool hasType;
		private readonly bool hasMapColumnTypeId;
		private readonly DataColumn dataColumn;
		private readonly string? hierarchyName;
		private readonly string? representation;
		private readonly string? type;
		private readonly string? mapColumnTypeId;
	}
}
