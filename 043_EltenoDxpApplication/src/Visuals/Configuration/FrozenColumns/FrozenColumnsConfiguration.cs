/*
 * Lets the panel read and change how many leading columns of a table plot stay frozen. Get reports
 * the frozen count together with the current column count, and the trigger fires on changes to
 * either. Set applies a new count only when it does not exceed the number of columns.
 */
using System.Collections.Generic;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Visuals.Configuration.FrozenColumns {
    internal class FrozenColumnsConfiguration : ConfigurableProperty<TablePlot, FrozenColumnsSettings> {
        private FrozenColumnsConfiguration(TablePlot table) : base(table) { }

        public override PropertyInvariantName InvariantName => PropertyInvariantName.FrozenColumns;

        public static FrozenColumnsConfiguration Create(TablePlot table) => new FrozenColumnsConfiguration(table);

        /// <summary>
        /// The column count sent along is the same bound that Set checks a new value against.
        /// </summary>
        public override FrozenColumnsSettings Get(TablePlot tablePlot) =>
            new FrozenColumnsSettings
                {Value = tablePlot.FrozenCount, TableNumOfColumns = tablePlot.TableColumns.Count};

        public override Trigger GetOnChangeTrigger() => Trigger.CreateCompositeTrigger(
            Trigger.CreatePropertyTrigger(Node, TablePlotBase.PropertyNames.FrozenCount),
            Trigger.CreatePropertyTrigger(Node.TableColumns, TableColumnCollection.PropertyNames.Items));

        public override IEnumerable<string> GetSearchStrings(TablePlot modelSnapshot) {
            yield return Resources.VisualizationPropertiesPanel_Tab_Configuration;
            yield return Resources.VisualizationPropertiesPanel_Frozen_Columns_Card_Header;
            yield return Resources.VisualizationPropertiesPanel_Frozen_Columns_Spinner_Label;
        }

        /// <summary>
        /// The count arrives as a double. With 5 columns, 3 sets FrozenCount to 3, while 2.7 passes
        /// the check and the cast truncates it to 2. A value of 6 is ignored, and null changes
        /// nothing.
        /// </summary>
        public override (FrozenColumnsSettings, bool) Set(FrozenColumnsSettings frozenColumnSettings) {
            if (frozenColumnSettings.Value != null && Node.TableColumns.Count >= frozenColumnSettings.Value) {
                Node.FrozenCount = (int)frozenColumnSettings.Value;
            }

            return (frozenColumnSettings, false);
        }
    }
}
