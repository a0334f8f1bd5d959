/*
 * Layers a dictionary of local property values over another property accessor, so callers see the
 * base values unless a local value of the same name replaces them. Names are compared ignoring
 * case under ordinal rules. Every lookup checks the local dictionary first and falls back to the
 * base accessor only when the name has no local entry. The name listing, Build and enumeration
 * apply the same precedence when merging the two sources.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.DataProperties
{
	/// <summary>
	/// An <see cref="IDataPropertyContainer"/> wrapping another <see cref="IDataPropertiesAccessor"/> and
	/// providing local values that overlay the values from the wrapped accessor.
	/// </summary>
	internal sealed class WrappedPropertyContainer : IDataPropertyContainer, IDataPropertiesAccessor, IImmutablePropertyDictionaryBuilder, IEnumerable<KeyValuePair<string, object>>
	{
		private readonly Dictionary<string, object> properties;
		private readonly IDataPropertiesAccessor baseProperties;

		public WrappedPropertyContainer(IDataPropertiesAccessor baseProperties)
		{
			this.properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
			this.baseProperties = baseProperties;
		}

		public IEnumerable<string> PropertyNames
		{
			get
			{
				// With no local entries the base names are returned directly. Otherwise the union
				// is built, so a name present in both sources, in any casing, appears once.
				if (this.properties.Count == 0)
				{
					return this.baseProperties.PropertyNames;
				}
				else
				{
					HashSet<string> allNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
					allNames.AddRange(this.properties.Keys);
					allNames.AddRange(this.baseProperties.PropertyNames);
					return allNames;
				}
			}
		}

		public void SetProperty(string name, object value)
		{
			this.properties[name] = value;
		}

		IEnumerable<string> IDataPropertiesAccessor.GetPropertyNames(IDataPropertyRegistry propertyRegistry)
		{
			if (this.properties.Count == 0)
			{
				return this.baseProperties.GetPropertyNames(propertyRegistry);
			}
			else
			{
				HashSet<string> allNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
				allNames.AddRange(this.properties.Keys);
				allNames.AddRange(this.baseProperties.GetPropertyNames(propertyRegistry));
				return allNames;
			}
		}

		object IDataPropertiesAccessor.GetProperty(IDataPropertyRegistry propertyRegistry, string name)
		{
			object value;
			// A local entry wins even when its value is null, so setting a property to null hides
			// the base value instead of restoring it.
			if (this.properties.TryGetValue(name, out value))
			{
				return value;
			}
			else if (this.baseProperties.PropertyExists(propertyRegistry, name))
			{
				return this.baseProperties.GetProperty(propertyRegistry, name);
			}
			else
			{
				return null;
			}
		}

		bool IDataPropertiesAccessor.PropertyExists(IDataPropertyRegistry propertyRegistry, string name)
		{
			return this.properties.ContainsKey(name) || this.baseProperties.PropertyExists(propertyRegistry, name);
		}

		bool IDataPropertiesAccessor.HasPropertyValue(IDataPropertyRegistry propertyRegistry, string name)
		{
			object value;
			// For a local null this returns false without consulting the base, matching
			// GetProperty returning null for that name.
			if (this.properties.TryGetValue(name, out value))
			{
				return value != null;
			}
			return this.baseProperties.HasPropertyValue(propertyRegistry, name);
		}

		public object GetProperty(string name)
		{
			object value;
			if (this.properties.TryGetValue(name, out value))
			{
				return value;
			}
			else if (this.baseProperties.PropertyExists(name))
			{
				return this.baseProperties.GetProperty(name);
			}
			else
			{
				return null;
			}
		}

		public bool PropertyExists(string name)
		{
			return this.properties.ContainsKey(name) || this.baseProperties.PropertyExists(name);
		}

		public bool HasPropertyValue(string name)
		{
			object value;
			if (this.properties.TryGetValue(name, out value))
			{
				return value != null;
			}
			return this.baseProperties.HasPropertyValue(name);
		}

		public void Build(ImmutableDictionaryBuilder<string, object> builder)
		{
			// Entries already in the builder take precedence over local ones, and local ones over
			// base ones. For an empty builder all local entries are added at once; otherwise only
			// the names it lacks are added.
			if (builder.Count == 0)
			{
				builder.AddRange(this.properties);
			}
			else
			{
				foreach (KeyValuePair<string, object> property in this.properties)
				{
					if (!builder.ContainsKey(property.Key))
					{
						builder.Add(property.Key, property.Value);
					}
				}
			}
			// A base that is itself a builder, such as another wrapper, merges its own layers
			// recursively and keeps the same precedence.
			IImmutablePropertyDictionaryBuilder baseBuilder = this.baseProperties as IImmutablePropertyDictionaryBuilder;
			if (baseBuilder != null)
			{
				baseBuilder.Build(builder);
			}
			else
			{
				foreach (string name in this.baseProperties.PropertyNames)
				{
					if (!builder.ContainsKey(name))
					{
						builder.Add(name, this.baseProperties.GetProperty(name));
					}
				}
			}
		}

		public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
		{
			// Local entries are yielded first and their names recorded, so base entries with the
			// same name in any casing are skipped. The sequence is produced lazily and reflects
			// the state at the time it is enumerated.
			HashSet<string> addedProperties = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			foreach (KeyValuePair<string, object> property in this.properties)
			{
				addedProperties.Add(property.Key);
				yield return property;
			}
			IEnumerable<KeyValuePair<string, object>> basePropertiesValue = this.baseProperties as IEnumerable<KeyValuePair<string, object>>;
			if (basePropertiesValue != null)
			{
				foreach (KeyValuePair<string, object> property in basePropertiesValue)
				{
					if (!addedProperties.Contains(property.Key))
					{
						yield return property;
					}
				}
			}
			else {
				foreach (string name in this.baseProperties.PropertyNames)
				{
					if (!addedProperties.Contains(name))
					{
						yield return new KeyValuePair<string, object>(name, this.baseProperties.GetProperty(name));
					}
				}
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}
	}
}
