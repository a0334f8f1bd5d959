/*
 * Links the property panel's cross table scroll setting to a cross table's RowHeaderScroll value.
 * Get maps each of the three header scroll modes to the matching panel option. Set writes the
 * chosen option back to the table, and does nothing when no option is set. The change trigger
 * watches RowHeaderScroll, and the search strings are fixed resource texts for the help header,
 * the option labels and the Appearance tab.
 */
using System.Collections.Generic;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Framework.DocumentModel;
using ResX = Elteno.Dxp.Application.Properties.Resources;

namespace Elteno.Dxp.Application.Visuals.Configuration.CrossTableScroll
{
    internal class CrossTableScrollConfiguration : ConfigurableProperty<CrossTablePlot, CrossTableScrollSettings>
    {
        /// <summary>
        /// The constructor is private, so instances are created only through Create.
        /// </summary>
        private CrossTableScrollConfiguration(CrossTablePlot crossTablePlot)
            : base(crossTablePlot)
        {
        }

        public override PropertyInvariantName InvariantName => PropertyInvariantName.CrossTableScroll;

        public static CrossTableScrollConfiguration Create(CrossTablePlot table)
        {
            return new CrossTableScrollConfiguration(table);
        }

        public override CrossTableScrollSettings Get(CrossTablePlot crossTablePlot)
        {
            // Any other value, for example an integer cast to the enum, throws
            // NotSupportedException.
            ScrollBehaviour behaviour = crossTablePlot.RowHeaderScroll switch
            {
                TableHeaderScrollBehavior.Always => ScrollBehaviour.Always,
                TableHeaderScrollBehavior.Never => ScrollBehaviour.Never,
                TableHeaderScrollBehavior.Automatic => ScrollBehaviour.Automatic,
                _ => throw new System.NotSupportedException()
            };

            return new CrossTableScrollSettings(behaviour);
        }

        public override (CrossTableScrollSettings, bool) Set(CrossTableScrollSettings settings)
        {
            // If it is totally empty, just return
            if (!settings.Behaviour.HasValue)
            {
                // With no option chosen, the table is left unchanged and the same settings are
                // returned.
                return (settings, false);
            }

            CrossTablePlot crossTable = Node;

            // An unknown option throws InvalidOperationException before the assignment, so
            // RowHeaderScroll keeps its old value.
            crossTable.RowHeaderScroll = settings.Behaviour switch
            {
                ScrollBehaviour.Always => TableHeaderScrollBehavior.Always,
                ScrollBehaviour.Never => TableHeaderScrollBehavior.Never,
                ScrollBehaviour.Automatic => TableHeaderScrollBehavior.Automatic,
                _ => throw new System.InvalidOperationException(),
            };
            // Returns the incoming settings rather than reading the table again.
            return (settings, false);
        }

        public override Trigger GetOnChangeTrigger()
        {
            return Trigger.CreatePropertyTrigger(Node, CrossTablePlot.PropertyNames.RowHeaderScroll);
        }

        /// <summary>
        /// Yields the same five resource strings for every table.
        /// </summary>
        public override IEnumerable<string> GetSearchStrings(CrossTablePlot modelSnapshot)
        {
            yield return ResX.VisualizationPropertiesPanel_Cross_Table_Scroll_Help_Header;
            yield return ResX.VisualizationPropertiesPanel_Cross_Table_Scroll_Label_Automatic;
            yield return ResX.VisualizationPropertiesPanel_Cross_Table_Scroll_Label_Freeze;
            yield return ResX.VisualizationPropertiesPanel_Cross_Table_Scroll_Label_Scroll;
            yield return ResX.VisualizationPropertiesPanel_Tab_Appearance;
        }
    }
}
