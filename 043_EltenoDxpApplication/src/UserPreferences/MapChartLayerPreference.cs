using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.UserPreferences
{
	/// <summary>
	/// Representation of a map chart layer
	/// </summary>
	[PersistenceVersion(13, 0)]
	[Serializable]
	internal abstract class MapChartLayerPreference : ISerializable
	{
		private string title;
		
		/// <summary>
		/// Gets a value determining whether this layer preference describes a data layer or a map layer.
		/// </summary>
		internal abstract bool IsDataLayer { get; }

		/// <summary>
		/// Creates a layer based on the information in this preference
		/// </summary>
		/// <returns>The newly created layer</returns>
		[DoNotUseOutsideAssembly]
		internal abstract MapChartLayer CreateLayer(MapChart mapChart);

		/// <summary>
		/// Applies the style preferences to a layer
		/// </summary>
		/// <param name="layer">the layer</param>
		/// <param name="mapChartPreferences">The preferences</param>
		[DoNotUseOutsideAssembly]
		internal abstract void ApplyLayerSpecificPreferences(MapChartLayer layer, MapChartPreferences mapChartPreferences);
		
		/// <summary>
		/// Creates a new instance of the <see cref="MapChartLayerPreference"/> class.
		/// </summary>
		/// <param name="title">The title of the layer</param>
		protected MapChartLayerPreference(string title)
		{
			this.title = title;
		}

		/// <summary>
		/// Creates a new instance of the <see cref="MapChartLayerPreference"/> class.
		/// </summary>
		/// <param name="info">Serialization data</param>
		/// <param name="context">Serialization context</param>
		protected MapChartLayerPreference(SerializationInfo info, StreamingContext context)
		{
			// The key "Title" must match the one written in GetObjectData; subclasses that add
			// values must call this base constructor and override GetObjectData calling the base
			// too.
			this.title = info.GetString("Title");
		}		

		/// <summary>
		/// Gets or sets the title of the layer
		/// </summary>
		public string Title
		{
			get { return this.title; }
			set { this.title = value; }
		}

		/// <summary>
		/// Getst serialization info
		/// </summary>
		/// <param name="info">Serialization data</param>
		/// <param name="context">Serialization context</param>
		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Derived layer types override this method and should call the base so the title is
			// written under the key the serialization constructor reads.
			info.AddValue("Title", this.title);
		}


	}

	/// <summary>
	/// A collection of map chart layers
	/// </summary>
	[PersistenceVersion(13, 0)]
	[Serializable]
	internal class MapChartLayerPreferenceCollection : IList<MapChartLayerPreference>, ISerializable
	{
		private readonly List<MapChartLayerPreference> layers;

		/// <summary>
		/// Creates a new instance of the <see cref="MapChartLayerPreferenceCollection"/> class.
		/// </summary>
		public MapChartLayerPreferenceCollection()
		{
			this.layers = new List<MapChartLayerPreference>();
		}

		/// <summary>
		/// Creates a new instance of the <see cref="MapChartLayerPreferenceCollection"/> class.
		/// </summary>
		public MapChartLayerPreferenceCollection(IEnumerable<MapChartLayerPreference> collection)
		{
			// The given sequence is copied, so later changes to it do not affect this collection;
			// a null sequence throws from the List constructor.
			this.layers = new List<MapChartLayerPreference>(collection);
		}

		/// <summary>
		/// Private constructor used only by the serialization infrastructure, which finds it by its
		/// signature; removing it breaks deserialization of this collection.
		/// </summary>
		private MapChartLayerPreferenceCollection(SerializationInfo info, StreamingContext context)
		{
			// The stored array is copied into a new list, so the collection never shares storage
			// with the deserialized array; a missing "Layers" entry makes GetValue throw.
			this.layers =  new List<MapChartLayerPreference>((MapChartLayerPreference[])info.GetValue("Layers", typeof(MapChartLayerPreference[])));
		}
		
		public int Count
		{
			get { return this.layers.Count; }
		}

		public bool IsReadOnly
		{
			// Reports the wrapped List's own read-only flag, which for a List is always false, so
			// every mutating member here stays usable.
			get { return ((ICollection<MapChartLayerPreference>)this.layers).IsReadOnly; }
		}

		public MapChartLayerPreference this[int index]
		{
			get { return this.layers[index]; }
			set { this.layers[index] = value;}
		}

		public void Add(MapChartLayerPreference item)
		{
			this.layers.Add(item);
		}

		public void Clear()
		{
			this.layers.Clear();
		}

		public bool Contains(MapChartLayerPreference item)
		{
			return this.layers.Contains(item);
		}

		public void CopyTo(MapChartLayerPreference[] array, int arrayIndex)
		{
			this.layers.CopyTo(array, arrayIndex);
		}

		public bool Remove(MapChartLayerPreference item)
		{			
			return this.layers.Remove(item);
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			// The non-generic enumerator forwards to the generic one so both iterate the same list
			// in insertion order.
			return this.GetEnumerator();
		}

		public IEnumerator<MapChartLayerPreference> GetEnumerator()
		{
			return this.layers.GetEnumerator();
		}

		public int IndexOf(MapChartLayerPreference item)
		{
			return this.layers.IndexOf(item);
		}

		public void Insert(int index, MapChartLayerPreference item)
		{
			this.layers.Insert(index, item);
		}

		public void RemoveAt(int index)
		{
			this.layers.RemoveAt(index);
		}

		void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Layers are written as an array typed MapChartLayerPreference[], matching the type
			// the private serialization constructor reads back under the same "Layers" key.
			info.AddValue("Layers", this.layers.ToArray(), typeof(MapChartLayerPreference[]));
		}
	}
}
