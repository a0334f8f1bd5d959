using System;
using System.Collections.Generic;
using System.Drawing;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data
{
	/// <summary>
	/// Properties about the data table resource.
	/// </summary>
	[ApiVersion("2.0")]
	public sealed class DataTableProperties : IDataPropertyContainer, IDataPropertiesAccessor
	{
		/// <summary>
		/// Set only when the container handed to the constructor is not a DataTable; exactly one of
		/// this and tableReference is non-null.
		/// </summary>
		private readonly IDataPropertyContainer propertyContainer;
		/// <summary>
		/// Set only for DataTable containers; the table is reached through a document node handle
		/// rather than held directly.
		/// </summary>
		private readonly DocumentNodeHandle<DataTable> tableReference;

		/// <summary>
		/// DefaultProperties
		/// </summary>
		// Having constants ensures that the find usages ignore the default properties.
		internal static class DefaultProperties
		{
			/// <summary>
			/// Color
			/// </summary>
			public const string Color = "Color";

			/// <summary>
			/// Description
			/// </summary>
			internal const string Description = "Description";

			/// <summary>Keywords</summary>
			internal const string Keywords = "Keywords";

			/// <summary>
			/// Transformation
			/// </summary>
			internal const string Transformation = "Transformation";

			/// <summary>
			/// ExternalId is set on for indication tables to the amount of indices it contains
			/// </summary>
			internal const string ExternalId = "ExternalId";
		}

		/// <summary>
		/// GeocodingProperties
		/// </summary>
		// Having constants ensures that the find usages ignore the default properties.
		internal static class GeocodingProperties
		{
			/// <summary>
			/// IsGeocodingTable
			/// </summary>
			internal const string IsGeocodingTable = "MapChart.IsGeocodingTable";

			/// <summary>
			/// IsGeocodingEnabled
			/// </summary>
			internal const string IsGeocodingEnabled = "MapChart.IsGeocodingEnabled";

			/// <summary>
			/// GeocodingHierarchyName
			/// </summary>
			internal const string GeocodingHierarchyName = "MapChart.GeocodingHierarchyName";

			/// <summary>
			/// GeocodingHierarchyPriority
			/// </summary>
			internal const string GeocodingHierarchyPriority = "MapChart.GeocodingHierarchyPriority";

			/// <summary>
			/// GeocodingHierarchyVersion
			/// </summary>
			internal const string GeocodingHierarchyVersion = "MapChart.GeocodingHierarchyVersion";

			/// <summary>
			/// GeocodingAutoload
			/// </summary>
			internal const string GeocodingAutoload = "MapChart.GeocodingAutoload";

			/// <summary>
			/// GeocodingColumns
			/// </summary>
			internal const string GeocodingColumns = "MapChart.GeocodingColumns";

			/// <summary>
			/// GeographicCrs
			/// </summary>
			internal const string GeographicCrs = "MapChart.GeographicCrs";
		}

		/// <summary>
		/// GeographicProperties
		/// </summary>
		// Having constants ensures that the find usages ignore the default properties.
		internal static class GeographicProperties
		{
			/// <summary>
			/// ExternalGeographicCrs
			/// </summary>
			internal const string ExternalGeographicCrs = "MapChart.ExternalGeographicCrs";

			/// <summary>
			/// ExternalGeographicProj4Def
			/// </summary>
			internal const string ExternalGeographicProj4Def = "MapChart.ExternalGeographicProj4Def";
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DataTableProperties"/> class.
		/// </summary>
		/// <param name="table">The table.</param>
		[DoNotUseOutsideAssembly]
		internal DataTableProperties(IDataPropertyContainer table)
		{
			// A DataTable is wrapped in a DocumentNodeHandle and every other container is stored
			// as is, so the two fields are mutually exclusive and Table picks whichever was set.
			DataTable dataTable = table as DataTable;
			if (dataTable == null)
			{
				propertyContainer = table;
			}
			else
			{
				tableReference = new DocumentNodeHandle<DataTable>(dataTable);
			}
		}

		/// <summary>
		/// Gets or sets the <see cref="System.Drawing.Color"/> of the <see cref="DataTable"/>.
		/// </summary>
		public Color Color
		{
			[ApiVersion("2.0")]
			get
			{
				// The cast assumes the stored value is a Color; if the property is unset and
				// GetProperty returns null, unboxing to the Color struct throws instead of
				// yielding a default colour.
				return (Color)GetProperty(DefaultProperties.Color);
			}

			[ApiVersion("2.0")]
			set
			{
				SetProperty(DefaultProperties.Color, value);
			}
		}

		internal string Description
		{
			get
			{
				// The cast yields null when the description is unset and throws if a non-string
				// value was stored under this name.
				return (string)GetProperty(DefaultProperties.Description);
			}

			set
			{
				SetProperty(DefaultProperties.Description, value);
			}
		}

		/// <summary>
		/// Gets or sets the builtin keywords.
		/// </summary>
		internal IList<string> Keywords
		{
			get
			{
				// The cast throws if the stored keywords value does not implement IList<string>.
				return (IList<string>)GetProperty(DefaultProperties.Keywords);
			}

			set
			{
				SetProperty(DefaultProperties.Keywords, value);
			}
		}

		System.Collections.Generic.IEnumerable<string> IDataPropertiesAccessor.PropertyNames
		{
			get
			{
				// Like every member below, this goes through Table, so names come from the
				// DataTable node or the plain container, whichever this instance wraps.
				return Table.PropertyNames;
			}
		}

		/// <summary>
		/// Single point of dispatch for every read and write; tableReference takes precedence when
		/// it is set.
		/// </summary>
		private IDataPropertyContainer Table
		{
			get
			{
				if (tableReference != null)
				{
					// Resolves the handle on each access instead of keeping a direct reference to
					// the table.
					return tableReference.Node;
				}
				else
				{
					return propertyContainer;
				}
			}
		}

		/// <summary>
		/// Gets or sets the value associated with a tables custom property.
		/// </summary>
		/// <param name="name">Name of the property who's value should be returned.</param>
		/// <returns>The value of the specified property, or null if the property is not set.</returns>
		/// <exception cref="System.ArgumentNullException">
		/// <paramref name="name"/> is null.
		/// </exception>
		/// <exception cref="System.ArgumentException">
		/// <paramref name="name"/> contains invalid characters and cannot be used as a custom property name.
		/// </exception>
		/// <exception cref="System.InvalidOperationException">
		/// The property container is read-only.
		/// </exception>
		/// <remarks>
		/// <para>This indexed property can also be used to set property values for a table. To do this, use the <see cref="SetProperty"/> method.</para>
		/// </remarks>
		public object this[string name]
		{
			[ApiVersion("3.1.0")]
			get
			{
				return GetProperty(name);
			}

			[ApiVersion("3.1.0")]
			set
			{
				// Writes through SetProperty, so a read-only container raises
				// InvalidOperationException here as well.
				SetProperty(name, value);
			}
		}

		IEnumerable<string> IDataPropertiesAccessor.GetPropertyNames(IDataPropertyRegistry propertyRegistry)
		{
			return Table.GetPropertyNames(propertyRegistry);
		}

		object IDataPropertiesAccessor.GetProperty(IDataPropertyRegistry propertyRegistry, string name)
		{
			// Registry-aware reads are forwarded unchanged to the underlying container's own
			// accessor implementation.
			return ((IDataPropertiesAccessor)Table).GetProperty(propertyRegistry, name);
		}

		bool IDataPropertiesAccessor.PropertyExists(IDataPropertyRegistry propertyRegistry, string name)
		{
			return ((IDataPropertiesAccessor)Table).PropertyExists(propertyRegistry, name);
		}

		bool IDataPropertiesAccessor.HasPropertyValue(IDataPropertyRegistry propertyRegistry, string name)
		{
			return ((IDataPropertiesAccessor)Table).HasPropertyValue(propertyRegistry, name);
		}

		/// <summary>
		/// Returns the value associated with a table's custom property.
		/// </summary>
		/// <param name="name">Name of the property who's value should be returned.</param>
		/// <returns>The value of the specified property, or null if the property is not set.</returns>
		/// <exception cref="System.ArgumentNullException">
		/// <paramref name="name"/> is null.
		/// </exception>
		/// <exception cref="System.ArgumentException">
		/// <paramref name="name"/> contains invalid characters and cannot be used as a custom property name.
		/// </exception>
		[ApiVersion("2.0")]
		public object GetProperty(string name)
		{
			// The cast to IDataPropertiesAccessor assumes the wrapped container implements it; a
			// container that does not causes an InvalidCastException here.
			return ((IDataPropertiesAccessor)Table).GetProperty(name);
		}

		/// <summary>
		/// Indicates whether the property exists and has a value.
		/// </summary>
		/// <param name="name">The name of the property to test.</param>
		/// <returns><c>true</c> if the property exists and the <see cref="GetProperty"/> method does not return null; <c>false</c> otherwise.</returns>
		/// <exception cref="System.ArgumentNullException">
		/// <paramref name="name"/> is null.
		/// </exception>
		/// <exception cref="System.ArgumentException">
		/// <paramref name="name"/> contains invalid characters and cannot be used as a custom property name.
		/// </exception>
		[ApiVersion("3.1.0")]
		public bool HasPropertyValue(string name)
		{
			return ((IDataPropertiesAccessor)Table).HasPropertyValue(name);
		}

		bool IDataPropertiesAccessor.PropertyExists(string name)
		{
			return ((IDataPropertiesAccessor)Table).PropertyExists(name);
		}

		#region IDataPropertyContainer Members

		/// <summary>
		/// Sets a custom property for the data table to the specified value.
		/// </summary>
		/// <param name="name">The name of the property.</param>
		/// <param name="value">The value of the property.</param>
		/// <exception cref="System.ArgumentException">
		/// <paramref name="name"/> is null or an empty string or contains invalid characters and cannot be used as a custom property name.
		/// </exception>
		/// <exception cref="System.InvalidOperationException">
		/// The property container is read-only.
		/// </exception>
		[ApiVersion("2.0")]
		public void SetProperty(string name, object value)
		{
			// Writes go to the wrapped container, so validation and read-only checks are whatever
			// that container enforces.
			Table.SetProperty(name, value);
		}

		#endregion
	}
}
