/*
 * A property registry that holds no properties, so every lookup reports absence with false, null
 * or an empty sequence; one shared instance, reached only through Instance, serves all callers.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.DataProperties;

namespace Elteno.Dxp.Data
{
	internal class EmptyDataPropertyRegistry : IDataPropertyRegistry
	{
		/// <summary>static instance </summary>
		private static readonly EmptyDataPropertyRegistry instance = new EmptyDataPropertyRegistry();

		private EmptyDataPropertyRegistry()
		{
		}

		/// <summary>
		/// Gets the instance of the empty registry. Since the regsitry contains no data, it is safe to use it anywhere.
		/// </summary>
		public static EmptyDataPropertyRegistry Instance
		{
			get
			{
				return instance;
			}
		}

		#region IDataPropertyRegistry Members

		public bool ContainsProperty(DataPropertyClass propertyClass, string propertyName)
		{
			return false;
		}

		public IEnumerable<IDataProperty> GetProperties(DataPropertyClass propertyClass)
		{
			yield break;
		}

		public IDataProperty GetProperty(DataPropertyClass propertyClass, string propertyName)
		{
			return null;
		}

		public IDataPropertyContainer GetStandardProperties()
		{
			return null;
		}

		public bool TryGetProperty(DataPropertyClass propertyClass, string propertyName, out IDataProperty property)
		{
			// The out parameter must be assigned on every path, so it is set to null before
			// returning false.
			property = null;
			return false;
		}

		public IDataPropertyRegistry CreateSnapshotSafe()
		{
			// Returns itself, since the registry has no instance state that a snapshot would need
			// to copy.
			return this;
		}

		public IEnumerable<string> FilterProperties(DataPropertyClass propertyClass, IEnumerable<string> propertyNames, Predicate<IDataProperty> predicate)
		{
			// Yields no names whatever propertyNames holds, and predicate is never called.
			yield break;
		}

		#endregion
	}
}
