using System;
using System.Runtime.Serialization;

using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Application.Visuals {

    /// <summary>
    /// A set of PlotAction associated with a plot view.
    /// </summary>
    [Serializable]
    [PersistenceVersion(9, 0)]
    internal sealed class PlotActions : DocumentNode {

        /// <summary>
        /// This child is created once and never replaced, so callers can hold on to the returned
        /// action and edit its properties in place.
        /// </summary>
        private readonly PlotAction singleClickAction;

        internal PlotActions() {
            // A read-only child property gives every plot exactly one click action from
            // construction onward, initially in its default disabled state.
            CreateReadOnlyProperty(PrivatePropertyNames.SingleClickAction, new PlotAction(), out singleClickAction);
        }

        private PlotActions(SerializationInfo info, StreamingContext context) : base(info, context) {
            // The stored action is restored under the same private name it is saved with below, so
            // that name must stay unchanged.
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.SingleClickAction, out this.singleClickAction);
        }

        /// <summary>
        /// Gets the action associated with clicking on a plot element.
        /// </summary>
        public PlotAction SingleClickAction {
            get { return singleClickAction; }
        }

        /// <summary>
        /// See <see cref="DocumentNode.GetObjectData"/>.
        /// </summary>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context) {
            base.GetObjectData(info, context);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.SingleClickAction, singleClickAction);
        }

        /// <summary>
        /// Contains names of all <see cref="DocumentNode.UndoableProperty{T}"/>s exposed by this class.
        /// </summary>
        public new abstract class PropertyNames : DocumentNode.PropertyNames {
        }

        /// <summary>
        /// The click action's name is kept private, out of the public PropertyNames, so it is not
        /// exposed alongside the public property names.
        /// </summary>
        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames {

            /// <summary>
            /// <c>SingleClickAction</c>
            /// </summary>
            public static readonly PropertyName SingleClickAction = CreatePropertyName("SingleClickAction");
        }

    }
}
