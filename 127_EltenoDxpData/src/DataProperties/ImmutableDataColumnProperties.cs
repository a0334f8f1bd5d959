/*
 * Holds an immutable snapshot of column property values keyed by name, built with case-insensitive
 * OrdinalIgnoreCase builders. Convert copies another accessor in full, while CreateForTypeCheck
 * keeps a fixed mandatory set plus non-null registered column properties marked as propagated.
 * Typed getters cast values from the dictionary by fixed names, and the interface members that
 * take a registry ignore it. The whole dictionary is serialized as one value, and Build merges it
 * into a builder without overwriting keys already there.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Runtime.Serialization;
using System.Security.Permissions;

using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using System.Linq;


using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using System.Runtime.CompilerServices;
using Elteno.Dxp.Data.Import;

namespace Elteno.Dxp.Data.DataProperties
{
    [Serializable]
	[NotPersisted]
    [Immutable]
    sealed class ImmutableDataColumnProperties : IDataColumnPropertiesAccessor, IEnumerable<KeyValuePair<string, object>>, ISerializable, IImmutablePropertyDictionaryBuilder
	{
		private readonly ImmutableDictionary<string, object> properties;

		/// <summary>
		/// Shared empty instance that None returns.
		/// </summary>
		private static readonly ImmutableDataColumnProperties none = new ImmutableDataColumnProperties(new ImmutableDictionaryBuilder<string, object>(StringComparer.OrdinalIgnoreCase));

		public ImmutableDataColumnProperties(IDataPropertiesAccessor properties)
			: this(Convert(properties))
		{
		}

		private ImmutableDataColumnProperties(ImmutableDictionaryBuilder<string, object> builder)
		{
			this.properties = builder.Build();
		}

		private ImmutableDataColumnProperties(SerializationInfo info, StreamingContext context)
		{
			this.properties = (ImmutableDictionary<string, object>)info.GetValue("Properties", typeof(ImmutableDictionary<string, object>));
		}

		public static ImmutableDataColumnProperties None 
		{ 
			get { return ImmutableDataColumnProperties.none; } 
		}

		public DataType DataType
		{
			// Each typed getter looks up a fixed name and casts the result, so a stored value of
			// another type makes the cast throw.
			get { return (DataType)GetProperty("DataType"); }
		}

		public bool IsValid
		{
			get { return (bool)GetProperty("IsValid"); }
		}
		
		public DataColumnType ColumnType
		{
			get { return (DataColumnType)GetProperty("ColumnType"); }
		}
		
		public string Name
		{
			get { return (string)GetProperty("Name"); }
		}
		
		public IComparer Comparer
		{
			get { return (IComparer)GetProperty("Comparer"); }
		}
		
		public string ExternalName
		{
			get { return (string)GetProperty("ExternalName"); }
		}
		
		public string ExternalId
		{
			get { return (string)GetProperty("ExternalId"); }
		}
		
		public IDataFormatter Formatter
		{
			get { return (IDataFormatter)GetProperty("Formatter"); }
		}

		#region IDataColumnPropertiesAccessor Members

		/// <summary>
		/// The registry parameter is ignored here and in the three members below, because the
		/// snapshot already holds its values.
		/// </summary>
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
			return this.properties[name];
		}

		public bool TryGetPropertyValue(string name, out object value)
		{
			return this.properties.TryGetValue(name, out value);
		}

		public bool PropertyExists(string name)
		{
			return this.properties.ContainsKey(name);
		}

		/// <summary>
		/// This goes through the indexer, so a missing name is handled as GetProperty handles it
		/// rather than as PropertyExists does.
		/// </summary>
		public bool HasPropertyValue(string name)
		{
			return this.GetProperty(name) != null;
		}

		/// <summary>
		/// Gets this container's names of properties.
		/// </summary>
        public IEnumerable<string> PropertyNames
        {
            get
            {
				return this.properties.Keys;
            }
        }

		#endregion

		#region ISerializable Members

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("Properties", this.properties);
		}

		#endregion

		#region IEnumerable<KeyValuePair<string, object>> Members

		public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
		{
			return this.properties.GetEnumerator();
		}

		#endregion

		#region IEnumerable Members

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		#endregion

		#region IImmutablePropertyDictionaryBuilder Members

		public void Build(ImmutableDictionaryBuilder<string, object> builder)
		{
			// An empty builder takes everything at once; otherwise keys already present win.
			// Example: a builder holding Name=A merged with Name=B and DataType=d gives Name=A and
			// DataType=d.
			if (builder.Count == 0)
			{
				builder.AddRange(properties);
				return;
			}

			foreach (KeyValuePair<string, object> pair in this.properties)
			{
				if (!builder.ContainsKey(pair.Key))
					builder.Add(pair.Key, pair.Value);
			}
		}

		#endregion

		[DoNotUseOutsideAssembly]
		internal static ImmutableDataColumnProperties Create(DataType dataType)
		{
			// Returns the default properties held by the data type itself; no new instance is
			// built.
			return dataType.DefaultProperties;
		}

		internal static ImmutableDataColumnProperties CreateCopyForTypeCheck(IDataPropertiesAccessor properties, IDataPropertyRegistry registry)
		{
			return CreateForTypeCheck(properties, registry, ImmutableDataColumnProperties.MandatoryCopyForTypeCheck);
		}

		internal static ImmutableDataColumnProperties CreateForTypeCheck(IDataPropertiesAccessor properties, IDataPropertyRegistry registry)
		{
			return CreateForTypeCheck(properties, registry, ImmutableDataColumnProperties.MandatoryForTypeCheck);
		}

		private static readonly HashSet<string> MandatoryForTypeCheck = new HashSet<string> { "Comparer", "ContentType", "DataType", "Formatter" };
		/// <summary>
		/// The copy set adds the naming and identity properties to the four needed for type checks.
		/// </summary>
		private static readonly HashSet<string> MandatoryCopyForTypeCheck = new HashSet<string> { "Name", "ExternalId", "ExternalName", "Comparer", "ContentType", "DataType", "Formatter" };

		/// <summary>
		/// Mandatory names are kept even when their value is null. Other names are passed to the
		/// registry, which keeps only propagated column properties, and those are added only when
		/// non-null. Example: from DataType=d, Description="x" and Foo=null, DataType is kept, and
		/// Description is kept only if it is registered as propagated.
		/// </summary>
		private static ImmutableDataColumnProperties CreateForTypeCheck(IDataPropertiesAccessor properties, IDataPropertyRegistry registry, HashSet<string> mandatory)
		{
			ImmutableDictionaryBuilder<string, object> builder = new ImmutableDictionaryBuilder<string, object>(StringComparer.OrdinalIgnoreCase);
			List<string> propertiesToCheck = new List<string>();
			IEnumerable<KeyValuePair<string, object>> pairs = properties as IEnumerable<KeyValuePair<string, object>>;
			if (pairs != null)
			{
				foreach (KeyValuePair<string, object> pair in pairs)
				{
					if (mandatory.Contains(pair.Key))
						builder.Add(pair.Key, pair.Value);
					else
						propertiesToCheck.Add(pair.Key);
				}
			}
			else
			{
				foreach (string propertyName in properties.GetPropertyNames(registry))
				{
					if (mandatory.Contains(propertyName))
						builder.Add(propertyName, properties.GetProperty(registry, propertyName));
					else
						propertiesToCheck.Add(propertyName);
				}
			}

			foreach (string propertyName in registry.FilterProperties(DataPropertyClass.Column, propertiesToCheck, p => p.IsPropagated))
			{
				// The guard skips any name already added, so Add is not called twice for the same
				// key.
				if (!builder.ContainsKey(propertyName))
				{
					var value = properties.GetProperty(registry, propertyName);
					if (value != null)
						builder.Add(propertyName, value);
				}
			}

			return new ImmutableDataColumnProperties(builder);
		}

		private static ImmutableDictionaryBuilder<string, object> Convert(IDataPropertiesAccessor properties)
		{
			ImmutableDictionaryBuilder<string, object> builder = new ImmutableDictionaryBuilder<string, object>(StringComparer.OrdinalIgnoreCase);
			// A wrapped container fills the builder itself; any other accessor is copied name by
			// name.
			WrappedPropertyContainer wrapper = properties as WrappedPropertyContainer;
			if(wrapper != null)
			{
				wrapper.Build(builder);
				return builder;
			}
			foreach (string propertyName in properties.PropertyNames)
			{
				builder.Add(propertyName, properties.GetProperty(propertyName));
			}

			return builder;
		}
	}
}
