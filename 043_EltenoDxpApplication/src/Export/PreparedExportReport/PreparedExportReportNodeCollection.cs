using System;
using Elteno.Dxp.Framework.DocumentModel;
using System.Runtime.Serialization;

namespace Elteno.Dxp.Application.Export.PreparedExportReport
{
	/// <summary>
	/// A document node list containing instances of <see cref="PreparedExportReportBaseNode"/>
	/// These node types include (<see cref="PreparedExportReportSectionNode"/>) and
	/// (<see cref="PreparedExportReportSheetNode"/>).
	/// </summary>
	[Serializable]
	[Framework.Persistence.PersistenceVersion(33, 0)]
	[Framework.Persistence.PersistenceCompatibilityTypeAdded(33, 0)]
	internal class PreparedExportReportNodeCollection : DocumentNodeList<PreparedExportReportBaseNode>
	{
		/// <summary>
		/// PropertyNames inner class.
		/// </summary>
		public new abstract class PropertyNames : DocumentNodeListBase<PreparedExportReportBaseNode>.PropertyNames
		{
		}

		/// <summary>
		/// Private because only the serialization machinery calls it when a saved document is
		/// loaded.
		/// </summary>
		private PreparedExportReportNodeCollection(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		/// <summary>
		/// Initialize the PreparedExportReportNodeCollection.
		/// </summary>
		public PreparedExportReportNodeCollection()
			: base()
		{
		}
	}
}
