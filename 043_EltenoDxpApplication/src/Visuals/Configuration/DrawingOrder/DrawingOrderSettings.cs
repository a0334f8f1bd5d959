namespace Elteno.Dxp.Application.Visuals.Configuration.DrawingOrder {
    /// <summary>
    /// A null field means "leave unchanged" when this object is passed to Set.
    /// </summary>
    public class DrawingOrderSettings {
        public string Expression { get; set; }

        public bool? IsReversed { get; set; }

        public DrawingOrderSettings(string expression, bool? isReversed) {
            Expression = expression;
            IsReversed = isReversed;
        }
    }
}
