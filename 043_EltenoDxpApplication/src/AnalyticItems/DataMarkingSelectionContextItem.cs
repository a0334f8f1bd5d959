using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using System.Xml;

namespace Elteno.Dxp.Application.AnalyticItems
{
	/// <summary>
	/// Represents a context data marking.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class DataMarkingSelectionContextItem : DataSelectionContextItem<DataMarkingSelection>
	{
		#region Constructors

		/// <summary>
		/// Creates a new state object.
		/// </summary>
		/// <param name="dataMarkingSelection">The datamarking item to save.</param>
		public DataMarkingSelectionContextItem(DataMarkingSelection dataMarkingSelection)
			: base(dataMarkingSelection)
		{
		}
		
		/// <summary>
		/// The constructor
		/// </summary>
		/// <param name="xmlElement">Xml element.</param>
		public DataMarkingSelectionContextItem(XmlElement xmlElement)
			: base(xmlElement)
		{
		}

		#endregion

		#region Properties

		#region Methods
		protected override string LocalName { get { return "DataMarkingSelection"; } }

		/// <summary>
		/// Returns the data marking to bind the state to.
		/// </summary>
		/// <param name="document">The document containing the data.</param>
		/// <param name="applyContext">Informatino about the bookmark being applied.</param>
		/// <returns>The marking to bind to, or <c>null</c> if no matching marking was found.</returns>
		public override DataMarkingSelection GetObjectToBind(Document document, BookmarkApplyContext applyContext)
		{
			DataMarkingSelection result;
			if (TryGet(document.Data, out result))
			{
				return result;
			}
			return null;
		}

		/// <summary>
		/// Accepts the visitor.
		/// </summary>
		/// <param name="visitor">The visitor which will visit this analytic item.</param>
		public override void Accept(AnalyticItemVisitor visitor)
		{
			visitor.Visit(this);
		}

		/// <summary>
		/// Tries to retrieve a data marking based on the state information from the specified data manager.
		/// </summary>
		/// <param name="dataManager">The data manager to search.</param>
		/// <param name="result">The resulting data marking.</param>
		/// <returns>Returns <c>true</c> if the marking was found; otherwise <c>false</c>.</returns>
		private bool TryGet(DataManager dataManager, out DataMarkingSelection result)
		{
			// Document node id is tried before name so a renamed marking still binds.
			foreach (DataMarkingSelection dataMarkingSelection in dataManager.Markings)
			{
				if (dataMarkingSelection.DocumentNodeId == Id)
				{
					result = dataMarkingSelection;
					return true;
				}
			}

			// Falls back to the saved name when no marking has the stored id.
			return dataManager.Markings.TryGetValue(Name, out result);
		}

		#endregion

		#endregion
	}
}
