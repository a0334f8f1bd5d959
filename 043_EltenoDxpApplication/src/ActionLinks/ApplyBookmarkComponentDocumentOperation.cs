using System;
using System.Runtime.Serialization;

using Elteno.Dxp.Application.Bookmarks;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.ActionLinks
{
    /// <summary>
    /// Document operation for bookmark components.
    /// </summary>
    [Serializable]
    [PersistenceVersion(2, 0)]
    internal sealed class ApplyBookmarkComponentDocumentOperation : DocumentOperation
    {
        /// <summary>
        /// Property names
        /// </summary>
        public new abstract class PropertyNames : DocumentOperation.PropertyNames
        {
            /// <summary>
            /// Describes the bookmark component:
            /// </summary>
            public static readonly PropertyName BookmarkComponentReference = CreatePropertyName("BookmarkComponent");

            /// <summary>
            /// Describes the argument given to the component:
            /// </summary>
            public static readonly PropertyName Argument = CreatePropertyName("Argument");

            /// <summary>
            /// Protected constructor
            /// </summary>
            protected PropertyNames() { }
        }

        /// <summary>
        /// The component is held as a cross reference, so it can become null when the component is
        /// removed from the document, which IsBrokenCompute treats as broken.
        /// </summary>
        private readonly UndoableCrossReferenceProperty<BookmarkComponent> bookmarkComponent;
        private readonly UndoableProperty<ApplyBookmarkComponentArgument> argument;

        /// <summary>
        /// The runtime property is not serialized; both constructors rebuild it, so it must be
        /// created after the stored properties exist.
        /// </summary>
        [NonSerialized]
        private readonly RuntimeProperty<bool> isBroken;

        private void InitRuntimeProperties(out RuntimeProperty<bool> isBroken)
        {
            CreateRuntimeProperty(PropertyNames.IsBroken, out isBroken, IsBrokenTrigger, IsBrokenCompute);
        }

        private static Trigger IsBrokenTrigger_(DocumentNode node)
        {
            // Follows the referenced component itself: when the reference is replaced, the inner
            // trigger moves to the new component's IsBroken.
            return Trigger.CreateMutablePropertyTrigger<BookmarkComponent>(node, PropertyNames.BookmarkComponentReference, IsBrokenReferenceTrigger);
        }

        private static Trigger IsBrokenReferenceTrigger_(BookmarkComponent bookmarkComponent)
        {
            return Trigger.CreatePropertyTrigger(bookmarkComponent, BookmarkComponent.PropertyNames.IsBroken);
        }

        private static readonly StatelessDependencyDeclarer IsBrokenTrigger = IsBrokenTrigger_;
        private static readonly ReferenceTriggerDeclarer<BookmarkComponent> IsBrokenReferenceTrigger = IsBrokenReferenceTrigger_;

        /// <summary>
        /// Broken when the component is gone or the component itself reports broken.
        /// </summary>
        private static readonly StatelessPropertyComputer<bool> IsBrokenCompute = (node) =>
        {
            var op = (ApplyBookmarkComponentDocumentOperation)node;
            return op.BookmarkComponentReference == null || op.BookmarkComponentReference.IsBroken;
        };

        /// <summary>
        /// Creates a new <see cref="ApplyBookmarkComponentDocumentOperation"/>
        /// </summary>
        /// <param name="bookmarkComponent">The bookmark component used when executing this document operation.</param>
        /// <exception cref="InvalidOperationException">Thrown if the given bookmark component is not attached.</exception>
        public ApplyBookmarkComponentDocumentOperation(BookmarkComponent bookmarkComponent)
        {
            Internal.Utilities.Robustness.ValidateArgumentNotNull("bookmarkComponent", bookmarkComponent);
            // Only attached components can be referenced; a detached one would leave the cross
            // reference without a valid target.
            if (!bookmarkComponent.IsAttached)
            {
                throw new InvalidOperationException("Cannot create an action that referes to a component that is not attached.");
            }

            CreateProperty(PropertyNames.BookmarkComponentReference, out this.bookmarkComponent, bookmarkComponent);
            // The argument starts as the component's default so a new operation is executable
            // without further setup.
            CreateProperty(PropertyNames.Argument, out this.argument, bookmarkComponent.CreateDefaultArgument());

            InitRuntimeProperties(out isBroken);
        }

        private ApplyBookmarkComponentDocumentOperation(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // Deserialization order matches GetObjectData; the runtime property is created last
            // because its computer reads the reference.
            DeserializeProperty(info, context, PropertyNames.BookmarkComponentReference, out bookmarkComponent);
            DeserializeProperty(info, context, PropertyNames.Argument, out argument);
            InitRuntimeProperties(out isBroken);
        }

        /// <inheritdoc/>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            SerializeProperty(info, context, bookmarkComponent);
            SerializeProperty(info, context, argument);
        }

        /// <summary>
        /// Gets the bookmark component node.
        /// </summary>
        public BookmarkComponent BookmarkComponentReference
        {
            get { return this.bookmarkComponent.Value; }
        }

        /// <summary>
        /// Gets the argument given to the bookmark component.
        /// </summary>
        public ApplyBookmarkComponentArgument Argument
        {
            get { return this.argument.Value; }
        }

        /// <summary>
        /// Returns true if broken, <see cref="DocumentOperation.IsBroken"/>.
        /// </summary>
        public override bool IsBroken
        {
            get
            {
                return isBroken.Value;
            }
        }

        /// <summary>
        /// Applies the bookmark component.
        /// </summary>
        /// <param name="executionContext"> The context to run within </param>
        internal override void Execute(ExecutionContext executionContext)
        {
            // A deleted component makes Execute a silent no-op, unlike
            // ApplyBookmarkDocumentOperation, which logs an error.
            if (BookmarkComponentReference != null)
            {
                // Double dispatch: the component calls back into one of the AcceptVisitor
                // overloads that fits its argument type.
                BookmarkComponentReference.VisitDocumentOperation(this, executionContext);
            }
        }

        /// <summary>
        /// This acceptor runs when the argument does not exist.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal static void AcceptVisitor(BookmarkComponent component, ExecutionContext executionContext)
        {
            component.Apply(executionContext);
        }

        /// <summary>
        /// Used by typed components; the stored argument is passed through only when it matches
        /// TArgs.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal void AcceptVisitor<TArgs>(BookmarkComponent<TArgs> component, ExecutionContext executionContext) where TArgs : ApplyBookmarkComponentArgument
        {
            // A stored argument of another type, or null, yields null here and falls back to the
            // untyped Apply.
            TArgs argument = this.Argument as TArgs;
            if (argument != null)
            {
                component.Apply(executionContext, argument);
            }
            else
            {
                // It is better to execute the default behavior for the specific type then
                // not to execute at all.
                ((BookmarkComponent)component).Apply(executionContext);
            }
        }
    }
}
