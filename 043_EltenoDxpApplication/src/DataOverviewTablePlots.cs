using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Application
{
	/// <summary>
	/// Represents a list of table plots in the data overview document node.
	/// </summary>
	[Serializable]
	[PersistenceVersion(38, 0)]
	[PersistenceCompatibilityTypeAdded(38, 0)]
	internal sealed class DataOverviewTablePlots : DocumentNodeDictionary<int, TablePlot>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DataOverviewTablePlots"/> class.
		/// </summary>
		public DataOverviewTablePlots()
		{
		}

		/// <summary>
		/// Called by the serializer to rebuild saved table plots from a document. Removing it
		/// breaks loading of documents containing this node; entries are restored by the base, so
		/// no fields of its own are read here.
		/// </summary>
		private DataOverviewTablePlots(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		/// <summary>
		/// A base class collecting the names of the persistable properties in the DataOverviewTablePlots class.
		/// For internal use only.
		/// </summary>
		public new abstract class PropertyNames : DocumentNodeDictionary<int, TablePlot>.PropertyNames { }
	}
}
