/*
 * Maps the two header flags of a graphical table, ShowHeaderRow and ShowHeaderColumnHeader, onto a
 * single three-way ColumnHeaderVisibility choice for the properties panel. Get folds the two flags
 * into one value, and Set expands a chosen value back into both flags. The trigger watches the
 * same two flags, so the panel refreshes when either changes elsewhere. Search strings cover the
 * appearance tab, the card label and the three option labels.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Application.Visuals.Miniatures;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Application.Properties;

namespace Elteno.Dxp.Application.Visuals.Configuration.GraphicalTableHeader {
    internal class GraphicalTableHeaderConfiguration : ConfigurableProperty<Miniatures.GraphicalTable, GraphicalTableHeaderSettings> {
        public GraphicalTableHeaderConfiguration(Miniatures.GraphicalTable visualization) : base(visualization) { }

        public override PropertyInvariantName InvariantName => PropertyInvariantName.GraphicalTableHeader;

        /// <summary>
        /// Alias of Node, used when building the change trigger.
        /// </summary>
        private Miniatures.GraphicalTable GraphicalTable => Node;

        public static GraphicalTableHeaderConfiguration Create(Miniatures.GraphicalTable visualization) =>
            new GraphicalTableHeaderConfiguration(visualization);

        /// <summary>
        /// The checks run in order, and the row check wins. Row false gives HideAll whatever the
        /// column-header flag is. Row true with the column header false gives HideFirst, and both
        /// true stays ShowAll.
        /// </summary>
        public override GraphicalTableHeaderSettings Get(Miniatures.GraphicalTable visualizationSnapshot) {
            var visibility = ColumnHeaderVisibility.ShowAll;
            if (!visualizationSnapshot.ShowHeaderColumnHeader && visualizationSnapshot.ShowHeaderRow) {
                visibility = ColumnHeaderVisibility.HideFirst;
            }

            if (!visualizationSnapshot.ShowHeaderRow) {
                visibility = ColumnHeaderVisibility.HideAll;
            }

            return new GraphicalTableHeaderSettings(visibility);
        }

        public override Trigger GetOnChangeTrigger() => Trigger.CreatePropertyTrigger(GraphicalTable,
            Miniatures.GraphicalTable.PropertyNames.ShowHeaderRow,
            Miniatures.GraphicalTable.PropertyNames.ShowHeaderColumnHeader);

        public override IEnumerable<string> GetSearchStrings(Miniatures.GraphicalTable modelSnapshot) {
            yield return Resources.VisualizationPropertiesPanel_Tab_Appearance;
            yield return Resources.VisualizationPropertiesPanel_Graphical_Table_Header_Label;
            yield return Resources.VisualizationPropertiesPanel_Graphical_Table_Header_Label_Show_All;
            yield return Resources.VisualizationPropertiesPanel_Graphical_Table_Header_Label_Hide_All;
            yield return Resources.VisualizationPropertiesPanel_Graphical_Table_Header_Label_Hide_First;
        }

        /// <summary>
        /// A null visibility means no change, so the method returns early without touching either
        /// flag.
        /// </summary>
        public override (GraphicalTableHeaderSettings, bool) Set(GraphicalTableHeaderSettings settings) {
            if (settings.Visibility == null) {
                return (settings, false);
            }

            switch (settings.Visibility) {
                case ColumnHeaderVisibility.ShowAll:
                    // ShowAll and HideFirst differ only in the column-header flag; the header row
                    // stays shown in both.
                    Node.ShowHeaderRow = true;
                    Node.ShowHeaderColumnHeader = true;
                    break;
                case ColumnHeaderVisibility.HideFirst:
                    Node.ShowHeaderRow = true;
                    Node.ShowHeaderColumnHeader = false;
                    break;
                case ColumnHeaderVisibility.HideAll:
                    Node.ShowHeaderRow = false;
                    Node.ShowHeaderColumnHeader = false;
                    break;
                // Reached only by a value outside the three named members, such as an integer cast
                // to the enum. The exception is thrown before any assignment, so both flags keep
                // their old values.
                default: throw new ArgumentException(
                    $"Unsupported value for {nameof(settings)}.{nameof(settings.Visibility)}, must be member of enum {nameof(ColumnHeaderVisibility)}.");
            }

            return (settings, false);
        }
    }
}
