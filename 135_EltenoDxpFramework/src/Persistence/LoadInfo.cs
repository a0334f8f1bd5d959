using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Framework.Persistence
{
    /// <summary>
    /// This object holds load-time information about the host document. The <c>DocumentProperties.LoadInfo</c>
    /// property is populated when an analysis file or a report file is saved, and read back (for provisional
    /// loading) when the file is opened. It is also written to report editor files whenever one is saved.
    /// The LoadInfo is not cloned nor saved to ircm persistence representation.
    /// </summary>
    [Serializable]
    [PersistenceVersion(14, 0)]
    internal sealed class LoadInfo : DocumentNode
    {
        /// <summary>
        /// Both dictionaries are undoable document properties and are created in every constructor,
        /// so they are never null.
        /// </summary>
        private readonly UndoableDictionary<string, string> tableLoadInfo;
        private readonly UndoableDictionary<string, string> documentLoadInfo;

        internal LoadInfo()
        {
            //No default values needed
            CreateProperty(PropertyNames.TableLoadInfo, out tableLoadInfo);
            CreateProperty(PropertyNames.DocumentLoadInfo, out documentLoadInfo);
            
        }

        /// <summary>
        /// Constructor used for deserialization.
        /// </summary>
        /// <param name="info">The serialization info that represents all of the <see cref="DocumentNode"/>'s properties.</param>
        /// <param name="context">The streaming context for this deserialization.</param>
        private LoadInfo(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // With the Persistence state, stored values are dropped and empty dictionaries are
            // created, matching the note that LoadInfo is not saved to that representation.
            if (context.State == StreamingContextStates.Persistence)
            {
                //No default values needed
                CreateProperty(PropertyNames.TableLoadInfo, out tableLoadInfo);
                CreateProperty(PropertyNames.DocumentLoadInfo, out documentLoadInfo);
            }
            else
            {
                DeserializeProperty(info, context, PropertyNames.TableLoadInfo, out tableLoadInfo);
                DeserializeProperty(info, context, PropertyNames.DocumentLoadInfo, out documentLoadInfo);
            }
        }

        /// <summary>
        /// A dictionary of key-value pairs that represents data extracted from tables, for example as selections or as provisional load information.
        /// </summary>
        public IDictionary<string, string> TableLoadInfo
        {
            get
            {
                return tableLoadInfo;
            }
        }

        /// <summary>
        /// A dictionary of key-value pairs that represents document-wide data.
        /// </summary>
        public IDictionary<string, string> DocumentLoadInfo
        {
            get
            {
                return documentLoadInfo;
            }
        }

        /// <summary>
        /// Sets or modifies a value in the load info table.
        /// </summary>
        public void SetTableLoadInfo(string key, string value)
        {
            // Writes are ignored silently unless the node is New or Attached.
            if (InternalNodeState == InternalNodeState.New || InternalNodeState == InternalNodeState.Attached)
            {
                tableLoadInfo[key] = value;
            }
        }

        /// <summary>
        /// Sets or modifies a value in the load info table.
        /// </summary>
        public void SetDocumentLoadInfo(string key, string value)
        {
            if (InternalNodeState == InternalNodeState.New || InternalNodeState == InternalNodeState.Attached)
            {
                documentLoadInfo[key] = value;
            }
        }

        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            // The order of the two properties matches the order in which they are read back during
            // deserialization.
            SerializeProperty(info, context, tableLoadInfo);
            SerializeProperty(info, context, documentLoadInfo);
        }

        /// <summary>
        /// Collects the <see cref="PropertyName"/> instances that are defined by this entity.
        /// </summary>
        public new abstract class PropertyNames : DocumentNode.PropertyNames
        {
            ///<summary>
            /// Identifies the <c>TableLoadInfo</c> property.
            /// <seealso cref="LoadInfo.TableLoadInfo" />
            /// </summary>
            public static readonly PropertyName TableLoadInfo = CreatePropertyName("TableLoadInfo");

            ///<summary>
            /// Identifies the <c>DocumentLoadInfo</c> property.
            /// <seealso cref="LoadInfo.DocumentLoadInfo" />
            /// </summary>
            public static readonly PropertyName DocumentLoadInfo = CreatePropertyName("DocumentLoadInfo");
        }
    }
}
