namespace Elteno.Dxp.Data.Adapters.Redshift
{
    /// <summary>
    /// Internal database type options
    /// </summary>
    internal static class DatabaseType
    {
        /// <summary>
        /// Local
        /// </summary>
        public const string Local = "LOCAL";

        /// <summary>
        /// Shared
        /// </summary>
        public const string Shared = "SHARED";
    }
}
