using Elteno.Dxp.Application.Visuals.Miniatures;

namespace Elteno.Dxp.Application.Visuals.Configuration.GraphicalTableHeader {
    /// <summary>
    /// A null Visibility makes Set leave the table's header flags unchanged.
    /// </summary>
    public class GraphicalTableHeaderSettings {
        public ColumnHeaderVisibility? Visibility { get; }

        public GraphicalTableHeaderSettings(ColumnHeaderVisibility? visibility) { 
            Visibility = visibility;
        }
    }
}
