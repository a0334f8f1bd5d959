using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;


namespace Elteno.Dxp.Application
{
	/// <summary>
	/// Represents a list of hierarchies in the data overview document node.
	/// </summary>
	[Serializable]
	[PersistenceVersion(47, 0)]
	[PersistenceCompatibilityTypeAdded(47, 0)]
	internal sealed class DataOverviewHierarchies : DocumentNodeDictionary<int, ExpandedHierarchyNodeCollection>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DataOverviewHierarchies"/> class.
		/// </summary>
		public DataOverviewHierarchies()
		{
		}

		/// <summary>
		/// Deserialization constructor required by ISerializable; the serializer calls it when a
		/// saved document is loaded. It must stay even though nothing in code calls it, and the
		/// base restores the dictionary entries keyed by table number.
		/// </summary>
		private DataOverviewHierarchies(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		/// <summary>
		/// A base class collecting the names of the persistable properties in the DataOverviewHierarchies class.
		/// For internal use only.
		/// </summary>
		public new abstract class PropertyNames : DocumentNodeDictionary<int, ExpandedHierarchyNodeCollection>.PropertyNames { }
	}
}
