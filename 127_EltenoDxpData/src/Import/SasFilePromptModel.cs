using System;
using System.Collections.Generic;

namespace Elteno.Dxp.Data.Import
{
    /// <summary>
    /// Model for the provider settings prompt
    /// </summary>
    [Serializable]
    internal class SasFilePromptModel
    {
        /// <summary>
        /// The provider settings being presented in the prompt
        /// </summary>
        private readonly SasFileDataSourceSettings settings;
        /// <summary>
        /// Columns actually present in the file, read with the current settings. The prompt offers
        /// these for the user to pick from.
        /// </summary>
        private readonly IList<SasFileDataColumn> sasColumns;

        /// <summary>
        /// Initializes a new instance of the <see cref="SasFilePromptModel"/> class
        /// </summary>
        /// <param name="settings">The provider settings being presented in the prompt</param>
        /// <param name="sasColumns">The actual columns read from SAS file</param>
        public SasFilePromptModel(SasFileDataSourceSettings settings, IList<SasFileDataColumn> sasColumns)
        {
            // The settings are stored by reference. Edits made through the prompt change the same
            // object the data source holds, unless the model comes back through serialization.
            this.settings = settings;
            this.sasColumns = sasColumns;
        }

        /// <summary>
        /// Gets the provider settings being presented in the prompt
        /// </summary>
        public SasFileDataSourceSettings Settings
        {
            get { return this.settings; }
        }

        public IList<SasFileDataColumn> SasColumns
        {
            get { return this.sasColumns; }
        }
    }
}
