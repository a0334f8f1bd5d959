using System;
using System.Runtime.Serialization;

using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.ActionLinks
{
    /// <summary>
    /// Document operation for showing/hiding control panels.
    /// </summary>
    [Serializable]
    [Elteno.Dxp.Framework.Persistence.PersistenceVersion(2, 0)]
    internal sealed class ShowHidePanelDocumentOperation : DocumentOperation
    {
        /// <summary>
        /// Property names.
        /// </summary>
        public new abstract class PropertyNames : DocumentOperation.PropertyNames
        {
            /// <summary>
            /// Describes the argument that tells how the panel is shown or hidden when the document operation is executed.
            /// </summary>
            internal static readonly PropertyName Argument = CreatePropertyName("Argument");

            /// <summary>
            /// Protected constructor.
            /// </summary>
            protected PropertyNames()
            {
            }
        }

        /// <summary>
        /// Names the panel type id property outside the public PropertyNames, keeping it off the
        /// public set.
        /// </summary>
        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            /// <summary>
            /// Protected constructor
            /// </summary>
            protected PrivatePropertyNames()
            {
            }
            /// <summary>
            /// Describes the panel reference when executing this document operation.
            /// </summary>
            public static readonly PropertyName PanelTypeId = CreatePropertyName("PanelTypeId");
        }

        /// <summary>
        /// The argument is a child node, so its show and all-pages flags are undoable together with
        /// the operation.
        /// </summary>
        private readonly UndoableProperty<ShowHidePanelDocumentOperationArgument> argument;

        /// <summary>
        /// Read only: the panel type cannot change after construction, only the argument can.
        /// </summary>
        private readonly TypeIdentifier panelTypeId;

        /// <summary>
        /// Creates a new <see cref="ShowHidePanelDocumentOperation"/>.
        /// </summary>
        /// <param name="panelTypeId">Internal use only. Identifies the PanelFactory for the panel this document operation operates on.</param>        
        /// <param name="showPanel">True if the panel should be shown when running the document operation, false otherwise.</param>
        /// <param name="applyToAllPages">True if the visibility of the panel should be modified on all pages when the document operation is executed, false otherwise.</param>
        public ShowHidePanelDocumentOperation(TypeIdentifier panelTypeId, bool showPanel, bool applyToAllPages)
        {
            // No null check is made on panelTypeId; PanelDisplayName copes with null, other
            // members may not.
            var arg = new ShowHidePanelDocumentOperationArgument(showPanel, applyToAllPages);

            CreateProperty(PropertyNames.Argument,
                out this.argument, arg);

            CreateReadOnlyProperty(
                PrivatePropertyNames.PanelTypeId,
                panelTypeId,
                out this.panelTypeId);
        }

        internal ShowHidePanelDocumentOperationArgument Argument
        {
            get { return argument.Value; }
            set { argument.Value = value; }
        }

        internal PanelFactory Factory
        {
            // Looked up on every access; null means no registered factory for this panel type,
            // which is also what IsBroken reports.
            get { return Context.GetService<PanelRegistry>().FindFactory(PanelTypeId); }
        }

        internal string PanelDisplayName
        {
            get
            {
                // Prefers the factory title, then the stored type id's name, and only then a
                // generic unknown panel label.
                return Factory == null
                    ? (panelTypeId != null ? panelTypeId.DisplayName : Resources.UnknownControlPanel)
                    : Factory.Title;
            }
        }
        
        /// <summary>
        /// Returns true if this document operation cannot be executed, that is if the control panel the document operation refers
        /// to does not exist.
        /// </summary>
        public override bool IsBroken
        {
            get
            {
                return Factory == null;
            }
        }

        internal TypeIdentifier PanelTypeId
        {
            get
            {
                return panelTypeId;
            }
        }
        /// <summary>
        /// Shows or hides the panel.
        /// </summary>
        internal override void Execute(ExecutionContext executionContext)
        {
            // The factory is read once so the transaction works with one consistent factory.
            var factory = Factory;

            if (factory == null)
            {
                return;
            }

            Transactions.ExecuteTransaction(new Executor(delegate
                {
                    var document = Context.GetService<Document>();

                    // With all pages, every page is changed; otherwise only the active page, and
                    // nothing at all if no page is active.
                    if (Argument.ApplyToAllPages)
                    {
                        foreach (Page page in document.Pages)
                        {
                            factory.ApplyVisible(page.Panels, Argument.ShowPanel);
                        }
                    }
                    else if (document.PageManager.ActivePage != null)
                    {
                        factory.ApplyVisible(document.PageManager.ActivePage.Panels, Argument.ShowPanel);
                    }
                }));
        }

        #region Upgrade support

        private ShowHidePanelDocumentOperation(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            DeserializeProperty(info, context, PropertyNames.Argument, out argument);
            // PanelTypeId is read and written as a read only property, matching how it is created
            // in the constructor.
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.PanelTypeId, out panelTypeId);
        }

        /// <inheritdoc/>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            SerializeProperty(info, context, argument);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.PanelTypeId, panelTypeId);
        }

        #endregion
    }



    /// <summary>
    /// Represents an argument to the ShowHidePanelDocumentOperation
    /// Document operation for showing/hiding control panels
    /// </summary>
    [DoNotUseOutsideAssemblyAttribute]
    [Serializable]
    [Elteno.Dxp.Framework.Persistence.PersistenceVersion(2, 0)]
    internal class ShowHidePanelDocumentOperationArgument : DocumentNode
    {
        /// <inheritdoc />
        [DoNotUseOutsideAssembly]
        public new abstract class PropertyNames : DocumentNode.PropertyNames
        {
            /// <summary>
            /// Describes to show the panel or not when the document operation is executed.
            /// </summary>
            public static readonly PropertyName ShowPanel = CreatePropertyName("ShowPanel");

            /// <summary>
            /// Protected constructor.
            /// </summary>
            protected PropertyNames()
            {
            }
        }

        /// <summary>
        /// Keeps the all-pages property name private to this class.
        /// </summary>
        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            /// <summary>
            /// Protected constructor
            /// </summary>
            protected PrivatePropertyNames()
            {
            }
            /// <summary>
            /// Describes whether the visibility of the panel should be modified on all pages when the document operation is executed.
            /// </summary>
            public static readonly PropertyName ApplyToAllPages = CreatePropertyName("ApplyToAllPages");
        }

        /// <summary>
        /// Both flags are undoable so edits to the action can be undone.
        /// </summary>
        private readonly UndoableProperty<bool> showPanel;
        private readonly UndoableProperty<bool> applyToAllPages;

        /// <summary>
        /// Gets or sets whether the panel should be shown when the document operation is executed.
        /// </summary>
        public bool ShowPanel
        {
            get { return this.showPanel.Value; }
            set { this.showPanel.Value = value; }
        }

        /// <summary>
        /// Gets or sets whether the visibility of the panel should be modified on all pages when the document operation is executed.
        /// </summary>
        public bool ApplyToAllPages
        {
            get { return this.applyToAllPages.Value; }
            set { this.applyToAllPages.Value = value; }
        }

        /// <summary>
        /// Creates a new <see cref="ShowHidePanelDocumentOperationArgument"/>.
        /// </summary>
        /// <param name="showPanel">Whether to show the panel or not.</param>
        /// <param name="applyToAllPages">Whether to apply the show panel operation to all pages.</param>
        public ShowHidePanelDocumentOperationArgument(bool showPanel, bool applyToAllPages)
        {
            CreateProperty(PropertyNames.ShowPanel, out this.showPanel, showPanel);
            CreateProperty(PrivatePropertyNames.ApplyToAllPages, out this.applyToAllPages, applyToAllPages);
        }

        #region Upgrade support

        private ShowHidePanelDocumentOperationArgument(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            DeserializeProperty(info, context, PropertyNames.ShowPanel, out this.showPanel);
            // Read in the same order and under the same names as GetObjectData writes them.
            DeserializeProperty(info, context, PrivatePropertyNames.ApplyToAllPages, out this.applyToAllPages);
        }

        /// <inheritdoc/>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            SerializeProperty(info, context, this.showPanel);
            SerializeProperty(info, context, this.applyToAllPages);
        }

        #endregion
    }
}
