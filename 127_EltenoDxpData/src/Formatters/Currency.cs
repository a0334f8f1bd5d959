namespace Elteno.Dxp.Data.Formatters
{
    /// <summary>
    /// Contains information about a currency.
    /// </summary>
    internal class Currency
    {
        private string displayName;
        private string cultureName;

        /// <summary>
        /// Creates a currency.
        /// </summary>
        /// <param name="cultureName">Name of the culture.</param>
        /// <param name="displayName">The display name.</param>
        public Currency(string cultureName, string displayName)
        {
            this.displayName = displayName;
            this.cultureName = cultureName;
        }

        /// <summary>
        /// Gets the display name.
        /// </summary>
        public string DisplayName
        {
            get { return displayName; }
            set { displayName = value; }
        }

        /// <summary>
        /// Gets the name of the culture.
        /// </summary>
        public string CultureName
        {
            get { return cultureName; }
            set { cultureName = value; }
        }
    }
}
