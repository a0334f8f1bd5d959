using Elteno.Dxp.Data.Access.Adapters;

namespace Elteno.Dxp.Data.Access.Modeling
{
    /// <summary>
    /// Mutable builder class for <see cref="DataConnectionLink"/>.
    /// </summary>
    internal class DataConnectionLinkBuilder
    {
        private DataAccessDataSource dataSource;
        private DataConnectionModelling dataConnectionModelling;
        private CacheSettingsForDataAccessSource cacheSettings;
        private StreamingDataSettings streamingSettings;
        private PerformanceSettings performanceSettings;

        /// <summary>
        /// Creates an instance of the class from the given <see cref="DataConnectionLink"/>.
        /// </summary>
        /// <param name="dataConnectionLink">The link part of the data connection.</param>
        public DataConnectionLinkBuilder(DataConnectionLink dataConnectionLink)
        {
            // The builder starts from the link's current parts, which are shared by reference
            // rather than copied.
            this.dataSource = dataConnectionLink.DataSource;
            this.dataConnectionModelling = dataConnectionLink.Modelling;
            this.cacheSettings = dataConnectionLink.CacheSettings;
            this.streamingSettings = dataConnectionLink.StreamingSettings;
            this.performanceSettings = dataConnectionLink.PerformanceSettings;
        }

        /// <summary>
        /// Gets or sets the datasource of this builder.
        /// </summary>
        public DataAccessDataSource DataSource
        {
            get
            {
                return this.dataSource;
            }

            set
            {
                this.dataSource = value;
            }
        }

        /// <summary>
        /// Gets or sets the cache settings for this builder.
        /// </summary>
        public CacheSettingsForDataAccessSource CacheSettings
        {
            get
            {
                return this.cacheSettings;
            }

            set
            {
                this.cacheSettings = value;
            }
        }

        /// <summary>
        /// Gets or sets the streaming settings for this builder.
        /// </summary>
        public StreamingDataSettings StreamingSettings
        {
            get
            {
                return this.streamingSettings;
            }

            set
            {
                this.streamingSettings = value;
            }
        }

        /// <summary>
        /// Gets or sets the performace settings for this builder.
        /// </summary>
        public PerformanceSettings PerformanceSettings
        {
            get
            {
                return this.performanceSettings;
            }

            set
            {
                this.performanceSettings = value;
            }
        }

        /// <summary>
        /// Gets or sets the modelling settings for this builder.
        /// </summary>
        public DataConnectionModelling Modelling
        {
            get
            {
                return this.dataConnectionModelling;
            }

            set
            {
                this.dataConnectionModelling = value;
            }
        }

        /// <summary>
        /// Builds an update <see cref="DataConnectionLink"/>.
        /// </summary>
        /// <returns></returns>
        public DataConnectionLink Build()
        {
            // Null settings given to the builder become defaults in the link constructor, while a
            // null data source or modelling is passed through as is.
            return new DataConnectionLink(this.dataSource, this.dataConnectionModelling, this.cacheSettings, this.streamingSettings, this.performanceSettings);
        }
    }
}
