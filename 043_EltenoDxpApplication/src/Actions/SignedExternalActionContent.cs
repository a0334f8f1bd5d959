/*
 * Wraps a signable external action with an id, a column origin and the issues met while building
 * it, and writes itself as one content entry of an external-action zip. TrySerialize writes an
 * entry only when the action's endpoint supports the target persistence version. It records that
 * version and the entry in caller-owned lists, which SignedExternalActionArchive later turns into
 * metadata. Name, description, endpoint and icon are read through from the wrapped action.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Persistence.FileFormat;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Actions
{
    [Serializable]
    [PersistenceVersion(58, 0)]
    [PersistenceCompatibilityTypeAdded(56, 0)]
    [PersistenceCompatibilityFieldRemoved(58, 0, "HasSerializationIssues", typeof(bool))]
    internal class SignedExternalActionContent : ISerializable 
    {
        private readonly Guid id;
        private readonly SignableExternalAction signableExternalAction;
        private readonly ExternalActionColumnOrigin externalActionColumnOrigin;
        /// <summary>
        /// Issues met while building the content; HasSerializationIssues is derived from this list
        /// rather than stored.
        /// </summary>
        private readonly ImmutableList<string> serializationIssues;

        private const string ExternalActionXmlTemplate = "{0}_external_action.xml";

        internal SignedExternalActionContent(Guid id, SignableExternalAction signableExternalAction, 
            ExternalActionColumnOrigin externalActionColumnOrigin, IEnumerable<string> issues)
        {
            this.id = id;
            this.signableExternalAction = signableExternalAction;
            this.externalActionColumnOrigin = externalActionColumnOrigin;
            serializationIssues = new ImmutableList<string>(issues);
        }

        public SignedExternalActionContent(SerializationInfo info, StreamingContext context)
        {
            id = Guid.Parse(info.GetString("Id"));
            externalActionColumnOrigin = (ExternalActionColumnOrigin)info.GetValue("ColumnOrigin", typeof(ExternalActionColumnOrigin));
            signableExternalAction = info.GetValue<SignableExternalAction>("SignableExternalAction");
            serializationIssues = (ImmutableList<string>)info.GetValue("SerializationIssues", typeof(ImmutableList<string>));
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Id", id);
            info.AddValue("ColumnOrigin", externalActionColumnOrigin);
            info.AddValue("SignableExternalAction", signableExternalAction);
            info.AddValue("SerializationIssues", serializationIssues);
            // Readers of formats below 58 expect the flag that version 58 removed, so it is
            // written for them, computed from the issue list; the reading constructor does not
            // read it.
            if (context.GetPersistingVersion().IsLessThan(58, 0))
            {
                info.AddValue("HasSerializationIssues", HasSerializationIssues);
            }
        }

        public Guid Id
        {
            get { return id; }
        }
        
        public string Name
        {
            get { return signableExternalAction.Name; }
        }

        public string Description
        {
            get { return signableExternalAction.Description; }
        }

        public ExternalActionEndPoint ExternalActionEndPoint
        {
            get { return signableExternalAction.ExternalActionEndPoint; }
        }

        public IconType IconType
        {
            get { return signableExternalAction.IconType; }
        }

        public ExternalActionColumnOrigin ExternalActionColumnOrigin
        {
            get { return externalActionColumnOrigin; }
        }

        public SignableExternalAction SignableExternalAction
        {
            get { return signableExternalAction; }
        }

        public ImmutableList<string> SerializationIssues
        {
            get { return serializationIssues; }
        }

        public bool HasSerializationIssues
        {
            // True when at least one issue was recorded.
            get { return serializationIssues.Any(); }
        }

        private bool CanSerializeTo(PersistenceVersionAttribute version) 
        {
            // Whether content can be written at a version depends only on the endpoint's support
            // for that version.
            return this.ExternalActionEndPoint.IsSupported(version);
        }

        public bool TrySerialize(
            string fileFormatVersion, 
            PersistenceVersionAttribute version, 
            List<string> savedVersions, 
            List<Content> contents, 
            ZipWriter zipWriter)
        {
            // Unsupported versions return false before anything is added, so the saved-version
            // list and the metadata name only entries that exist in the zip.
            if (!this.CanSerializeTo(version))
            {
                return false;
            }

            // The version string and the Content entry are added together; SerializeMetaData later
            // joins the versions and lists the contents.
            savedVersions.Add(fileFormatVersion);

            // The Content gets the element type, version and name template, and supplies the entry
            // path used below.
            var contentFile = new Content(SignedExternalActionArchive.ArchiveElementTypeExternalAction, fileFormatVersion, ExternalActionXmlTemplate);
            contents.Add(contentFile);

            using Stream contentStream = zipWriter.Stream4Entry(contentFile.ArchiveElementPath);
            // The whole content graph, including the wrapped action and its issues, is written to
            // the entry in the target version's format, which is what drives the version-specific
            // branches in GetObjectData methods.
            PersistenceManager.SerializeForPersistence(
                contentStream,
                this,
                serviceProvider: null,
                version,
                oldContext: null);

            return true;
        }
    }
}
