using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.DataOverview;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Extension
{
    /// <summary>
    /// A base class that can be used for implementing a custom data source.
    /// </summary>
    [Serializable]
    [ApiExtendable]
    [ApiVersion("2.0")]
    [PersistenceVersion(2, 0)]
    public abstract class CustomFileDataSource : FileDataSource
    {
        /// <summary>
        /// Creates a new instance of the CustomFileDataSource class.
        /// </summary>
        [ApiVersion("2.0")]
        protected CustomFileDataSource()
        {
        }

        /// <summary>
        /// Deserializes a new instance of the CustomFileDataSource class.
        /// </summary>
        /// <param name="info">The serialization info.</param>
        /// <param name="context">The streaming context.</param>
        [ApiVersion("2.0")]
        protected CustomFileDataSource(SerializationInfo info,
            StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Used to identify whether the extension requires that data is loaded on the application thread. (Setting this to true
        /// will force loading on the application thread even if the ApplicationPreferences.MultiThreadedDataLoadingControl are false)
        /// </summary>
        protected virtual bool AlwaysLoadOnApplicationThread { [ApiVersion("12.1.0")] get => false; }

        /// <summary>
        /// Sealed so that no custom data source can ever ask for a password.
        /// </summary>
        internal sealed override bool PassWordRequired => false;

        internal override string FileTypeDescription => Properties.Resources.FileTypeDescription_Custom;

        internal override bool IsCustomDataSource => true;

        /// <summary>
        /// Either flag is enough. A subclass that returns true forces loading on the application
        /// thread even when the import settings would allow another thread.
        /// </summary>
        internal override bool LoadOnApplicationThread(DataImportSettings importSettings)
        {
            return AlwaysLoadOnApplicationThread || importSettings.LoadDataFromCustomDataSourcesOnApplicationThread;
        }
        
        internal override DataSourceNode GetDataOverviewDataSourceNode()
        {
            // Clipboard data is checked first, so pasted data is shown as a clipboard node rather
            // than under a file display name.
            if (IsDataFromClipboard)
            {
                return DataSourceNode.Create(@"Clipboard.svg", Data.Properties.Resources.Clipboard);
            }
            return DataSourceNode.TodoFileDataSource(GetDisplayName());
        }
    }
}
