using System;
using System.Runtime.Serialization;

using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.ActionLinks
{
    /// <summary>
    /// Document operation for visualizations.
    /// </summary>
    [Serializable]
    [Elteno.Dxp.Framework.Persistence.PersistenceVersion(2, 0)]
    internal sealed class GotoVisualDocumentOperation : DocumentOperation
    {
        /// <summary>
        /// Property names.
        /// </summary>
        public new abstract class PropertyNames : DocumentOperation.PropertyNames
        {
            /// <summary>
            /// Describes which visual to set as current when executing the document operation.
            /// </summary>
            public static readonly PropertyName VisualReference = CreatePropertyName("Visual");

            /// <summary>
            /// Protected constructor
            /// </summary>
            protected PropertyNames()
            {
            }
        }

        /// <summary>
        /// Rebuilt in both constructors from the visual reference.
        /// </summary>
        [NonSerialized]
        private readonly RuntimeProperty<bool> isBroken;
        /// <summary>
        /// Cross reference; null once the visualization is removed.
        /// </summary>
        private readonly UndoableCrossReferenceProperty<Visual> visual;
        
        /// <summary>
        /// Creates a new <see cref="GotoVisualDocumentOperation"/>.
        /// </summary>
        /// <param name="visual">The visualization to navigate to when running the document operation.</param>
        /// <exception cref="InvalidOperationException">Thrown if the given visual is not attached.</exception>
        public GotoVisualDocumentOperation(Visual visual)
        {
            Internal.Utilities.Robustness.ValidateArgumentNotNull("visual", visual);
            // A detached visualization cannot be referenced.
            if (!visual.IsAttached)
            {
                throw new InvalidOperationException("Cannot create an action that referes to a visualization that is not attached.");
            }

            CreateProperty(PropertyNames.VisualReference, out this.visual, visual);
            InitRuntimeProperties(out isBroken);
        }

        private void InitRuntimeProperties(out RuntimeProperty<bool> isBroken)
        {
            CreateRuntimeProperty(PropertyNames.IsBroken, out isBroken, IsBrokenTrigger, IsBrokenCompute);
        }

        private static Trigger IsBrokenTrigger_(DocumentNode node)
        {
            return Trigger.CreatePropertyTrigger(node, PropertyNames.VisualReference);
        }

        private GotoVisualDocumentOperation(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            DeserializeProperty(info, context, PropertyNames.VisualReference, out visual);
            InitRuntimeProperties(out isBroken);
        }

        /// <inheritdoc/>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            SerializeProperty(info, context, visual);
        }

        /// <summary>
        /// Gets the reference to the referred node.
        /// </summary>
        public Visual VisualReference
        {
            get
            {
                return visual.Value;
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
        /// Navigate to the specified visual.
        /// </summary>
        internal override void Execute(ExecutionContext executionContext)
        {
            // Both checks guard against a deleted visual; the null test repeats what IsBroken
            // computes.
            if (!IsBroken && VisualReference != null)
            {
                Transactions.ExecuteTransaction(new Executor(delegate
                    {
                        // The owning page is activated first so the visual becomes current on a
                        // page that is showing.
                        Page page = VisualReference.Context.GetAncestor<Page>();
                        Context.GetService<Document>().PageManager.ActivePage = page;
                        page.Visuals.CurrentVisual = VisualReference;
                    }));
            }
        }

        /// <summary>
        /// These static fields are initialized before any instance constructor runs, so their place
        /// after the constructors does not matter.
        /// </summary>
        private static readonly StatelessDependencyDeclarer IsBrokenTrigger = IsBrokenTrigger_;
        private static readonly StatelessPropertyComputer<bool> IsBrokenCompute = node => ((GotoVisualDocumentOperation)node).VisualReference == null;

    }
}
