namespace Elteno.Dxp.Application.Visuals.Configuration.Description {
    public class DescriptionSettings {
        public string Value { get; set; }

        /// <summary>
        /// Null means "leave visibility unchanged" when this object is passed to Set.
        /// </summary>
        public bool? Visible { get; set; }

        public DescriptionSettings(string value = null, bool? visible = null) {
            Value = value;
            Visible = visible;
        }
    }
}
