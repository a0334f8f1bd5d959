using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using System.Xml;

namespace Elteno.Dxp.Application.AnalyticItems
{
    /// <summary>
    /// Represents a context data filtering.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class DataFilteringSelectionContextItem : DataSelectionContextItem<DataFilteringSelection>
    {
        #region Constructors

        /// <summary>
        /// Creates a new state object.
        /// </summary>
        /// <param name="dataFilteringSelection">The dataFiltering item to save.</param>
        public DataFilteringSelectionContextItem(DataFilteringSelection dataFilteringSelection)
            : base(dataFilteringSelection)
        {
        }

        /// <summary>
        /// The constructor
        /// </summary>
        /// <param name="xmlElement">Xml element.</param>
        public DataFilteringSelectionContextItem(XmlElement xmlElement)
            : base(xmlElement)
        {
        }

        #endregion

        #region Properties

        #region Methods
        /// <summary>
        /// Element name used by the base class when reading and writing this selection.
        /// </summary>
        protected override string LocalName { get { return "DataFilteringSelection"; } }

        /// <summary>
		/// Returns the data filtering to bind the state to.
		/// </summary>
		/// <param name="document">The document containing the data.</param>
		/// <param name="applyContext">Informatino about the bookmark being applied.</param>
		/// <returns>The filtering to bind to, or <c>null</c> if no matching filtering was found.</returns>
		public override DataFilteringSelection GetObjectToBind(Document document, BookmarkApplyContext applyContext)
        {
            DataFilteringSelection result;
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
		/// Tries to retrieve a filter based on the state information from the specified data manager.
		/// </summary>
		/// <param name="dataManager">The data manager to search.</param>
		/// <param name="result">The resulting data filtering.</param>
		/// <returns>Returns <c>true</c> if the filtering was found; otherwise <c>false</c>.</returns>
		private bool TryGet(DataManager dataManager, out DataFilteringSelection result)
        {
            // A match on the stored document node id wins over name, so a renamed filtering still
            // binds.
            foreach (DataFilteringSelection dataFilteringSelection in dataManager.Filterings)
            {
                if (dataFilteringSelection.DocumentNodeId == Id)
                {
                    result = dataFilteringSelection;
                    return true;
                }
            }

            // Falls back to the saved name when no id matches, for example after the document was
            // recreated with new ids.
            return dataManager.Filterings.TryGetValue(Name, out result);
        }

        #endregion

        #endregion
    }
}
