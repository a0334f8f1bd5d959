namespace Elteno.Dxp.Data.Persistence.DataShelf
{
    internal abstract class ShelfSettingsService
    {
        /// <summary>
        /// The root path to the cached data
        /// </summary>
        public abstract string ShelfPath { get; }

        /// <summary>
        /// The maximum disk size in megabytes
        /// </summary>
        public abstract long MaxDiskSizeMb { get; }

        /// <summary>
        /// Read how old a cached data is before we determine it to be too old and load from source instead, a value of zero or lower is interpreted as never reloading the cached data
        /// </summary>
        public abstract int MaxAgeMinutes { get; }

        /// <summary>
        /// How frequently the application will be scanning for expired cached data
        /// </summary>
        public abstract int CleanerIntervalMinutes { get; }

        /// <summary>
        /// Whether we are allowed using the shelf for caching data
        /// </summary>
        public abstract bool IsEnabled { get; }
    }
}
