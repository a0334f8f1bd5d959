namespace Elteno.Dxp.Application.Visuals.Configuration.FrozenColumns {
    /// <summary>
    /// Both values are nullable doubles; Set truncates Value to an int and ignores a null Value.
    /// </summary>
    public class FrozenColumnsSettings { 
        public double? Value { get; set; }

        /// <summary>
        /// Filled only by Get; Set does not read it and checks against the table's live column
        /// count instead.
        /// </summary>
        public double? TableNumOfColumns { get; set; }

        public FrozenColumnsSettings(double? value = null, double? tableNumOfColumns = null) {
            Value = value;
            TableNumOfColumns = tableNumOfColumns;
        }
    }
}
