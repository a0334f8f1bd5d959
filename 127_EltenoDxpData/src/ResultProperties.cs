using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data
{
	/// <summary>
	/// DataProperties about an imported table.
	/// </summary>
	[Serializable]
	[ApiVersion("2.1.0")]
	public sealed class ResultProperties : IDataPropertyContainer, IDataPropertiesAccessor
	{
		/// <summary>ResultProperties instance that has no parameters in it </summary>
		internal static readonly ResultProperties None = new ResultProperties(new ResultProperties(), true);

		/// <summary>
		/// Holds every property value; copies made through the internal constructor get their own
		/// container built from this one.
		/// </summary>
		private readonly UnboundPropertyContainer propertyContainer;

		/// <summary>
		/// When true, SetProperty throws InvalidOperationException; None is created this way.
		/// </summary>
		private readonly bool isReadonly;

		/// <summary>
		/// Initializes a new instance of the <see cref="ResultProperties"/> class.
		/// </summary>
		[ApiVersion("2.1.0")]
		public ResultProperties()
		{
			propertyContainer = new UnboundPropertyContainer();
			isReadonly = false;
		}

		internal ResultProperties(ResultProperties that, bool isReadonly)
		{
			// Builds a new container from the source container, so later writes to the copy do not
			// pass through the source instance.
			propertyContainer = new UnboundPropertyContainer(that.propertyContainer);
			this.isReadonly = isReadonly;
		}

		/// <summary>
		/// Gets an enumerator holding the names of the properties. The names are not sorted in any specific order.
		/// </summary>
		public IEnumerable<string> PropertyNames
		{
			[ApiVersion("2.1.0")]
			get
			{
				return propertyContainer.PropertyNames;
			}
		}

		IEnumerable<string> IDataPropertiesAccessor.PropertyNames
		{
			get
			{
				return PropertyNames;
			}
		}

		/// <summary>
		/// Copies all properties to a new ResultProperties instance, filtering out the non propagating keys.
		/// In case a key is neither propagating or non propagating, it will be propagated.
		/// </summary>
		/// <param name="importContext">The importContext containing the data manager instance.</param>
		[ApiVersion("2.1.0")]
		public ResultProperties Propagate(ImportContext importContext)
		{
			Robustness.ValidateArgumentNotNull("importContext", importContext);
			ResultProperties resultProperties = new ResultProperties();
			HashSet<string> propagatableProperties = new HashSet<string>();
			HashSet<string> nonpropagatableProperties = new HashSet<string>();
			// Without a DataManager service, the registry's default table properties decide which
			// keys propagate.
			var dataManager = importContext.GetServiceInternal<DataManager>();

			if (dataManager != null)
			{
				foreach (DataProperty property in dataManager.Properties.GetProperties(DataPropertyClass.Table))
				{
					// Names are lower-cased with the invariant culture so that matching against
					// stored keys ignores case.
					string propertyName = property.Name.ToLowerInvariant();
					if (property.IsPropagated)
					{
						propagatableProperties.Add(propertyName);
					}
					else
					{
						nonpropagatableProperties.Add(propertyName);
					}
				}
			}
			else
			{
				foreach (DataProperty property in DataPropertyRegistry.ListDefaultTableProperties())
				{
					string propertyName = property.Name.ToLowerInvariant();
					if (property.IsPropagated)
					{
						propagatableProperties.Add(propertyName);
					}
					else
					{
						nonpropagatableProperties.Add(propertyName);
					}
				}
			}

			foreach (string key in PropertyNames)
			{
				// The copied key is lower-case, so the new instance does not keep the original
				// casing of key names.
				string keylowercase = key.ToLowerInvariant();
				if (propagatableProperties.Contains(keylowercase))
				{
					resultProperties.SetProperty(keylowercase, GetProperty(keylowercase));
				}
				else if (nonpropagatableProperties.Contains(keylowercase) == false)
				{
					resultProperties.SetProperty(keylowercase, GetProperty(keylowercase));
				}
			}

			return resultProperties;
		}

		/// <summary>
		/// Sets the value of a property.
		/// </summary>
		/// <param name="name">The name of the property.</param>
		/// <param name="value">The value of the property.</param>
		/// <exception cref="System.ArgumentException"><paramref name="name"/> is null or an empty string.</exception>
		[ApiVersion("2.1.0")]
		public void SetProperty(string name, object value)
		{
			if (isReadonly)
			{
				// Raised for None and any other instance created read-only.
				throw new InvalidOperationException("The collection is read-only.");
			}

			propertyContainer.SetProperty(name, value);
		}

		/// <summary>
		/// Returns the value of a property.
		/// </summary>
		/// <param name="name">Name of the property to return.</param>
		/// <returns>The value of the property, or null if the property does not exist.</returns>
		/// <exception cref="System.ArgumentNullException"><paramref name="name"/> is null.</exception>
		[ApiVersion("2.1.0")]
		public object GetProperty(string name)
		{
			return propertyContainer.GetProperty(name);
		}

		/// <summary>
		/// Indicates whether the property exists and has a value.
		/// </summary>
		/// <param name="name">The name of the property to test.</param>
		/// <returns>
		/// <c>true</c> if the property exists and the <see cref="GetProperty"/> method does not return null; <c>false</c> otherwise.
		/// </returns>
		/// <exception cref="System.ArgumentNullException">
		/// <paramref name="name"/> is null.
		/// </exception>
		[ApiVersion("2.1.0")]
		public bool HasPropertyValue(string name)
		{
			// A property stored with a null value counts as having no value.
			return GetProperty(name) != null;
		}

		/// <summary>
		/// Returns a value indicating whether the specified property exists in the container.
		/// </summary>
		/// <param name="name">The name of the property to test.</param>
		/// <returns><c>true</c> if the property exists; <c>false</c> otherwise.</returns>
		/// <exception cref="System.ArgumentNullException">
		/// <paramref name="name"/> is null.
		/// </exception>
		/// <remarks>This method only checks whether the property exists in the property container.
		/// It does not check whether the property is defined in the property registry. In practice this means that this method
		/// might return <c>true</c> even if a property with that name does not exist.</remarks>
		[ApiVersion("2.1.0")]
		public bool PropertyExists(string name)
		{
			// Uses the same null test as HasPropertyValue, so a property set to null reports as
			// not existing.
			return GetProperty(name) != null;
		}

		void IDataPropertyContainer.SetProperty(string name, object value)
		{
			SetProperty(name, value);
		}

		IEnumerable<string> IDataPropertiesAccessor.GetPropertyNames(IDataPropertyRegistry propertyRegistry)
		{
			return ((IDataPropertiesAccessor)propertyContainer).GetPropertyNames(propertyRegistry);
		}

		object IDataPropertiesAccessor.GetProperty(IDataPropertyRegistry propertyRegistry, string name)
		{
			return ((IDataPropertiesAccessor)propertyContainer).GetProperty(propertyRegistry, name);
		}

		bool IDataPropertiesAccessor.PropertyExists(IDataPropertyRegistry propertyRegistry, string name)
		{
			// Existence is decided by a non-null value from the registry-aware read, the same test
			// as HasPropertyValue.
			return ((IDataPropertiesAccessor)this).GetProperty(propertyRegistry, name) != null;
		}

		bool IDataPropertiesAccessor.HasPropertyValue(IDataPropertyRegistry propertyRegistry, string name)
		{
			return ((IDataPropertiesAccessor)this).GetProperty(propertyRegistry, name) != null;
		}

		object IDataPropertiesAccessor.GetProperty(string name)
		{
			return GetProperty(name);
		}

		#region internal methods

		internal static ResultProperties Create(DataTableSchema schema)
		{
			ResultProperties properties = new ResultProperties();
			// The name is always set, even when DisplayName is null or empty.
			properties.SetProperty("Name", schema.DisplayName);

			string description;

			// Description is copied only when the schema attributes contain it.
			if (schema.Attributes.TryGetValue("Description", out description))
			{
				properties.SetProperty("Description", description);
			}

			return properties;
		}

		[DoNotUseOutsideAssembly]
		internal static ResultProperties Merge(ResultProperties originalProperties, ResultProperties addedProperties)
		{
			//validate input
			if (originalProperties == null)
			{
				// Null inputs are treated as empty sets, so the merge never fails on null and
				// always returns a new instance.
				originalProperties = new ResultProperties();
			}

			if (addedProperties == null)
			{
				addedProperties = new ResultProperties();
			}

			// Added properties win: original values are copied in only for names that have no
			// non-null value in the clone.
			ResultProperties mergedProperties = addedProperties.Clone();
			foreach (string name in originalProperties.PropertyNames)
			{
				if (!mergedProperties.HasPropertyValue(name))
				{
					mergedProperties.SetProperty(name, originalProperties.GetProperty(name));
				}
			}

			return mergedProperties;
		}

		[DoNotUseOutsideAssembly]
		internal ResultProperties Clone()
		{
			// A clone is always writable, even when cloned from a read-only instance such as None.
			return new ResultProperties(this, false);
		}
		#endregion
	}
}
