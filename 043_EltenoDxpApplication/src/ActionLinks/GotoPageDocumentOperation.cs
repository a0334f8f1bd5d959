using System;
using System.Runtime.Serialization;

using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.ActionLinks
{
    /// <summary>
    /// Document operation for pages.
    /// </summary>
    [Serializable]
    [Elteno.Dxp.Framework.Persistence.PersistenceVersion(2, 0)]
    internal sealed class GotoPageDocumentOperation : DocumentOperation
    {
        /// <summary>
        /// Property names.
        /// </summary>
        public new abstract class PropertyNames : DocumentOperation.PropertyNames
        {
            /// <summary>
            /// Describes which page to set as current when executing the document operation.
            /// </summary>
            public static readonly PropertyName PageReference = CreatePropertyName("Page");

            /// <summary>
            /// Protected constructor.
            /// </summary>
            protected PropertyNames()
            {
            }
        }

        /// <summary>
        /// Not serialized; recomputed from the page reference after construction or
        /// deserialization.
        /// </summary>
        [NonSerialized]
        private readonly RuntimeProperty<bool> isBroken;
        /// <summary>
        /// Cross reference; becomes null when the page is removed, which is the only broken state.
        /// </summary>
        private readonly UndoableCrossReferenceProperty<Page> page;
        
        /// <summary>
        /// Creates a new <see cref="GotoPageDocumentOperation"/>.
        /// </summary>
        /// <param name="page">The page to navigate to when running the document operation.</param>
        /// <exception cref="InvalidOperationException">Thrown if the given page is not attached.</exception>
        public GotoPageDocumentOperation(Page page)
        {
            Internal.Utilities.Robustness.ValidateArgumentNotNull("page", page);
            // Only pages already in a document can be targets.
            if (!page.IsAttached)
            {
                throw new InvalidOperationException("Cannot create an action that referes to a page that is not attached.");
            }

            CreateProperty(PropertyNames.PageReference, out this.page, page);
            InitRuntimeProperties(out isBroken);
        }

        private void InitRuntimeProperties(out RuntimeProperty<bool> isBroken)
        {
            CreateRuntimeProperty(PropertyNames.IsBroken, out isBroken, IsBrokenTrigger, IsBrokenCompute);
        }

        private static Trigger IsBrokenTrigger_(DocumentNode node)
        {
            // Only the reference itself is watched, since the page has no broken state of its own
            // here.
            return Trigger.CreatePropertyTrigger(node, PropertyNames.PageReference);
        }

        private static readonly StatelessPropertyComputer<bool> IsBrokenCompute = node => ((GotoPageDocumentOperation)node).PageReference == null;
        private static readonly StatelessDependencyDeclarer IsBrokenTrigger = IsBrokenTrigger_;

        private GotoPageDocumentOperation(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            DeserializeProperty(info, context, PropertyNames.PageReference, out page);

            InitRuntimeProperties(out isBroken);
        }

        /// <inheritdoc/>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            SerializeProperty(info, context, page);
        }

        /// <summary>
        /// Gets the reference to the referred node.
        /// </summary>
        public Page PageReference
        {
            get
            {
                return page.Value;
            }
        }

        /// <summary>
        /// Returns true if this document operation cannot be executed.
        /// </summary>
        public override bool IsBroken
        {
            get
            {
                return isBroken.Value;
            }
        }

        /// <summary>
        /// Navigate to the specified page.
        /// </summary>
        internal override void Execute(ExecutionContext executionContext)
        {
            // Skipping when broken also guards the PageReference dereference below against a
            // deleted page.
            if (!IsBroken)
            {
                // The document is resolved outside the transaction from the page's own ancestry,
                // not from this operation's context.
                Document document = PageReference.Context.GetAncestor<Document>();

                Transactions.ExecuteTransaction(new Executor(delegate
                    {
                        // The page change is logged inside the same transaction that sets it.
                        AnalysisApplication.LogAction(AnalysisAction.SetPage, true, PageReference.Title,
                                                      null, "ActionLink");

                        document.Pages.ActivePage = PageReference;
                    }));
            }
        }
    }



}
