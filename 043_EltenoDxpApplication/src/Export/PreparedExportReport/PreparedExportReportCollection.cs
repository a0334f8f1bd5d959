using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Export.PreparedExportReport
{
	/// <summary>
	/// Represents a collection of prepared export reports document node collections.
	/// </summary>
	[Serializable]
	[Framework.Persistence.PersistenceVersion(33, 0)]
	[Framework.Persistence.PersistenceCompatibilityTypeAdded(33, 0)]
	internal sealed class PreparedExportReportCollection : DocumentNodeListBase<PreparedExportReport>
	{
		/// <summary>
		/// PropertyNames inner class.
		/// </summary>
		public new abstract class PropertyNames : DocumentNodeListBase<PreparedExportReport>.PropertyNames
		{
			/// <summary>
			/// Initialize the active prepared export report for the collection.
			/// </summary>
			internal static readonly PropertyName ActivePreparedExportReport = CreatePropertyName("ActivePreparedExportReport");
		}

		private readonly UndoableCrossReferenceViewProperty<PreparedExportReport> activePreparedExportReport;

		/// <summary>
		/// Initialize the PreparedExportReportCollection.
		/// </summary>
		public PreparedExportReportCollection()
		{
			// Starts with no active report; the value is a cross reference to a report, not an
			// owned child.
			CreateProperty(PropertyNames.ActivePreparedExportReport, out activePreparedExportReport, null);
		}

		/// <summary>
		/// Initialize the PreparedExportReportCollection instance from existing <see cref="System.Runtime.Serialization.SerializationInfo"/> and
		/// <see cref="System.Runtime.Serialization.StreamingContext"/>.
		/// </summary>
		/// <param name="info"> SerializationInfo containing the serialized data.</param>
		/// <param name="context"> StreamingContext containing a context.</param>
		public PreparedExportReportCollection(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// Must read the same property name that GetObjectData writes, or the active report is
			// lost on load.
			DeserializeProperty(info, context, PropertyNames.ActivePreparedExportReport, out activePreparedExportReport);
		}

		/// <summary>
		/// Get or sets the currently active <see cref="PreparedExportReport"/> document node for the collection.
		/// </summary>
		internal PreparedExportReport ActivePreparedExportReport
		{
			get { return activePreparedExportReport.Value; }
			set { activePreparedExportReport.Value = value; }
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			// Base data is written first, so the list contents are stored before the active
			// reference that may point into them.
			SerializeProperty(info, context, activePreparedExportReport);
		}
	}
}
