namespace Elteno.Dxp.Application.HtmlTextAreaControls
{
    /// <summary>
    /// A name-value pair, used in the property display list for the choices provider.
    /// </summary>
    internal struct NameValuePair
    {
        /// <summary>
        /// Immutable; the display text is what the list shows and value is what a selection
        /// returns.
        /// </summary>
        private readonly string displayName;
        /// <summary>
        /// Gets the display name of the item.
        /// </summary>
        /// <value>The display name.</value>
        public string DisplayName
        {
            get { return this.displayName; }
        }

        /// <summary>
        /// Held as object so a value converted to any data type fits here.
        /// </summary>
        private readonly object value;
        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <value>The value.</value>
        public object Value
        {
            get { return this.value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NameValuePair"/> struct.
        /// </summary>
        public NameValuePair(string displayName, object value)
        {
            // Neither argument is checked; null passes through as it is.
            this.displayName = displayName;
            this.value = value;
        }
    }
}
