using System;
using System.Collections;
using System.Collections.Generic;

using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.DataProperties
{
	/// <summary>
	/// Keeps track of all registered data properties
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class RegisteredDataPropertyRegister : ReadOnlyService, IDataPropertyRegistry, IEnumerable<RegisteredDataProperty>
	{
		/// <summary>
		/// Keyed by property class, then by lower-cased name; the constructor fills all three
		/// classes, so indexing by any of them never misses.
		/// </summary>
		private readonly Dictionary<DataPropertyClass, Dictionary<string, RegisteredDataProperty>> registeredProperties;

		public RegisteredDataPropertyRegister()
		{
			this.registeredProperties = new Dictionary<DataPropertyClass, Dictionary<string, RegisteredDataProperty>>();

			// Every class needs its inner dictionary before AddProperty runs below, since
			// AddProperty indexes it without checking.
			this.registeredProperties.Add(DataPropertyClass.Analysis, new Dictionary<string, RegisteredDataProperty>());
			this.registeredProperties.Add(DataPropertyClass.Column, new Dictionary<string, RegisteredDataProperty>());
			this.registeredProperties.Add(DataPropertyClass.Table, new Dictionary<string, RegisteredDataProperty>());

			// Default column and table properties are registered first, so a later registration
			// with the same name in the same class is silently ignored by AddProperty.
			foreach (DataProperty standardProperty in DataPropertyRegistry.ListDefaultColumnProperties())
			{
				this.AddProperty(RegisteredDataProperty.Create(DataPropertyClass.Column, standardProperty));
			}

			foreach (DataProperty standardProperty in DataPropertyRegistry.ListDefaultTableProperties())
			{
				this.AddProperty(RegisteredDataProperty.Create(DataPropertyClass.Table, standardProperty));
			}
		}

		/// <summary>
		/// Gets the names among the specified property names that belong to registered properties
		/// of the specified class matching the predicate.
		/// </summary>
		/// <param name="propertyClass">The property class to list property of.</param>
		/// <param name="propertyNames">The names of the 
		/// properties to filter.</param>
		/// <param name="predicate">A predicate used to filter the results.</param>
		/// <returns>The names of the matching properties.</returns>
		IEnumerable<string> IDataPropertyRegistry.FilterProperties(DataPropertyClass propertyClass, IEnumerable<string> propertyNames, Predicate<IDataProperty> predicate)
		{
			// The names are looked up lower-cased, as in ContainsProperty and TryGetProperty, and
			// are returned in the casing given.
			Dictionary<string, RegisteredDataProperty> propertiesByClass = this.registeredProperties[propertyClass];
			foreach (string propertyName in propertyNames)
			{
				RegisteredDataProperty property;
				if (propertiesByClass.TryGetValue(propertyName.ToLowerInvariant(), out property) && predicate(property))
				{
					yield return propertyName;
				}
			}
		}

		/// <summary>
		/// Gets a <see cref="IDataPropertyContainer"/> containing standard data properties that are write-protected from business users
		/// </summary>
		/// <returns>a container with standard data properties</returns>
		IDataPropertyContainer IDataPropertyRegistry.GetStandardProperties()
		{
			// Only column properties are copied; a property without a default value is still added
			// with a null value, so PropertyExists is true for it but HasPropertyValue is false.
			UnboundPropertyContainer container = new UnboundPropertyContainer();
			foreach (RegisteredDataProperty property in this.registeredProperties[DataPropertyClass.Column].Values)
			{
				if (property.HasDefaultValue)
				{
					container.SetProperty(property.Name, property.Value);
				}
				else
				{
					container.SetProperty(property.Name, null);
				}
			}
			return container;
		}

		IDataPropertyRegistry IDataPropertyRegistry.CreateSnapshotSafe()
		{
			// Returns the live register rather than a copy, so later registrations show up in any
			// snapshot taken earlier.
			return this;
		}

		/// <summary>
		/// Check whether a property already has been registered
		/// </summary>
		/// <param name="propertyClass">The class the property belongs to</param>
		/// <param name="propertyName">The name of the property</param>
		/// <returns>true if the property is registered</returns>
		public bool ContainsProperty(DataPropertyClass propertyClass, string propertyName)
		{
			this.ValidateReadingAllowed();
			// Names are compared lower-cased with the invariant culture; a null name throws before
			// the lookup.
			return this.registeredProperties[propertyClass].ContainsKey(propertyName.ToLowerInvariant());
		}

		/// <summary>
		/// Gest a registered property
		/// </summary>
		/// <param name="propertyClass">The class the property belongs to</param>
		/// <param name="propertyName">The name of the property</param>
		/// <returns>The registered property</returns>
		public IDataProperty GetProperty(DataPropertyClass propertyClass, string propertyName)
		{
			this.ValidateReadingAllowed();
			// Throws KeyNotFoundException for an unregistered name; use TryGetProperty when the
			// property may be missing.
			return this.registeredProperties[propertyClass][propertyName.ToLowerInvariant()];
			}

		/// <summary>
		/// Gets all currently registered data properties of a particular data property class.
		/// </summary>
		/// <param name="dataPropertyClass">The class the properties belong too</param>
		/// <returns>The set of properties</returns>
		public IEnumerable<IDataProperty> GetProperties(DataPropertyClass dataPropertyClass)
		{
			// Unlike the other readers, this does not call ValidateReadingAllowed, and because it
			// is an iterator, nothing in it runs until enumeration starts.
			foreach (KeyValuePair<string, RegisteredDataProperty> property in this.registeredProperties[dataPropertyClass])
			{
				yield return property.Value;
			}
		}

		/// <summary>
		/// Try to get the specified property
		/// </summary>
		/// <param name="propertyClass">The property class the property belongs to</param>
		/// <param name="propertyName">The name of the property to search for</param>
		/// <param name="property">If a property with the specified name and class was registered, the property otherwise null</param>
		/// <returns>True if a property with the specified name and class was registered, else false</returns>
		public bool TryGetProperty(DataPropertyClass propertyClass, string propertyName, out IDataProperty property)
		{
			this.ValidateReadingAllowed();
			RegisteredDataProperty foundProperty;
			if (this.registeredProperties[propertyClass].TryGetValue(propertyName.ToLowerInvariant(), out foundProperty))
			{
				property = foundProperty;
				return true;
			}
			property = null;
			return false;
		}

		/// <summary>
		/// Add a new property
		/// </summary>
		/// <param name="dataProperty">The property to register</param>
		public void AddProperty(RegisteredDataProperty dataProperty)
		{
			this.ValidateModificationAllowed();

			Dictionary<string, RegisteredDataProperty> properties = this.registeredProperties[dataProperty.PropertyClass];
			// The key is lower-cased so lookups are case-insensitive; the registered property
			// keeps its original casing in Name.
			string name = dataProperty.Name.ToLowerInvariant();
			// A duplicate name in the same class is ignored without error, so the first
			// registration wins.
			if (!properties.ContainsKey(name))
			{
				properties.Add(name, dataProperty);
			}
		}

		/// <summary>
		/// Gets an enumerator that can be used to loop over all the registered data properties
		/// </summary>
		/// <returns>An enumerator over all registered data properties</returns>
		public IEnumerator<RegisteredDataProperty> GetEnumerator()
		{
			// The read check runs on the first MoveNext, not when GetEnumerator is called, because
			// this is an iterator.
			this.ValidateReadingAllowed();
			foreach (Dictionary<string, RegisteredDataProperty> properties in this.registeredProperties.Values)
			{
				foreach (RegisteredDataProperty property in properties.Values)
				{
					yield return property;
				}
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		/// <summary>
		/// Registers a new data property that can be set on a data table or a data row. Use this method to register a new data property that the application can assign
		/// specific values to.
		/// </summary>
		/// <exception cref="ArgumentException">If the value type of the new default value is not compatible with the provided data type.</exception>
		/// <param name="name">The name of the information property.</param>
		/// <param name="description">The description of the information property. Predefined properties can have a missing description.</param>
		/// <param name="propertyClass">The class of the property.</param>
		/// <param name="defaultValue">The default value of the information property.</param>
		/// <param name="valueType">Value type of the property.</param>
		/// <param name="attributes">The attributes of the new information property.</param>
		internal void Register(string name, string description, DataPropertyClass propertyClass, object defaultValue, DataType valueType, DataPropertyAttributes attributes)
		{
			// Only custom registrations are name-validated; the defaults added in the constructor
			// bypass this check.
			NameString.ValidateCustomPropertyName(name);

			this.AddProperty(new RegisteredDataProperty(name, description, propertyClass, defaultValue, valueType, attributes));
		}
	}
}
