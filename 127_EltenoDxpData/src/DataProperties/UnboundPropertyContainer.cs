/*
 * Stores data property values in a name-to-value dictionary that is bound to no owner, and
 * supports serializing that dictionary. Names are matched ignoring case under the invariant
 * culture. The registry-taking accessor methods ignore the registry and forward to the name-only
 * methods.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Data.DataProperties
{
	/// <summary>
	/// An <see cref="IDataPropertyContainer"/> suitable for serialization that contains a set of properties that are all unbound
	/// </summary>
	[Serializable]
	[PersistenceVersion(6, 0)]
	internal sealed class UnboundPropertyContainer : IDataPropertyContainer, IDataPropertiesAccessor, ISerializable
	{
		private readonly Dictionary<string, object> properties;

		public UnboundPropertyContainer()
		{
			this.properties = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase);
		}

		public UnboundPropertyContainer(UnboundPropertyContainer that)
		{
			// Copies the entries into a new dictionary, so later SetProperty calls on either
			// container do not affect the other; the value objects themselves are shared.
			this.properties = new Dictionary<string, object>(that.properties, StringComparer.InvariantCultureIgnoreCase);
		}

		private UnboundPropertyContainer(SerializationInfo info, StreamingContext context) {
			this.properties = (Dictionary<string, object>)info.GetValue("Properties", typeof(Dictionary<string, object>));
		}

		public IEnumerable<string> PropertyNames
		{
			get
			{
				return this.properties.Keys;
			}
		}

		public void SetProperty(string name, object value)
		{
			// Overwrites any existing entry. Because lookups ignore case, SetProperty("Name", 1)
			// followed by SetProperty("NAME", 2) leaves a single entry with value 2.
			this.properties[name] = value;
		}

		IEnumerable<string> IDataPropertiesAccessor.GetPropertyNames(IDataPropertyRegistry propertyRegistry)
		{
			return ((IDataPropertiesAccessor)this).PropertyNames;
		}

		object IDataPropertiesAccessor.GetProperty(IDataPropertyRegistry propertyRegistry, string name)
		{
			return ((IDataPropertiesAccessor)this).GetProperty(name);
		}

		bool IDataPropertiesAccessor.PropertyExists(IDataPropertyRegistry propertyRegistry, string name)
		{
			return ((IDataPropertiesAccessor)this).PropertyExists(name);
		}

		bool IDataPropertiesAccessor.HasPropertyValue(IDataPropertyRegistry propertyRegistry, string name)
		{
			return ((IDataPropertiesAccessor)this).HasPropertyValue(name);
		}

		public object GetProperty(string name)
		{
			object value;
			this.properties.TryGetValue(name, out value);
			return value;
		}

		public bool PropertyExists(string name)
		{
			return this.properties.ContainsKey(name);
		}

		public bool HasPropertyValue(string name)
		{
			// A missing name and a name set to null both give false here; only PropertyExists
			// tells them apart.
			return this.GetProperty(name) != null;
		}

		public void GetObjectData(SerializationInfo info, StreamingContext context) {
			info.AddValue("Properties", this.properties, typeof(Dictionary<string, object>));
		}
	}
}
