/*
 * Carries two next-id counters and three lists of saved view data, and writes them through
 * ISerializable under fixed names. The constructor stores the caller's lists by reference and does
 * not copy them, so later changes to those lists show up in what gets written. On read, each list
 * comes back whole through SerializationInfo.GetValue and a cast to its exact type.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.Commands
{
    /// <summary>
    /// A PersistedDocumentViewManager instances holds serialization state for an instance of DocumentViewManager
    /// </summary>
    [Serializable]
    [NotPersisted]
    [DoNotUseOutsideAssembly]
    internal class PersistedDocumentViewManager : ISerializable
    {
        private readonly List<PersistedDocumentView> allDocumentViews;

        private readonly List<int> documentViewIds;

        private readonly List<PersistedDocumentViewKey> documentViewKeys;

        private readonly int nextDocumentViewId;

        private readonly int nextDocumentViewKeyId;

        /// <summary>
        /// Note the parameter order: the key counter comes before the view counter, followed by the
        /// keys, all views, and ids.
        /// </summary>
        public PersistedDocumentViewManager(int nextDocumentViewKeyId, int nextDocumentViewId,
                                            List<PersistedDocumentViewKey> documentViewKeys,
                                            List<PersistedDocumentView> allDocumentViews, List<int> documentViewIds)
        {
            this.nextDocumentViewKeyId = nextDocumentViewKeyId;
            this.nextDocumentViewId = nextDocumentViewId;
            this.documentViewKeys = documentViewKeys;
            this.allDocumentViews = allDocumentViews;
            this.documentViewIds = documentViewIds;
        }

        public PersistedDocumentViewManager(SerializationInfo info, StreamingContext context)
        {
            this.nextDocumentViewKeyId = info.GetInt32("NextDocumentViewKeyId");
            this.nextDocumentViewId = info.GetInt32("NextDocumentViewId");
            // Each list is read as a single object under the name GetObjectData used; its elements
            // are rebuilt through their own deserialization constructors.
            this.documentViewKeys = (List<PersistedDocumentViewKey>)info.GetValue("DocumentViewKeys", typeof(List<PersistedDocumentViewKey>));
            this.allDocumentViews = (List<PersistedDocumentView>)info.GetValue("AllDocumentViews", typeof(List<PersistedDocumentView>));
            // Document view ids are kept as a plain int list, separate from the full
            // PersistedDocumentView entries.
            this.documentViewIds = (List<int>)info.GetValue("DocumentViewIds", typeof(List<int>));
        }

        public List<PersistedDocumentView> AllDocumentViews
        {
            get { return this.allDocumentViews; }
        }

        public List<int> DocumentViewIds
        {
            get { return this.documentViewIds; }
        }

        public List<PersistedDocumentViewKey> DocumentViewKeys
        {
            get { return this.documentViewKeys; }
        }

        public int NextDocumentViewId
        {
            get { return this.nextDocumentViewId; }
        }

        public int NextDocumentViewKeyId
        {
            get { return this.nextDocumentViewKeyId; }
        }

        /// <summary>
        /// Lists are added as objects, so each PersistedDocumentView and PersistedDocumentViewKey
        /// inside is written through its own GetObjectData.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("NextDocumentViewKeyId", this.nextDocumentViewKeyId);
            info.AddValue("NextDocumentViewId", this.nextDocumentViewId);
            info.AddValue("DocumentViewKeys", this.documentViewKeys);
            info.AddValue("AllDocumentViews", this.allDocumentViews);
            info.AddValue("DocumentViewIds", this.documentViewIds);
        }
    }
}
