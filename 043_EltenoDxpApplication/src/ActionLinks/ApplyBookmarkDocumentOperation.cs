/*
 * Holds an undoable cross-reference to an attached bookmark and applies that bookmark when
 * executed. A runtime IsBroken flag is derived from the reference rather than stored. It is
 * recomputed when the reference property changes or when the referenced bookmark's own IsBroken
 * changes. Both constructors must create or restore the reference before calling InitRuntimeNodes,
 * because the flag's computer reads BookmarkReference. If the reference is null, Execute logs an
 * error through the execution context instead of throwing.
 */
using System;
using System.Runtime.Serialization;

using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.ActionLinks
{
    /// <summary>
    /// Document operation for Bookmarks.
    /// </summary>
    [Serializable]
    [Elteno.Dxp.Framework.Persistence.PersistenceVersion(2, 0)]
    internal sealed class ApplyBookmarkDocumentOperation : DocumentOperation
    {
        /// <summary>
        /// Property names.
        /// </summary>
        public new abstract class PropertyNames : DocumentOperation.PropertyNames
        {
            /// <summary>
            /// Describes the bookmark that shall be applied when this operation is executed.
            /// </summary>
            public static readonly PropertyName BookmarkReference = CreatePropertyName("Bookmark");

            /// <summary>
            /// Protected constructor
            /// </summary>
            protected PropertyNames()
            {
            }
        }

        /// <summary>
        /// Not serialized because InitRuntimeNodes rebuilds it from the bookmark reference in both
        /// constructors.
        /// </summary>
        [NonSerialized]
        private readonly RuntimeProperty<bool> isBroken;

        /// <summary>
        /// Execute and IsBrokenCompute both treat a null Value as a missing bookmark.
        /// </summary>
        private readonly UndoableCrossReferenceProperty<Bookmark> bookmark;

        /// <summary>
        /// Creates a new <see cref="ApplyBookmarkDocumentOperation"/>.
        /// </summary>
        /// <param name="bookmark">The bookmark to execute when running the document operation.</param>
        public ApplyBookmarkDocumentOperation(Bookmark bookmark)
        {
            // A null bookmark fails here, and an unattached one fails below, before any property
            // is created.
            Robustness.ValidateArgumentNotNull("bookmark", bookmark);
            if (!bookmark.IsAttached)
            {
                throw new InvalidOperationException("Cannot create an action that referes to a bookmark that is not attached.");
            }

            CreateProperty(PropertyNames.BookmarkReference, out this.bookmark, bookmark);

            // Must follow the CreateProperty call above, since computing IsBroken reads
            // BookmarkReference.
            InitRuntimeNodes(out isBroken);
        }

        /// <summary>
        /// Registers IsBroken with the trigger that decides when it is stale and the computer that
        /// produces its value.
        /// </summary>
        private void InitRuntimeNodes(out RuntimeProperty<bool> isBroken)
        {
            CreateRuntimeProperty(PropertyNames.IsBroken, out isBroken, IsBrokenTrigger, IsBrokenCompute);
        }

        private static Trigger IsBrokenTrigger_(DocumentNode node)
        {
            // Watches the reference property itself and, through IsBrokenReferenceTrigger, the
            // IsBroken property of the bookmark it points to.
            return Trigger.CreateMutablePropertyTrigger<Bookmark>(node, PropertyNames.BookmarkReference, IsBrokenReferenceTrigger);
        }

        private static Trigger IsBrokenReferenceTrigger_(Bookmark bookmark)
        {
            return Trigger.CreatePropertyTrigger(bookmark, Bookmark.PropertyNames.IsBroken);
        }

        /// <summary>
        /// A null reference gives true; a reference to a bookmark whose IsBroken is false gives
        /// false.
        /// </summary>
        private static readonly StatelessPropertyComputer<bool> IsBrokenCompute = node => ((ApplyBookmarkDocumentOperation)node).BookmarkReference == null || ((ApplyBookmarkDocumentOperation)node).BookmarkReference.IsBroken;
        private static readonly StatelessDependencyDeclarer IsBrokenTrigger = IsBrokenTrigger_;
        private static readonly ReferenceTriggerDeclarer<Bookmark> IsBrokenReferenceTrigger = IsBrokenReferenceTrigger_;

        /// <summary>
        /// Only the reference is persisted; the IsBroken flag is recreated afterwards.
        /// </summary>
        private ApplyBookmarkDocumentOperation(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            DeserializeProperty(info, context, PropertyNames.BookmarkReference, out bookmark);
            InitRuntimeNodes(out isBroken);
        }

        /// <inheritdoc/>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Base data is written first, then the bookmark reference.
            base.GetObjectData(info, context);
            SerializeProperty(info, context, bookmark);
        }

        /// <summary>
        /// Gets the referenced bookmark.
        /// </summary>
        public Bookmark BookmarkReference
        {
            get
            {
                return bookmark.Value;
            }
        }

        /// <summary>
        /// Returns true if this document operation cannot be executed, eg because the bookmark it references
        /// has been deleted.
        /// </summary>
        public override bool IsBroken
        {
            get
            {
                return isBroken.Value;
            }
        }

        /// <summary>
        /// Applies the bookmark.
        /// </summary>
        internal override void Execute(ExecutionContext executionContext)
        {
            // Tests the reference rather than IsBroken, so a bookmark that reports itself broken
            // but is still referenced is still applied.
            if (BookmarkReference != null)
            {
                BookmarkReference.Apply(executionContext);
            }
            else
            {
                // A deleted bookmark is reported through the execution context rather than by an
                // exception.
                executionContext.LogErrorMessage(Resources.ExecuteDocumentOperationErrorReferencedBookmarkDeleted);
            }
        }
    }
}
