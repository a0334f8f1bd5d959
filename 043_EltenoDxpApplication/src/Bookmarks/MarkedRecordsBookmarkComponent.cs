/*
 * Captures the state of the markings in the data manager into a bookmark and restores it later.
 * Update clears the stored selections and the name mapper, then for each marking stores the result
 * of Duplicate and maps the marking's name to a reference to the live marking. Apply walks the
 * stored selections, finds each live marking by name through the mapper and hands it the stored
 * selection through ApplyBookmark, logging an error when it is gone. Both methods throw when the
 * component is not attached and do their work inside one transaction. The factory creates these
 * components empty, so Update must run before Apply has anything to restore.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.AnalyticItems;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Bookmarks
{
    /// <remarks />
    [Serializable]
    [DoNotUseOutsideAssembly]
    [PersistenceVersion(3, 1)]
    internal sealed class MarkedRecordsBookmarkComponent : BookmarkComponent
    {
        #region Document properties
        /// <summary>
        /// The behaviour of these settings.
        /// </summary>
        private readonly UndoableList<DataMarkingSelection> selections;
        #endregion

        #region Runtime properties
        /// <summary>
        /// A collection used for storing the mapping from selection names to selection references during the 
        /// serialization / deserialization of the markings.
        /// </summary>
        private readonly SelectionNameMapper selectionNameMapper;        

        /// <remarks />
        [DoNotUseOutsideAssembly]
        internal MarkedRecordsBookmarkComponent()
        {
            // The selections are a document property, while the mapper is a read-only property
            // created once here; Update clears and refills this same mapper instance rather than
            // replacing it.
            this.CreateProperty(PropertyNames.Selections, out this.selections);
            this.CreateReadOnlyProperty(PrivatePropertyNames.SelectionNameMapper, new SelectionNameMapper(), out this.selectionNameMapper);
        }
        #endregion

        #region BookmarkComponent overrides

        /// <summary>
        /// A removed marking never breaks the component; it is instead reported per marking while
        /// Apply runs.
        /// </summary>
        public override bool IsBroken
        {
            get { return false; }
        }

        internal override BookmarkComponentFlags ComponentFlag
        {
            get { return BookmarkComponentFlags.MarkedRecords; }
        }

        internal override string DisplayName { get { return Resources.BookmarkMarkedRecordsDescription; } }

        private IList<DataMarkingSelection> Selections
        {
            get { return this.selections; }
        }

        internal override void Apply(ExecutionContext executionContext)
        {
            if (!this.IsAttached) { throw new InvalidOperationException("Non-attached component cannot be applied."); }

            Transactions.ExecuteTransaction(() =>
            {
                foreach (var marking in this.Selections)
                {
                    SelectionReference selectionReference;
                    // Matching is by marking name. A name with no mapper entry, or an entry whose
                    // Reference is null, is logged and skipped, so the remaining markings are
                    // still applied. Example: with stored markings A and B and B deleted since, A
                    // is restored and one error naming B is logged.
                    if (this.selectionNameMapper.TryGetValue(marking.Name, out selectionReference) &&
                        selectionReference.Reference != null)
                    {
                        ((DataMarkingSelection)selectionReference.Reference).ApplyBookmark(marking);
                    }
                    else
                    {
                        executionContext.LogErrorMessage(Resources.ApplyBookmarkErrorMarkingRemoved.FormatInvariant(marking.Name));
                    }
                }
            });
        }

        /// <summary>
        /// Update the state of this bookmark component so that it reflects the state of the application.
        /// </summary>
        public override void Update()
        {
            if (!this.IsAttached) { throw new InvalidOperationException("Non-attached component cannot be updated."); }

            // The data manager is resolved before the transaction opens, and the whole rebuild
            // below then happens inside that one transaction.
            var manager = Context.GetService<DataManager>();

            Transactions.ExecuteTransaction(() =>
            {
                // Both collections are cleared together so they stay in step: every stored
                // selection then has a mapper entry under its own name, which Apply relies on.
                Selections.Clear();
                selectionNameMapper.Clear();
                foreach (var marking in manager.Markings)
                {
                    // The stored item comes from Duplicate, while the mapper keeps the live
                    // marking itself; Apply uses the live one as the target and the stored one as
                    // the source.
                    this.Selections.Add(marking.Duplicate());
                    selectionNameMapper.Add(marking.Name, new SelectionReference(marking));
                }

                this.NotifyChanged();
            });
        }

        internal override bool CanExecuteInThinClient
        {
            get { return true; }
        }
        #endregion

        #region Serializing constructor and GetObjectData

        /// <summary>
        /// This private constructor is called through serialization and reads the selections first
        /// and the mapper second, the same properties GetObjectData writes.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "info", Justification = "Signature is required for de-serialization methods.")]
        [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "context", Justification = "Signature is required for de-serialization methods.")]
        private MarkedRecordsBookmarkComponent(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            this.DeserializeProperty(info, context, PropertyNames.Selections, out this.selections);
            this.DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.SelectionNameMapper, out this.selectionNameMapper);
        }

        /// <summary>
        /// The base state is written first, then the selections and the mapper, matching what the
        /// serialization constructor reads.
        /// </summary>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            this.SerializeProperty(info, context, this.selections);
            this.SerializeReadOnlyProperty(info, context, PrivatePropertyNames.SelectionNameMapper, this.selectionNameMapper);
        }

        /// <remarks />
        public new abstract class PropertyNames : BookmarkComponent.PropertyNames
        {
            /// <remarks />
            protected PropertyNames()
            {
            }

            /// <remarks />
            public static readonly PropertyName Selections = CreatePropertyName("Selections");
        }

        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            protected PrivatePropertyNames()
            {
            }

            public static readonly PropertyName SelectionNameMapper = CreatePropertyName("SelectionNameMapper");
        }
        #endregion
    }

    /// <summary>
    /// Represents a marked records bookmark component factory.
    /// </summary>
    [Serializable]
    [DoNotUseOutsideAssembly]
    internal sealed class MarkedRecordsBookmarkComponentFactory : BookmarkComponentFactory
    {

        /// <remarks />
        internal MarkedRecordsBookmarkComponentFactory()
        {
        }

        /// <summary>
        /// Gets the display name of the creted bookmark component.
        /// </summary>
        internal override string DisplayName
        {
            get { return Resources.BookmarkMarkedRecordsDescription; }
        }


        /// <summary>
        /// Creates the bookmark component.
        /// </summary>
        /// <returns>The bookmark component.</returns>
        internal override BookmarkComponent CreateBookmarkComponent()
        {
            // The new component starts with no selections and an empty mapper until Update fills
            // them.
            return new MarkedRecordsBookmarkComponent();
        }
    }


}
