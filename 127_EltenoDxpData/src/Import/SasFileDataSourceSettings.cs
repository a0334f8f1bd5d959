using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Data.OleDb;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.Import
{
    /// <summary>
    /// This is the settings used to tell the <see cref="SasFileDataSource"/>
    /// about the file and some details about how to read the data.
    /// </summary>
    [Serializable]
    [PersistenceVersion(6, 0)]
    internal class SasFileDataSourceSettings : ISerializable
    {
        /// <summary>
        /// suffixes and suffixFormats are parallel arrays read by index in BuildSuffixes. They must
        /// keep the same length and order.
        /// </summary>
        private static string[] suffixes = new string[] { ".sas7bdat", ".sd2" };
        private static string[] suffixFormats = new string[] { "V9", "V6" };
        /// <summary>
        /// Must be declared after the two arrays. Static initializers run in text order, and the
        /// arrays would still be null if this came first.
        /// </summary>
        private static Dictionary<string, string> suffixDictionary = BuildSuffixes();
        #region Private fields

        private string filePath;
        private string tableName;
        private Collection<int> includedSasColumnIndexes;
        private List<SasFileDataColumn> includedColumns;
        private List<SasFileDataColumn> excludedColumns;
        private bool useDescriptionAsColumnName = true;
        private bool mapToEltenoTypes = true;

        private string sasFormat = string.Empty;

        public const string ProviderName = "sas.LocalProvider";

        /// <summary>
        /// User id and password are not persisted with the analysis, so they are empty after
        /// deserialization.
        /// </summary>
        [NonSerialized]
        string userId = string.Empty;
        [NonSerialized]
        string password = string.Empty;
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="SasFileDataSourceSettings"/> class.
        /// </summary>
        /// <param name="filePath">The path and name of the file.</param>
        public SasFileDataSourceSettings(string filePath)
        {
            // The extension is lowered here and again in the FilePath setter. Lowering twice gives
            // the same result.
            this.FilePath = PathWithLowerCaseExtension(filePath);
        }

        /// <summary>
        /// Gets or sets the path and name of the file.
        /// </summary>
        /// <value>The path and name of the file.</value>
        public string FilePath
        {
            get { return filePath; }
            set
            {
                filePath = PathWithLowerCaseExtension(value);
                // Built from the raw value, not the lowered path. For example,
                // "C:\d\Sales.SAS7BDAT" gives table "SALES" and path "C:\d\Sales.sas7bdat".
                tableName = System.IO.Path.GetFileNameWithoutExtension(value).ToUpperInvariant();
            }
        }

        /// <summary>
        /// Gets the table name from  
        /// the SasFileDataSource settings FilePath
        /// </summary>
        /// <value>The table name.</value>
        public string TableName
        {
            get { return this.tableName; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to use the SAS description
        /// as default column name.
        /// </summary>
        /// <value><c>true</c> if to use the description as default column name;
        /// otherwise, <c>false</c>.</value>
        public bool UseDescriptionAsColumnName
        {
            get { return useDescriptionAsColumnName; }
            set { useDescriptionAsColumnName = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to use mapping from SAS types and
        /// constraints to Elteno types and value rules.
        /// </summary>
        /// <value><c>true</c> to use mapping; otherwise, <c>false</c>.</value>
        public bool MapToEltenoTypes
        {
            get { return mapToEltenoTypes; }
            set { mapToEltenoTypes = value; }
        }

        /// <summary>
        /// Gets or sets the columns in the SAS file.
        /// </summary>
        /// <value>
        /// A <see cref="IList{T}"/> of <see cref="SasFileDataColumn"/>.
        /// </value>
        public IList<SasFileDataColumn> Columns
        {
            get { return includedColumns; }
            set
            {
                includedColumns = CollectionUtilities.ToList(value);
                // Cached indexes would refer to the old column list, so clearing them makes Match
                // recompute from the names.
                includedSasColumnIndexes = null; // Invalidate cached index set.
            }
        }

        /// <summary>
        /// Gets or sets the columns in the SAS file that are excluded from included columns.
        /// </summary>
        /// <value>
        /// A <see cref="IList{T}"/> of <see cref="SasFileDataColumn"/>.
        /// </value>
        public IList<SasFileDataColumn> ExcludedColumns
        {
            get { return excludedColumns; }
            set
            {
                excludedColumns = CollectionUtilities.ToList(value);
                includedSasColumnIndexes = null; // Invalidate cached index set.
            }
        }

        public string SasFormat
        {
            get { return sasFormat; }
            set { sasFormat = value; }
        }

        /// <summary>
        /// Gets or sets the user id.
        /// </summary>
        /// <value> The user id.</value>
        public string UserId
        {
            get { return userId; }
            set { userId = value; }
        }

        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        /// <value> The password.</value>
        public string Password
        {
            get { return password; }
            set { password = value; }
        }

        /// <summary>
        /// Gets the connection string.
        /// </summary>
        /// <value>The connection string.</value>
        public string ConnectionString
        {
            get
            {
                var builder = new OleDbConnectionStringBuilder();
                builder.Provider = ProviderName;

                var suffix = System.IO.Path.GetExtension(filePath);
                var directory = System.IO.Path.GetDirectoryName(filePath);
                // A bare file name has an empty directory, so the current directory "." is used
                // instead.
                if (directory.Length == 0)
                {
                    directory = @".";
                }
                // Throws KeyNotFoundException for any extension other than ".sas7bdat" or ".sd2".
                // This includes a file with no extension.
                var sasFormat = suffixDictionary[suffix.ToLowerInvariant()];
                if (sasFormat == "XPT")
                {
                    // This branch passes the full file path as the data source. Otherwise the
                    // provider is given the directory, and the table is named separately.
                    builder.DataSource = filePath;
                }
                else
                {
                    builder.DataSource = directory;
                }
                if (sasFormat != null)
                {
                    builder.Add("SAS File Format", sasFormat);
                }
                return builder.ToString();
            }
        }

        /// <summary>
        /// Selects indexes for columns to read.
        /// </summary>
        /// <param name="actualColumns">The list of all columns actually present in the SAS data.</param>
        /// <returns>An <see cref="IndexSet"/> of the indexes for columns to read.</returns>
        public IndexSet Match(IList<SasFileDataColumn> actualColumns)
        {
            // Returns one index per actual column to read. Capacity is actualColumns.Count, with
            // nothing selected at first.
            Robustness.ValidateArgumentNotNull("actualColumns", actualColumns);

            var result = new IndexSet(actualColumns.Count, false);

            // Index set already computed and cached
            if (includedSasColumnIndexes != null)
            {
                // Populate the "application pre-selected" index set with any preloaded definitions (from a saved file or prompt response).
                foreach (int index in includedSasColumnIndexes)
                {
                    // Stored indexes can exceed the current file's column count if the file
                    // changed since saving. Those indexes are dropped instead of failing.
                    if (index < result.Capacity)
                    {
                        result.AddIndex(index);
                    }
                }
                return result;
            }

            // Matching and selecting columns for the first time.
            // No configuration on what columns to read or exclude means all.
            if (includedColumns == null)
            {
                // Null means nothing was configured, so every column is read. An empty list means
                // no column is read.
                result.Fill();
                return result;
            }

            for (int i = 0; i < actualColumns.Count; i++)
            {
                // Matching is by exact, case-sensitive name. Excluded columns are not consulted
                // here.
                if (Match(actualColumns[i], includedColumns))
                    result.AddIndex(i);
            }

            return result;
        }

        private static bool Match(SasFileDataColumn sasFileDataColumn, IList<SasFileDataColumn> includedColumns)
        {
            foreach (SasFileDataColumn source in includedColumns)
            {
                if (source.Name == sasFileDataColumn.Name)
                    return true;
            }

            return false;
        }

        private static Dictionary<string, string> BuildSuffixes()
        {
            var result = new Dictionary<string, string>(suffixes.Length);

            for (int i = 0; i < suffixes.Length; i++)
            {
                // Throws on a duplicate suffix, which stops type initialization.
                result.Add(suffixes[i], suffixFormats[i]);
            }
            return result;
        }

        /// <summary>
        /// For example, "C:\d\X.SD2" becomes "C:\d\X.sd2". Throws for a root path, whose directory
        /// is null.
        /// </summary>
        private static string PathWithLowerCaseExtension(string path)
        {
            return Path.Combine(Path.GetDirectoryName(path),
                Path.GetFileNameWithoutExtension(path)) +
                Path.GetExtension(path).ToLower(CultureInfo.InvariantCulture);
        }


        /// <summary>
        /// Serialization constructor.
        /// </summary>
        /// <param name="info">The info.</param>
        /// <param name="context">The context.</param>
        private SasFileDataSourceSettings(SerializationInfo info, StreamingContext context)
        {
            // Keys must match GetObjectData exactly. A missing key throws SerializationException.
            // Credentials are never read back.
            this.includedColumns = (List<SasFileDataColumn>)info.GetValue("IncludedColumns", typeof(List<SasFileDataColumn>));
            this.excludedColumns = (List<SasFileDataColumn>)info.GetValue("ExcludedColumns", typeof(List<SasFileDataColumn>));
            this.filePath = info.GetString("FilePath");
            // The table name is read back as stored, not recomputed from FilePath.
            this.tableName = info.GetString("TableName");
            this.useDescriptionAsColumnName = info.GetBoolean("UseDescriptionAsColumnName");
            this.mapToEltenoTypes = info.GetBoolean("MapToEltenoTypes");
            this.includedSasColumnIndexes = (Collection<int>)info.GetValue("IncludedSasColumnIndexes", typeof(Collection<int>));
            this.sasFormat = info.GetString("SasFormat");
        }

        /// <summary>
        /// Populates a serialization info with the data needed to serialize the target object.
        /// </summary>
        /// <param name="info">The info.</param>
        /// <param name="context">The context.</param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("FilePath", this.filePath);
            info.AddValue("TableName", this.tableName);
            info.AddValue("UseDescriptionAsColumnName", this.useDescriptionAsColumnName);
            info.AddValue("MapToEltenoTypes", this.mapToEltenoTypes);
            // Stores the cached index set, which may be null. On load, Match then uses these
            // indexes instead of matching names.
            info.AddValue("IncludedSasColumnIndexes", this.includedSasColumnIndexes, typeof(Collection<int>));
            info.AddValue("SasFormat", this.sasFormat);
            info.AddValue("IncludedColumns", this.includedColumns);
            info.AddValue("ExcludedColumns", this.excludedColumns);
        }
    }
}
