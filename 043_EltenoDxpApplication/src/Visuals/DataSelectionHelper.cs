using System.Collections.Generic;
using System.Drawing;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.Drawing;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Properties;

namespace Elteno.Dxp.Application.Visuals
{
    internal static class DataSelectionHelper
    {
        /// <summary>
        /// Adds a new marking with a unique name.
        /// </summary>
        /// <param name="dataManager">The data manager to add the new marking to.</param>
        /// <returns>The added marking selection.</returns>
        internal static DataMarkingSelection AddMarkingSelection(DataManager dataManager)
        {
            return AddMarkingSelection(dataManager, null);
        }

        internal static string MarkingTitleBasic
        {
            get
            {
                return Resources.MarkingTitleBasic;
            }
        }

        /// <summary>
        /// Adds a new marking with a unique name.
        /// </summary>
        /// <param name="dataManager">The data manager to add the new marking to.</param>
        /// <param name="suggestedTitle">Suggested title of new marking, will be changed if is used, null or empty to use the basic marking title.</param>
        /// <returns>The added marking selection.</returns>
        private static DataMarkingSelection AddMarkingSelection(DataManager dataManager, string suggestedTitle)
        {
            // Existing names are collected so that the new title does not clash with any current
            // marking.
            var names = new List<string>();
            foreach (DataMarkingSelection s in dataManager.Markings)
            {
                names.Add(s.Name);
            }

            var title = NameString.CreateUniqueName(string.IsNullOrEmpty(suggestedTitle) ? Resources.MarkingTitleBasic : suggestedTitle, names);
            DataMarkingSelection selection;
            selection = dataManager.Markings.Add(title);

            // The colour is picked after the add, so the new marking's default colour is also
            // counted as used and the palette avoids every existing marking colour.
            var usedColors = new List<Color>();
            foreach (DataMarkingSelection s in dataManager.Markings)
            {
                usedColors.Add(s.Color);
            }

            selection.Color = ColorPalette.SelectColor(ColorPalette.MarkingPaletteColors, usedColors);

            return selection;
        }
        /// <summary>
        /// Find a details marking to a specified master marking on a specified page. If no details marking is found
        /// on this specified page, the method searches on all pages of the document. If the specified page is part of
        /// the document then it will not be searched twice.
        /// </summary>
        /// <param name="masterMarking">The master marking to find the details marking to.</param>
        /// <param name="likelyPage">The page that is most likely to be on or null.</param>
        /// <param name="document">The document to search in as a fallback. Can be null.</param>
        /// <param name="includeOnDemandTables">Specifies whether on demand tables should be included
        /// in the search for details markings.</param>
        /// <returns>A details marking to the specified master marking or null if there is not found.</returns>
        internal static DataMarkingSelection FindDetailsMarking(DataSelection masterMarking, Page likelyPage, Document document, bool includeOnDemandTables)
        {
            // The likely page is searched first; the whole document is the fallback only when
            // nothing is found there.
            var marking = likelyPage != null ? FindDetailsMarking(masterMarking, likelyPage, includeOnDemandTables) : null;
            if (marking != null)
                return marking;

            if (document != null)
            {
                foreach (var page in document.Pages)
                {
                    // The likely page was already searched, so it is skipped here.
                    if (page != likelyPage)
                    {
                        marking = FindDetailsMarking(masterMarking, page, includeOnDemandTables);
                        if (marking != null)
                            return marking;
                    }
                }
            }
            return null;
        }

        private static DataMarkingSelection FindDetailsMarking(DataSelection masterMarking, Page page, bool includeOnDemandTables)
        {
            foreach (var visual in page.Visuals)
            {
                Visualization visualization = visual.InternalContent as Visualization;
                if (visualization == null)
                    continue;

                // A visual counts when it is filtered by the master marking, or, if requested,
                // when its on-demand table depends on that marking.
                if (visualization.Data.Filterings.Contains(masterMarking) || (includeOnDemandTables && UsesOnDemandTableUsingMarking(visualization, masterMarking)))
                {
                    DataMarkingSelection marking = visualization.Data.MarkingReference;
                    // A visual whose own marking is the master marking is not a details view of
                    // it, so it is skipped.
                    if (marking != null && marking != masterMarking)
                        return marking;
                }
            }

            return null;
        }

        private static bool UsesOnDemandTableUsingMarking(Visualization plot, DataSelection marking)
        {
            var table = plot.Data.DataTableReference;

            // A visual with no data table cannot use the marking.
            if (table == null)
                return false;

            return table.GetUsedSelections().Contains(marking);
        }
    }
}
